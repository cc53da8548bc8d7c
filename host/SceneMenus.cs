using UnityEngine;

/// <summary>The caption plaque's size values as the scene held them: a 2 x 1 plaque mesh, fitted to a share of the view.</summary>
static class SceneMenus
{
    /// <summary>The plaque size dropdown's three options (index 0 small, 1 normal, 2 large), in the chosen language.</summary>
    public static void FontSizes(SettingsMenu menu)
    {
        foreach (string size in new[] { "small", "normal", "large" })
        {
            menu.general_fontsize.options.Add(new TMPro.TMP_Dropdown.OptionData("settings_plaquesize_" + size));
            menu.general_fontsize.localisationStrings.Add("|settings_plaquesize_" + size);
        }
    }

    public static void Plaque(PlaqueTransformer plaque)
    {
        plaque.meshFilter.sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(2f, 1f, 0f));
        plaque.distanceFromPlane = 1f;
        plaque.maxScreenWidthPercentage = 0.6f;
        plaque.maxScreenHeightPercentage = 0.3f;
        plaque.maxScreenWidthPercentageBigger = 0.9f;
        plaque.maxScreenHeightPercentageBigger = 0.5f;
        plaque.screenBottomDistancePercentage = 0.05f;
    }
}
