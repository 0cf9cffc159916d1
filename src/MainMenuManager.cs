using UnityEngine;

/// <summary>
/// Receives every main menu button by its type and does what that button names.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    public enum MainMenuButtons
    {
        Play,
        Tutorial,
        Settings,
        Credits
    }

    public enum CreditsButtons
    {
        Back
    }

    public enum SettingsButtons
    {
        Back
    }

    public enum SocialButtons
    {
        Website,
        Discord,
        YouTube
    }

    public static MainMenuManager _;

    [SerializeField] private MenuCameraHelper menuCameraHelper;
    [SerializeField] private NewMainMenuManager newMainMenuManager;
    [SerializeField] private AnimationManager animationManager;

    /// <summary>
    /// One link per SocialButtons value, in the enum's order.
    /// </summary>
    [SerializeField] private string[] socialLinks;

    private void Awake()
    {
        _ = this;
    }

    public void MainMenuButtonClicked(MainMenuButtons button)
    {
        switch (button)
        {
            case MainMenuButtons.Play:
                newMainMenuManager.lockAllBtns();
                menuCameraHelper.SwitchCamToIngame();
                newMainMenuManager.toLevelGen();
                break;
            case MainMenuButtons.Tutorial:
                newMainMenuManager.lockAllBtns();
                menuCameraHelper.SwitchCamToTutorial();
                newMainMenuManager.toTutorial();
                break;
            case MainMenuButtons.Settings:
                menuCameraHelper.SwitchCamToSettings(true);
                break;
            case MainMenuButtons.Credits:
                animationManager.Play();
                break;
        }
    }

    /// <summary>
    /// Back, the only credits button, returns the camera to the main screen.
    /// </summary>
    public void CreditsButtonClicked(CreditsButtons button)
    {
        menuCameraHelper.SwitchCamToMain();
    }

    /// <summary>
    /// Back, the only settings button, returns the camera to the main screen.
    /// </summary>
    public void SettingsButtonClicked(SettingsButtons button)
    {
        menuCameraHelper.SwitchCamToMain();
    }

    public void SocialButtonClicked(SocialButtons button)
    {
        Application.OpenURL(socialLinks[(int)button]);
    }
}
