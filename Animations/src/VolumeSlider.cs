/*
 * Binds a slider to one of three volume settings in Config, each stored as a 0 to 1 fraction. On
 * enable it copies the setting into the slider and starts listening both to slider changes and to
 * Events.configChanged. OnDisable removes both hooks.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeSlider : MonoBehaviour
{
    public Slider slider;
    public VCAChannel channel;

    private void OnEnable()
    {
        // Runs before the listener is added, so the initial sync neither writes Config back nor
        // plays the slider sound.
        UpdateValue();
        Events.configChanged += UpdateValue;
        slider.onValueChanged.AddListener(SetVolume);
    }

    private void OnDisable()
    {
        Events.configChanged -= UpdateValue;
        slider.onValueChanged.RemoveListener(SetVolume);
    }
    void UpdateValue()
    {
        // Maps the 0 to 1 setting onto the slider's range. Example: with min 0 and max 10, a
        // setting of 0.3 gives 3.
        slider.value = Mathf.Lerp(slider.minValue, slider.maxValue, GetConfigLinearVolume());
    }

    private float GetConfigLinearVolume()
    {
        switch (channel)
        {
            case VCAChannel.Music:
                return Config.musicVolume;
            case VCAChannel.Ambience:
                return Config.ambienceVolume;
            case VCAChannel.Sounds:
                return Config.soundsVolume;
        }

        // Any other channel reads as silent.
        return 0f;
    }

    void SetVolume(float value)
    {
        // The inverse of UpdateValue. Example: a value of 3 on a 0 to 10 slider stores 0.3.
        float valueLin = Mathf.InverseLerp(slider.minValue, slider.maxValue, value);
        switch (channel)
        {
            case VCAChannel.Music:
                Config.musicVolume = valueLin;
                break;
            case VCAChannel.Ambience:
                Config.ambienceVolume = valueLin;
                break;
            case VCAChannel.Sounds:
                Config.soundsVolume = valueLin;
                break;
        }

        // Plays on every value change, including each step of a drag.
        Globals.sounds.slider.Play();
    }
}
