using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the stand-in afresh, from an empty scene, with its own saved-data folder and
/// the example's scenes registered.
/// </summary>
public abstract class Play : IDisposable
{
    protected readonly string DataPath = Directory.CreateTempSubdirectory("onebtn-test-").FullName;

    protected Play()
    {
        Host.Reset(DataPath);
        Scenes.Register();
    }

    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(DataPath, true);
    }

    /// <summary>Loads a scene and runs its first frame.</summary>
    protected static void Load(string scene)
    {
        Host.Load(scene);
        Host.Frame();
    }

    protected static PlayerMovement Player => GameManager.instance.getPlayer();

    /// <summary>Presses a key (the one button unless named) and runs the frame that takes it.</summary>
    protected static void Press(Key key = Key.Space)
    {
        Host.Press(key);
        Host.Frame();
    }

    /// <summary>A click on the named object as the example gives it, then a frame.</summary>
    protected static void Click(string name) => Program.Pointer(name, ExecuteEvents.pointerClickHandler, true);

    /// <summary>An exposed value of the game's mixer, as the level music or else the settings hold it.</summary>
    protected static float Mixer(string name)
    {
        AudioDynamicLevel music = UnityEngine.Object.FindFirstObjectByType<AudioDynamicLevel>();
        AudioMixer mixer = music != null ? Host.Get<AudioMixer>(music, "musicMixer") : Host.Get<AudioMixer>(UnityEngine.Object.FindFirstObjectByType<SettingsManager>(), "audioMixer");
        mixer.GetFloat(name, out float value);
        return value;
    }

    /// <summary>The first object of that name, active or not.</summary>
    protected static T Find<T>(string name)
        => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .First(t => t.name == name).GetComponent<T>();

    /// <summary>Runs frames until the condition holds, at most the given game seconds.</summary>
    protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
    {
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            if (condition()) return true;
            Host.Frame();
        }
        return condition();
    }

    /// <summary>A scene of a camera, a player and its GameManager on a floor of adjacent boxes from
    /// -10 to 200.</summary>
    protected static void Arena(Action<Transform> content, bool tutorial = false)
    {
        Host.Build(() =>
        {
            Camera cam = Scenes.MainCamera(new Vector3(0, 2, -10));
            CamFollowScript follow = cam.gameObject.AddComponent<CamFollowScript>();
            PlayerMovement player = Scenes.Player(tutorial);
            player.transform.position = new Vector3(0, 0.5f, 0);
            follow.followTarget = player.gameObject;
            Scenes.Add<GameManager>(Scenes.Obj("GameManager"), "player", player, "cam", follow, "isTutorial", tutorial, "respawnPoints", new GameObject[0]);
            Transform arena = Scenes.Obj("Arena").transform;
            for (int x = -10; x < 200; x += 10) Scenes.Box("Floor", arena, x + 5, -0.5f, 10, 1, Scenes.GroundLayer);
            content(arena);
        });
        Host.Frame();
    }
}
