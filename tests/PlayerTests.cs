/*
 * Builds a small arena for each test through Arena and the Scenes helpers, then lets the player
 * run on it by advancing the host clock. It checks the player's Rigidbody2D, its movement state
 * and the objects it touched. Press stands for one button press, and RunUntil acts as a bounded
 * wait whose result each test asserts. Modes change through gates placed a few units ahead of the
 * start, so most tests first wait for the state to switch before pressing.
 */
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Player control (G1 to G4, G6, G10 to G12): the modes, death, pickups, jump pads, gates and
/// camera zones on a floor and walls built for each test.
/// </summary>
public class PlayerTests : Play
{
    /// <summary>
    /// Read anew on each use, since the property is evaluated every time and each test builds a
    /// fresh player.
    /// </summary>
    private static Rigidbody2D Body => Player.GetComponent<Rigidbody2D>();

    [Fact]
    public void JumpDashJumpsWhenGroundedAndDashesOnceInTheAir()
    {
        Arena(a => { });
        Host.Run(0.5f);
        // The JumpDash ground speed is 7.
        Assert.Equal(7f, Body.linearVelocityX);
        Assert.True(Player.isGrounded());

        // On the ground a press jumps with a vertical speed between 9 and 10.
        Press();
        Assert.InRange(Body.linearVelocityY, 9f, 10f);
        Host.Run(0.2f);
        Assert.False(Player.isGrounded());
        // In the air a press dashes: x speed rises to 12–15, eases to 9–12 after 0.1 s with y held
        // at 0, and is back at 7 by 0.22 s.
        Press();
        Assert.InRange(Body.linearVelocityX, 12f, 15f);
        Host.Run(0.1f);
        Assert.InRange(Body.linearVelocityX, 9f, 12f);
        Assert.Equal(0f, Body.linearVelocityY);
        Host.Run(0.12f);
        Assert.Equal(7f, Body.linearVelocityX);

        // A second air press does nothing: x stays 7 and the player keeps falling.
        Press();
        Host.Frame();
        Assert.Equal(7f, Body.linearVelocityX);
        Assert.True(Body.linearVelocityY < 0f);

        // Landing makes the dash available again for the next jump.
        Assert.True(RunUntil(() => Player.isGrounded(), 2f));
        Press();
        Host.Run(0.2f);
        Press();
        Assert.True(Body.linearVelocityX > 7f);
    }

    [Fact]
    public void GravityPressesFlipTheGravityScale()
    {
        // A Gravity gate at x 3, after which the run speed is 8.
        Arena(a => Scenes.Gate(a, 3, EPlayerMovementState.Gravity));
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.Gravity, 2f));
        Host.Run(0.1f);
        float sign = System.Math.Sign(Body.gravityScale);
        Assert.Equal(8f, Body.linearVelocityX);
        // Switched off and on again, the button still acts once a press.
        Player.enabled = false;
        Player.enabled = true;

        // Each press flips the sign of gravityScale once, so two presses restore the starting
        // sign.
        Press();
        Host.Run(0.05f);
        Assert.Equal(-sign, System.Math.Sign(Body.gravityScale));
        Press();
        Host.Run(0.05f);
        Assert.Equal(sign, System.Math.Sign(Body.gravityScale));
        Host.Run(2f);
        // After 2 s of falling, the vertical speed is expected to lie between 8 and 9 rather than
        // keep growing.
        Assert.InRange(System.Math.Abs(Body.linearVelocityY), 8f, 9f);
    }

    [Fact]
    public void ZipZapPressesFlipTheDiagonal()
    {
        Arena(a => Scenes.Gate(a, 3, EPlayerMovementState.ZipZap));
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.ZipZap, 2f));
        Host.Run(0.1f);
        // ZipZap moves on the rising diagonal (8, 8), and each press flips only the y part.
        Assert.Equal(new Vector2(8, 8), Body.linearVelocity);
        Press();
        Host.Run(0.05f);
        Assert.Equal(new Vector2(8, -8), Body.linearVelocity);
        Press();
        Host.Run(0.05f);
        Assert.Equal(new Vector2(8, 8), Body.linearVelocity);
    }

    [Fact]
    public void AWallAheadKills()
    {
        // A 1-wide, 3-tall wall centred at x 5 has its face at x 4.5. The player must die before
        // reaching it, hidden, frozen as a static body, with particles and sound playing.
        Arena(a => Scenes.Box("Wall", a, 5, 1.5f, 1, 3, Scenes.GroundLayer));
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.Dead, 2f));
        Assert.True(Player.transform.position.x < 4.5f);
        Assert.False(Find<SpriteRenderer>("Player").enabled);
        Assert.False(Find<TrailRenderer>("Player").enabled);
        Assert.True(Find<ParticleSystem>("DeathParticles").isPlaying);
        Assert.True(Find<AudioSource>("Player").isPlaying);
        Assert.Equal(RigidbodyType2D.Static, Body.bodyType);
    }

    [Fact]
    public void FloorSeamsAndACeilingDoNotKill()
    {
        // A jump meets the ceiling at y 2.5. Three seconds later the player is still in JumpDash
        // past x 20, so neither head nor floor contact counts as a deadly hit.
        Arena(a => Scenes.Box("Ceiling", a, 50, 2.5f, 100, 1, Scenes.GroundLayer));
        Press();
        Host.Run(3f);
        Assert.Equal(EPlayerMovementState.JumpDash, Player.getCurrentState());
        Assert.True(Player.transform.position.x > 20f);
    }

    [Fact]
    public void AnObstacleTriggerKills()
    {
        // A spike placed at x 4.
        Arena(a => Scenes.Spike(a, 4));
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.Dead, 2f));
    }

    [Fact]
    public void TheMouseJumpsUnlessThePointerIsOverTheUi()
    {
        // The click at the screen centre is expected to land on the HUD panel, so it must not
        // jump.
        Arena(a => Scenes.Image("Panel", Scenes.Canvas("Hud").transform, 0, 0, 200, 200));
        Host.Run(0.2f);
        Host.MoveMouse(960, 540);
        Host.PressMouse();
        Host.Frame();
        Assert.True(Player.isGrounded());

        // Away from the panel, the same click jumps.
        Host.MoveMouse(100, 100);
        Host.PressMouse();
        Host.Frame();
        Assert.True(Body.linearVelocityY > 9f);
    }

    [Fact]
    public void APickupCountsOnceHoweverOftenItIsEntered()
    {
        Arena(a =>
        {
            // A pickup at x 3, y 0.5, with a gravity-free body sharing its spot on layer 0.
            Scenes.Pickup(a, 3, 0.5f);
            // Another body in the pickup before the player neither counts nor uses it up.
            Scenes.Box("Drone", a, 3, 0.5f, 0.5f, 0.5f, 0, true).AddComponent<Rigidbody2D>().gravityScale = 0f;
        });
        // Collecting raises the count to 1 and plays the pickup sound.
        Assert.True(RunUntil(() => GameManager.instance.getCollectibleCount() == 1, 2f));
        Assert.True(Find<AudioSource>("Pickup").isPlaying);
        Host.Run(0.3f);
        // The player is sent back to x 1 to run through the pickup a second time.
        Player.transform.position = new Vector3(1, 0.5f, 0);
        Host.Run(1f);

        // The count and the saved Collectibles both stay at 1, and the pickup's sprite stays
        // hidden.
        Assert.Equal(1, GameManager.instance.getCollectibleCount());
        Assert.Equal(1, PlayerPrefs.GetInt("Collectibles"));
        Assert.False(Find<SpriteRenderer>("Pickup").enabled);
    }

    [Fact]
    public void AJumpPadThrowsSlowsAndTakesControlForItsTimer()
    {
        Arena(a => Scenes.Pad(a, 4));
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.Scripted, 2f));
        // The default pad throws at 12 along up turned by -30°, which is (6, 10.39).
        Vector2 thrown = Quaternion.Euler(0, 0, -30) * Vector3.up * 12f;
        Assert.Equal(thrown, Body.linearVelocity);

        // After 0.45 s control returns in JumpDash at 75% of 7, which is 5.25. Landing then
        // restores full speed.
        Host.Run(0.45f);
        Assert.Equal(EPlayerMovementState.JumpDash, Player.getCurrentState());
        Assert.Equal(7f * 0.75f, Body.linearVelocityX, 3);
        Assert.True(RunUntil(() => Player.isGrounded(), 2f));
        Host.Run(0.1f);
        Assert.Equal(7f, Body.linearVelocityX);
    }

    [Fact]
    public void AJumpPadNeedingInputWaitsForAPressInside()
    {
        // A pad 2 wide centred at x 4 that fires only on a press.
        Arena(a => Host.Set(Scenes.Add<JumpPad>(Scenes.Box("JumpPad", a, 4, 0.15f, 2f, 0.3f, Scenes.JumpPadLayer, true)), "needsInputToTrigger", true));
        // Past x 3.5 the player is inside the pad, yet the state does not change until the press,
        // which switches it at once.
        Assert.True(RunUntil(() => Player.transform.position.x > 3.5f, 2f));
        Assert.Equal(EPlayerMovementState.JumpDash, Player.getCurrentState());
        Press();
        Assert.Equal(EPlayerMovementState.Scripted, Player.getCurrentState());
    }

    [Fact]
    public void APadCanAimAtItsWidgetPointAndEndTheScriptedTimerEarly()
    {
        Arena(a =>
        {
            // The first pad, turned -30°, throws with a 1 s control timer.
            GameObject pad = Scenes.Box("JumpPad", a, 4, 0.15f, 1f, 0.3f, Scenes.JumpPadLayer, true);
            pad.transform.localRotation = Quaternion.Euler(0, 0, -30);
            Scenes.Add<JumpPad>(pad, "boostStrength", 12f, "playerLoseControlTimer", 1f);
            // The second pad at (7, 1.7) has a widget vector of (10, 0), so its aim point is (17,
            // 1.7). It ends the timer early and switches to ZipZap.
            GameObject aimed = Scenes.Box("AimedPad", a, 7, 1.7f, 1f, 1f, Scenes.JumpPadLayer, true);
            aimed.AddComponent<Vector2WidgetComponent>().DirectionVector = new Vector2(10, 0);
            Scenes.Add<JumpPad>(aimed, "boostStrength", 12f, "overrideJumpAngle", true, "endScriptTimerEarly", true,
                "overrideEndEarlyState", true, "changePlayerStateOnEarlyEnd", EPlayerMovementState.ZipZap);
        });
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.ZipZap, 2f));
        // The throw points from the player toward (17, 1.7) at speed 12.
        Vector2 aim = ((Vector2)new Vector3(17, 1.7f, 0) - (Vector2)Player.transform.position).normalized * 12f;
        Assert.Equal(aim.x, Body.linearVelocityX, 3);
        Assert.Equal(aim.y, Body.linearVelocityY, 3);
        // Running past the first pad's 1 s timer does not undo the early switch to ZipZap.
        Host.Run(1.2f);
        Assert.Equal(EPlayerMovementState.ZipZap, Player.getCurrentState());
    }

    [Fact]
    public void ADeathDuringAPadsTimerStaysADeath()
    {
        Arena(a => Scenes.Pad(a, 4));
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.Scripted, 2f));
        // A death during a pad's timer must not be undone when the timer ends: after 1 s the state
        // is still Dead and the body still at rest.
        Player.PlayerDied();
        Host.Run(1f);
        Assert.Equal(EPlayerMovementState.Dead, Player.getCurrentState());
        Assert.Equal(Vector2.zero, Body.linearVelocity);
    }

    [Fact]
    public void AGateShowsOnlyOutsideItsModeAndSwitchesOnEntry()
    {
        Arena(a =>
        {
            // Gates at x 4 for Gravity and at x 40 for JumpDash.
            Scenes.Gate(a, 4, EPlayerMovementState.Gravity);
            Scenes.Gate(a, 40, EPlayerMovementState.JumpDash);
        });
        // The JumpDash gate is hidden while the player is already in JumpDash. It appears once the
        // mode becomes Gravity, and the Gravity gate stays shown after it has been used.
        GameObject back = Find<Transform>("GateJumpDash").gameObject;
        Assert.False(back.activeSelf);
        Assert.True(RunUntil(() => Player.getCurrentState() == EPlayerMovementState.Gravity, 2f));
        Assert.True(back.activeSelf);
        Assert.True(Find<Transform>("GateGravity").gameObject.activeSelf);
    }

    [Fact]
    public void ACameraZoneChangesTheCameraOnTheFirstEntryOnly()
    {
        GameObject target = null;
        Arena(a =>
        {
            target = Scenes.Obj("Lookout", a, 50, 10);
            // A 7-tall trigger at x 4 makes the camera follow Lookout at (50, 10) on both axes,
            // with x offset 1 and size 7.
            Scenes.Add<CamChangeScript>(Scenes.Box("CameraZone", a, 4, 3.5f, 0.5f, 7, 0, true), "overrideTarget", true,
                "overrideTargetObject", target, "followX", true, "followY", true, "newXOffset", 1f, "newYOffset", 0f, "newCamSize", 7f);
        });
        CamFollowScript follow = Find<CamFollowScript>("Main Camera");
        Assert.True(RunUntil(() => follow.camSize == 7f, 2f));
        Assert.Same(target, follow.followTarget);
        Host.Run(1f);
        Assert.InRange(follow.transform.position.x, 48f, 52f);
        Assert.InRange(Find<Camera>("Main Camera").orthographicSize, 6.9f, 7f);

        // The size is changed by hand and the player is sent back through the zone. The size stays
        // 5, so the zone acts only on its first entry.
        follow.camSize = 5f;
        Player.transform.position = new Vector3(0, 0.5f, 0);
        Host.Run(1f);
        Assert.Equal(5f, follow.camSize);
    }
}
