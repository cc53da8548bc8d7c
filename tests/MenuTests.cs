/*
 * Tests the menus through Program.Run and the show text: panel switching, settings and graphics
 * choices kept across a restart, keyboard and gamepad remapping, labels with missing string ids,
 * volume sliders, the delete confirmation and alert queue, quitting, plaque size, the dyslexia
 * font and the load menu's date. Restart resets the engine over a save folder and rebuilds Config
 * from player preferences. The persistence tests call it twice over one folder. Tests that change
 * settings restore them in finally blocks (language, flags, quality settings, a fresh folder), so
 * later tests in the Engine collection are not left in Arabic or with a gamepad connected. Several
 * private fields are reached by reflection, so their names must match the code.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuTests
{
    /// <summary>A restart reads the settings again from the save folder's preferences, as a new process would.</summary>
    internal static void Restart(string folder)
    {
        // The engine is reset, the folder set and the languages assigned before the data is built,
        // so the preferences are read and loaded against that state.
        Engine.Reset();
        Application.persistentDataPath = folder;
        Globals.languages = Assets.Languages;
        Config.Data data = new Config.Data();
        data.SetDataFromPlayerPrefs();
        // The private static Config.data is replaced by reflection so that Config.Load works from
        // the data just read. The field name "data" must match exactly.
        typeof(Config).GetField("data", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, data);
        Config.Load();
    }

    [Fact]
    public void TheMainMenuAndEachSubMenuShowOnlyTheirOwnPanelAndBackReturns()
    {
        Run.ToMenu();
        string menu = Program.Run("show");
        // The main menu shows its five buttons, with no back button and no settings control.
        Assert.Contains("texts: Play | Progress | About | Settings | Quit", menu);
        Assert.DoesNotContain("menu_backButton", menu);
        Assert.DoesNotContain("accessibility_cameraTilt", menu);
        // Each submenu is opened, checked for its own text and left with back, with one second
        // allowed for each transition.
        Program.Run("click mainMenu_settingsButton");
        Program.Run("wait 1s");
        string settings = Program.Run("show");
        Assert.Contains("Camera tilt", settings);
        Assert.DoesNotContain("mainMenu_playButton", settings);
        Program.Run("click menu_backButton");
        Program.Run("click mainMenu_aboutButton");
        Program.Run("wait 1s");
        Assert.Contains("A game about walking", Program.Run("show"));
        Program.Run("click menu_backButton");
        Program.Run("click mainMenu_progressButton");
        Program.Run("wait 1s");
        Assert.Contains("Reset Game", Program.Run("show"));
        Program.Run("click menu_backButton");
        Program.Run("wait 1s");
        Assert.Contains("mainMenu_playButton", Program.Run("show"));
        // Play waits ten seconds for gameplay. Escape from gameplay then brings back the menu
        // state and its buttons.
        Program.Run("click mainMenu_playButton");
        Program.Run("wait 10s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.DoesNotContain("mainMenu_playButton", Program.Run("show"));
        Program.Run("key Escape");
        Program.Run("wait 1s");
        Assert.Equal(GameState.Menu, GameState.Current);
        Assert.Contains("mainMenu_settingsButton", Program.Run("show"));
    }

    [Fact]
    public void SettingsTogglesAndTheLanguageAreKeptAcrossARestart()
    {
        string folder = Run.NewFolder();
        try
        {
            // Restarting before ToMenu makes the menu read this fresh folder. A first run shows
            // camera tilt ticked.
            Restart(folder);
            Run.ToMenu(folder);
            Program.Run("click mainMenu_settingsButton");
            Program.Run("wait 1s");
            Assert.Contains("accessibility_cameraTilt [x], controls_allowTouchContol", Program.Run("show"));
            Program.Run("click accessibility_cameraTilt");
            Program.Run("click accessibility_gridView");
            // Language index 1 switches the texts to Arabic, and the following checks match the
            // Arabic strings.
            Program.Run("choose general_language 1");
            Assert.Contains("الإعدادات", Program.Run("show"));
            Program.Run("click tab_graphics");
            Assert.Contains("| العربية | عادي | وضع النافذة | الدقة | 1920 x 1080 @ 60Hz | تنعيم الحواف | 2x | الظلال | تشغيل |", Program.Run("show"));
            Program.Run("click graphics_shadows");
            Assert.Contains("| تشغيل | إيقاف | تشغيل |", Program.Run("show"));
            // quit ends the run. The second Restart over the same folder must then open the menu
            // in Arabic, with camera tilt unticked and grid view ticked.
            Program.Run("quit");

            Restart(folder);
            Run.ToMenu(folder);
            Assert.Contains("texts: العب", Program.Run("show"));
            Program.Run("click mainMenu_settingsButton");
            Program.Run("wait 1s");
            string settings = Program.Run("show");
            Assert.Contains("accessibility_cameraTilt [ ]", settings);
            Assert.Contains("accessibility_gridView [x]", settings);
            Assert.Contains("| العربية | عادي |", settings);
        }
        finally
        {
            // The finally restarts on a new folder and chooses language 0, so following tests do
            // not open in Arabic.
            Restart(Run.NewFolder());
            Run.ToMenu();
            Program.Run("click mainMenu_settingsButton");
            Program.Run("choose general_language 0");
        }
    }

    /// <summary>Escape while a row listens only stops listening; the new key takes the place of W, and the locked
    /// UpArrow beside it still moves forward.</summary>
    [Fact]
    public void ARemappedKeyShowsInTheRemapperAndMovesThePlayer()
    {
        Player.GridMovement player = Run.NewGame();
        // From gameplay, Escape opens the menu, and settings then opens the keyboard remapper.
        foreach (string line in "key Escape|wait 1s|click mainMenu_settingsButton|wait 1s|click controls_reassignKeyboard|wait 1s".Split('|'))
            Program.Run(line);
        Assert.Contains("| Controls | Move forward | W | Move back | S", Program.Run("show"));
        // The first row is "Move forward": click it, then press the new key.
        Program.Run("click remap_button");
        Assert.Contains("Move forward | Press a key...", Program.Run("show"));
        // Escape while the row listens cancels listening only. The row keeps W, and the menu stays
        // open.
        Program.Run("key Escape");
        Assert.Contains("| Controls | Move forward | W | Move back", Program.Run("show"));
        Program.Run("click remap_button");
        Program.Run("key T");
        Assert.Contains("Move forward | T | Move back", Program.Run("show"));
        // Two Escapes leave the remapper and the settings panel. Play then resumes before T is
        // pressed.
        foreach (string line in "key Escape|wait 1s|key Escape|wait 1s|click mainMenu_playButton|wait 2s|key T|wait 1s".Split('|'))
            Program.Run(line);
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(new Vector3i(1, 2, 1), player.position);
        foreach (string line in "key UpArrow|wait 1s|key W|wait 1s".Split('|'))
            Program.Run(line);
        Assert.Equal(new Vector3i(1, 2, 2), player.position);
    }

    /// <summary>A key already on another row swaps: Undo takes W, and the arrow stays on Move forward.</summary>
    [Fact]
    public void RemappingOntoAKeyInUseHandsThatRowTheOldKey()
    {
        Run.ToMenu();
        foreach (string line in "click mainMenu_settingsButton|wait 1s|click controls_reassignKeyboard|wait 1s|click remap_button|key Z".Split('|'))
            Program.Run(line);
        // Z held Undo's row, so giving Z to Move forward hands W to Undo.
        Assert.Contains("Move forward | Z | Move back | S | Move left | A | Move right | D | Interact | Space | Undo | W |", Program.Run("show"));
    }

    /// <summary>On a gamepad, "Move back" takes the stick's lower half and leaves the locked d-pad down.</summary>
    [Fact]
    public void RemappingAGamepadRowLeavesItsLockedDpadElement()
    {
        Run.ToMenu();
        Rewired.Joystick pad = Rewired.ReInput.ConnectGamepad();
        try
        {
            foreach (string line in "click mainMenu_settingsButton|wait 1s|click controls_reassignJoystick|wait 1s".Split('|'))
                Program.Run(line);
            // Item 1 of the remapper items is the row being remapped. Its button's onClick is
            // invoked directly rather than clicked by name.
            ControlRemapperItem moveBack = Globals.simulator.hud.GetComponentsInChildren<ControlRemapperItem>()[1];
            moveBack.button.onClick.Invoke();
            // ActionTop3 is held at 1 for a short wait and then released, which gives the
            // listening row its new input.
            Rewired.ReInput.SetGamepadElement("ActionTop3", 1f);
            Program.Run("wait 2");
            Rewired.ReInput.SetGamepadElement("ActionTop3", 0f);
            Program.Run("wait 1");
            var bound = new List<string>();
            // Reads the pad's map at category 0 and layout 0, and keeps the element names bound to
            // action id 1 with a negative axis contribution. The expected list is the new button
            // followed by DpadDown.
            foreach (Rewired.ActionElementMap map in Globals.rewired.controllers.maps.GetMap(pad, 0, 0).ElementMapsWithAction(1))
                if (map.axisContribution == Rewired.Pole.Negative)
                    bound.Add(map.elementIdentifierName);
            Assert.Equal(new[] { "ActionTop3", "DpadDown" }, bound);
        }
        finally
        {
            Rewired.ReInput.DisconnectGamepad(pad.id);
        }
    }

    /// <summary>Strings.Get gives back the id itself for an id that the strings lack, and a label shows it.</summary>
    [Fact]
    public void ALabelWhoseIdIsMissingFromTheStringsShowsTheId()
    {
        Run.ToMenu();
        // The private strings list of Globals.strings is read as an IList, and each entry's public
        // id field is compared. If mainmenu_about were absent, the loop would run past the end and
        // throw.
        var strings = (System.Collections.IList)typeof(Localization.Strings).GetField("strings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Globals.strings);
        int index = 0;
        while ((string)strings[index].GetType().GetField("id").GetValue(strings[index]) != "mainmenu_about")
            index++;
        object entry = strings[index];
        // The entry is removed and languageChanged is raised so labels read their texts again. The
        // finally puts it back at the same index and raises the event again, so the About label
        // returns.
        strings.RemoveAt(index);
        try
        {
            Events.languageChanged();
            Assert.Contains("texts: Play | Progress | mainmenu_about | Settings", Program.Run("show"));
        }
        finally
        {
            strings.Insert(index, entry);
            Events.languageChanged();
        }
        Assert.Contains("Progress | About | Settings", Program.Run("show"));
    }

    [Fact]
    public void TheVolumeSlidersAreKeptAcrossARestart()
    {
        string folder = Run.NewFolder();
        try
        {
            Restart(folder);
            Run.ToMenu(folder);
            // Slider values 3, 5 and 10 must come back as volumes 0.30, 0.50 and 1.00, a tenth of
            // each value.
            foreach (string line in "click mainMenu_settingsButton|wait 1s|slide settings_musicVolume 3|slide settings_ambienceVolume 5|slide settings_soundsVolume 10|quit".Split('|'))
                Program.Run(line);
            Restart(folder);
            // Program.Start boots over the same folder, with twenty seconds allowed before the
            // volumes are read.
            Program.Start(folder);
            Program.Run("wait 20s");
            Assert.Contains("volumes: music 0.30, ambience 0.50, sounds 1.00", Program.Run("show"));
            Program.Run("click mainMenu_settingsButton");
            // The ambience slider itself still reads 5 after the restart.
            Assert.Equal(5f, Program.FindActive("settings_ambienceVolume").GetComponent<UnityEngine.UI.Slider>().value);
        }
        finally
        {
            Restart(Run.NewFolder());
        }
    }

    /// <summary>A queued alert waits while the delete confirmation is open; Cancel keeps the slot, then the alert shows with OK only.</summary>
    [Fact]
    public void TheDeleteConfirmationsCancelKeepsTheSlotAndAQueuedAlertFollows()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        // The slot's id names its folder under the save folder, and that folder is checked after
        // Cancel.
        uint slot = Globals.simulator.progress.profile.slotUniqueID;
        foreach (string line in "key Escape|wait 2s|click mainMenu_loadButton|wait 2s".Split('|'))
            Program.Run(line);
        SaveSlotUI ui = System.Linq.Enumerable.First(Globals.simulator.hud.loadMenu.existingSaveSlots, s => s.gameObject.activeInHierarchy);
        // The delete button gets a pointer click through the event system rather than a click by
        // name.
        UnityEngine.EventSystems.ExecuteEvents.Execute(ui.deleteButton.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        bool ok = false;
        // The alert is queued while the confirmation is open. Its callback sets ok, so running the
        // alert's OK can be told apart from Cancel.
        HUD.AddAlertToQueue("load_backupnotfound", () => ok = true);
        Program.Run("wait 1s");
        string shown = Program.Run("show");
        Assert.Contains("Delete this save? This cannot be undone.", shown);
        Assert.Contains("OKButton, cancelButton", shown);
        Program.Run("click cancelButton");
        Program.Run("wait 1s");
        shown = Program.Run("show");
        Assert.DoesNotContain("Delete this save?", shown);
        Assert.DoesNotContain("cancelButton", shown);
        Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(folder, slot.ToString())));
        // After Cancel, the queued alert is up with OKButton only. Clicking it runs the callback
        // and closes the box.
        Program.Run("click OKButton");
        Program.Run("wait 1s");
        Assert.True(ok);
        Assert.False(Globals.simulator.hud.confirmationBox.gameObject.activeSelf);
    }

    /// <summary>Quit waits for the save, then quits; on a phone or a console the menu has no Quit.</summary>
    [Fact]
    public void QuitSavesThenQuitsAndIsHiddenOnPhones()
    {
        Run.NewGame();
        foreach (string line in "key Escape|wait 2s|click mainMenu_quitButton".Split('|'))
            Program.Run(line);
        // Right after the click no quit is requested yet. Within five seconds it is.
        Assert.False(Engine.QuitRequested);
        Program.Run("wait 5s");
        Assert.True(Engine.QuitRequested);
        // With the mobile flag set, the button texts end at Settings followed by a newline, so no
        // Quit follows. The flag is cleared in finally.
        Application.isMobilePlatform = true;
        try
        {
            Run.ToMenu();
            Assert.Contains("texts: Play | Progress | About | Settings\n", Program.Run("show"));
        }
        finally
        {
            Application.isMobilePlatform = false;
        }
    }

    /// <summary>
    /// Goes from gameplay to settings, picks a font size index and resumes. It then opens the first
    /// grouped ViewCaption plaque from the south, records the plaque's x scale and leaves with
    /// DownArrow, so each call ends back in gameplay and calls can be chained.
    /// </summary>
    static float PlaqueScaleAfterChoosingSize(int size)
    {
        foreach (string line in ("key Escape|wait 1s|click mainMenu_settingsButton|wait 1s|choose general_fontsize " + size + "|click menu_backButton|wait 1s|click mainMenu_playButton|wait 2s").Split('|'))
            Program.Run(line);
        Landmark landmark = System.Linq.Enumerable.First(Object.FindObjectsOfType<Landmark>(), l => l.group != null && l.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption);
        Globals.simulator.TeleportPlayerTo(new Vector3i(landmark.position.x, 2, landmark.position.z - 1), Vector3i.north);
        Program.Run("wait 1s");
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Assert.Equal(GameState.ViewingCaption, GameState.Current);
        float scale = Object.FindObjectOfType<PlaqueTransformer>().transform.localScale.x;
        Program.Run("key DownArrow");
        Program.Run("wait 1s");
        return scale;
    }

    /// <summary>Plaque size: small stores -0.2, normal 0, large 0.5, and the plaque grows with it.</summary>
    [Fact]
    public void ThePlaqueSizeSettingScalesThePlaque()
    {
        Run.NewGame();
        try
        {
            // Index 1 is normal, 2 large and 0 small. plaqueZoomAmount is checked after large and
            // after small, and the failure message prints all three scales.
            float normal = PlaqueScaleAfterChoosingSize(1);
            float large = PlaqueScaleAfterChoosingSize(2);
            Assert.Equal(0.5f, Config.plaqueZoomAmount);
            float small = PlaqueScaleAfterChoosingSize(0);
            Assert.Equal(-0.2f, Config.plaqueZoomAmount);
            Assert.True(small < normal && normal < large, small + " " + normal + " " + large);
        }
        finally
        {
            // plaqueZoomAmount is set back to 0, the normal value, so later plaques are not
            // scaled.
            Config.plaqueZoomAmount = 0f;
        }
    }

    /// <summary>The dyslexia font wraps the texts in its font tag; a language without it (Arabic) hides the toggle and turns it off.</summary>
    [Fact]
    public void TheDyslexiaFontTagsTheTextsAndArabicTurnsItOff()
    {
        Run.ToMenu();
        try
        {
            Program.Run("click mainMenu_settingsButton");
            Program.Run("click accessibility_dyslexiaFont");
            // The settings title's raw text is read, so the font tags wrapped around it are
            // visible.
            TMPro.TMP_Text title = Program.FindActive("SettingsMenu").transform.Find("title").GetComponent<TMPro.TMP_Text>();
            Assert.Equal("<font=\"OpenDyslexic3-Regular SDF\">Settings</font>", title.text);
            // Choosing Arabic turns the dyslexia flag off, hides its toggle, and gives the title
            // the other font tag and right-to-left text.
            Program.Run("choose general_language 1");
            Assert.False(Config.useDyslexiaFont);
            Assert.DoesNotContain("accessibility_dyslexiaFont", Program.Run("show"));
            Assert.StartsWith("<font=\"LondrinaSolid-Regular SDF\">", title.text);
            Assert.True(title.isRightToLeftText);
        }
        finally
        {
            // English and the flag are restored even when an assert fails.
            Program.Run("choose general_language 0");
            Config.useDyslexiaFont = false;
        }
    }

    /// <summary>The load menu's date follows the language's culture; in Arabic it is the preset format passed through ArabicFixer (reversed).</summary>
    [Fact]
    public void TheLoadMenuDateFollowsTheLanguage()
    {
        Run.NewGame();
        try
        {
            string english = SlotTexts();
            // In English the date has a three-letter month, a two-digit day, a four-digit year,
            // then hour and minute with AM or PM.
            Assert.Matches(@"Last played: [A-Z][a-z]{2} \d\d \d{4} \d{1,2}:\d\d\s[AP]M", english);
            foreach (string line in "click menu_backButton|wait 1s|click mainMenu_settingsButton|wait 1s|choose general_language 1|click menu_backButton|wait 1s|key Escape|wait 1s".Split('|'))
                Program.Run(line);
            // In Arabic the time comes first, then two-digit day and month and a four-digit year.
            // An optional U+200F right-to-left mark may follow each slash.
            Assert.Matches(@"آخر مرة لعبت: \d\d:\d\d \d\d/\u200F?\d\d/\u200F?\d{4}", SlotTexts());
        }
        finally
        {
            // Config.language is set directly to put English back for later tests.
            Config.language = "en";
        }
    }

    static string SlotTexts()
    {
        foreach (string line in "key Escape|wait 2s|click mainMenu_loadButton|wait 2s".Split('|'))
            Program.Run(line);
        // Every text under the load menu is joined with '|', so the patterns can match anywhere in
        // the joined string.
        return string.Join("|", System.Linq.Enumerable.Select(Globals.simulator.hud.loadMenu.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text));
    }

    /// <summary>E / Q (the Tab action) switch between the settings tabs; each graphics choice writes its preference,
    /// which the next start applies and the panel shows again.</summary>
    [Fact]
    public void TheTabKeysOpenTheGraphicsPanelWhoseChoicesAreKeptAcrossARestart()
    {
        string folder = Run.NewFolder();
        try
        {
            Restart(folder);
            Run.ToMenu(folder);
            // A fresh folder starts at 1600 x 900 full screen.
            Assert.Equal((1600, 900, true), (Screen.width, Screen.height, Screen.fullScreen));
            // E moves to the graphics tab. Resolution 0, anti-aliasing 2, shadows 0, vsync 2 and
            // windowed then give 1280 x 720 and not full screen.
            foreach (string line in "click mainMenu_settingsButton|wait 1s|key E|wait 1s|choose graphics_resolution 0|choose graphics_antiAliasing 2|choose graphics_shadows 0|choose graphics_vSync 2|click graphics_windowed|wait 1s".Split('|'))
                Program.Run(line);
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Contains("graphics_windowed [x], graphics_windowSize,", Program.Run("show"));
            Program.Run("key Q");
            Assert.Contains("controls_reassignKeyboard", Program.Run("show"));
            Program.Run("quit");
            // After quit the preferences hold userChangedRes 1, anti-aliasing 4 for index 2,
            // shadows 0 and vsync 2.
            Assert.Equal((1, 4, 0, 2), (PlayerPrefs.GetInt("userChangedRes"), PlayerPrefs.GetInt("c_graphicQAA"), PlayerPrefs.GetInt("c_graphicQShadow"), PlayerPrefs.GetInt("c_graphicQVSync")));

            // Quality settings are set to other values before the restart. The values seen after
            // Restart must therefore come from the preferences.
            QualitySettings.antiAliasing = 2;
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.vSyncCount = 1;
            Restart(folder);
            Assert.Equal((4, ShadowQuality.Disable, 2), (QualitySettings.antiAliasing, QualitySettings.shadows, QualitySettings.vSyncCount));
            Run.ToMenu(folder);
            Program.Run("click mainMenu_settingsButton");
            Program.Run("click tab_graphics");
            string panel = Program.Run("show");
            Assert.Contains("Window size | 1280 x 720  | Anti-aliasing | 4x | Shadows | Off | Vertical sync | 2", panel);
            Assert.Contains("graphics_windowed [x]", panel);
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        }
        finally
        {
            // Quality settings are set back to anti-aliasing 2, all shadows and vsync 1, with 1920
            // x 1080 full screen, before a restart on a new folder.
            QualitySettings.antiAliasing = 2;
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.vSyncCount = 1;
            Screen.SetResolution(1920, 1080, true);
            Restart(Run.NewFolder());
        }
    }
}
