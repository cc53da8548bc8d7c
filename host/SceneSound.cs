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

    /// <summary>
    /// The sound log since the last show, compact: "sounds: A, B" (started), "stopped: C" (stopped or faded out,
    /// "C (fade)"), "parameters: A Fade=1 Fullness=0.1; B Fog=0" (each parameter's last value).
    /// </summary>
    public static string Log(System.Collections.Generic.List<string> log)
    {
        var started = new System.Collections.Generic.List<string>();
        var stopped = new System.Collections.Generic.List<string>();
        var parameters = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
        foreach (string line in log)
        {
            int space = line.IndexOf(' ');
            string what = line.Substring(0, space), rest = line.Substring(space + 1);
            if (what == "start")
                started.Add(rest);
            else if (what == "stop" || what == "fadeout")
                stopped.Add(what == "stop" ? rest : rest + " (fade)");
            else if (what == "param")
            {
                string[] p = rest.Split('#', '=');
                if (!parameters.TryGetValue(p[0], out var values))
                    parameters[p[0]] = values = new System.Collections.Generic.Dictionary<string, string>();
                values[p[1]] = p[2];
            }
        }
        string s = "";
        if (started.Count > 0)
            s += "sounds: " + string.Join(", ", started) + "\n";
        if (stopped.Count > 0)
            s += "stopped: " + string.Join(", ", stopped) + "\n";
        if (parameters.Count > 0)
            s += "parameters: " + string.Join("; ", System.Linq.Enumerable.Select(parameters, e => e.Key + " " + string.Join(" ", System.Linq.Enumerable.Select(e.Value, v => v.Key + "=" + v.Value)))) + "\n";
        return s;
    }

    /// <summary>The VCA volumes that the game has set, for `show`.</summary>
    public static string Volumes()
    {
        var vcas = FMODUnity.RuntimeManager.VcaVolumes;
        return vcas.Count == 0 ? "" : "volumes: " + string.Join(", ", System.Linq.Enumerable.Select(vcas, v => $"{v.Key.Substring(5)} {v.Value:0.00}")) + "\n";
    }
}
