/*
 * Builds Unity particle systems for four effect kinds (engine exhaust, action burst, impact and
 * spawn) from a material set, a fallback material and two colours. Each public builder makes one
 * root system through MakeSystem, configures its modules through small shared helpers, and for
 * impact and spawn adds companion systems parented under that root. Every system is returned
 * stopped, so the caller must call Play on the root; child systems play with it through Unity's
 * default withChildren behaviour. Integer style modes 1 and 2 pick glow and spark; any other value
 * falls through to the ember preset.
 */
using UnityEngine;

// Builds the per-style particle presets for engine, action, impact and
// spawn effects.
//
// Pick() uses the per-style material, then the `glow` fallback, then the
// caller's single shared material.

[System.Serializable]
public class VFXMaterialSet
{
    public Material glow;   // fallback
    public Material ember;  // engine
    public Material orb;    // action
    public Material spark;  // impact
    public Material shard;  // impact
    public Material flare;  // spawn
    public Material ring;   // spawn
    public Material puff;   // spawn
    public Material chevron;

    /// <summary>
    /// Resolves a material in three steps: the specific one if set, else glow, else lastResort. For
    /// example, Pick(orb, fallback) with orb and glow both null returns fallback. Pick(null,
    /// fallback) skips the first step, which is how the builders get their shared effects material
    /// for trails.
    /// </summary>
    public Material Pick(Material specific, Material lastResort)
    {
        if (specific != null) return specific;
        if (glow != null)     return glow;
        return lastResort;
    }
}

/// <summary>
/// The builders share no state beyond the three static size curves at the bottom. Each call creates
/// new GameObjects under the given parent.
/// </summary>
public static class VFXParticleFactory
{
    // A tiny gradient helper. Alpha starts full, is held near full
    // through the middle, then fades to zero at the end.
    private static Gradient Fade(Color a, Color b)
    {
        // Colour blends linearly from a at birth to b at death, while alpha runs 1 → 0.85 at 40%
        // of life → 0. At 20% of life alpha is about 0.925; at 70% it is halfway from 0.85 to 0,
        // so 0.425.
        var g = new Gradient();
        g.SetKeys(
            new GradientColorKey[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.85f, 0.4f), new GradientAlphaKey(0f, 1f) }
        );
        return g;
    }

    /// <summary>
    /// Creates a child GameObject with a ParticleSystem whose renderer uses mat for particles and
    /// trailMat, or mat if that is null, for trails. Helpers below read the renderer back with
    /// GetComponent, so they must run after this.
    /// </summary>
    private static ParticleSystem MakeSystem(string name, Transform parent, Material mat, Material trailMat, int sortingOrder)
    {
        var go = new GameObject(name);
        // Passing false keeps local coordinates, so the effect sits exactly at the parent's origin
        // rather than at the world origin.
        go.transform.SetParent(parent, false);
        var ps = go.AddComponent<ParticleSystem>();
        // Module properties like main are handles whose setters write straight into the system, so
        // assigning through this local takes effect.
        var main = ps.main;
        main.playOnAwake = false;
        // A system added in play mode starts at once; stopped and cleared, it waits for Play and
        // takes the durations set below.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // World simulation leaves already-emitted particles behind when the parent moves, which is
        // what lets rateOverDistance lay a trail of puffs.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        // Hierarchy scaling makes the whole effect grow or shrink with the parent transform's
        // scale.
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        var r = go.GetComponent<ParticleSystemRenderer>();
        r.material = mat;
        r.trailMaterial = trailMat != null ? trailMat : mat;
        // Higher sortingOrder draws on top within the same sorting layer: engine 6, action 8,
        // spawn 17 to 19, impact 20 and its flash 21.
        r.sortingOrder = sortingOrder;
        return ps;
    }

    private static void RandomSpin(ParticleSystem ps, float tumble = 0f)
    {
        var main = ps.main;
        // Start rotation is in radians, so 0 to 2π gives each particle a random facing.
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        // A tumble of 0 leaves the rotation-over-lifetime module off; a positive value spins each
        // particle at a random rate between -tumble and +tumble radians per second.
        if (tumble > 0f)
        {
            var rot = ps.rotationOverLifetime;
            rot.enabled = true;
            rot.z = new ParticleSystem.MinMaxCurve(-tumble, tumble);
        }
    }

    // World-space drift, for embers that hang and lift.
    private static void SetVelocity(ParticleSystem ps, float xMin, float xMax, float yMin, float yMax)
    {
        var vel = ps.velocityOverLifetime;
        vel.enabled = true;
        // Velocities are world-axis offsets added to each particle. With the engine ember's x
        // range of -5.5 to -3.2 and a life of up to 0.6 s, a particle drifts as far as 3.3 units
        // along -x.
        vel.space = ParticleSystemSimulationSpace.World;
        vel.x = new ParticleSystem.MinMaxCurve(xMin, xMax);
        vel.y = new ParticleSystem.MinMaxCurve(yMin, yMax);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
    }

    // The orbital module swirls around the Z axis.
    private static void SetOrbital(ParticleSystem ps, float zMin, float zMax)
    {
        // Linear axes are zeroed so that only the orbital Z term moves particles, circling them
        // around the system's Z axis at a random rate between zMin and zMax.
        var vel = ps.velocityOverLifetime;
        vel.enabled = true;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.y = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.orbitalX = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.orbitalY = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.orbitalZ = new ParticleSystem.MinMaxCurve(zMin, zMax);
    }

    /// <summary>
    /// Radial velocity pushes particles away from the system centre for positive values and pulls
    /// them toward it for negative ones; linear axes are zeroed so only that term applies.
    /// </summary>
    private static void SetRadial(ParticleSystem ps, float vMin, float vMax)
    {
        var vel = ps.velocityOverLifetime;
        vel.enabled = true;
        vel.space = ParticleSystemSimulationSpace.World;
        vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.y = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        vel.radial = new ParticleSystem.MinMaxCurve(vMin, vMax);
    }

    private static void SetNoise(ParticleSystem ps, float strength, float frequency, float scroll)
    {
        // Turbulence: strength sets how far particles are pushed, frequency how tight the swirls
        // are, and scrollSpeed how fast the noise field changes over time.
        var noise = ps.noise;
        noise.enabled = true;
        noise.strength = strength;
        noise.frequency = frequency;
        noise.scrollSpeed = scroll;
        noise.quality = ParticleSystemNoiseQuality.Medium;
    }

    // Velocity-scaled stretch turns sparks into streaks.
    private static void SetStretch(ParticleSystem ps, float velocityScale, float lengthScale)
    {
        // In Stretch mode a particle's length grows with its speed times velocityScale, plus
        // lengthScale times its size, so fast sparks become long streaks.
        var r = ps.GetComponent<ParticleSystemRenderer>();
        r.renderMode = ParticleSystemRenderMode.Stretch;
        r.velocityScale = velocityScale;
        r.lengthScale = lengthScale;
    }

    // Wake off each particle.
    private static void SetupTrail(ParticleSystem ps, Color a, Color b, float ratio, float time)
    {
        // Trails draw with the renderer's trailMaterial, which MakeSystem always sets.
        var trails = ps.trails;
        trails.enabled = true;
        trails.mode = ParticleSystemTrailMode.PerParticle;
        // ratio is the fraction of particles that get a trail: 0.5 gives about half of them one.
        trails.ratio = ratio;
        // Trail lifetime is a multiplier of the owning particle's lifetime, so 0.25 keeps each
        // trail vertex for a quarter of that particle's life.
        trails.lifetime = new ParticleSystem.MinMaxCurve(time);
        trails.dieWithParticles = true;
        trails.inheritParticleColor = true;
        trails.colorOverLifetime = new ParticleSystem.MinMaxGradient(Fade(a, b));
        // Width starts at 0.6 at the head and tapers to zero along the trail via the shrink curve;
        // sizeAffectsWidth then scales this by particle size.
        trails.widthOverTrail = new ParticleSystem.MinMaxCurve(0.6f, shrink);
        trails.sizeAffectsWidth = true;
    }

    /// <summary>
    /// Shares the Fade gradient with the trail setup and scales size by the shrink curve, so a
    /// particle ends invisible and at zero size.
    /// </summary>
    private static void FadeAndShrink(ParticleSystem ps, Color a, Color b)
    {
        var col = ps.colorOverLifetime;
        col.enabled = true;
        col.color = new ParticleSystem.MinMaxGradient(Fade(a, b));
        var siz = ps.sizeOverLifetime;
        siz.enabled = true;
        // MinMaxCurve(1f, curve) is a curve times a multiplier of 1, so the size factor equals
        // shrink: 1 at birth, easing to 0 at death.
        siz.size = new ParticleSystem.MinMaxCurve(1f, shrink);
    }

    private static void FadeAndSwell(ParticleSystem ps, Color a, Color b)
    {
        var col = ps.colorOverLifetime;
        col.enabled = true;
        col.color = new ParticleSystem.MinMaxGradient(Fade(a, b));
        var siz = ps.sizeOverLifetime;
        siz.enabled = true;
        // Unlike shrink, swell grows particles from 0.65× to 1.25× of start size. A 0.34 glow puff
        // starts about 0.22 wide and ends 0.425 wide.
        siz.size = new ParticleSystem.MinMaxCurve(1f, swell);
    }

    // ---- Engine exhaust ----
    // mode: 0=ember, 1=glow, 2=spark.
    public static ParticleSystem BuildEngine(Transform parent, VFXMaterialSet mats, Material fallback,
                                             Color accent, Color tail, int mode)
    {
        // Resolves to glow, or to fallback when glow is null; used as the trail material for every
        // mode.
        var effectsMat = mats.Pick(null, fallback);
        ParticleSystem ps;

        // Mode 0 and any value other than 1 or 2 reach the default ember case.
        switch (mode)
        {
            case 1: // glow — a soft lingering burn
                ps = MakeSystem("Engine", parent, mats.Pick(mats.orb, fallback), effectsMat, 6);
                {
                    var main = ps.main;
                    main.loop = true;
                    main.startColor = accent;
                    main.maxParticles = 500;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 1.7f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.34f, 0.56f);
                    main.startSpeed = 0f;
                    // A small negative gravity makes glow puffs rise slowly instead of falling.
                    main.gravityModifier = -0.02f;
                    var emit = ps.emission;
                    emit.rateOverTime = 26f;
                    emit.rateOverDistance = 3f; // deposits a puff where we just were
                    var shape = ps.shape;
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radiusThickness = 1f;
                    shape.radius = 0.18f;
                    // Drift is mostly along world -x with a little vertical spread, so exhaust
                    // streams out behind when the parent faces +x.
                    SetVelocity(ps, -2.2f, -1.2f, -0.3f, 0.3f);
                    SetNoise(ps, 0.45f, 0.4f, 0.3f);
                    RandomSpin(ps, 0.6f);
                    FadeAndSwell(ps, accent, tail);
                }
                break;

            case 2: // spark — hot, streaking out behind
                ps = MakeSystem("Engine", parent, mats.Pick(mats.spark, fallback), effectsMat, 6);
                {
                    var main = ps.main;
                    main.loop = true;
                    main.startColor = accent;
                    main.maxParticles = 500;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.34f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.1f);
                    main.startSpeed = 0f;
                    var emit = ps.emission;
                    emit.rateOverTime = 75f;
                    var shape = ps.shape;
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radiusThickness = 1f;
                    shape.radius = 0.06f;
                    // Much faster drift than ember or glow: at -9 over a 0.34 s life a spark
                    // travels about 3 units.
                    SetVelocity(ps, -9f, -6f, -1.5f, 1.5f);
                    SetNoise(ps, 1.2f, 3f, 2f);
                    // Stretch at the speeds above gives streaks rather than round dots.
                    SetStretch(ps, 0.1f, 1.1f);
                    FadeAndShrink(ps, accent, tail);
                }
                break;

            default: // ember
                ps = MakeSystem("Engine", parent, mats.Pick(mats.ember, fallback), effectsMat, 6);
                {
                    var main = ps.main;
                    main.loop = true;
                    main.startColor = accent;
                    main.maxParticles = 500;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.6f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.28f);
                    main.startSpeed = 0f;
                    // Positive gravity makes embers sag as they drift back.
                    main.gravityModifier = 0.18f;
                    var emit = ps.emission;
                    emit.rateOverTime = 46f;
                    emit.rateOverDistance = 5f;
                    var shape = ps.shape;
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radiusThickness = 1f;
                    shape.radius = 0.09f;
                    SetVelocity(ps, -5.5f, -3.2f, -0.6f, 0.6f);
                    // Half of the embers get a trail lasting a quarter of their own lifetime.
                    SetupTrail(ps, accent, tail, 0.5f, 0.25f);
                    RandomSpin(ps, 0f);
                    FadeAndShrink(ps, accent, tail);
                }
                break;
        }

        return ps;
    }

    // ---- Action ----
    // mode: 0=ember, 1=glow, 2=spark.
    public static ParticleSystem BuildAction(Transform parent, VFXMaterialSet mats, Material fallback,
                                             Color accent, Color tail, int mode)
    {
        ParticleSystem ps;
        var effectsMat = mats.Pick(null, fallback);

        switch (mode)
        {
            case 1: // glow — a warm ring
                ps = MakeSystem("Action", parent, mats.Pick(mats.orb, fallback), effectsMat, 8);
                {
                    var main = ps.main;
                    // Action effects are one-shots: loop off, a 0.5 s cycle, and all particles
                    // from bursts at time 0 with no continuous emission.
                    main.loop = false;
                    main.duration = 0.5f;
                    main.startColor = accent;
                    main.maxParticles = 200;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.75f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.26f, 0.42f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 1.2f);
                    var emit = ps.emission;
                    emit.rateOverTime = 0f;
                    emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)18) });
                    // Edge burst for the ring.
                    var shape = ps.shape;
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radius = 0.16f;
                    shape.radiusThickness = 0f;
                    // Orbital swirl spins the ring's particles around its centre while startSpeed
                    // pushes them outward.
                    SetOrbital(ps, 3f, 4.5f);
                    SetNoise(ps, 0.15f, 0.5f, 0.2f);
                    RandomSpin(ps, 0.8f);
                    FadeAndSwell(ps, accent, tail);
                }
                break;

            case 2: // spark — hot start
                ps = MakeSystem("Action", parent, mats.Pick(mats.spark, fallback), effectsMat, 8);
                {
                    var main = ps.main;
                    main.loop = false;
                    main.duration = 0.5f;
                    main.startColor = accent;
                    main.maxParticles = 200;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.34f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.2f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(9f, 16f);
                    var emit = ps.emission;
                    emit.rateOverTime = 0f;
                    // The spark burst is large and fast (9 to 16 units/s), so the stretch below
                    // turns it into a spray of streaks.
                    emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)38) });
                    var shape = ps.shape;
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radius = 0.05f;
                    shape.radiusThickness = 1f;
                    SetNoise(ps, 1.5f, 4f, 3f);
                    SetStretch(ps, 0.08f, 1.1f);
                    FadeAndShrink(ps, accent, tail);
                }
                break;

            default: // ember
                ps = MakeSystem("Action", parent, mats.Pick(mats.ember, fallback), effectsMat, 8);
                {
                    var main = ps.main;
                    main.loop = false;
                    main.duration = 0.5f;
                    main.startColor = accent;
                    main.maxParticles = 200;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.65f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.3f, 0.55f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(5.5f, 10f);
                    // Gravity plus an upward velocity of 0.5 to 2.5 gives embers a short arc: they
                    // rise, then fall.
                    main.gravityModifier = 0.35f;
                    var emit = ps.emission;
                    emit.rateOverTime = 0f;
                    emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)30) });
                    var shape = ps.shape;
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radius = 0.08f;
                    shape.radiusThickness = 1f;
                    SetVelocity(ps, -1f, 1f, 0.5f, 2.5f);
                    SetupTrail(ps, accent, tail, 0.4f, 0.2f);
                    RandomSpin(ps, 0f);
                    FadeAndShrink(ps, accent, tail);
                }
                break;
        }

        return ps;
    }

    // ---- Impact ----
    // `hot` is the core colour; mode: 0=ember, 1=glow, 2=spark.
    public static ParticleSystem BuildImpact(Transform parent, VFXMaterialSet mats, Material fallback,
                                             Color hot, Color accent, int mode)
    {
        // All modes share the impact's root settings below; the switch only changes colour, speed,
        // size, bursts and extra modules.
        var effectsMat = mats.Pick(null, fallback);
        // The shard material is the default; mode 2 swaps in spark after creation.
        var ps = MakeSystem("Impact", parent, mats.Pick(mats.shard, fallback), effectsMat, 20);
        {
            var main = ps.main;
            main.loop = false;
            main.duration = 0.6f;
            main.maxParticles = 400;
            var emit = ps.emission;
            emit.rateOverTime = 0f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.1f;
            shape.radiusThickness = 1f;

            // Mode 0 and any value other than 1 or 2 reach the default chunky-shard case.
            switch (mode)
            {
                case 1: // glow — one soft bloom
                    main.startColor = hot;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 6f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.2f, 0.45f);
                    emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)56) });
                    SetOrbital(ps, 3f, 5f);
                    SetupTrail(ps, hot, accent, 0.3f, 0.3f);
                    RandomSpin(ps, 2f);
                    break;

                case 2: // spark — hot core
                    // Only the particle material changes here; the trail material stays the shared
                    // effects material set by MakeSystem.
                    ps.GetComponent<ParticleSystemRenderer>().material = mats.Pick(mats.spark, fallback);
                    // Lifts the core colour 40% of the way toward white. For hot = (1, 0.2, 0),
                    // start colour becomes (1, 0.52, 0.4).
                    main.startColor = Color.Lerp(hot, Color.white, 0.4f);
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.5f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(5f, 14f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);
                    // Two bursts, 70 at once and 25 more 0.06 s later, for 95 particles in all,
                    // well under the 400 cap.
                    emit.SetBursts(new[] {
                        new ParticleSystem.Burst(0f, (short)70),
                        new ParticleSystem.Burst(0.06f, (short)25),
                    });
                    SetNoise(ps, 1.5f, 4f, 3f);
                    SetStretch(ps, 0.08f, 1.1f);
                    break;

                default: // ember — chunky shards
                    main.startColor = hot;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.7f);
                    main.startSpeed = new ParticleSystem.MinMaxCurve(4f, 11f);
                    main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.3f);
                    main.gravityModifier = 0.5f;
                    emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)70) });
                    SetupTrail(ps, hot, accent, 0.5f, 0.25f);
                    RandomSpin(ps, 3f);
                    break;
            }

            // Runs for every mode after the switch, so all impact particles fade from hot toward
            // accent and shrink to nothing.
            FadeAndShrink(ps, hot, accent);
        }

        // Companion flash — one big bloom on top.
        var flash = MakeSystem("Flash", ps.transform, mats.Pick(mats.flare, fallback), effectsMat, 21);
        {
            var main = flash.main;
            main.loop = false;
            main.duration = 0.3f;
            main.startLifetime = 0.22f;
            main.startSpeed = 0f;
            // Spark impacts get a larger flash, 1.6 instead of 1.2.
            main.startSize = mode == 2 ? 1.6f : 1.2f;
            // A single flash particle, tinted 55% of the way from hot toward white, then faded
            // from white to accent by FadeAndShrink.
            main.startColor = Color.Lerp(hot, Color.white, 0.55f);
            main.maxParticles = 8;
            var emit = flash.emission;
            emit.rateOverTime = 0f;
            emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)1) });
            FadeAndShrink(flash, Color.white, accent);
        }

        return ps;
    }

    // ---- Spawn ----
    // No style mode: an expanding ring, an inward gather and a delayed flash.
    public static ParticleSystem BuildSpawn(Transform parent, VFXMaterialSet mats, Material fallback,
                                            Color accent, Color tail)
    {
        // The ring is the root; the gather puff and the flash are its children and play with it.
        var effectsMat = mats.Pick(null, fallback);
        // The expanding ring behind the puff.
        var ps = MakeSystem("Spawn", parent, mats.Pick(mats.ring, fallback), effectsMat, 18);
        {
            var main = ps.main;
            main.loop = false;
            main.duration = 0.8f;
            main.startLifetime = 0.55f;
            main.startSpeed = 0f;
            // A single 2.2-wide particle that ringGrow starts at 0.44 and grows linearly to full
            // size; at half its life it is 1.32 wide.
            main.startSize = 2.2f;
            main.startColor = accent;
            main.maxParticles = 8;
            var emit = ps.emission;
            emit.rateOverTime = 0f;
            emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)1) });
            var siz = ps.sizeOverLifetime;
            siz.enabled = true;
            siz.size = new ParticleSystem.MinMaxCurve(1f, ringGrow);
            // Flat fade — a ring shouldn't shrink, it should thin.
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(accent, 0f), new GradientColorKey(accent, 1f) },
                new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) }
            );
            col.color = new ParticleSystem.MinMaxGradient(g);
        }

        // The puff burst, pulled inward.
        var puff = MakeSystem("Gather", ps.transform, mats.Pick(mats.puff, fallback), effectsMat, 17);
        {
            var main = puff.main;
            main.loop = false;
            main.duration = 0.6f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.5f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.26f);
            main.startColor = accent;
            main.maxParticles = 64;
            var emit = puff.emission;
            emit.rateOverTime = 0f;
            // Particles spawn on the rim of a 1.1-radius circle, since radiusThickness is 0, and
            // the negative radial velocity draws them toward the centre; at -2.2 over a 0.5 s life
            // a particle covers 1.1 units, the full radius.
            emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)26) });
            var shape = puff.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 1.1f;
            shape.radiusThickness = 0f;
            SetRadial(puff, -3.2f, -2.2f);
            RandomSpin(puff, 1f);
            FadeAndShrink(puff, accent, tail);
        }

        // A flash centred on the spawn point — the "pop".
        var flash = MakeSystem("Flash", ps.transform, mats.Pick(mats.flare, fallback), effectsMat, 19);
        {
            var main = flash.main;
            main.loop = false;
            main.duration = 0.4f;
            main.startLifetime = 0.3f;
            // The start delay holds the flash back by 0.18 s after Play, so the pop lands while
            // the gather is still closing in.
            main.startDelay = 0.18f;
            main.startSpeed = 0f;
            main.startSize = 1.1f;
            main.startColor = Color.Lerp(accent, Color.white, 0.5f);
            main.maxParticles = 4;
            var emit = flash.emission;
            emit.rateOverTime = 0f;
            emit.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)1) });
            FadeAndShrink(flash, Color.white, accent);
        }

        // Only the ring is returned; playing, stopping or destroying it carries its gather and
        // flash children along.
        return ps;
    }

    // Size curves: shrink to nothing, swell past full size, and the ring's
    // linear growth from a fifth to full size.
    private static readonly AnimationCurve shrink   = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
    /// <summary>
    /// Static readonly fields are initialised before the class is first used, so the builders above
    /// can refer to them even though they are declared last.
    /// </summary>
    private static readonly AnimationCurve swell    = AnimationCurve.EaseInOut(0f, 0.65f, 1f, 1.25f);
    /// <summary>
    /// Linear rather than eased, so the spawn ring grows at a steady rate over its whole life.
    /// </summary>
    private static readonly AnimationCurve ringGrow = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
}
