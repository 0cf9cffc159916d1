/*
 * Plays a sound when the slider value changes, at most once every tickInterval seconds of unscaled
 * time, so it still plays while time is paused. The listener exists only while the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderSFX : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private float tickInterval = 0.375f;

    private Slider slider;
    private bool initialized;
    private float lastPlayTime;

    private void Awake()
    {
        slider = GetComponent<Slider>();
    }

    private void OnEnable()
    {
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    private void OnDisable()
    {
        slider.onValueChanged.RemoveListener(OnSliderValueChanged);
    }

    private void OnSliderValueChanged(float value)
    {
        // The very first value change is ignored, and the flag stays set across disable and
        // enable.
        if (!initialized)
        {
            initialized = true;
            return;
        }

        if (Time.unscaledTime - lastPlayTime >= tickInterval && audioSource != null)
        {
            audioSource.Play();
            lastPlayTime = Time.unscaledTime;
        }
    }
}
