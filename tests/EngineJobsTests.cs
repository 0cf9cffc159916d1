using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The first jobs that rest on the stand-in's core: the score loop, saved data across starts,
/// fades in unscaled time, the menu camera, pausing and cloning tiles.
/// </summary>
public class EngineJobsTests : Play
{
    [Fact]
    public void ScoreGrowsWithDistanceAndPickups()
    {
        Load("LevelGen");
        float startX = Player.transform.position.x;
        Host.Run(2f);
        int distanceScore = GameManager.instance.getScores()[0];
        Assert.InRange(distanceScore, 5 + (int)(Player.transform.position.x - startX) - 1, 5 + (int)(Player.transform.position.x - startX) + 1);

        GameManager.instance.collectedCollectible();
        Host.Frame();
        int pickupPoints = GameManager.instance.getScores()[0] - distanceScore;
        Assert.InRange(pickupPoints, 10, 11);
    }

    [Fact]
    public void SavedBestScoreIsReadAfterAFreshStart()
    {
        Load("LevelGen");
        Host.Run(1f);
        Player.PlayerDied();
        int best = GameManager.instance.getScores()[1];

        Host.Reset(DataPath);
        Scenes.Register();
        Load("Main Menu");
        Find<Toggle>("ProfileTab").isOn = true;
        Host.Run(0.2f);
        Assert.StartsWith(best + "\n", Find<TextMeshProUGUI>("StatsValues").text);
    }

    [Fact]
    public void FadeRunsOnUnscaledTimeWhilePaused()
    {
        Load("LevelGen");
        Time.timeScale = 0f;
        Image fade = Find<Image>("Fade");
        Host.Run(0.5f);
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        Host.Run(0.6f);
        Assert.Equal(0f, fade.color.a);
    }

    [Fact]
    public void MenuCameraReachesItsTargetAfterDelayAndDuration()
    {
        Load("Main Menu");
        Camera cam = Find<Camera>("Main Camera");
        Find<MenuCameraHelper>("MenuCameraHelper").SwitchCamToIngame();
        Host.Run(0.45f);
        Assert.Equal(0f, cam.transform.position.x);
        Host.Run(1.5f);
        Assert.InRange(cam.transform.position.x, 10f, 30f);
        Host.Run(0.6f);
        Assert.Equal(new Vector3(40, 0, 0), cam.transform.position);
        Assert.Equal(8f, cam.orthographicSize);
    }

    [Fact]
    public void TogglePausePausesAndResumesTwoRealSecondsLater()
    {
        Load("LevelGen");
        GameManager.instance.TogglePause();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);

        GameManager.instance.TogglePause();
        Host.Run(1.9f);
        Assert.Equal(0f, Time.timeScale);
        Host.Run(0.2f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void SpawnTilePlacesACloneOnTheSocketAndReturnsItsSockets()
    {
        Load("LevelGen");
        LevelGenSocket socket = Find<LevelGenSocket>("StartEndSocket");
        LevelGenTile tile = Get<List<LevelGenTile>>(Object.FindFirstObjectByType<LevelGenManager>(), "tilePrefabs")[0];

        List<LevelGenSocket> sockets = socket.SpawnTile(tile);

        LevelGenSpawnConnector connector = sockets[0].transform.parent.GetComponentInChildren<LevelGenSpawnConnector>();
        Assert.NotSame(tile.prefab, connector.transform.parent.gameObject);
        Assert.Equal((Vector2)socket.transform.position, connector.getPos());
        Assert.Same(sockets[0].transform.parent, connector.transform.parent);
        Assert.Equal(socket.transform.position.x + Scenes.TileLength, sockets[0].transform.position.x);
    }
}
