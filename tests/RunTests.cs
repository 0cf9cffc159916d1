/*
 * Drives the LevelGen and Tutorial scenes frame by frame and checks how a run behaves: the score
 * HUD, the saved best and run count, the pause and finish menus, the death screen and reload, tile
 * spawning and despawning, difficulty-driven spawn pools and the music mixer. Each test loads a
 * scene, advances time with Host.Run, Host.Frame or RunUntil, acts through direct calls or Press
 * and Click, and asserts on objects found by name and on PlayerPrefs. Private game fields are read
 * and written by name through Host.Get and Host.Set, so renaming those fields breaks these tests.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The run as a whole in the example's scenes (G5, G7, G8, G9, G13, T1, T2).
/// </summary>
public class RunTests : Play
{
    /// <summary>
    /// Every label check goes through this, looking the TextMeshPro object up by its scene name
    /// each time.
    /// </summary>
    private static string Text(string name) => Find<TextMeshProUGUI>(name).text;

    [Fact]
    public void TheHudShowsScoreAndBestAndAPickupAddsTen()
    {
        Load("LevelGen");
        Host.Run(1f);
        // Index 0 is the current score and index 1 the best, which is the order the HUD prints
        // them.
        int[] scores = GameManager.instance.getScores();
        Assert.Equal(scores[0] + "\n" + scores[1], Text("Score"));
        GameManager.instance.collectedCollectible();
        Host.Frame();
        // The range allows one extra point because the frame that applies the pickup can also add
        // a point of its own.
        Assert.InRange(GameManager.instance.getScores()[0] - scores[0], 10, 11);
        Assert.Equal("1", Text("Pickups"));
    }

    [Fact]
    public void ADeathSavesOnlyANewBest()
    {
        Load("LevelGen");
        Host.Run(1f);
        Player.PlayerDied();
        // After the first death the saved value matches the best reported by getScores.
        Assert.Equal(GameManager.instance.getScores()[1], PlayerPrefs.GetInt("Score"));

        // A stored best of 1000 is above what a one-second run reaches, so the second death must
        // leave it unchanged.
        PlayerPrefs.SetInt("Score", 1000);
        Load("LevelGen");
        Host.Run(1f);
        Player.PlayerDied();
        Assert.Equal(1000, PlayerPrefs.GetInt("Score"));
    }

    [Fact]
    public void EachLevelGenLoadCountsARunAndTheTutorialDoesNot()
    {
        Load("LevelGen");
        Load("LevelGen");
        Load("Tutorial");
        // Only the two LevelGen loads add to Runs; the Tutorial load adds nothing.
        Assert.Equal(2, PlayerPrefs.GetInt("Runs"));
    }

    [Fact]
    public void EscapePausesWithTheMenuAndResumesTwoRealSecondsLater()
    {
        // The name is stored before loading so that the pause menu shows it once it opens.
        PlayerPrefs.SetString("Username", "Ace");
        Load("LevelGen");
        Host.Run(1f);
        Press(Key.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        Assert.True(Find<Transform>("PauseMenuPanel").gameObject.activeSelf);
        Assert.True(Find<Animator>("PauseMenuPanel").GetCurrentAnimatorStateInfo(0).IsName("IngameMenuOpen"));
        Assert.True(Find<Animator>("PauseMenuBG").GetCurrentAnimatorStateInfo(0).IsName("PauseMenuBGOpen"));
        int[] scores = GameManager.instance.getScores();
        // The third stats line is the pickup count, which is 0 because nothing was collected.
        Assert.Equal(scores[0] + "\n" + scores[1] + "\n0", Text("PauseMenuStats"));
        Assert.Equal("Ace", Text("PauseMenuName"));

        // This Escape starts the resume, which waits in real time while the time scale is 0. The
        // Escape pressed a second later neither reopens nor restarts the wait: the panel closes
        // 2.1 seconds after this press, not 2 seconds after the later one.
        Press(Key.Escape);
        Host.Run(1f);
        Press(Key.Escape);
        Assert.True(Find<Transform>("PauseMenuPanel").gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Host.Run(1.1f);
        Assert.False(Find<Transform>("PauseMenuPanel").gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void EscapeOpensNothingAfterADeath()
    {
        Load("LevelGen");
        // The death comes right after loading, and the Escape that follows must change neither the
        // time scale nor the panel.
        Player.PlayerDied();
        Press(Key.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find<Transform>("PauseMenuPanel").gameObject.activeSelf);
    }

    [Fact]
    public void TheDeathScreenSplitsTheScore()
    {
        Load("LevelGen");
        Host.Run(1f);
        // Two pickups at 10 points each make the 20 checked on the death screen.
        GameManager.instance.collectedCollectible();
        GameManager.instance.collectedCollectible();
        Host.Frame();
        Player.PlayerDied();
        int score = GameManager.instance.getScores()[0];
        Assert.True(Find<Transform>("DeathPanel").gameObject.activeSelf);
        Assert.Equal(score.ToString(), Text("DeathScore"));
        // The lines are the distance part (total minus 20), the pickup points and the pickup
        // count. For example, a total of 137 gives "117\n20\n2".
        Assert.Equal((score - 20) + "\n20\n2", Text("DeathStats"));
    }

    [Fact]
    public void TheResetInputReloadsOnlyHalfASecondAfterDeath()
    {
        Load("LevelGen");
        // The reference is kept so that Unity's overloaded == can report the player as null once a
        // reload has destroyed it.
        PlayerMovement first = Player;
        first.PlayerDied();
        // A press 0.3 seconds after the death is ignored, so the old player survives another
        // second.
        Host.Run(0.3f);
        Press();
        Host.Run(1f);
        Assert.True(first != null);

        // Well past half a second, the same press reloads the scene, and the reload counts as a
        // second run.
        Press();
        Host.Run(1f);
        Assert.True(first == null);
        Assert.Equal(2, PlayerPrefs.GetInt("Runs"));
    }

    [Fact]
    public void BackToMenuFadesAndLoadsTheMainMenu()
    {
        Load("LevelGen");
        Host.Run(1.5f);
        Player.PlayerDied();
        Find<DeathScreen>("DeathScreen").returnToMenu();
        Host.Run(0.25f);
        // A quarter second into the fade the overlay is partly opaque and the scene has not
        // changed yet. By 0.75 seconds the Main Menu scene is loaded.
        Assert.InRange(Find<Image>("Fade").color.a, 0.3f, 0.7f);
        Assert.Equal("LevelGen", Host.Scene);
        Host.Run(0.5f);
        Assert.Equal("Main Menu", Host.Scene);
    }

    /// <summary>Loads LevelGen in tile-testing mode with the given templates as the scripted tiles.</summary>
    private static LevelGenManager TileTesting(params int[] scripted)
    {
        Host.Load("LevelGen");
        LevelGenManager levelGen = Object.FindFirstObjectByType<LevelGenManager>();
        List<LevelGenTile> tiles = Host.Get<List<LevelGenTile>>(levelGen, "tilePrefabs");
        // Both fields are set before the first Host.Frame, so the generator uses the script from
        // its first spawn.
        Host.Set(levelGen, "tileTestingMode", true);
        // Each number is an index into tilePrefabs.
        Host.Set(levelGen, "scriptedTestTiles", scripted.Select(i => tiles[i]).ToList());
        Host.Frame();
        return levelGen;
    }

    [Fact]
    public void TilesSpawnAheadOnTheirSocketsAndDespawnTwoGenerationsBack()
    {
        LevelGenManager levelGen = TileTesting(0);
        // A template whose connector is off its origin: each tile must be moved to put it on the socket.
        const float offset = 2f, spacing = Scenes.TileLength - offset;
        Transform template = Host.Get<List<LevelGenTile>>(levelGen, "tilePrefabs")[0].prefab.transform;
        // The prefab template itself is changed, so every clone spawned afterwards carries the
        // offset.
        template.Find("Connector").localPosition = new Vector3(offset, 0, 0);
        // Its socket after its connector, so the connector's Start runs first and still links it.
        template.Find("Socket").SetAsLastSibling();

        Assert.True(RunUntil(() => Object.FindFirstObjectByType<LevelGenSpawnConnector>() != null, 2f));
        Assert.True(Player.transform.position.x > 0f);
        GameObject first = Object.FindFirstObjectByType<LevelGenSpawnConnector>().transform.parent.gameObject;

        // Once the player is past the first tile plus one spacing, three connectors exist and the
        // first tile is still alive.
        Assert.True(RunUntil(() => Player.transform.position.x > Scenes.TileLength + spacing + 1, 10f));
        Assert.True(first != null);
        LevelGenSpawnConnector[] connectors = Object.FindObjectsByType<LevelGenSpawnConnector>(FindObjectsSortMode.None);
        LevelGenSocket[] sockets = Object.FindObjectsByType<LevelGenSocket>(FindObjectsSortMode.None);
        Assert.Equal(3, connectors.Length);
        // Every connector must sit exactly on a socket that belongs to a different tile.
        Assert.All(connectors, c => Assert.Contains(sockets, s => s.transform.parent != c.transform.parent && (Vector2)s.transform.position == c.getPos()));
        // Each socket reported by a connector must list itself among its linked sockets.
        Assert.All(connectors.SelectMany(c => c.getLevelSockets()), s => Assert.Contains(s, s.getLinkedSockets()));
        // One more spacing later the first tile is gone: tiles are destroyed two generations
        // behind.
        Assert.True(RunUntil(() => Player.transform.position.x > Scenes.TileLength + 2 * spacing + 1, 10f));
        Assert.True(first == null);
    }

    [Fact]
    public void DifficultyFollowsTheScoreAndSetsThePool()
    {
        Load("LevelGen");
        LevelGenManager levelGen = Object.FindFirstObjectByType<LevelGenManager>();
        // The player and prevPlayerPos are set to the same point, so the frame adds no distance
        // and the score stays at the raw value.
        void Score(float raw)
        {
            Host.Set(GameManager.instance, "rawScore", raw);
            Player.transform.position = new Vector3(-5, 0.5f, 0);
            Host.Set(GameManager.instance, "prevPlayerPos", new Vector2(-5, 0.5f));
            Host.Frame();
        }
        // 750 still gives difficulty 1, 751 gives 2 and 1501 gives 3.
        Score(750f);
        Assert.Equal(750, GameManager.instance.getScores()[0]);
        Assert.Equal(1, levelGen.getDifficulty());
        Score(751f);
        Assert.Equal(2, levelGen.getDifficulty());
        Score(1501f);
        Assert.Equal(3, levelGen.getDifficulty());

        // Spawning at difficulty 3 leaves a pool with a single template whose difficulty is 2 or
        // 3.
        levelGen.SpawnNextTile(Find<LevelGenSocket>("StartEndSocket"));
        List<LevelGenTile> pool = Host.Get<List<LevelGenTile>>(levelGen, "currentSpawnPool");
        Assert.Single(pool);
        Assert.All(pool, t => Assert.InRange(t.difficulty, 2, 3));
    }

    [Fact]
    public void TileTestingModeSpawnsTheScriptedTilesInOrderAndStartsOver()
    {
        LevelGenManager levelGen = TileTesting(2, 0);
        LevelGenSocket socket = Find<LevelGenSocket>("StartEndSocket");
        // With the script [2, 0], three spawns yield template 2, template 0 and then template 2
        // again, because the script wraps around.
        string[] spawned = Enumerable.Range(0, 3).Select(_ => levelGen.SpawnNextTile(socket)[0].transform.parent.name).ToArray();
        Assert.Equal(new[] { "Pad(Clone)", "Pickups(Clone)", "Pad(Clone)" }, spawned);
    }

    [Fact]
    public void TheMusicRevealsThenSwitchesToTheMainLoopOnTime()
    {
        Load("LevelGen");
        // The reveal and the loop switches still advance with the time scale at 0, so they run on
        // real time.
        Time.timeScale = 0f;
        Host.Run(1.5f);
        // At 1.5 seconds the highpass is partway through its sweep; by 3.1 seconds it rests at 10.
        Assert.InRange(Mixer("LevelMusicHighpassFreq"), 9000f, 13000f);
        Host.Run(1.6f);
        Assert.Equal(10f, Mixer("LevelMusicHighpassFreq"));

        AudioSource transition = Find<AudioSource>("Transition"), main = Find<AudioSource>("MainLoop"), intro = Find<AudioSource>("IntroLoop");
        // The transition starts between 3.9 and 4.1 seconds and the intro stops. The main loop
        // starts between 5.9 and 6.1 seconds.
        Host.Run(0.8f);
        Assert.Equal(0, transition.timeSamples);
        Host.Run(0.2f);
        Assert.True(transition.timeSamples > 0);
        Assert.False(intro.isPlaying);
        Host.Run(1.8f);
        Assert.Equal(0, main.timeSamples);
        Host.Run(0.2f);
        Assert.True(main.timeSamples > 0);
    }

    [Fact]
    public void ADeathSlowsAndMufflesTheMusicAndRestartRampsItBack()
    {
        TileTesting(0);
        // Seven seconds puts the music past the point where the main loop starts, as the previous
        // test shows.
        Host.Run(7f);
        Player.PlayerDied();
        Host.Run(1.5f);
        // 1.5 seconds after the death, pitch and lowpass are partway down. By 3.1 seconds the
        // intro loops alone, at pitch 0.5 with a 1000 lowpass.
        Assert.InRange(Mixer("LevelMusicPitch"), 0.3f, 0.9f);
        Assert.InRange(Mixer("LevelMusicLowpassFreq"), 2000f, 20000f);
        Host.Run(1.6f);
        AudioSource intro = Find<AudioSource>("IntroLoop");
        Assert.False(Find<AudioSource>("MainLoop").isPlaying);
        Assert.True(intro.isPlaying && intro.loop);
        Assert.Equal(0.5f, Mixer("LevelMusicPitch"));
        Assert.Equal(1000f, Mixer("LevelMusicLowpassFreq"));

        // Restart resets the pitch at once. After 3.1 seconds the lowpass is fully open, and the
        // intro stops looping so the transition can play.
        Object.FindFirstObjectByType<AudioDynamicLevel>().Restart();
        Assert.Equal(1f, Mixer("LevelMusicPitch"));
        Host.Run(3.1f);
        Assert.Equal(1f, intro.pitch);
        Assert.Equal(22000f, Mixer("LevelMusicLowpassFreq"));
        Assert.False(intro.loop);
        Assert.True(Find<AudioSource>("Transition").isPlaying);
    }

    [Fact]
    public void ATutorialDeathRespawnsBehindInTheSameModeAndLeavesTheMusic()
    {
        Load("Tutorial");
        // The frame lets the Gravity state take effect before the death is triggered.
        Player.updateState(EPlayerMovementState.Gravity);
        Host.Frame();
        Player.transform.position = new Vector3(49, 3, 0);
        Player.PlayerDied();
        // A tutorial death at x 49 puts the player back at x 30 and keeps Gravity, and the music
        // pitch stays at 1.
        Assert.Equal(new Vector3(30, 0.5f, 0), Player.transform.position);
        Assert.Equal(EPlayerMovementState.Gravity, Player.getCurrentState());
        Host.Run(1f);
        Assert.Equal(1f, Mixer("LevelMusicPitch"));
    }

    [Fact]
    public void TheTutorialJumpsForThePlayerAndResetsAFall()
    {
        Load("Tutorial");
        Assert.True(RunUntil(() => Player.transform.position.x > 18f, 5f));
        // The tutorial jumps near x 18, lifting the player above y 1 within 0.3 seconds without
        // any input.
        Assert.True(RunUntil(() => Player.transform.position.y > 1f, 0.3f));
        Assert.True(RunUntil(() => Player.transform.position.x > 40f, 5f));
        // After passing x 40 the player falls and is reset behind x 31 in JumpDash.
        Assert.True(RunUntil(() => Player.transform.position.x < 31f, 1f));
        Assert.Equal(EPlayerMovementState.JumpDash, Player.getCurrentState());
    }

    [Fact]
    public void TheFinishMenuOpensOnceLocksTheEscapeKeyAndLeadsToTheMainMenu()
    {
        Load("Tutorial");
        Press(Key.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Find<Transform>("PauseMenuPanel").gameObject.activeSelf);
        Press(Key.Escape);
        // 2.1 seconds covers the real-time resume delay, so the pause menu is closed before the
        // finish line.
        Host.Run(2.1f);
        // Teleporting to x 93 triggers the finish menu.
        Player.transform.position = new Vector3(93, 0.5f, 0);
        Assert.True(RunUntil(() => Find<Transform>("FinishMenuPanel").gameObject.activeSelf, 1f));
        // While the finish menu is open, Escape does nothing: the time scale stays 1 and the pause
        // panel stays closed.
        Press(Key.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find<Transform>("PauseMenuPanel").gameObject.activeSelf);

        Find<IngamePauseMenu>("FinishMenu").ToggleMenu(false);
        Host.Run(2.1f);
        // Closing the finish menu and returning to x 93 does not reopen it, so it opens only once
        // per load.
        Player.transform.position = new Vector3(93, 0.5f, 0);
        Host.Run(1f);
        Assert.False(Find<Transform>("FinishMenuPanel").gameObject.activeSelf);

        // A fresh load resets this, and the finish menu's Main Menu button loads the Main Menu
        // scene within the same call.
        Load("Tutorial");
        Player.transform.position = new Vector3(93, 0.5f, 0);
        Assert.True(RunUntil(() => Find<Transform>("FinishMenuPanel").gameObject.activeSelf, 1f));
        Click("FinishMenuMainMenuButton");
        Assert.Equal("Main Menu", Host.Scene);
    }
}
