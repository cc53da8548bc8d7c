/*
 * Builds the settings menu's Graphics panel and the tab bar that switches between it and the
 * Controls panel, both placed under the SettingsMenu found on the canvas. The Dropdown helper
 * makes each dropdown's row, outer label, caption and any fixed options, and Build then links the
 * controls into one up/down loop. The tab bar is built while inactive, with one tab per page name
 * and each tab's panel found by that name. Then the pages, the HUD back button and the tab
 * animation triggers are set, and the bar is switched on.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings menu's graphics panel (SettingsMenuGraphics: windowed toggle, resolution / window size,
/// anti-aliasing, shadows and vsync dropdowns, each in its own row) and the tab bar (TabNavigation) that
/// switches between the controls panel and it; the tabs carry an Animator for their highlight trigger.
/// </summary>
static class SceneGraphics
{
    public static void Build(GameObject canvas)
    {
        HUD hud = canvas.GetComponentInChildren<HUD>(true);
        GameObject settings = canvas.GetComponentInChildren<SettingsMenu>(true).gameObject;
        GameObject panel = Wire.Child(settings, "Graphics");
        // Unity holds back Awake on components added to an inactive object, so
        // SettingsMenuGraphics does not wake before its fields are set here.
        panel.SetActive(false);
        SettingsMenuGraphics graphics = panel.AddComponent<SettingsMenuGraphics>();
        GameObject windowRow = Wire.Child(panel, "row graphics_windowed");
        graphics.windowModeToggle = Wire.Child(windowRow, "graphics_windowed", typeof(Toggle)).GetComponent<Toggle>();
        Wire.Label(graphics.windowModeToggle.gameObject, "label", "settings_windowed");
        // The two size dropdowns get no options here; the last three get fixed lists.
        graphics.resolutionDropDown = Dropdown(panel, "graphics_resolution", "settings_resolution", null);
        graphics.windowSizeDropDown = Dropdown(panel, "graphics_windowSize", "settings_windowsize", null);
        graphics.antiAliasDropDown = Dropdown(panel, "graphics_antiAliasing", "settings_antialiasing", new[] { "|settings_off", "2x", "4x", "8x" });
        graphics.shadowDropDown = Dropdown(panel, "graphics_shadows", "settings_shadows", new[] { "|settings_off", "|settings_on" });
        graphics.vSyncDropDown = Dropdown(panel, "graphics_vSync", "settings_vsync", new[] { "|settings_off", "1", "2" });
        // The two size dropdowns share their neighbours, the windowed toggle above and anti-aliasing below.
        Selectable[] column = { graphics.windowModeToggle, graphics.resolutionDropDown, graphics.antiAliasDropDown, graphics.shadowDropDown, graphics.vSyncDropDown };
        // The column wraps around: for i = 0, up is column[4] (vSync) and down is column[1]
        // (resolution).
        for (int i = 0; i < column.Length; i++)
            column[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = column[(i + column.Length - 1) % column.Length], selectOnDown = column[(i + 1) % column.Length] };
        graphics.windowSizeDropDown.navigation = graphics.resolutionDropDown.navigation;

        GameObject tabs = Wire.Child(settings, "Tabs");
        // Kept inactive until the end, so TabNavigation does not wake before its pages and fields
        // are set.
        tabs.SetActive(false);
        TabNavigation navigation = tabs.AddComponent<TabNavigation>();
        navigation.hud = hud;
        var pages = new List<TabNavigation.Page>();
        foreach (string page in new[] { "Controls", "Graphics" })
        {
            GameObject tab = Wire.Child(tabs, "tab_" + page.ToLowerInvariant(), typeof(Button));
            tab.AddComponent<Animator>();
            Wire.Label(tab, "label", "settings_" + page.ToLowerInvariant());
            // Find needs a child of the settings menu named after the page, such as the Controls
            // panel from SceneControls.Build; if there is none, .gameObject throws.
            pages.Add(new TabNavigation.Page { tab = tab.GetComponent<Button>(), panel = settings.transform.Find(page).gameObject });
        }
        Wire.Set(navigation, "pages", pages);
        Wire.Set(navigation, "backButtonSelectable", hud.menu_backButton);
        // Only the selected tab has a normal trigger ("Selected"); the other tabs get empty
        // triggers.
        Wire.Set(navigation, "selectedTabAnims", new AnimationTriggers { normalTrigger = "Selected" });
        Wire.Set(navigation, "normalTabAnims", new AnimationTriggers());
        tabs.SetActive(true);
    }

    /// <summary>
    /// Builds the row "row " + name with its label, then the dropdown inside it; options may be
    /// null.
    /// </summary>
    static TMPDropDownWithLabelHighlight Dropdown(GameObject panel, string name, string id, string[] options)
    {
        GameObject row = Wire.Child(panel, "row " + name);
        Wire.Label(row, "label", id);
        TMPDropDownWithLabelHighlight dropdown = Wire.Child(row, name, typeof(TMPDropDownWithLabelHighlight)).GetComponent<TMPDropDownWithLabelHighlight>();
        dropdown.outerLabel = row.transform.Find("label").GetComponent<TextMeshProUGUI>();
        dropdown.captionText = Wire.Child(dropdown.gameObject, "caption", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // An option named "|id" is the string id, written in the chosen language; the others are shown as they are.
        if (options != null)
        {
            dropdown.AddOptions(options.Select(option => option.TrimStart('|')).ToList());
            foreach (string option in options)
                dropdown.localisationStrings.Add(option.StartsWith("|") ? option : null);
        }
        return dropdown;
    }
}
