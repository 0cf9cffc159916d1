/*
 * Shows and hides the pause menu in response to GameManager's pause event, unless dontShowOnPause
 * is set. Each toggle refreshes the scores, collectible count and stored username. Opening
 * activates the objects before playing the open animations. Closing plays the close animations
 * first and deactivates the objects after a 2 s realtime wait.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IngamePauseMenu : MonoBehaviour
{
    /// <summary>
    /// handles activity of ingame menu
    /// </summary>
    [SerializeField] private GameObject toggleObject;
    [SerializeField] private GameObject toggleBG;

    private GameManager gameManager;

    [SerializeField] private TextMeshProUGUI userName;

    [SerializeField] private TextMeshProUGUI textStats;


    [SerializeField] private bool updateText = true;

    [SerializeField] private bool dontShowOnPause;

    [SerializeField] private Animator foregroundAnim;
    [SerializeField] private Animator backgroundAnim;

    void Start()
    {
        gameManager = GameManager.instance;
        //subscribe to event for when the game is paused
        if (!dontShowOnPause)
        {
            gameManager.PauseEvent += ToggleMenu;
        }
    }

    public void ToggleMenu(bool openState)
    {
        UpdateStatusText();
        if (openState)
        {
            toggleObject.SetActive(true);
            toggleBG.SetActive(true);
            playAnimationOpenClose(true);
        }
        else
        {
            playAnimationOpenClose(false);
            // The realtime wait lets the close animations finish even while the game is paused
            // with a time scale of 0.
            StartCoroutine(DeactivateAfterAnim());
        }
    }

    IEnumerator DeactivateAfterAnim()
    { 
        yield return new WaitForSecondsRealtime(2f);
        toggleObject.SetActive(false);
        toggleBG.SetActive(false);
    }

    public void UpdateStatusText()
    {
        if (!updateText)
        {
            return;
        }
        // Element 0 and element 1 of getScores fill the first two lines, and the collectible count
        // fills the third.
        int score1 = gameManager.getScores()[0];
        int score2 = gameManager.getScores()[1];
        int collectbalesCount = gameManager.getCollectibleCountThisRun();


        string statusText = score1.ToString()+
            "\n"+score2.ToString()+
            "\n"+collectbalesCount.ToString();
        textStats.text = statusText;
        // Falls back to "Space Cadet" when no Username key is stored.
        userName.text = PlayerPrefs.GetString("Username", "Space Cadet");


    }
    public void CloseMenu()
    {
        gameManager.TogglePause();
    }

    public void playAnimationOpenClose(bool isOpen)
    {
        if (isOpen)
        {
            // Layer 0 with normalized time 0 restarts each clip from its start, even if that state
            // is already playing.
            foregroundAnim.Play("IngameMenuOpen", 0, 0f);
            backgroundAnim.Play("PauseMenuBGOpen", 0, 0f);
        }
        else
        {
            foregroundAnim.Play("IngameMenuClose", 0, 0f);
            backgroundAnim.Play("PauseMenuBGClose", 0, 0f);
        }
    }
    }
