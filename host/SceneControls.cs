using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings menu's controls panel (SettingsPanelControls: one button for the keyboard, one for the
/// gamepad) and the ControlRemapperMenu it opens, with the row prefab the menu fills from the remap data.
/// </summary>
static class SceneControls
{
    public static void Build(GameObject canvas)
    {
        HUD hud = canvas.GetComponentInChildren<HUD>(true);
        Transform settings = canvas.GetComponentInChildren<SettingsMenu>(true).transform;
        GameObject panel = Wire.Child(settings.gameObject, "Controls");
        panel.SetActive(false);
        SettingsPanelControls controls = panel.AddComponent<SettingsPanelControls>();
        controls.controls_reassignKeyboard = Wire.Button(panel, "controls_reassignKeyboard", "settings_remapkeyboard");
        controls.controls_reassignJoystick = Wire.Button(panel, "controls_reassignJoystick", "settings_remapgamepad");
        // Each button sits in its own row, the two linked up and down, so that the panel can hide a row.
        Button[] rows = { controls.controls_reassignKeyboard, controls.controls_reassignJoystick };
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i].transform.SetParent(Wire.Child(panel, "row " + rows[i].name).transform, false);
            rows[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = rows[1 - i], selectOnDown = rows[1 - i] };
        }

        GameObject menuObject = Wire.Child(hud.gameObject, "ControlRemapperMenu");
        menuObject.SetActive(false);
        ControlRemapperMenu menu = menuObject.AddComponent<ControlRemapperMenu>();
        menu.hud = hud;
        Wire.Label(menuObject, "title", "remap_title");
        menu.itemContainer = Wire.Child(menuObject, "items").transform;
        controls.controlRemapperMenu = menu;

        // The row prefab sits under an inactive holder, so that its copies come out active.
        GameObject holder = Wire.Child(canvas, "Prefabs");
        holder.SetActive(false);
        GameObject row = Wire.Child(holder, "remap row");
        ControlRemapperItem item = row.AddComponent<ControlRemapperItem>();
        item.button = Wire.Child(row, "remap_button", typeof(Button)).GetComponent<Button>();
        item.text = Wire.Child(item.button.gameObject, "text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        item.listeningDisplay = Wire.Child(row, "listening");
        Wire.Label(item.listeningDisplay, "text", "remap_listening");
        item.actionIcons = new[] { Icon(row, "icon"), Icon(row, "icon 2") };
        item.lockedControlIcon = Icon(row, "locked icon");
        menu.itemPrefab = item;
        panel.SetActive(true);
    }

    static ControlActionImage Icon(GameObject parent, string name)
    {
        GameObject go = Wire.Child(parent, name);
        ControlActionImage icon = go.AddComponent<ControlActionImage>();
        icon.mainImage = Wire.Child(go, "image", typeof(Image)).GetComponent<Image>();
        icon.overlayText = Wire.Child(go, "key", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        return icon;
    }
}
