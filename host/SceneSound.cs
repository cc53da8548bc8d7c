using UnityEngine;
using UnityEngine.UI;

/// <summary>The settings menu's volume sliders, one per VCA channel, as the scene held them (range 0–10).</summary>
static class SceneSound
{
    public static void VolumeSliders(GameObject settingsMenu)
    {
        foreach (VCAChannel channel in new[] { VCAChannel.Music, VCAChannel.Ambience, VCAChannel.Sounds })
        {
            GameObject go = Wire.Child(settingsMenu, "settings_" + channel.ToString().ToLowerInvariant() + "Volume");
            go.SetActive(false);
            Slider slider = go.AddComponent<Slider>();
            slider.maxValue = 10f;
            VolumeSlider volume = go.AddComponent<VolumeSlider>();
            volume.slider = slider;
            volume.channel = channel;
            go.SetActive(true);
        }
    }

    /// <summary>The VCA volumes that the game has set, for `show`.</summary>
    public static string Volumes()
    {
        var vcas = FMODUnity.RuntimeManager.VcaVolumes;
        return vcas.Count == 0 ? "" : "volumes: " + string.Join(", ", System.Linq.Enumerable.Select(vcas, v => $"{v.Key.Substring(5)} {v.Value:0.00}")) + "\n";
    }
}
