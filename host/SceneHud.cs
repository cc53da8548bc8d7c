/*
 * Puts together the HUD that the HUD component already in the canvas owns. It adds an Animator
 * loaded with the "HUD" controller and stores it in the component's "animator" field. It then
 * creates the in-game buttons, the main menu, the progress and about panels and the back button,
 * with Wire.Button filling each HUD field. The existing load, backup and settings menus are moved
 * under the HUD object. Last, every settings control is placed in its own row and linked in a
 * vertical navigation loop that wraps around at both ends.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out the HUD as the scene held it: the in-game buttons, the main menu and the sub-menu panels
/// under the HUD object, whose Animator (Resources/Animators/HUD.json) shows and hides them by name;
/// each button carries a label with its string id.
/// </summary>
static class SceneHud
{
    public static void Build(GameObject canvas)
    {
        // Passing true lets the lookup find the HUD even while it or a parent is inactive.
        HUD hud = canvas.GetComponentInChildren<HUD>(true);
        GameObject root = hud.gameObject;
        Animator animator = root.AddComponent<Animator>();
        animator.runtimeAnimatorController = RuntimeAnimatorController.Load("HUD");
        // The animator is set by field name through Wire.Set, not assigned directly like the
        // public fields below.
        Wire.Set(hud, "animator", animator);

        GameObject game = Wire.Child(root, "Game");
        GameObject buttons = Wire.Child(game, "buttons", typeof(CanvasGroup));
        hud.buttons = buttons.GetComponent<CanvasGroup>();
        // The menu button is a direct child of "Game", not of "buttons", so the CanvasGroup on
        // "buttons" does not reach it.
        hud.hud_menuButton = Wire.Button(Wire.Child(game, "Menu Button"), "hud_menuButton", null);
        hud.hud_undoButton = Wire.Button(buttons, "hud_undoButton", null);
        // The HoldButton goes on the undo button's own GameObject, so one object carries both the
        // click and the hold handling.
        hud.hud_undoHoldButton = hud.hud_undoButton.gameObject.AddComponent<HoldButton>();
        hud.hud_resetButton = Wire.Button(buttons, "hud_resetButton", null);

        GameObject main = Wire.Child(root, "Main Menu", typeof(HorizontalLayoutGroup));
        hud.mainMenuLayoutGroup = main.GetComponent<HorizontalLayoutGroup>();
        hud.mainMenu_playButton = Wire.Button(main, "mainMenu_playButton", "mainmenu_play");
        // Passing true finds the play button's LocalizeLabel even if that label is inactive.
        hud.manuMenu_playLocalizeLabel = hud.mainMenu_playButton.GetComponentInChildren<Localization.LocalizeLabel>(true);
        hud.mainMenu_loadButton = Wire.Button(main, "mainMenu_loadButton", "mainmenu_load");
        hud.mainMenu_progressButton = Wire.Button(main, "mainMenu_progressButton", "mainmenu_progress");
        hud.mainMenu_achievementsButton = Wire.Button(main, "mainMenu_achievementsButton", "mainmenu_achievements");
        hud.mainMenu_aboutButton = Wire.Button(main, "mainMenu_aboutButton", "mainmenu_about");
        hud.mainMenu_settingsButton = Wire.Button(main, "mainMenu_settingsButton", "mainmenu_settings");
        hud.mainMenu_quitButton = Wire.Button(main, "mainMenu_quitButton", "mainmenu_quit");

        GameObject progress = Wire.Child(root, "Progress");
        Wire.Label(progress, "title", "progress_title");
        hud.progress_resetGameButton = Wire.Button(progress, "progress_resetGameButton", "progress_resetgame");

        GameObject about = Wire.Child(root, "About");
        Wire.Label(about, "title", "about_title");
        Wire.Label(about, "text", "about_text");

        hud.menu_backButton = Wire.Button(Wire.Child(root, "Back"), "menu_backButton", "menu_back");

        // Transform.Find returns null when no child has that name, so each of these lookups throws
        // if its panel is absent.
        canvas.transform.Find("CreditsScroller").gameObject.SetActive(false);
        Transform load = canvas.transform.Find("LoadMenu");
        // Passing false keeps the menu's local position, rotation and scale instead of its world
        // placement.
        load.SetParent(root.transform, false);
        // The backup menu becomes a child of the load menu, so it is deactivated whenever the load
        // menu is.
        canvas.transform.Find("BackupSavesMenu").SetParent(load, false);
        Transform settings = canvas.transform.Find("SettingsMenu");
        settings.SetParent(root.transform, false);
        Wire.Label(settings.gameObject, "title", "settings_title");
        SettingsMenu menu = settings.GetComponent<SettingsMenu>();
        Wire.Label(settings.gameObject, "languageLabel", "settings_language");
        menu.accessibility_cameraMotion = Toggle(settings.gameObject, "accessibility_cameraMotion", "settings_cameramotion");
        menu.accessibility_cameraTilt = Toggle(settings.gameObject, "accessibility_cameraTilt", "settings_cameratilt");
        menu.controls_allowTouchContol = Toggle(settings.gameObject, "controls_allowTouchContol", "settings_touchcontrols");
        menu.accessibility_dyslexiaFont = Toggle(settings.gameObject, "accessibility_dyslexiaFont", "settings_dyslexiafont");
        menu.accessibility_gridView = Toggle(settings.gameObject, "accessibility_gridView", "settings_gridview");
        menu.general_islandCoordinates = Toggle(settings.gameObject, "general_islandCoordinates", "settings_islandcoordinates");
        Wire.Label(settings.gameObject, "fontsizeLabel", "settings_plaquesize");
        menu.general_unlockAllPostboxes = Wire.Button(settings.gameObject, "general_unlockAllPostboxes", "settings_unlockpostboxes");
        menu.general_emailsupport = Wire.Button(settings.gameObject, "general_emailsupport", "settings_emailsupport");
        // The array order sets the navigation order, from camera motion at the top to email
        // support at the bottom.
        Selectable[] rows = { menu.accessibility_cameraMotion, menu.accessibility_cameraTilt, menu.controls_allowTouchContol, menu.accessibility_dyslexiaFont, menu.accessibility_gridView, menu.general_islandCoordinates, menu.general_unlockAllPostboxes, menu.general_emailsupport };
        for (int i = 0; i < rows.Length; i++)
        {
            // Each row is a new child named "row " plus the control's object name, for example
            // "row accessibility_cameraTilt".
            Transform row = Wire.Child(settings.gameObject, "row " + rows[i].name).transform;
            rows[i].transform.SetParent(row, false);
            // Navigation is a struct, so it is copied, edited and assigned back; changing the copy
            // alone would have no effect.
            Navigation navigation = rows[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            // Adding rows.Length first stops the index going negative, because C#'s % keeps the
            // sign of the left operand. With 8 rows, i = 0 gives (0 + 7) % 8 = 7, so moving up
            // from the top goes to email support.
            navigation.selectOnUp = rows[(i + rows.Length - 1) % rows.Length];
            // At i = 7, (7 + 1) % 8 = 0, so moving down from the last row goes back to camera
            // motion.
            navigation.selectOnDown = rows[(i + 1) % rows.Length];
            rows[i].navigation = navigation;
        }
    }

    static Toggle Toggle(GameObject parent, string name, string id)
    {
        // Creates the child with a Toggle component and a localized label child, then returns that
        // Toggle.
        GameObject go = Wire.Child(parent, name, typeof(Toggle));
        Wire.Label(go, "label", id);
        return go.GetComponent<Toggle>();
    }
}
