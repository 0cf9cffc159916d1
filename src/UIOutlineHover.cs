/*
 * Makes a border image pulse while the pointer is over a separate hitbox image. Awake reuses or
 * adds a UIHoverReporter on the hitbox and points its callbacks at the hovering flag. Update moves
 * a 0–1 fade value toward that flag and multiplies it by a sine pulse to set the border alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOutlineHover : MonoBehaviour
{
    [Header("Border")]
    public Image borderImage;

    [Header("Hover Detection")]
    public Image hitboxImage;

    [Header("Outline Settings")]
    public float    pulseSpeed       = 3f;
    [Range(0f, 1f)]
    public float    pulseMinAlpha    = 0.5f;

    [Header("Fade Transition")]
    public float    fadeDuration     = 0.15f;

    /// <summary>
    /// The fade envelope runs from 0, hidden, to 1, fully shown.
    /// </summary>
    private float _hoverValue = 0f;
    private bool  _hovering   = false;

    [Header("Sound")]
    [SerializeField] private AudioSource hoverSFX;

    private void Awake()
    {
        if (borderImage == null) { Debug.LogWarning($"[UIOutlineHover] No border Image assigned on '{name}'."); enabled = false; return; }
        if (hitboxImage == null) { Debug.LogWarning($"[UIOutlineHover] No hitbox Image assigned on '{name}'.");  enabled = false; return; }

        UIHoverReporter reporter = hitboxImage.gameObject.GetComponent<UIHoverReporter>()
                                ?? hitboxImage.gameObject.AddComponent<UIHoverReporter>();

        // The callbacks are assigned rather than added, so a second UIOutlineHover using the same
        // hitbox replaces the first one's callbacks.
        reporter.OnEnter = () => { _hovering = true;  hoverSFX.Play(); };
        reporter.OnExit  = () => { _hovering = false; };

        // Start fully invisible so no residual flash before first hover
        borderImage.color = new Color(borderImage.color.r, borderImage.color.g, borderImage.color.b, 0f);
    }

    private void Update()
    {
        float target = _hovering ? 1f : 0f;
        // With fadeDuration 0.15, the value crosses from 0 to 1 in 0.15 s of scaled time.
        _hoverValue  = Mathf.MoveTowards(_hoverValue, target, Time.deltaTime / fadeDuration);

        // Once fully faded, alpha is pinned to 0 and the pulse is skipped; otherwise, with
        // pulseMinAlpha 0.5, a half-faded hover shows alpha between 0.25 and 0.5.
        if (_hoverValue <= 0f)
        {
            borderImage.color = new Color(borderImage.color.r, borderImage.color.g, borderImage.color.b, 0f);
            return;
        }

        // Oscillate between pulseMinAlpha and 1, period = (2π / pulseSpeed) seconds
        float pulse = pulseMinAlpha + (1f - pulseMinAlpha) * (0.5f + 0.5f * Mathf.Sin(Time.time * pulseSpeed));

        // Multiply fade envelope by pulse so the pulse fades out cleanly with the hover
        borderImage.color = new Color(borderImage.color.r, borderImage.color.g, borderImage.color.b, _hoverValue * pulse);
    }
}
