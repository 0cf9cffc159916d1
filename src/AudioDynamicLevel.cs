/*
 * Runs the level music through three AudioSources and an AudioMixer's exposed highpass, lowpass
 * and pitch parameters. Start sets the opening mixer values, subscribes to the player's state
 * event and runs the reveal, a highpass sweep that ends by calling SwitchClip. SwitchClip
 * schedules the transition and the main loop back to back on the DSP clock. A Dead state lowers
 * pitch and lowpass and returns to the looping intro, and Restart ramps back up and schedules the
 * handoff again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

public class AudioDynamicLevel : MonoBehaviour
{
    [SerializeField] private float revealDuration = 3f;
    [SerializeField] private float startHighpass = 22000f; // HRTF/Effekt-ab (aktuell)
    [SerializeField] private float startCutoff = 1000f; // Effekt-ab (aktuell)
    [SerializeField] private float targetCutoff = 22000f; // effekt-an
    [SerializeField] private float deathPitchStart = 1f;
    [SerializeField] private float deathPitchEnd = 0.25f;
    [SerializeField] private float deathFadeOut = 2f;
    [SerializeField] private AudioSource introLoop;
    [SerializeField] private AudioSource transition;
    [SerializeField] private AudioSource mainLoop;
    [SerializeField] private AudioMixer musicMixer;
    [SerializeField] private float targetHighpass; // Ziel: HRTF/Effekt-an


    private Coroutine _revealCoroutine;
    private Coroutine _playerDeathCoroutine;
    private Coroutine _toRestartCoroutine;
    PlayerMovement player;

    void Start()
    {
        // These names must match parameters exposed on musicMixer; the lowpass starts open at
        // targetCutoff, so only the highpass shapes the sound until a death.
        musicMixer.SetFloat("LevelMusicHighpassFreq", startHighpass);
        musicMixer.SetFloat("LevelMusicPitch", deathPitchStart);
        musicMixer.SetFloat("LevelMusicLowpassFreq", targetCutoff);

        player = GameManager.instance.getPlayer();
        // Needs GameManager.instance and its player before this Start runs; OnDestroy removes the
        // handler again.
        player.PlayerSwitchStateEvent += checkForPlayerDeath;
        PlayRevealTransition();
    }
    private void checkForPlayerDeath(EPlayerMovementState newState)
    {
        if (player.isTutorial)
        {
            return;
        }
        if (newState == EPlayerMovementState.Dead)
        {
            PlayerDied();
        }
    }


    /// <summary>
    /// Startet den Übergangs-Reveal: sanfter Bass-Boost über den Highpass
    /// </summary>
    public void PlayRevealTransition()
    {
        introLoop.volume = 1f;
        // Stopping the running reveal first keeps two coroutines from writing the same highpass
        // parameter.
        if (_revealCoroutine != null)
            StopCoroutine(_revealCoroutine);

        _revealCoroutine = StartCoroutine(RevealCoroutine());
    }

    private IEnumerator RevealCoroutine()
    {
        float elapsed = 0f;
        // Unscaled time keeps the sweep going while Time.timeScale is 0; with revealDuration 0 the
        // loop is skipped and only the final value is set.
        while (elapsed < revealDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            // Smooth-Step für organischen Verlauf
            t = t * t * (3f - 2f * t);

            // Bass-Boost: Highpass von startHighpass → targetHighpass
            float hp = Mathf.Lerp(startHighpass, targetHighpass, t);
            // On the last frame t can pass 1, and 1.1 smooths to 0.968, so the value set after the
            // loop is what reaches targetHighpass.
            musicMixer.SetFloat("LevelMusicHighpassFreq", hp);

            yield return null;
        }

        // Safety: Sicherheit garantiert endgültige Werte
        musicMixer.SetFloat("LevelMusicHighpassFreq", targetHighpass);

        _revealCoroutine = null;
        // Only a sweep that finishes reaches this line, so a reveal stopped partway never
        // schedules the handoff.
        StartCoroutine(SwitchClip());
    }

    private IEnumerator SwitchClip()
    {
        // 1) LoopA nach seinem Zyklus enden lassen
        introLoop.loop = false;

        // 2) Berechne den DSP-Zeitpunkt, an dem LoopA fertig ist:
        //    samples verbleibend = clip.samples − timeSamples
        //    Zeit bis Ende = Samples/Frequenz
        double samplesLeft = introLoop.clip.samples - introLoop.timeSamples;
        // Example: a 441000-sample clip at 44100 Hz that is at sample 220500 leaves 5 s, so the
        // transition starts 5 s from now and the main loop after that plus the transition's
        // length.
        double secsLeft = samplesLeft / introLoop.clip.frequency;
        double schedStart = AudioSettings.dspTime + secsLeft;

        double schedEnd = schedStart+transition.clip.length;
        // 4) Scheduled Play für Filler (Start exakt nach LoopA)
        transition.PlayScheduled(schedStart);
        // Both starts use the DSP clock, so the clips join independent of frame timing.
        mainLoop.PlayScheduled(schedEnd);
        yield return null;
    }

    private IEnumerator PlayerDeath()
    {
        float elapsed = 0f;
        while (elapsed < revealDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            // Smooth-Step für organischen Verlauf
            t = t * t * (3f - 2f * t);

            // Pitch: deathPitchStart → deathPitchEnd
            float p = Mathf.Lerp(deathPitchStart, deathPitchEnd, t);
            // With the default fields, t 0.5 gives pitch 0.625 and a lowpass of 11500 Hz.
            musicMixer.SetFloat("LevelMusicPitch", p);

            // Lowpass: targetCutoff → startCutoff
            float lp = Mathf.Lerp(targetCutoff, startCutoff, t);
            musicMixer.SetFloat("LevelMusicLowpassFreq", lp);

            yield return null;
        }
        // The intro restarts on loop with mixer pitch 0.5 and lowpass at startCutoff, the values
        // RestartAudioUp ramps up from.
        mainLoop.Stop();
        transition.Stop();
        introLoop.Play();
        introLoop.loop = true;
        musicMixer.SetFloat("LevelMusicPitch", 0.5f);
        musicMixer.SetFloat("LevelMusicLowpassFreq", startCutoff);
        _playerDeathCoroutine = null;
    }
    public void PlayerDied()
    {
        if (_playerDeathCoroutine != null)
            StopCoroutine(_playerDeathCoroutine);

        _playerDeathCoroutine = StartCoroutine(PlayerDeath());
    }

    private IEnumerator RestartAudioUp()
    {
        // Mixer pitch jumps to 1 at once, while the intro source's own pitch ramps from 0.5 to 1
        // as the lowpass opens.
        musicMixer.SetFloat("LevelMusicPitch", 1f);
        float elapsed = 0f;

        while (elapsed < revealDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            // Smooth-Step für organischen Verlauf
            t = t * t * (3f - 2f * t);

            float p = Mathf.Lerp(0.5f, 1f, t);
            introLoop.pitch = p;
            float lp = Mathf.Lerp(startCutoff, targetCutoff, t);
            musicMixer.SetFloat("LevelMusicLowpassFreq", lp);
            yield return null;
        }

        introLoop.pitch = 1f;
        musicMixer.SetFloat("LevelMusicLowpassFreq", targetCutoff);
        _toRestartCoroutine = null;
        mainLoop.pitch = 1f;
        transition.pitch = 1f;
        // SwitchClip clears the intro's loop flag again, so the intro ends after its current cycle
        // and hands off to the transition.
        StartCoroutine(SwitchClip());
    }
    public void Restart()
    {
        if (_toRestartCoroutine != null)
            StopCoroutine(_toRestartCoroutine);

        _toRestartCoroutine = StartCoroutine(RestartAudioUp());
    }
    void OnDestroy()
    {
        player.PlayerSwitchStateEvent -= checkForPlayerDeath;
    }
}
