/*
 * Fades an Image's alpha between opaque and clear with coroutines driven by unscaled time, so
 * fades still advance while the time scale is zero. Awake falls back to an Image on the same
 * object. Start can force full opacity and then clear it after a delay. FadeIn goes from clear to
 * opaque and FadeOut the reverse. Each call starts its own coroutine and stops none, so
 * overlapping fades all write alpha in the same frames.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeToBlackScript : MonoBehaviour
{
    [SerializeField] private Image fadeImage;

    [Header("Auto Fade")]
    [SerializeField] private bool autoFadeIn;
    [SerializeField] private float autoFadeInDuration = 1f;
    [SerializeField] private float autoFadeInDelay;

    private void Awake()
    {
        if (fadeImage == null)
        {
            fadeImage = GetComponent<Image>();
        }
    }

    private void Start()
    {
        if (autoFadeIn)
        {
            SetAlpha(1f);
            StartCoroutine(AutoFadeInRoutine());
        }
    }

    private IEnumerator AutoFadeInRoutine()
    {
        if (autoFadeInDelay > 0f)
        {
            yield return new WaitForSeconds(autoFadeInDelay);
        }

        yield return FadeRoutine(1f, 0f, autoFadeInDuration);
    }

    public void FadeIn(float duration)
    {
        StartCoroutine(FadeRoutine(0f, 1f, duration));
    }

    public void FadeOut(float duration)
    {
        StartCoroutine(FadeRoutine(1f, 0f, duration));
    }

    private IEnumerator FadeRoutine(float startAlpha, float endAlpha, float duration)
    {
        float elapsed = 0f;
        SetAlpha(startAlpha);
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // With duration zero the loop never runs and the final SetAlpha jumps straight to
            // endAlpha; t can pass 1 on the last frame, but Lerp clamps it.
            float t = elapsed / duration;
            SetAlpha(Mathf.Lerp(startAlpha, endAlpha, t));
            yield return null;
        }
        SetAlpha(endAlpha);
    }

    private void SetAlpha(float alpha)
    {
        Color c = fadeImage.color;
        c.a = alpha;
        fadeImage.color = c;
    }
}
