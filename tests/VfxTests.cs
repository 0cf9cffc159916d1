/*
 * Checks the visual feedback in the LevelGen scene: background and trail colours per mode, gate
 * accents, background drift and wrapping, particle rigs, the sprite swap, the direction indicator,
 * the danger material's reveal and fill, camera shake, post-processing pulses, the hit pause and
 * the pickup flight. The tests reach VFXManager through its Instance and read its private
 * palettes, layers and fields by name with Host.Get. Per-object shader values are read back from
 * each renderer's MaterialPropertyBlock. SpawnTile disables the generator and spawns one named
 * template at the start area's end socket, so each test knows which tile exists and where.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>
/// The visual feedback in the LevelGen scene (G14 to G17): VFXManager and VFXParticleFactory on
/// the stand-in's value holders.
/// </summary>
public class VfxTests : Play
{
    private static VFXManager Vfx => VFXManager.Instance;
    private static Camera Cam => Find<Camera>("Main Camera");

    /// <summary>
    /// Only red, green and blue are compared, within the tolerance, because eased colours never
    /// land exactly on their target. Alpha is ignored.
    /// </summary>
    private static void AssertNear(Color expected, Color actual, float tolerance = 0.01f)
    {
        Assert.InRange(actual.r, expected.r - tolerance, expected.r + tolerance);
        Assert.InRange(actual.g, expected.g - tolerance, expected.g + tolerance);
        Assert.InRange(actual.b, expected.b - tolerance, expected.b + tolerance);
    }

    /// <summary>
    /// The palette is read from the private field with the given name.
    /// </summary>
    private static VFXManager.Palette Palette(string field) => Host.Get<VFXManager.Palette>(Vfx, field);

    /// <summary>
    /// Inactive children are included, so stopped or disabled rigs are still found and counted.
    /// </summary>
    private static ParticleSystem[] Systems(Transform parent, string name)
        => parent.GetComponentsInChildren<ParticleSystem>(true).Where(p => p.name == name).ToArray();

    /// <summary>
    /// The renderer's current block is copied into a new block, because the per-object shader
    /// values live there rather than in the shared material.
    /// </summary>
    private static MaterialPropertyBlock Block(GameObject go)
    {
        var block = new MaterialPropertyBlock();
        go.GetComponent<SpriteRenderer>().GetPropertyBlock(block);
        return block;
    }

    /// <summary>Spawns the named tile template at the start area's end socket, with the level
    /// generator stopped so that it spawns nothing there itself.</summary>
    private static Transform SpawnTile(string name)
    {
        LevelGenManager levelGen = Object.FindFirstObjectByType<LevelGenManager>();
        levelGen.enabled = false;
        LevelGenTile tile = Host.Get<List<LevelGenTile>>(levelGen, "tilePrefabs").First(t => t.prefab.name == name);
        // The first component returned by SpawnTile has the spawned tile's root as its parent.
        return Find<LevelGenSocket>("StartEndSocket").SpawnTile(tile)[0].transform.parent;
    }

    [Fact]
    public void TheModeSetsTheBackgroundAndTheTrail()
    {
        Load("LevelGen");
        Player.updateState(EPlayerMovementState.Gravity);
        // Two seconds lets the background ease all the way to the Gravity palette.
        Host.Run(2f);
        VFXManager.Palette gravity = Palette("gravityPalette");
        AssertNear(gravity.background, Cam.backgroundColor);
        TrailRenderer trail = Find<TrailRenderer>("Player");
        Assert.Equal(gravity.accent, trail.colorGradient.colorKeys[0].color);
        Assert.Equal(gravity.trailTail, trail.colorGradient.colorKeys[1].color);
        // Against a width of 0.4, Gravity's multiplier must fall between 0.64 and 0.96.
        Assert.InRange(trail.widthMultiplier, 0.4f * 1.6f, 0.4f * 1.6f * 1.5f);
        Assert.True(trail.widthMultiplier > 0.4f * 1.5f);

        Player.PlayerDied();
        Host.Run(2f);
        // After a death the background eases to deathBackground instead of a mode palette.
        AssertNear(Host.Get<Color>(Vfx, "deathBackground"), Cam.backgroundColor);
    }

    [Fact]
    public void EachGateCarriesItsModesAccent()
    {
        Load("LevelGen");
        Transform gravityTile = SpawnTile("GravityGate");
        Transform zipZapTile = SpawnTile("ZipZapGate");
        Host.Run(0.5f);
        // Each gate gets its accent through the _AccentColor property block value, which must
        // equal AccentForState for its mode.
        Assert.Equal(Vfx.AccentForState(EPlayerMovementState.Gravity), Block(gravityTile.Find("GateGravity").gameObject).GetColor("_AccentColor"));
        Assert.Equal(Vfx.AccentForState(EPlayerMovementState.ZipZap), Block(zipZapTile.Find("GateZipZap").gameObject).GetColor("_AccentColor"));
    }

    [Fact]
    public void TheBackgroundDriftsLeftAndWraps()
    {
        Load("LevelGen");
        Host.Frame();
        Transform background = Find<Transform>("VFX_Background");
        int nodes = Host.Get<VFXManager.BackgroundLayer[]>(Vfx, "layers").Sum(l => l.count);
        // The background holds one child for each node across all layers, plus one more.
        Assert.Equal(nodes + 1, background.childCount);

        Transform[] debris = Enumerable.Range(0, background.childCount).Select(background.GetChild).Where(t => t.name == "Debris").ToArray();
        // Offsets are measured from the camera, so camera movement does not count as drift.
        float[] offsets = debris.Select(t => t.position.x - Cam.transform.position.x).ToArray();
        bool drifted = false, wrapped = false;
        for (int f = 0; f < 600; f++)
        {
            Host.Frame();
            for (int i = 0; i < debris.Length; i++)
            {
                float now = debris[i].position.x - Cam.transform.position.x;
                // A falling offset shows leftward drift. A jump of more than 10 units to the right
                // in one frame can only come from wrapping.
                drifted |= now < offsets[i];
                wrapped |= now > offsets[i] + 10f;
                offsets[i] = now;
            }
        }
        Assert.True(drifted);
        Assert.True(wrapped);
    }

    [Fact]
    public void TheRigsPlayTheCurrentModesEngineAndAnActionOnEachPress()
    {
        Load("LevelGen");
        Host.Run(0.1f);
        Transform player = Player.transform;
        ParticleSystem[] engines = Systems(player, "Engine");
        // Each rig comes in threes, one per mode. Engine index 0 belongs to the starting JumpDash
        // mode and index 1 to Gravity.
        Assert.Equal(3, engines.Length);
        Assert.Equal(3, Systems(player, "Action").Length);
        Assert.Equal(3, Systems(Vfx.transform, "Impact").Length);
        ParticleSystem[] spawns = Systems(Vfx.transform, "Spawn");
        Assert.Equal(3, spawns.Length);
        Assert.Equal(new[] { true, false, false }, engines.Select(e => e.isPlaying));
        Assert.True(spawns[0].isPlaying);
        // The spawn burst plays at the start position, within 0.5 of x -5.
        Assert.Equal(-5f, spawns[0].transform.position.x, 0.5f);

        Host.Run(1.5f);
        ParticleSystem action = Systems(player, "Action")[0];
        Assert.Equal(0, action.particleCount);
        Press();
        // A single press emits at least 30 action particles at once and also ends the spawn
        // effect.
        Assert.True(action.particleCount >= 30);
        Assert.False(spawns[0].isPlaying);

        Player.updateState(EPlayerMovementState.Gravity);
        Host.Frame();
        Assert.Equal(new[] { false, true, false }, engines.Select(e => e.isPlaying));
        Player.PlayerDied();
        Host.Frame();
        // A death stops every engine at once, and two seconds later every spawn system has stopped
        // as well.
        Assert.All(engines, e => Assert.False(e.isPlaying));
        Host.Run(2f);
        Assert.All(spawns, s => Assert.False(s.isPlaying));

        // After NotifyRestart the engine for the current mode plays again.
        Vfx.NotifyRestart();
        Player.updateState(EPlayerMovementState.Gravity);
        Host.Frame();
        Assert.Equal(new[] { false, true, false }, engines.Select(e => e.isPlaying));
    }

    [Fact]
    public void ThePlayerSpriteFollowsTheModeAndTheShipFacesItsFlight()
    {
        Load("LevelGen");
        Host.Run(0.5f);
        SpriteRenderer body = Find<SpriteRenderer>("Player");
        Assert.Equal("JumpDashShip", body.sprite.name);
        // Holding Space tilts the ship between 10 and 90 degrees on z.
        Host.Press(Key.Space);
        Host.Run(0.1f);
        Assert.InRange(Player.transform.rotation.eulerAngles.z, 10f, 90f);

        Player.updateState(EPlayerMovementState.Gravity);
        Host.Frame();
        Assert.Equal("GravityShip", body.sprite.name);
        SpriteRenderer ghost = Find<SpriteRenderer>("VFX_SpriteSwap");
        // The ghost shows the previous mode's sprite. It is half faded at 0.1 seconds and disabled
        // by 0.25 seconds.
        Assert.Equal("JumpDashShip", ghost.sprite.name);
        Assert.True(ghost.enabled);
        Host.Run(0.1f);
        Assert.InRange(ghost.color.a, 0.2f, 0.8f);
        Host.Run(0.15f);
        Assert.False(ghost.enabled);
    }

    [Fact]
    public void TheDirectionIndicatorStreamsOutsideJumpDashAndFlipsOnAPress()
    {
        Load("LevelGen");
        Host.Run(0.5f);
        ParticleSystem draft = Find<ParticleSystem>("DirDraft"), chevrons = Find<ParticleSystem>("DirStrong");
        // In JumpDash the draft stream is off.
        Assert.False(draft.isPlaying);

        Player.updateState(EPlayerMovementState.ZipZap);
        Host.Run(0.5f);
        Assert.True(draft.isPlaying);
        Assert.True(draft.particleCount > 0);
        float drift = draft.velocityOverLifetime.y.constantMax;
        // One press emits exactly 10 chevrons and reverses the sign of the draft's vertical drift.
        Press();
        Assert.Equal(10, chevrons.particleCount);
        Assert.Equal(-drift, draft.velocityOverLifetime.y.constantMax);
    }

    [Fact]
    public void DangerSpritesGetTheDangerMaterialAndChargeAsTheyNear()
    {
        Load("LevelGen");
        Transform tile = SpawnTile("Spike");
        GameObject spike = tile.Find("Spike").gameObject, block = tile.Find("DangerBlock").gameObject, marked = tile.Find("DangerObject").gameObject;
        Host.Run(0.15f);
        // 0.15 seconds after spawning, the reveal is partway. By 0.5 seconds all three objects use
        // the danger shader, fully revealed, with edge and fill at zero.
        Assert.InRange(Block(marked).GetFloat("_RevealAlpha"), 0.2f, 0.8f);
        Host.Run(0.35f);
        foreach (GameObject go in new[] { spike, block, marked })
            Assert.Equal("OneBtn/DangerStyle", go.GetComponent<SpriteRenderer>().sharedMaterial.shader.name);
        Assert.Equal(1f, Block(marked).GetFloat("_RevealAlpha"));
        Assert.Equal(0f, Block(marked).GetFloat("_EdgeReveal"));
        Assert.Equal(0f, Block(marked).GetFloat("_Fill"));

        Object.Destroy(spike);
        // The edge starts to light while the fill stays under 0.05. Within a second of the player
        // coming within 2.4 units, both reach 1.
        Assert.True(RunUntil(() => Block(marked).GetFloat("_EdgeReveal") > 0f, 5f));
        Assert.True(Block(marked).GetFloat("_Fill") < 0.05f);
        Assert.True(RunUntil(() => Player.transform.position.x > marked.transform.position.x - 2.4f, 5f));
        Host.Run(1f);
        Assert.Equal(1f, Block(marked).GetFloat("_EdgeReveal"));
        Assert.Equal(1f, Block(marked).GetFloat("_Fill"));
    }

    [Fact]
    public void TheFillDirectionFollowsTheDangerObjectsAxis()
    {
        Load("LevelGen");
        var objects = new Dictionary<string, DangerObject>();
        Host.Build(() =>
        {
            DangerObject Danger(string name, float x, DangerObject.FillAxis axis)
            {
                DangerObject d = Scenes.Box(name, null, x, 4, 1, 1, collider: false).AddComponent<DangerObject>();
                d.fillAxis = axis;
                return objects[name] = d;
            }
            Danger("Left", -8, DangerObject.FillAxis.TowardScreenCenter);
            Danger("Right", 8, DangerObject.FillAxis.TowardScreenCenter);
            Danger("Up", 2, DangerObject.FillAxis.Up);
            Danger("Down", 2, DangerObject.FillAxis.Down);
            Danger("Radial", 2, DangerObject.FillAxis.Radial);
            Danger("Sweep", 2, DangerObject.FillAxis.FromApproach);
            Danger("Masked", 2, DangerObject.FillAxis.Up).fillMask = new Texture2D(4, 4);
        });
        Host.Frame();
        // In _FillDir, xy is the fill direction. An object left of centre fills right and one
        // right of centre fills left, Up and Down fill vertically, Radial sets z to 1,
        // FromApproach gives (1, 0, 3), and a fill mask overrides Up with z 2 and no direction.
        Vector4 Dir(string name) => Block(objects[name].gameObject).GetVector("_FillDir");
        Assert.Equal(new Vector4(1, 0, 0, 0), Dir("Left"));
        Assert.Equal(new Vector4(-1, 0, 0, 0), Dir("Right"));
        Assert.Equal(new Vector4(0, 1, 0, 0), Dir("Up"));
        Assert.Equal(new Vector4(0, -1, 0, 0), Dir("Down"));
        Assert.Equal(new Vector4(0, 0, 1, 0), Dir("Radial"));
        Assert.Equal(new Vector4(1, 0, 3, 0), Dir("Sweep"));
        Assert.Equal(new Vector4(0, 0, 2, 0), Dir("Masked"));
    }

    [Fact]
    public void LeavingTheDangerSetRestoresTheOriginalMaterialAndReturningRevealsAfresh()
    {
        Load("LevelGen");
        var original = new Material(Shader.Find("Sprites/Default"));
        DangerObject marked = null;
        GameObject tagged = null;
        Host.Build(() =>
        {
            marked = Scenes.Box("Marked", null, 2, 4, 1, 1, collider: false).AddComponent<DangerObject>();
            tagged = Scenes.Box("Tagged", null, 3, 4, 1, 1, collider: false);
            tagged.tag = "Obstacle";
            // One material instance is shared by both objects: one is picked up through its
            // DangerObject, the other through the Obstacle tag.
            marked.GetComponent<SpriteRenderer>().sharedMaterial = tagged.GetComponent<SpriteRenderer>().sharedMaterial = original;
        });
        Host.Frame();
        // Being registered swaps each renderer to a different material.
        Assert.NotSame(original, marked.GetComponent<SpriteRenderer>().sharedMaterial);
        Assert.NotSame(original, tagged.GetComponent<SpriteRenderer>().sharedMaterial);

        Host.Run(1f);
        marked.gameObject.SetActive(false);
        Vfx.Unregister(tagged);
        // Deactivating the DangerObject and unregistering the tagged object both restore the very
        // same original instance.
        Assert.Same(original, marked.GetComponent<SpriteRenderer>().sharedMaterial);
        Assert.Same(original, tagged.GetComponent<SpriteRenderer>().sharedMaterial);

        marked.gameObject.SetActive(true);
        Host.Frame();
        Assert.NotSame(original, marked.GetComponent<SpriteRenderer>().sharedMaterial);
        // Reactivating the object swaps the material again, and the reveal starts over from almost
        // zero.
        Assert.True(Block(marked.gameObject).GetFloat("_RevealAlpha") < 0.1f);
    }

    [Fact]
    public void AShakeOffsetsAndPunchesTheCameraAndDecays()
    {
        Load("LevelGen");
        Host.Run(1f);
        // At rest the camera sits at y 2.5 with orthographic size 5.
        Assert.Equal(2.5f, Cam.transform.position.y, 3);
        Assert.Equal(5f, Cam.orthographicSize, 3);
        Vfx.AddShake(1f, 1f);
        bool moved = false;
        for (int f = 0; f < 30; f++)
        {
            Host.Frame();
            // The shake counts as moving once the camera strays more than 0.05 from its rest
            // height in any of the 30 frames.
            moved |= System.Math.Abs(Cam.transform.position.y - 2.5f) > 0.05f;
        }
        Assert.True(moved);
        Assert.True(Cam.orthographicSize > 5.1f);
        // Two seconds later the camera is back at rest to three decimals.
        Host.Run(2f);
        Assert.Equal(2.5f, Cam.transform.position.y, 3);
        Assert.Equal(5f, Cam.orthographicSize, 3);
    }

    [Fact]
    public void ModeSwapsAndJumpPadsPulsePostProcessing()
    {
        Load("LevelGen");
        VolumeProfile profile = Find<Volume>("PostProcess").profile;
        profile.TryGet(out Bloom bloom);
        profile.TryGet(out ChromaticAberration chroma);
        Host.Run(0.5f);
        Player.updateState(EPlayerMovementState.Gravity);
        Host.Run(0.1f);
        // A mode swap pulses both bloom and chromatic aberration above 0.1, and both fade below
        // 0.01 within three seconds.
        Assert.True(bloom.intensity.value > 0.1f);
        Assert.True(chroma.intensity.value > 0.1f);
        Host.Run(3f);
        Assert.True(bloom.intensity.value < 0.01f);
        Assert.True(chroma.intensity.value < 0.01f);

        Vfx.NotifyJumpPad();
        Host.Run(0.1f);
        // A jump pad pulses chromatic aberration only.
        Assert.True(chroma.intensity.value > 0.05f);
        Assert.True(bloom.intensity.value < 0.01f);
    }

    [Fact]
    public void AnObstacleHitBurstsAndHoldsTheHitPauseAndRestartClearsIt()
    {
        Load("LevelGen");
        Host.Run(0.5f);
        ParticleSystem impact = Systems(Vfx.transform, "Impact")[0];
        Assert.False(impact.isPlaying);
        Vfx.NotifyObstacleHit(new Vector3(3, 2, 0));
        Assert.True(impact.isPlaying);
        Assert.Equal(new Vector3(3, 2, 0), impact.transform.position);
        // A hit sets the time scale to 0.05, holds it for at least 0.05 seconds and restores 1 by
        // 0.1 seconds.
        Assert.Equal(0.05f, Time.timeScale);
        Host.Run(0.05f);
        Assert.Equal(0.05f, Time.timeScale);
        Host.Run(0.05f);
        Assert.Equal(1f, Time.timeScale);

        Transform tile = SpawnTile("Spike");
        Host.Run(1f);
        Vfx.NotifyObstacleHit(Vector3.zero);
        // A restart in the same frame as a hit clears the hit pause and trauma at once. It also
        // restarts the danger reveal, and no pause returns afterwards.
        Vfx.NotifyRestart();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, Host.Get<float>(Vfx, "trauma"));
        Host.Frame();
        Assert.True(Block(tile.Find("DangerObject").gameObject).GetFloat("_RevealAlpha") < 0.1f);
        Host.Run(0.2f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void APickupsMotesFlyToTheCounterWithRisingClacks()
    {
        Load("LevelGen");
        Transform tile = SpawnTile("Pickups");
        CollectibleScript[] pickups = tile.GetComponentsInChildren<CollectibleScript>();
        // Only the first pickup stays active, so every mote and clack comes from it.
        pickups[1].gameObject.SetActive(false);
        pickups[2].gameObject.SetActive(false);
        RectTransform counter = Find<RectTransform>("Pickups");
        Vector3 baseScale = counter.localScale;
        AudioSource clack = Host.Get<AudioSource>(Vfx, "collectAudioSource");

        Player.transform.position = new Vector3(24, 0.5f, 0);
        Assert.True(RunUntil(() => !pickups[0].GetComponent<SpriteRenderer>().enabled, 1f));
        Host.Frame();
        Transform flight = Find<Transform>("VFX_CollectFlight");
        Assert.Same(Find<Transform>("Canvas"), flight.parent);
        // Collecting the pickup activates eight motes under the Canvas.
        Assert.Equal(8, Enumerable.Range(0, flight.childCount).Count(i => flight.GetChild(i).gameObject.activeSelf));
        Assert.True(RunUntil(() => clack.oneShots.Count > 0, 1f));
        // The first clack plays when a mote reaches the counter, which then swells above its base
        // scale.
        Assert.True(counter.localScale.x > baseScale.x);
        Assert.Equal(1f, clack.oneShots[0].pitch);

        Host.Run(1.5f);
        Assert.Equal(8, clack.oneShots.Count);
        // Each clack is 0.06 higher than the one before, so the eight run from 1.00 up to 1.42.
        for (int i = 1; i < 8; i++) Assert.Equal(clack.oneShots[i - 1].pitch + 0.06f, clack.oneShots[i].pitch, 4);
        Assert.Equal(0, Enumerable.Range(0, flight.childCount).Count(i => flight.GetChild(i).gameObject.activeSelf));
        // Once all motes have landed, none stays active and the counter is back at its base scale.
        Assert.Equal(baseScale, counter.localScale);

        pickups[1].gameObject.SetActive(true);
        Player.transform.position = new Vector3(28, 0.5f, 0);
        Assert.True(RunUntil(() => clack.oneShots.Count > 8, 2f));
        // The next pickup's clacks start again at pitch 1.
        Assert.Equal(1f, clack.oneShots[8].pitch);
    }
}
