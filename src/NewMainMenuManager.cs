using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NewMainMenuManager : MonoBehaviour
{
    private EMainMenuShownScreen currentScreenState;

    [SerializeField] private GameObject mainMenuScreen;
    [SerializeField] private GameObject endlessScreen;
    [SerializeField] private GameObject versusScreen;
    [SerializeField] private GameObject trainingScreen;
    
    [SerializeField] private GameObject profileScreen;
    [SerializeField] private GameObject shopScreen;

    [SerializeField] private GameObject tutorialScreen;

    [SerializeField] private GameObject settingsScreen;

    [SerializeField] private GameObject coverScreen;
    
    private bool _isCoroutineRunning=false;

    private bool _btnLock = false;

    private EMainMenuShownScreen preSettingsState = EMainMenuShownScreen.None;

    /// <summary>
    /// Indexed by the EMainMenuShownScreen value; the order in Start must match that enum.
    /// </summary>
    private GameObject[] screens = new GameObject[8];

    /// <summary>
    /// Fills the screen list and resets time scale and audio
    /// </summary>
    private void Start()
    {
        screens[0] = mainMenuScreen; //Main Menu
        screens[1] = endlessScreen; //Endless
        screens[2] = versusScreen; //Versus
        screens[3] = trainingScreen; //Training
        screens[4] = profileScreen; //Profile
        screens[5] = shopScreen; //Shop
        screens[6] = tutorialScreen; //Tutorial
        screens[7] = settingsScreen; //Settings
        // Clears a pause carried over when returning here from a paused game.
        Time.timeScale = 1;
        AudioListener.pause = false;
    }
    
    /// <summary>
    /// Called when the endless UI screen should be shown
    /// </summary>
    public void SwitchToEndlessScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Endless, isOn));
    }
    
    /// <summary>
    /// Called when the versus UI screen should be shown
    /// </summary>
    public void SwitchToVersusScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Versus, isOn));
    }

    /// <summary>
    /// Called when the training UI screen should be shown
    /// </summary>
    public void SwitchToTrainingScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Training, isOn));
    }

    /// <summary>
    /// Called when the profile UI screen should be shown
    /// </summary>
    public void SwitchToProfileScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Profile,isOn));
    }
    /// <summary>
    /// Called when the shop UI screen should be shown
    /// </summary>
    public void SwitchToShopScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Shop, isOn));
    }

    /// <summary>
    /// Called when the tutorial UI screen should be shown
    /// </summary>
    public void SwitchToTutorialScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Tutorial, isOn));
    }

    /// <summary>
    /// Called when the settings UI screen should be shown
    /// </summary>
    public void SwitchToSettingsScreen(bool isOn)
    {
        StartCoroutine(CamMoveCoroutine(EMainMenuShownScreen.Settings, isOn));
    }

    public void lockAllBtns()
    {
        _btnLock = true;
    }

    /// <summary>
    /// Called when player clicks the play button to start the main game
    /// </summary>
    public void toLevelGen()
    {
        StartCoroutine(MoveToLevelGen());
    }

    IEnumerator MoveToTutorial()
    {
        // Scaled-time waits; they stall if timeScale is 0, which Start rules out.
        yield return new WaitForSeconds(1);
        SceneManager.LoadScene("Tutorial");
    }

    public void toTutorial()
    {
        StartCoroutine(MoveToTutorial());
    }

    IEnumerator MoveToLevelGen()
    {
        yield return new WaitForSeconds(4);
        SceneManager.LoadScene("LevelGen");
    }

    /// <summary>
    /// Coroutine that shows the cover screen, activates only the needed screen, waits a moment
    /// and then hides the cover screen again
    /// </summary>
    private IEnumerator CamMoveCoroutine(EMainMenuShownScreen newScreen, bool isOn)
    {
        // Once locked, no screen change runs at all, so a pending scene load cannot be
        // interrupted.
        if (_btnLock) yield break;

        EMainMenuShownScreen targetScreen;

        if (!isOn)
        {
            // Return from settings to preSettings or MainMenu
            targetScreen = (preSettingsState != EMainMenuShownScreen.None)
                ? preSettingsState
                : EMainMenuShownScreen.MainMenu;

            preSettingsState = EMainMenuShownScreen.None;
        }
        else
        {
            if (newScreen == EMainMenuShownScreen.Settings)
            {
                // Remembers the screen opened from so closing settings goes back to it, or to
                // MainMenu if none was stored.
                preSettingsState = currentScreenState;
                targetScreen = EMainMenuShownScreen.Settings;
            }
            else
            {
                targetScreen = newScreen;
            }
        }
        // The cover hides the switch while exactly one screen is turned on.
        coverScreen.SetActive(true);
        for (int i = 0; i < screens.Length; i++)
        {
            // Every slot must be filled; a null entry throws and leaves the cover showing.
            screens[i].SetActive(i == (int)targetScreen);
        }
        yield return new WaitForSeconds(0.1f); // to simulate animation time
        // Updated after the wait, so a settings open during that gap records the previous screen.
        currentScreenState = targetScreen;
        coverScreen.SetActive(false);
    }
}
