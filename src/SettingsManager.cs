/*
 * Applies settings-menu values. Linear volumes become decibels on named AudioMixer parameters, and
 * a preset number becomes the quality level.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SettingsManager : MonoBehaviour
{
    [SerializeField] private AudioMixer audioMixer;
    
    
    public void setGeneralVolume(float newVol)
    {
        // The formula is 20 times log10 of the linear value: 1 gives 0 dB and 0.5 gives about -6
        // dB. A value of 0 is raised to 0.0001, which gives -80 dB instead of negative infinity.
        float dB = Mathf.Log10(Mathf.Max(newVol, 0.0001f)) * 20f;
        audioMixer.SetFloat("MasterVol", dB);
    }

    public void setMusicVolume(float newVol)
    {
        float dB = Mathf.Log10(Mathf.Max(newVol, 0.0001f)) * 20f;
        audioMixer.SetFloat("MusicVol", dB);
    }

    public void setSFXVolume(float newVol)
    {
        float dB = Mathf.Log10(Mathf.Max(newVol, 0.0001f)) * 20f;
        audioMixer.SetFloat("SFXVol", dB);
    }

    public void setGraphicsPreset(float newPreset)
    {
        // The slider value is truncated, so 2.7 selects level 2.
        QualitySettings.SetQualityLevel((int)newPreset);
    }
}
