/*
 * Loads the Main Menu scene through Play's helpers and drives its UI scripts by tab toggles,
 * clicks, pointer events and direct calls. It then advances the host clock with Host.Run or
 * Host.Frame and checks objects found by name. A tab is named after its screen plus "Tab" and a
 * panel after its screen plus "Screen", which lets Show and Shown work from one list. Most changes
 * need a short Host.Run before checking, because switches, camera moves and fills take time to
 * play out.
 */
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The main menu and the UI scripts in the example's Main Menu scene (M1 to M12).
/// </summary>
public class MenuTests : Play
{
    /// <summary>
    /// Order matters: MainMenu comes first, then the screens in the same order as the switch
    /// delegates in the first test, where switch i maps to Screens[i + 1].
    /// </summary>
    private static readonly string[] Screens = { "MainMenu", "Endless", "Versus", "Training", "Profile", "Shop", "Tutorial", "Settings" };

    /// <summary>
    /// Joins the names of every active panel, so a single name such as "Shop" proves exactly one
    /// screen is on, while two active panels would give "Shop,Settings".
    /// </summary>
    private static string Shown => string.Join(",", Screens.Where(s => Find<Transform>(s + "Screen").gameObject.activeSelf));
    private static bool Active(string name) => Find<Transform>(name).gameObject.activeSelf;
    private static NewMainMenuManager Menu => Find<NewMainMenuManager>("NewMainMenuManager");
    private static Camera Cam => Find<Camera>("Main Camera");

    /// <summary>
    /// Setting isOn raises the toggle's change event, which drives the screen switch. The 0.2 s run
    /// lets the switch's cover and transition finish before the caller inspects anything.
    /// </summary>
    private static void Show(string tab)
    {
        Find<Toggle>(tab + "Tab").isOn = true;
        Host.Run(0.2f);
    }

    [Fact]
    public void EachSwitchShowsExactlyItsScreenUnderTheCover()
    {
        // Time and audio are paused before loading to prove that loading the menu resumes both.
        Time.timeScale = 0f;
        AudioListener.pause = true;
        Load("Main Menu");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
        System.Action<bool>[] switches = { Menu.SwitchToEndlessScreen, Menu.SwitchToVersusScreen, Menu.SwitchToTrainingScreen,
            Menu.SwitchToProfileScreen, Menu.SwitchToShopScreen, Menu.SwitchToTutorialScreen, Menu.SwitchToSettingsScreen };
        for (int i = 0; i < switches.Length; i++)
        {
            // Each switch must raise the cover at once and show only its own screen. After 0.15 s
            // the cover must be gone again.
            switches[i](true);
            Assert.True(Active("Cover"));
            Assert.Equal(Screens[i + 1], Shown);
            Host.Run(0.15f);
            Assert.False(Active("Cover"));
        }

        // From Shop, turning Settings on and then off returns to Shop, the previous screen.
        // Turning Settings off once more, while Shop is showing, falls back to MainMenu.
        Menu.SwitchToShopScreen(true);
        Host.Run(0.15f);
        Menu.SwitchToSettingsScreen(true);
        Host.Run(0.15f);
        Menu.SwitchToSettingsScreen(false);
        Assert.Equal("Shop", Shown);
        Host.Run(0.15f);
        Menu.SwitchToSettingsScreen(false);
        Assert.Equal("MainMenu", Shown);
    }

    [Fact]
    public void MenuCameraReachesItsTargetAfterDelayAndDuration()
    {
        Load("Main Menu");
        Find<MenuCameraHelper>("MenuCameraHelper").SwitchCamToIngame();
        // The camera stays at x 0 for the first 0.45 s, lies between 10 and 30 at 1.95 s, and
        // rests exactly at (40, 0, -10) with size 8 by 2.55 s.
        Host.Run(0.45f);
        Assert.Equal(0f, Cam.transform.position.x);
        Host.Run(1.5f);
        Assert.InRange(Cam.transform.position.x, 10f, 30f);
        Host.Run(0.6f);
        Assert.Equal(new Vector3(40, 0, -10), Cam.transform.position);
        Assert.Equal(8f, Cam.orthographicSize);
    }

    [Fact]
    public void ANewCameraMoveCancelsTheRunningOne()
    {
        Load("Main Menu");
        MenuCameraHelper helper = Find<MenuCameraHelper>("MenuCameraHelper");
        helper.SwitchCamToIngame();
        Host.Run(0.2f);
        // Started 0.2 s into the in-game move, the settings move must replace it. Three seconds
        // later the camera is at the settings target and size, so the first move did not keep
        // running.
        helper.SwitchCamToSettings(true);
        Host.Run(3f);
        Assert.Equal(new Vector3(20, 0, -10), Cam.transform.position);
        Assert.Equal(4f, Cam.orthographicSize);
    }

    [Fact]
    public void TheSettingsCreditsAndSocialButtonsDoWhatTheyName()
    {
        Load("Main Menu");
        Click("SettingsButton");
        Host.Run(2.1f);
        Assert.Equal(new Vector3(20, 0, -10), Cam.transform.position);
        Show("Settings");
        Click("SettingsBackButton");
        Host.Run(2.1f);
        Assert.Equal(new Vector3(0, 0, -10), Cam.transform.position);

        // The Settings tab is switched off so the credits button is clicked from the main screen.
        Find<Toggle>("SettingsTab").isOn = false;
        Host.Run(0.2f);
        Click("CreditsButton");
        Assert.True(Find<Animator>("Credits").GetCurrentAnimatorStateInfo(0).IsName("Base Layer.ShowCredits"));
        // Opening settings and then leaving through the credits back button still returns the
        // camera to its home position.
        Click("SettingsButton");
        Click("CreditsBackButton");
        Host.Run(2.1f);
        Assert.Equal(new Vector3(0, 0, -10), Cam.transform.position);

        Click("WebsiteButton");
        Click("DiscordButton");
        Click("YouTubeButton");
        // Only log lines starting with OpenURL are compared, and they must appear in click order.
        Assert.Equal(new[] { "OpenURL: https://example.org/onebtn", "OpenURL: https://example.org/discord", "OpenURL: https://example.org/youtube" },
            Host.Logs.Where(l => l.StartsWith("OpenURL")));
    }

    [Fact]
    public void PlayMovesTheCameraAndLoadsTheRunFourSecondsLater()
    {
        Load("Main Menu");
        Click("PlayButton");
        // A tab change after Play is ignored: the main screen stays shown while the run loads.
        Show("Shop");
        Assert.Equal("MainMenu", Shown);
        // At 3.7 s the menu scene is still loaded with the camera zoomed to 8. By 3.9 s LevelGen
        // is loaded, so the load fires between those times.
        Host.Run(3.7f);
        Assert.Equal("Main Menu", Host.Scene);
        Assert.Equal(8f, Cam.orthographicSize);
        Host.Run(0.2f);
        Assert.Equal("LevelGen", Host.Scene);
    }

    [Fact]
    public void TutorialMovesTheCameraAndLoadsTheTutorialASecondLater()
    {
        Load("Main Menu");
        Click("TutorialButton");
        Show("Shop");
        Assert.Equal("MainMenu", Shown);
        // The tutorial load fires between 0.7 and 0.9 s, after the camera has moved left of x 0.
        Host.Run(0.7f);
        Assert.Equal("Main Menu", Host.Scene);
        Assert.True(Cam.transform.position.x < 0f);
        Host.Run(0.2f);
        Assert.Equal("Tutorial", Host.Scene);
    }

    [Fact]
    public void TheSlidersSetTheMixerInDecibelsAndTheQualityLevel()
    {
        Load("Main Menu");
        Show("Settings");
        // The mixer gets 20·log10 of the slider value: 0.5 gives about -6.0206 dB and 1 gives 0
        // dB. A value of 0 gives -80 dB rather than minus infinity. The graphics slider keeps the
        // whole part of its value, so 2.9 selects quality level 2, not 3.
        Find<Slider>("MasterSlider").value = 0.5f;
        Find<Slider>("MusicSlider").value = 1f;
        Find<Slider>("SFXSlider").value = 0.5f;
        Find<Slider>("SFXSlider").value = 0f;
        Find<Slider>("GraphicsSlider").value = 2.9f;
        Assert.Equal(-6.0206f, Mixer("MasterVol"), 3);
        Assert.Equal(0f, Mixer("MusicVol"), 3);
        Assert.Equal(-80f, Mixer("SFXVol"), 3);
        Assert.Equal(2, QualitySettings.GetQualityLevel());

        // The master volume survives loading another scene.
        Load("LevelGen");
        Assert.Equal(-6.0206f, Mixer("MasterVol"), 3);
    }

    [Fact]
    public void ASliderTicksAtMostOncePerIntervalAndNotOnItsFirstChange()
    {
        Load("Main Menu");
        Show("Settings");
        // The wait lets the settings screen finish opening before the slider is moved.
        Host.Run(0.5f);
        Slider slider = Find<Slider>("MusicSlider");
        AudioSource tick = Find<AudioSource>("MusicSlider");
        // With time stopped, the tick interval can only elapse on time that ignores timeScale, and
        // Host.Run still advances that time.
        Time.timeScale = 0f;
        slider.value = 0.5f;
        Assert.Equal(0, tick.playCount);
        // The first change, to 0.5, stayed silent. The change to 0.6 ticks, and the change to 0.7
        // straight after it does not.
        slider.value = 0.6f;
        slider.value = 0.7f;
        Assert.Equal(1, tick.playCount);
        Host.Run(0.3f);
        // The change at 0.3 s is still inside the interval. The change at 0.4 s ticks, so the
        // interval ends somewhere between 0.3 and 0.4 s.
        slider.value = 0.8f;
        Assert.Equal(1, tick.playCount);
        Host.Run(0.1f);
        slider.value = 0.9f;
        Assert.Equal(2, tick.playCount);
    }

    [Fact]
    public void TheTabsAreRadioToggles()
    {
        Host.Load("Main Menu");
        // Shop is turned on without raising its event. After one frame every tab, Shop included,
        // must read off.
        Find<Toggle>("ShopTab").SetIsOnWithoutNotify(true);
        Host.Frame();
        Toggle[] tabs = Screens.Skip(1).Select(s => Find<Toggle>(s + "Tab")).ToArray();
        Assert.All(tabs, t => Assert.False(t.isOn));

        // Turning Versus on turns Endless off. Turning the only active tab off leaves no tab on
        // and shows the main screen.
        Show("Endless");
        Show("Versus");
        Assert.False(tabs[0].isOn);
        Assert.Equal("Versus", Shown);
        tabs[1].isOn = false;
        Host.Run(0.2f);
        Assert.All(tabs, t => Assert.False(t.isOn));
        Assert.Equal("MainMenu", Shown);
    }

    [Fact]
    public void SkinButtonsShowTheirSkinsAndAClickSelectsForTheNextLoad()
    {
        Load("Main Menu");
        Show("Shop");
        // Skin1 shows the "Ember" sprite and name. Before any click, only skin 0 has its border
        // shown.
        Assert.Equal("Ember", Find<Image>("Skin1").sprite.name);
        Assert.Equal("Ember", Find<TextMeshProUGUI>("Skin1Name").text);
        Assert.Equal(new[] { true, false, false }, new[] { 0, 1, 2 }.Select(i => Active("Skin" + i + "Border")));
        Click("Skin1");
        Assert.Equal(new[] { false, true, false }, new[] { 0, 1, 2 }.Select(i => Active("Skin" + i + "Border")));

        // After reloading the scene the border is still on Skin1, so the click saved the choice.
        Load("Main Menu");
        Show("Shop");
        Assert.Equal(new[] { false, true, false }, new[] { 0, 1, 2 }.Select(i => Active("Skin" + i + "Border")));
    }

    [Fact]
    public void TheUsernameIsShownAndEachEditSaved()
    {
        Load("Main Menu");
        Show("Profile");
        TMP_InputField field = Find<TMP_InputField>("UsernameField");
        // "Space Cadet" is shown when no username is saved.
        Assert.Equal("Space Cadet", field.text);
        // Each edit is written to "Username" at once, without any submit step.
        field.text = "Ace";
        Assert.Equal("Ace", PlayerPrefs.GetString("Username"));
    }

    [Fact]
    public void ASignedInPortalNameIsShownAndCannotBeEdited()
    {
        PlayerPrefs.SetString("Username", "Ace");
        // With a signed-in NGIO user, the field shows that user's name and is locked. The saved
        // Username is left unchanged by this.
        NGIO.user = new NGIO.User { name = "Portal Pilot" };
        Load("Main Menu");
        Show("Profile");
        TMP_InputField field = Find<TMP_InputField>("UsernameField");
        Assert.Equal("Portal Pilot", field.text);
        Assert.False(field.interactable);
        Assert.Equal("Ace", PlayerPrefs.GetString("Username"));
    }

    [Fact]
    public void TheStatsShowTheSavedValues()
    {
        PlayerPrefs.SetInt("Score", 123);
        PlayerPrefs.SetInt("Collectibles", 4);
        PlayerPrefs.SetInt("Runs", 5);
        PlayerPrefs.SetString("Username", "Ace");
        Load("Main Menu");
        Show("Profile");
        // The saved values are listed one per line, in the order Score, Collectibles, Runs.
        Assert.Equal("123\n4\n5", Find<TextMeshProUGUI>("StatsValues").text);
        Assert.Equal("Ace", Find<TextMeshProUGUI>("StatsName").text);
    }

    [Fact]
    public void TheSceneButtonLoadsByNameAndAMissingSceneChangesNothing()
    {
        Load("Main Menu");
        // The host is expected to have no scene by this name, so after a frame the menu scene is
        // still loaded.
        Find<UI_SceneSwitch>("SceneSwitch").LoadZipZap();
        Host.Frame();
        Assert.Equal("Main Menu", Host.Scene);
        Show("Tutorial");
        // The tutorial button loads its scene during the click itself, with no frame run in
        // between.
        Click("StartTutorialButton");
        Assert.Equal("Tutorial", Host.Scene);
    }

    [Fact]
    public void TheAccentFillRisesWhileHoveredSelectedOrLatched()
    {
        Load("Main Menu");
        // Time is stopped, so the fill must animate on time that ignores timeScale. About half the
        // fill is reached at 1/16 s, and all of it by about 0.16 s.
        Time.timeScale = 0f;
        GameObject play = GameObject.Find("PlayButton");
        Material fill = play.GetComponent<Image>().material;
        var data = new PointerEventData(EventSystem.current);
        // Entering the button with the pointer raises the fill.
        ExecuteEvents.ExecuteHierarchy(play, data, ExecuteEvents.pointerEnterHandler);
        Host.Run(1f / 16f);
        Assert.InRange(fill.GetFloat("_Fill"), 0.4f, 0.6f);
        Host.Run(0.1f);
        Assert.Equal(1f, fill.GetFloat("_Fill"));
        // Selecting keeps the fill at 1 after the pointer leaves. A latch keeps it at 1 after
        // deselecting. Only when nothing holds it does the fill fall back to 0 within 0.2 s.
        ExecuteEvents.Execute(play, data, ExecuteEvents.selectHandler);
        ExecuteEvents.ExecuteHierarchy(play, data, ExecuteEvents.pointerExitHandler);
        Host.Run(0.2f);
        Assert.Equal(1f, fill.GetFloat("_Fill"));
        ExecuteEvents.Execute(play, data, ExecuteEvents.deselectHandler);
        play.GetComponent<UIAccentFill>().SetLatched(true);
        Host.Run(0.2f);
        Assert.Equal(1f, fill.GetFloat("_Fill"));
        play.GetComponent<UIAccentFill>().SetLatched(false);
        Host.Run(0.2f);
        Assert.Equal(0f, fill.GetFloat("_Fill"));

        // When added at runtime to the Banner, the component is expected to come out disabled.
        Assert.False(Find<Image>("Banner").gameObject.AddComponent<UIAccentFill>().enabled);
    }

    [Fact]
    public void TheOutlinePulsesWhileItsHitboxIsHovered()
    {
        Load("Main Menu");
        GameObject hitbox = GameObject.Find("PlayHitbox");
        Image border = Find<Image>("PlayBorder");
        var data = new PointerEventData(EventSystem.current);
        // Entering the hitbox plays the Play button's sound exactly once, pulses the border's
        // alpha and raises the button's fill. Leaving the hitbox clears the alpha and drops the
        // fill within 0.2 s.
        ExecuteEvents.ExecuteHierarchy(hitbox, data, ExecuteEvents.pointerEnterHandler);
        Assert.Equal(1, Find<AudioSource>("PlayButton").playCount);
        Host.Run(0.2f);
        float low = 1f, high = 0f;
        // The 150 frames must span at least one full pulse for low and high to reach the pulse's
        // two ends, near 0.5 and near 1.
        for (int f = 0; f < 150; f++)
        {
            Host.Frame();
            low = Mathf.Min(low, border.color.a);
            high = Mathf.Max(high, border.color.a);
        }
        Assert.InRange(low, 0.5f, 0.55f);
        Assert.InRange(high, 0.95f, 1f);
        Assert.True(Find<Image>("PlayButton").material.GetFloat("_Fill") > 0.9f);

        ExecuteEvents.ExecuteHierarchy(hitbox, data, ExecuteEvents.pointerExitHandler);
        Host.Run(0.2f);
        Assert.Equal(0f, border.color.a);
        Assert.True(Find<Image>("PlayButton").material.GetFloat("_Fill") < 0.1f);
    }

    [Fact]
    public void TheLayoutHelpersAndFadesWork()
    {
        Load("Main Menu");
        RectTransform banner = Find<RectTransform>("Banner");
        Host.Run(0.5f);
        // At 1920x1080 the banner is 445 wide. Its height is 445 / 1.7778 + 10, about 260.31.
        Assert.Equal(445f, banner.rect.width);
        Assert.Equal(445f / (1920f / 1080f) + 10f, banner.rect.height, 3);
        // The editor marker's sprite is hidden during play.
        Assert.False(Find<SpriteRenderer>("EditorMarker").enabled);

        Transform ship = Find<Transform>("MenuShip");
        LineRenderer line = Find<LineRenderer>("MenuShip");
        // After the ship is raised by 2, the first line point lies between -1.9 and 0 and the next
        // point sits lower. Ten seconds later the point at index 39 has settled at 0.
        ship.position += new Vector3(0, 2, 0);
        Host.Frame();
        Assert.InRange(line.GetPosition(0).y, -2f + 0.1f, 0f);
        Assert.True(line.GetPosition(1).y < line.GetPosition(0).y);
        Host.Run(10f);
        Assert.Equal(0f, line.GetPosition(39).y, 2);

        // With time stopped, the fade must also run on time that ignores timeScale.
        Time.timeScale = 0f;
        FadeToBlackScript fader = Find<FadeToBlackScript>("Fade");
        Image fade = Find<Image>("Fade");
        Assert.Equal(0f, fade.color.a);
        // Halfway through a 0.5 s fade-in the alpha is near 0.5. It is fully 1 by 0.55 s, and a
        // 0.5 s fade-out is back at 0 after 0.6 s.
        fader.FadeIn(0.5f);
        Host.Run(0.25f);
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        Host.Run(0.3f);
        Assert.Equal(1f, fade.color.a);
        fader.FadeOut(0.5f);
        Host.Run(0.6f);
        Assert.Equal(0f, fade.color.a);
    }

    [Fact]
    public void TheDropdownSampleWritesTheSelection()
    {
        Load("Main Menu");
        Show("Training");
        Click("DropdownButton");
        Assert.Equal("Error: Please make a selection", Find<TextMeshProUGUI>("DropdownText").text);
        // Dropdown value 2 and placeholder value 1 make the text "Selected values:\n2 - 1".
        Find<TMP_Dropdown>("Dropdown").value = 2;
        Find<TMP_Dropdown>("DropdownPlaceholder").value = 1;
        Click("DropdownButton");
        Assert.Equal("Selected values:\n2 - 1", Find<TextMeshProUGUI>("DropdownText").text);
    }

    [Fact]
    public void AClickPressesTheSimulatedTouchscreenAndLogsTheUiUnderIt()
    {
        Load("Main Menu");
        // The pointer is placed 150 pixels off the screen centre on the y axis.
        Host.MoveMouse(960, 540 + 150);
        Host.PressMouse();
        Host.Frame();
        Assert.True(Touchscreen.current.primaryTouch.press.wasPressedThisFrame);
        // Hits are logged topmost first. Each log line is cut at " |" so only the object name is
        // compared.
        Assert.Equal(new[] { "Hit: PlayHitbox", "Hit: PlayBorder", "Hit: PlayButton" },
            Host.Logs.Where(l => l.StartsWith("Hit: ")).Select(l => l.Substring(0, l.IndexOf(" |"))));
    }

    [Fact]
    public void PTakesAScreenshotWithoutTheUi()
    {
        Load("Main Menu");
        GameObject canvas = Find<Transform>("MenuCanvas").gameObject;
        // P hides the canvas for one frame and shows it again on the next.
        Host.Press(UnityEngine.InputSystem.Key.P);
        Host.Frame();
        Assert.False(canvas.activeSelf);
        Host.Frame();
        Assert.True(canvas.activeSelf);

        // Exactly one file matching screenshot_*.png is expected in the persistent data folder.
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "screenshot_*.png"));
    }

    [Fact]
    public void ThePathRunsFromItsFirstToItsLastPoint()
    {
        Load("Main Menu");
        PathSpawner path = Find<PathSpawner>("Path");
        // The path runs from (-2, -3, 0) to (2, -3, 0). Its tangent is unit length and points
        // mostly along +x at the midpoint.
        Assert.Equal(new Vector3(-2, -3, 0), path.GetPoint(0f));
        Assert.Equal(new Vector3(2, -3, 0), path.GetPoint(1f));
        Vector3 tangent = path.GetTangent(0.5f);
        Assert.Equal(1f, tangent.magnitude, 3);
        Assert.True(tangent.x > 0.9f);
    }
}
