// The host's part of the Unity player: builds "Main Menu", "LevelGen" and "Tutorial" in code from
// the game's components, filling their serialized fields as Unity's scene loading would. Art and
// sound are blank placeholders (white sprites, silent clips).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds each scene from code, one static method per scene, wiring every component's serialized
/// fields through Add so they hold their values before the host starts the scene's objects.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer indices. Box writes them to GameObject.layer, and Player and VFXManager turn them into
    /// masks with 1 &lt;&lt; n. For example, GroundLayer 6 becomes the mask 64.
    /// </summary>
    public const int GroundLayer = 6, JumpPadLayer = 7, DangerLayer = 8;
    /// <summary>
    /// Every tile template runs from local x 0 to x 20 and puts its exit socket at 20. The start
    /// section's end socket also sits at 20, so consecutive pieces meet end to end.
    /// </summary>
    public const float TileLength = 20f;

    /// <summary>The project's one mixer asset, shared by the settings and the level music.</summary>
    private static AudioMixer mixer;

    /// <summary>
    /// Must run before any of the three scenes is built. The mixer is created first because Music
    /// and SettingsManager both read this field. Calling Register again replaces the mixer for
    /// scenes built afterwards.
    /// </summary>
    public static void Register()
    {
        mixer = new AudioMixer();
        Host.Register("Main Menu", MainMenu);
        // Both course scenes share Run; only the tutorial flag differs.
        Host.Register("LevelGen", () => Run(false));
        Host.Register("Tutorial", () => Run(true));
    }

    // ---- shared builders ----

    internal static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        // worldPositionStays is false, so the x and y given below are local to the parent. With a
        // null parent they are world coordinates.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>Adds a component and fills its serialized fields, given as name, value pairs.</summary>
    internal static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        // Fields must come in name, value pairs with a string name first. An odd count reads past
        // the end and throws. Pairs are applied in order, so a later pair for the same field
        // overwrites an earlier one.
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    public static Sprite WhiteSprite(string name)
    {
        // A 4 by 4 texture has 16 pixels, hence the 16 white colours.
        var tex = new Texture2D(4, 4);
        tex.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
        // 4 pixels per unit makes the sprite exactly 1 by 1 unit with a centred pivot. Box relies
        // on this: its localScale of w by h then gives a w by h box.
        Sprite s = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f);
        s.name = name;
        return s;
    }

    internal static AudioSource Sound(GameObject go, float seconds = 0.5f, bool loop = false)
    {
        var source = go.AddComponent<AudioSource>();
        // Mono at 44100 Hz, so the sample count is 44100 times the seconds. The default 0.5 s
        // gives 22050 samples.
        source.clip = AudioClip.Create(go.name, (int)(44100 * seconds), 1, 44100, false);
        source.loop = loop;
        return source;
    }

    /// <summary>A white box of w by h centred at (x, y), solid or a trigger.</summary>
    internal static GameObject Box(string name, Transform parent, float x, float y, float w, float h, int layer = 0, bool trigger = false, bool collider = true)
    {
        GameObject go = Obj(name, parent, x, y);
        // The layer is set before the collider is added, so physics sees the box on its layer from
        // the start.
        go.layer = layer;
        go.transform.localScale = new Vector3(w, h, 1);
        go.AddComponent<SpriteRenderer>().sprite = WhiteSprite(name);
        // With collider false the box is only drawn; the danger markers in the Spike tile use
        // this.
        if (collider) go.AddComponent<BoxCollider2D>().isTrigger = trigger;
        return go;
    }

    internal static Canvas Canvas(string name)
    {
        // Passing RectTransform to the constructor gives the canvas a RectTransform instead of a
        // plain Transform.
        var go = new GameObject(name, typeof(RectTransform));
        return go.AddComponent<Canvas>();
    }

    private static RectTransform Ui(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        // Parenting without keeping the world position makes anchoredPosition below relative to
        // the parent.
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        // Activation comes last, so an element created with active false, such as a menu panel,
        // starts hidden.
        go.SetActive(active);
        return rt;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, float x, float y, string text = "")
    {
        // Every label is a 300 by 40 box.
        var t = Ui(name, parent, x, y, 300, 40).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        // Labels ignore raycasts so they never block clicks meant for buttons underneath.
        t.raycastTarget = false;
        return t;
    }

    internal static Image Image(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        var image = Ui(name, parent, x, y, w, h, active).gameObject.AddComponent<Image>();
        image.sprite = WhiteSprite(name);
        return image;
    }

    private static Button Button(string name, Transform parent, float x, float y, UnityAction onClick)
    {
        // The button's clickable area is its 200 by 50 Image.
        var button = Image(name, parent, x, y, 200, 50).gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    internal static Camera MainCamera(Vector3 position)
    {
        GameObject go = Obj("Main Camera");
        // The MainCamera tag lets Camera.main find this camera.
        go.tag = "MainCamera";
        go.transform.position = position;
        // Each scene calls MainCamera exactly once, which also gives it its single EventSystem for
        // UI input.
        new GameObject("EventSystem", typeof(EventSystem));
        return go.AddComponent<Camera>();
    }

    private static FadeToBlackScript Fade(Canvas canvas)
    {
        // A black full-screen image of 1920 by 1080.
        Image image = Image("Fade", canvas.transform, 0, 0, 1920, 1080);
        image.color = Color.black;
        // The overlay ignores raycasts, so clicks pass through it to the UI below even while it is
        // shown.
        image.raycastTarget = false;
        return Add<FadeToBlackScript>(image.gameObject, "fadeImage", image, "autoFadeIn", true);
    }

    /// <summary>A menu of IngamePauseMenu's shape: an animated panel and background, hidden; its
    /// button closes it, or goes to the Main Menu when toMainMenu is given.</summary>
    private static IngamePauseMenu Menu(string name, Canvas canvas, bool dontShowOnPause, string title, UnityAction toMainMenu = null)
    {
        // The panel and background both start inactive; IngamePauseMenu toggles them through
        // toggleObject and toggleBG.
        RectTransform panel = Ui(name + "Panel", canvas.transform, 0, 0, 800, 600, false);
        RectTransform background = Ui(name + "BG", canvas.transform, 0, 0, 1920, 1080, false);
        Text(name + "Title", panel, 0, 250, title);
        // updateText is always the opposite of dontShowOnPause. The pause menu (false) refreshes
        // its text, and the tutorial's finish menu (true) does not.
        IngamePauseMenu menu = Add<IngamePauseMenu>(Obj(name, canvas.transform),
            "toggleObject", panel.gameObject, "toggleBG", background.gameObject,
            "userName", Text(name + "Name", panel, 0, 150), "textStats", Text(name + "Stats", panel, 0, 50),
            "updateText", !dontShowOnPause, "dontShowOnPause", dontShowOnPause,
            "foregroundAnim", panel.gameObject.AddComponent<Animator>(), "backgroundAnim", background.gameObject.AddComponent<Animator>());
        // A menu gets exactly one button at y -200: close by default, or the given action for the
        // finish menu.
        if (toMainMenu == null) Button(name + "CloseButton", panel, 0, -200, menu.CloseMenu);
        else Button(name + "MainMenuButton", panel, 0, -200, toMainMenu);
        return menu;
    }

    // ---- the run: "LevelGen" and "Tutorial" ----

    private static void Run(bool tutorial)
    {
        // The camera sits 10 units in front of the z = 0 plane and 2 units up.
        Camera cam = MainCamera(new Vector3(0, 2, -10));
        CamFollowScript follow = cam.gameObject.AddComponent<CamFollowScript>();
        PlayerMovement player = Player(tutorial);
        // The camera follows the player built just above, keeping it 4 units left of centre
        // through xOffset.
        follow.followTarget = player.gameObject;
        follow.followX = follow.followY = true;
        follow.xOffset = 4;

        Canvas canvas = Canvas("Canvas");
        FadeToBlackScript fader = Fade(canvas);
        // In the tutorial, respawn points are created at x 0, 30 and 50, at y 0.5, named Respawn0,
        // Respawn30 and Respawn50. The level run gets an empty array.
        GameObject[] respawns = tutorial ? new[] { 0f, 30f, 50f }.Select(x => Obj("Respawn" + x, null, x, 0.5f)).ToArray() : new GameObject[0];
        // GameManager receives the same player and follow script the camera uses.
        Add<GameManager>(Obj("GameManager"), "player", player, "cam", follow, "isTutorial", tutorial, "respawnPoints", respawns);
        Music();
        Menu("PauseMenu", canvas, false, "Paused");
        // Both scenes share the pause menu; the rest of the content depends on the flag.
        if (tutorial) TutorialCourse(canvas);
        else LevelCourse(canvas, cam, player, fader);
    }

    internal static PlayerMovement Player(bool tutorial)
    {
        // The start y of 0.5 puts the 1-unit capsule exactly on the floor. Floor boxes are centred
        // at -0.5 with height 1, so their top is y 0, and the capsule spans 0 to 1.
        GameObject go = Obj("Player", null, -5, 0.5f);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CapsuleCollider2D>().size = new Vector2(0.5f, 1f);
        go.AddComponent<TrailRenderer>();
        var sprite = go.AddComponent<SpriteRenderer>();
        sprite.sprite = WhiteSprite("Ship");
        // The death burst waits for a death: Play On Awake is off.
        ParticleSystem deathParticles = Obj("DeathParticles", go.transform).AddComponent<ParticleSystem>();
        deathParticles.main.playOnAwake = false;
        PlayerMovement player = Add<PlayerMovement>(go, "playerSprite", sprite, "deathExplosionSFX", Sound(go),
            "deathParticles", deathParticles);
        player.isTutorial = tutorial;
        // Layer indices become bit masks: 1 << 6 = 64 and 1 << 7 = 128.
        player.groundLayer = 1 << GroundLayer;
        player.jumppadLayer = 1 << JumpPadLayer;
        return player;
    }

    internal static void Music()
    {
        GameObject go = Obj("Music");
        // Only the 4 s intro loop starts playing here. The 2 s transition and the 8 s main loop
        // are handed to AudioDynamicLevel unplayed.
        AudioSource intro = Sound(Obj("IntroLoop", go.transform), 4f, true);
        intro.Play();
        Add<AudioDynamicLevel>(go, "introLoop", intro, "transition", Sound(Obj("Transition", go.transform), 2f),
            "mainLoop", Sound(Obj("MainLoop", go.transform), 8f, true), "musicMixer", mixer, "targetHighpass", 10f);
    }

    internal static void Floor(Transform parent, float from, float to)
    {
        // The box is centred between from and to and is as wide as the span. Floor(start, -20, 20)
        // gives a box centred at 0, 40 wide, with its top at y 0.
        Box("Floor", parent, (from + to) / 2, -0.5f, to - from, 1, GroundLayer);
        // The ceiling spans y 7 to 8, leaving a 7-unit corridor above the floor.
        Box("Ceiling", parent, (from + to) / 2, 7.5f, to - from, 1, GroundLayer);
    }

    internal static void Pickup(Transform parent, float x, float y)
    {
        // A 0.5 by 0.5 trigger on the default layer, with its own pickup sound.
        GameObject go = Box("Pickup", parent, x, y, 0.5f, 0.5f, 0, true);
        Add<CollectibleScript>(go, "pickupSFX", Sound(go));
    }

    internal static void Spike(Transform parent, float x)
    {
        // The 0.6-unit square is centred at y 0.3, so it rests on the floor from y 0 to 0.6. The
        // Obstacle tag marks it as an obstacle.
        GameObject go = Box("Spike", parent, x, 0.3f, 0.6f, 0.6f, 0, true);
        go.tag = "Obstacle";
        go.AddComponent<ObstacleScript>();
    }

    /// <summary>A timed pad on the floor that throws the ship up and ahead; fields given override its own.</summary>
    internal static GameObject Pad(Transform parent, float x, params object[] fields)
    {
        GameObject go = Box("JumpPad", parent, x, 0.15f, 1f, 0.3f, JumpPadLayer, true);
        // The pad is tilted -30 degrees around z.
        go.transform.localRotation = Quaternion.Euler(0, 0, -30);
        // The defaults of 12 and 0.4 come first and the caller's pairs after, so Add's in-order
        // assignment lets caller values win. For example, "playerLoseControlTimer", 1f yields 1
        // rather than 0.4.
        Add<JumpPad>(go, new object[] { "boostStrength", 12f, "playerLoseControlTimer", 0.4f }.Concat(fields).ToArray());
        return go;
    }

    internal static void Gate(Transform parent, float x, EPlayerMovementState mode)
    {
        // A 7-high box centred at 3.5 spans floor to ceiling (0 to 7), so the ship cannot pass it
        // without entering the trigger.
        GameObject go = Box("Gate" + mode, parent, x, 3.5f, 0.5f, 7f, 0, true);
        go.AddComponent<SwitchGate>().switchIntoState = mode;
    }

    private static void LevelCourse(Canvas canvas, Camera cam, PlayerMovement player, FadeToBlackScript fader)
    {
        // The score and pickup counters sit in the top-left and top-right of the canvas.
        TextMeshProUGUI score = Text("Score", canvas.transform, -800, 480);
        TextMeshProUGUI pickups = Text("Pickups", canvas.transform, 800, 480);
        Add<IngameScoreScript>(canvas.gameObject, "scoreText", score, "collectiblesText", pickups);

        // The death panel and its background start hidden, like the menus built by Menu.
        RectTransform deathPanel = Ui("DeathPanel", canvas.transform, 0, 0, 800, 600, false);
        DeathScreen death = Add<DeathScreen>(Obj("DeathScreen", canvas.transform), "toggleObject", deathPanel.gameObject,
            "toggleBG", Ui("DeathBG", canvas.transform, 0, 0, 1920, 1080, false).gameObject,
            "scoreText", Text("DeathScore", deathPanel, 0, 200), "textStats", Text("DeathStats", deathPanel, 0, 50), "fader", fader);
        // The panel's only button calls DeathScreen.returnToMenu.
        Button("MenuButton", deathPanel, 0, -200, death.returnToMenu);

        Transform start = Obj("Start").transform;
        // The start section's floor and ceiling cover -20 to 20, so the ship, starting at x -5,
        // has ground behind and ahead of it.
        Floor(start, -20, TileLength);
        var firstSocket = Obj("StartSocket", start, 0, 0).AddComponent<LevelGenSocket>();
        var endSocket = Obj("StartEndSocket", start, TileLength, 0).AddComponent<LevelGenSocket>();
        // The start socket's list holds just the socket at x 20, where the first generated tile
        // attaches.
        firstSocket.prefabSockets = new List<LevelGenSocket> { endSocket };

        GameObject templates = Obj("TileTemplates");
        // The template root is inactive, so every tile below it is inactive in the hierarchy.
        // Templates stay out of play and are only copied by the generator.
        templates.SetActive(false);
        Transform t = templates.transform;
        var tiles = new List<LevelGenTile>
        {
            Tile(t, "Pickups", 1, EPlayerMovementState.JumpDash, tile => { Pickup(tile, 6, 0.5f); Pickup(tile, 10, 0.5f); Pickup(tile, 14, 0.5f); }),
            Tile(t, "Spike", 1, EPlayerMovementState.JumpDash, tile =>
            {
                Spike(tile, 12);
                // A 1-unit block centred at y 6.5 fills 6 to 7, just under the ceiling. It marks
                // danger by layer only and has no collider.
                Box("DangerBlock", tile, 6, 6.5f, 1, 1, DangerLayer, collider: false);
                // The same size of block, on the default layer, marks danger through a
                // DangerObject component instead.
                Box("DangerObject", tile, 16, 6.5f, 1, 1, collider: false).AddComponent<DangerObject>();
            }),
            Tile(t, "Pad", 1, EPlayerMovementState.JumpDash, tile => { Pad(tile, 8); Pickup(tile, 14, 4); }),
            Tile(t, "InputPad", 1, EPlayerMovementState.JumpDash, tile => Pad(tile, 10, "needsInputToTrigger", true).transform.localScale = new Vector3(3f, 0.3f, 1)),
            Tile(t, "PadChain", 1, EPlayerMovementState.ZipZap, tile =>
            {
                // The first pad holds control for 1 s instead of the default 0.4 s.
                Pad(tile, 4, "playerLoseControlTimer", 1f);
                GameObject aimed = Box("AimedPad", tile, 7, 1.7f, 1f, 1f, JumpPadLayer, true);
                // The aimed pad's direction of (10, 0) points straight ahead along x.
                aimed.AddComponent<Vector2WidgetComponent>().DirectionVector = new Vector2(10, 0);
                // The aimed pad overrides the jump angle and ends the pad's timer early, switching
                // the player into ZipZap when it does.
                Add<JumpPad>(aimed, "boostStrength", 12f, "overrideJumpAngle", true, "endScriptTimerEarly", true,
                    "overrideEndEarlyState", true, "changePlayerStateOnEarlyEnd", EPlayerMovementState.ZipZap);
            }),
            Tile(t, "Wall", 1, EPlayerMovementState.JumpDash, tile => Box("Block", tile, 12, 0.5f, 2, 1, GroundLayer)),
            Tile(t, "GravityGate", 1, EPlayerMovementState.Gravity, tile => Gate(tile, 10, EPlayerMovementState.Gravity)),
            Tile(t, "ZipZapGate", 2, EPlayerMovementState.ZipZap, tile => Gate(tile, 10, EPlayerMovementState.ZipZap)),
            Tile(t, "CameraZone", 3, EPlayerMovementState.JumpDash, tile =>
            {
                // A trigger spanning floor to ceiling at x 4 sets the camera to follow x only,
                // with offsets 6 and 3.5 and size 7.
                Add<CamChangeScript>(Box("CameraZone", tile, 4, 3.5f, 0.5f, 7, 0, true), "overrideTargetResetToPlayer", true,
                    "followX", true, "followY", false, "newXOffset", 6f, "newYOffset", 3.5f, "newCamSize", 7f);
                Spike(tile, 14);
            }),
        };
        // The generator receives all nine templates (difficulties 1 to 3) and starts from the
        // start section's first socket.
        Add<LevelGenManager>(Obj("LevelGenManager"), "tilePrefabs", tiles).DebugStartPrefab = firstSocket;

        GameObject post = Obj("PostProcess");
        var profile = new VolumeProfile();
        // The profile holds two overrides, Bloom and ChromaticAberration; the Volume below applies
        // it.
        profile.Add<Bloom>();
        profile.Add<ChromaticAberration>();
        post.AddComponent<Volume>().profile = profile;
        GameObject vfx = Obj("VFX");
        // The clack clip of 4410 samples at 44100 Hz lasts 0.1 s. The danger mask is 1 << 8 = 256.
        Add<VFXManager>(vfx, "postVolume", post.GetComponent<Volume>(), "collectibleCounter", (RectTransform)pickups.transform,
            "collectAudioSource", Sound(vfx), "collectClackSfx", AudioClip.Create("Clack", 4410, 1, 44100, false),
            "dangerLayers", (LayerMask)(1 << DangerLayer), "playerSpriteJumpDash", WhiteSprite("JumpDashShip"),
            "playerSpriteGravity", WhiteSprite("GravityShip"), "playerSpriteZipZap", WhiteSprite("ZipZapShip"),
            "trailMatJumpDash", TrailMaterial("JumpDash"), "trailMatGravity", TrailMaterial("Gravity"), "trailMatZipZap", TrailMaterial("ZipZap"));
        // The background layers keep the script's layout, each given a blank sprite.
        foreach (VFXManager.BackgroundLayer layer in Host.Get<VFXManager.BackgroundLayer[]>(vfx.GetComponent<VFXManager>(), "layers"))
            layer.sprites = new[] { WhiteSprite(layer.name) };
    }

    private static Material TrailMaterial(string mode)
    {
        // The shader is looked up by name. Each mode gets its own material so the three trails can
        // differ.
        var material = new Material(Shader.Find("OneBtn/Trail"));
        material.name = "Trail" + mode;
        return material;
    }

    /// <summary>A tile template: sockets before the connector, floor, ceiling, then its content.</summary>
    private static LevelGenTile Tile(Transform templates, string name, int difficulty, EPlayerMovementState exit, Action<Transform> content)
    {
        Transform tile = Obj(name, templates).transform;
        // The exit socket sits at the tile's far end, x 20, where the next tile attaches.
        var socket = Obj("Socket", tile, TileLength, 0).AddComponent<LevelGenSocket>();
        // The connector lists only that socket.
        Add<LevelGenSpawnConnector>(Obj("Connector", tile), "levelObjSockets", new List<LevelGenSocket> { socket });
        Floor(tile, 0, TileLength);
        // The content runs last. Its positions are local to the tile, so x ranges over 0 to 20.
        content(tile);
        // The tile's GameObject becomes the prefab. exitPlayerState records the movement mode the
        // tile leaves the player in.
        return new LevelGenTile { prefab = tile.gameObject, difficulty = difficulty, exitPlayerState = exit };
    }

    private static void TutorialCourse(Canvas canvas)
    {
        Transform course = Obj("Course").transform;
        // Floors from -10 to 20, 22 to 40 and 43 to 200, with two gaps.
        Box("Floor", course, 5, -0.5f, 30, 1, GroundLayer);
        Box("Floor", course, 31, -0.5f, 18, 1, GroundLayer);
        Box("Floor", course, 121.5f, -0.5f, 157, 1, GroundLayer);
        // The ceiling is centred at 95 and 210 wide, so it spans -10 to 200 over all three floors.
        Box("Ceiling", course, 95, 7.5f, 210, 1, GroundLayer);
        // A trigger at x 18.6, just before the first gap at 20 to 22, spanning floor to ceiling.
        Box("ScriptedJump", course, 18.6f, 3.5f, 0.2f, 7, 0, true, true).AddComponent<ScriptedInputTrigger>();
        // The zone is centred at 41.5, 3 wide and spanning y -4 to -1.5. It fills the gap from 40
        // to 43 below floor level, so a fall there returns the ship to the reset point at x 30.
        Add<TutorialResetScript>(Box("ResetZone", course, 41.5f, -2.75f, 3, 2.5f, 0, true), "RespawnPoint", Obj("ResetPoint", course, 30, 0.5f));
        // After the gaps, the course runs a spike at 60, a pad at 70 and a gravity gate at 80.
        Spike(course, 60);
        Pad(course, 70);
        Gate(course, 80, EPlayerMovementState.Gravity);
        UI_SceneSwitch sceneSwitch = Obj("SceneSwitch", canvas.transform).AddComponent<UI_SceneSwitch>();
        // The finish menu's button loads the Main Menu through the scene switch, instead of
        // closing.
        IngamePauseMenu finish = Menu("FinishMenu", canvas, true, "Tutorial complete", () => sceneSwitch.BtnLoadScene("Main Menu"));
        // The end trigger at x 95 spans floor to ceiling and opens the finish menu.
        Add<OnTutorialEnd>(Box("TutorialEnd", course, 95, 3.5f, 0.5f, 7, 0, true), "finishMenu", finish);
    }

    // ---- "Main Menu" ----

    private static readonly string[] ScreenNames = { "MainMenu", "Endless", "Versus", "Training", "Profile", "Shop", "Tutorial", "Settings" };

    private static void MainMenu()
    {
        // The menu camera looks at the origin from 10 units back.
        Camera cam = MainCamera(new Vector3(0, 0, -10));
        // Each target is placed along x at y 0, with the camera size and delay its transition
        // uses.
        MenuCameraTarget Target(string name, float x, float delay, float size)
        {
            MenuCameraTarget target = Obj(name, null, x, 0).AddComponent<MenuCameraTarget>();
            target.delay = delay;
            target.camSize = size;
            return target;
        }
        // The targets lie 20 units apart: tutorial at -20, main at 0, settings at 20 and loading
        // at 40. Only loading and tutorial wait 0.5 s.
        MenuCameraHelper camHelper = Add<MenuCameraHelper>(Obj("MenuCameraHelper"), "Camera", cam,
            "camTargetMainScreen", Target("CamMain", 0, 0, 5), "camTargetSettings", Target("CamSettings", 20, 0, 4),
            "camTargetLoading", Target("CamLoading", 40, 0.5f, 8), "camTargetTutorial", Target("CamTutorial", -20, 0.5f, 6));

        Canvas canvas = Canvas("MenuCanvas");
        // There is one 1920 by 900 screen per name. Only index 0, the main screen, starts active.
        Transform[] screens = ScreenNames.Select((n, i) => (Transform)Ui(n + "Screen", canvas.transform, 0, 0, 1920, 900, i == 0)).ToArray();
        // Each title is the screen name without its suffix; for example, EndlessScreen gets the
        // title Endless.
        foreach (Transform s in screens) Text(s.name + "Title", s, 0, 400, s.name.Replace("Screen", ""));
        // The indices follow ScreenNames: 1 Endless, 2 Versus, 3 Training, 4 Profile, 5 Shop, 6
        // Tutorial, 7 Settings.
        NewMainMenuManager menu = Add<NewMainMenuManager>(Obj("NewMainMenuManager"), "mainMenuScreen", screens[0].gameObject,
            "endlessScreen", screens[1].gameObject, "versusScreen", screens[2].gameObject, "trainingScreen", screens[3].gameObject,
            "profileScreen", screens[4].gameObject, "shopScreen", screens[5].gameObject, "tutorialScreen", screens[6].gameObject,
            "settingsScreen", screens[7].gameObject, "coverScreen", Ui("Cover", canvas.transform, 0, 0, 1920, 1080, false).gameObject);

        // The tab bar: one radio toggle per screen but the first.
        var tabSwitches = new UnityAction<bool>[] { menu.SwitchToEndlessScreen, menu.SwitchToVersusScreen, menu.SwitchToTrainingScreen,
            menu.SwitchToProfileScreen, menu.SwitchToShopScreen, menu.SwitchToTutorialScreen, menu.SwitchToSettingsScreen };
        // Tab i belongs to ScreenNames[i + 1]. It is placed at x -600 + 200 * i, so the seven tabs
        // run from -600 to 600 at y 500.
        Toggle[] tabs = tabSwitches.Select((onChange, i) =>
        {
            Toggle toggle = Image(ScreenNames[i + 1] + "Tab", canvas.transform, -600 + 200 * i, 500, 180, 60).gameObject.AddComponent<Toggle>();
            toggle.onValueChanged.AddListener(onChange);
            return toggle;
        }).ToArray();
        // RadioButtonHelper gets all seven toggles to keep as one group.
        Add<RadioButtonHelper>(Obj("Tabs", canvas.transform), "Buttons", tabs);

        Animator credits = Ui("Credits", screens[0], 0, -300, 600, 100).gameObject.AddComponent<Animator>();
        // The credits animator sits on the main screen, and its AnimationManager is the one
        // MainMenuManager uses.
        AnimationManager animations = Add<AnimationManager>(credits.gameObject, "animator", credits);
        Add<MainMenuManager>(Obj("MainMenuManager"), "menuCameraHelper", camHelper, "newMainMenuManager", menu,
            "animationManager", animations, "socialLinks", new[] { "https://example.org/onebtn", "https://example.org/discord", "https://example.org/youtube" });
        // The buttons need the main screen (index 0) and the settings screen (index 7) to exist
        // already.
        MainMenuButtons(screens);

        // Profile: the name and the stats.
        TMP_InputField nameField = Image("UsernameField", screens[4], 0, 200, 400, 50).gameObject.AddComponent<TMP_InputField>();
        // Every edit of the field calls UsernameSetter.updateUsername.
        nameField.onValueChanged.AddListener(Add<UsernameSetter>(nameField.gameObject, "text", nameField).updateUsername);
        Add<StatSetter>(Obj("Stats", screens[4]), "userName", Text("StatsName", screens[4], 0, 100), "textStats", Text("StatsValues", screens[4], 0, 0));
        Add<NGIOManager>(Obj("NGIO"));

        // Shop: the skins.
        Add<CharacterSkinManager>(Obj("Skins"), "allSkins", new[] { "Classic", "Ember", "Violet" }
            .Select(n => new CharacterSkin { skinName = n, previewImage = WhiteSprite(n) }).ToArray());
        for (int i = 0; i < 3; i++)
        {
            // The buttons sit at x -300, 0 and 300.
            Image face = Image("Skin" + i, screens[5], -300 + 300 * i, 0, 150, 150);
            // The 170-unit border around the 150-unit face leaves a 10-unit rim on each side.
            SkinButton skin = Add<SkinButton>(face.gameObject, "skinImage", face, "selectionBorder", Image("Skin" + i + "Border", face.transform, 0, 0, 170, 170),
                "nameText", Text("Skin" + i + "Name", face.transform, 0, -110), "skinIndex", i);
            face.gameObject.AddComponent<Button>().onClick.AddListener(skin.OnButtonClicked);
        }

        // Settings: volumes and the graphics preset.
        SettingsManager settings = Add<SettingsManager>(Obj("SettingsManager"), "audioMixer", mixer);
        var sliders = new (string name, UnityAction<float> set, float max, float start)[]
            { ("MasterSlider", settings.setGeneralVolume, 1, 1), ("MusicSlider", settings.setMusicVolume, 1, 1), ("SFXSlider", settings.setSFXVolume, 1, 1), ("GraphicsSlider", settings.setGraphicsPreset, 5, 0) };
        for (int i = 0; i < sliders.Length; i++)
        {
            // The sliders stack downward from y 200 in steps of 100.
            GameObject go = Ui(sliders[i].name, screens[7], 0, 200 - 100 * i, 400, 40).gameObject;
            Add<SliderSFX>(go, "audioSource", Sound(go, 0.1f));
            Slider slider = go.GetComponent<Slider>();
            slider.maxValue = sliders[i].max;
            slider.value = sliders[i].start;
            // The listener is added after the value is set, so the initial value does not call
            // into SettingsManager.
            slider.onValueChanged.AddListener(sliders[i].set);
        }

        // Tutorial screen: the scene button.
        UI_SceneSwitch sceneSwitch = Obj("SceneSwitch", screens[6]).AddComponent<UI_SceneSwitch>();
        // The lambda captures this screen's scene switch and loads the Tutorial scene.
        Button("StartTutorialButton", screens[6], 0, 0, () => sceneSwitch.BtnLoadScene("Tutorial"));

        // Training screen: the dropdown sample.
        TMP_Dropdown plain = Image("Dropdown", screens[3], -200, 100, 200, 40).gameObject.AddComponent<TMP_Dropdown>();
        TMP_Dropdown withPlaceholder = Image("DropdownPlaceholder", screens[3], 200, 100, 200, 40).gameObject.AddComponent<TMP_Dropdown>();
        // A value of -1 leaves this dropdown with no option selected, unlike the plain one beside
        // it.
        withPlaceholder.value = -1;
        DropdownSample sample = Add<DropdownSample>(Obj("DropdownSample", screens[3]), "text", Text("DropdownText", screens[3], 0, 0),
            "dropdownWithoutPlaceholder", plain, "dropdownWithPlaceholder", withPlaceholder);
        // The button calls the sample's OnButtonClick.
        Button("DropdownButton", screens[3], 0, -100, sample.OnButtonClick);

        // Looks and tools.
        Image banner = Image("Banner", screens[0], 0, 330, 445, 100);
        // The helper gets the banner's own transform and a height offset of 10.
        Add<UIScaleHelper>(banner.gameObject, "rectTransform", banner.transform, "heightOffset", 10f);
        Obj("MenuShip", null, -6, -2).AddComponent<MenuPlayerTrail>();
        Fade(canvas);
        // The marker box has no collider; it is only drawn, for EditorOnlySpriteRenderer.
        GameObject marker = Box("EditorMarker", null, 0, -4, 1, 1, collider: false);
        marker.AddComponent<EditorOnlySpriteRenderer>();
        Add<EnableTouchSimulation>(Obj("TouchSimulation"), "m_EnableTouchSimulation", true);
        Obj("RaycastDebugger").AddComponent<RaycastDebugger>();
        // The screenshot tool gets the menu canvas as its UI root.
        Obj("Screenshot").AddComponent<ScreenshotCapture>().uiRoot = canvas.gameObject;
        Obj("Path", null, 0, -3).AddComponent<PathSpawner>();
    }

    private static void MainMenuButtons(Transform[] screens)
    {
        Transform main = screens[0];
        string[] names = { "PlayButton", "TutorialButton", "SettingsButton", "CreditsButton" };
        for (int i = 0; i < names.Length; i++)
        {
            // The button index is cast to MainMenuManager.MainMenuButtons, so the names must
            // follow that enum's order. The buttons stack at y 150, 80, 10 and -60.
            MainMenuButtonManager manager = Add<MainMenuButtonManager>(Image(names[i], main, 0, 150 - 70 * i, 200, 50).gameObject, "buttonType", (MainMenuManager.MainMenuButtons)i);
            manager.gameObject.AddComponent<Button>().onClick.AddListener(manager.ButtonClicked);
        }
        CreditsMenuButtonManager creditsBack = Add<CreditsMenuButtonManager>(Image("CreditsBackButton", main, 0, -400, 200, 50).gameObject, "buttonType", MainMenuManager.CreditsButtons.Back);
        creditsBack.gameObject.AddComponent<Button>().onClick.AddListener(creditsBack.ButtonClicked);
        SettingsMenuButtonManager settingsBack = Add<SettingsMenuButtonManager>(Image("SettingsBackButton", screens[7], 0, -300, 200, 50).gameObject, "buttonType", MainMenuManager.SettingsButtons.Back);
        settingsBack.gameObject.AddComponent<Button>().onClick.AddListener(settingsBack.ButtonClicked);
        // One button is built per SocialButtons name. Each index is cast back to the enum, which
        // matches only when the enum's values are 0 to n-1 in declaration order.
        string[] social = Enum.GetNames(typeof(MainMenuManager.SocialButtons));
        for (int i = 0; i < social.Length; i++)
        {
            // The social buttons form a column at x 700, spaced like the main buttons.
            SocialButtonManager manager = Add<SocialButtonManager>(Image(social[i] + "Button", main, 700, 150 - 70 * i, 150, 50).gameObject, "buttonType", (MainMenuManager.SocialButtons)i);
            manager.gameObject.AddComponent<Button>().onClick.AddListener(manager.ButtonClicked);
        }

        // The play button's hover looks: the accent fill on it, the outline from its hitbox.
        GameObject play = main.Find("PlayButton").gameObject;
        var fill = new Material(Shader.Find("OneBtn/UIAccentFill"));
        // The play button gets its own material, with the fill starting at 0.
        fill.SetFloat("_Fill", 0f);
        play.GetComponent<Image>().material = fill;
        play.AddComponent<UIAccentFill>();
        // The 210 by 60 border frames the 200 by 50 hitbox, which matches the button's size.
        Add<UIOutlineHover>(Obj("PlayOutline", play.transform), "borderImage", Image("PlayBorder", play.transform, 0, 0, 210, 60),
            "hitboxImage", Image("PlayHitbox", play.transform, 0, 0, 200, 50), "hoverSFX", Sound(play, 0.1f));
    }
}
