using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuTests
{
    /// <summary>A restart reads the settings again from the save folder's preferences, as a new process would.</summary>
    static void Restart(string folder)
    {
        Engine.Reset();
        Application.persistentDataPath = folder;
        Globals.languages = Assets.Languages;
        typeof(Config).TypeInitializer.Invoke(null, null);
    }

    [Fact]
    public void TheMainMenuAndEachSubMenuShowOnlyTheirOwnPanelAndBackReturns()
    {
        Run.ToMenu();
        string menu = Program.Run("show");
        Assert.Contains("texts: Play | Progress | About | Settings | Quit", menu);
        Assert.DoesNotContain("menu_backButton", menu);
        Assert.DoesNotContain("accessibility_cameraTilt", menu);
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
            Restart(folder);
            Run.ToMenu(folder);
            Program.Run("click mainMenu_settingsButton");
            Program.Run("wait 1s");
            Assert.Contains("accessibility_cameraTilt [x], controls_allowTouchContol", Program.Run("show"));
            Program.Run("click accessibility_cameraTilt");
            Program.Run("click accessibility_gridView");
            Program.Run("choose general_language 1");
            Assert.Contains("الإعدادات", Program.Run("show"));
            Program.Run("quit");

            Restart(folder);
            Run.ToMenu(folder);
            Assert.Contains("texts: العب", Program.Run("show"));
            Program.Run("click mainMenu_settingsButton");
            Program.Run("wait 1s");
            string settings = Program.Run("show");
            Assert.Contains("accessibility_cameraTilt [ ]", settings);
            Assert.Contains("accessibility_gridView [x]", settings);
        }
        finally
        {
            Restart(Run.NewFolder());
            Run.ToMenu();
            Program.Run("click mainMenu_settingsButton");
            Program.Run("choose general_language 0");
        }
    }

    [Fact]
    public void ARemappedKeyShowsInTheRemapperAndMovesThePlayer()
    {
        Player.GridMovement player = Run.NewGame();
        foreach (string line in "key Escape|wait 1s|click mainMenu_settingsButton|wait 1s|click controls_reassignKeyboard|wait 1s".Split('|'))
            Program.Run(line);
        Assert.Contains("| Controls | Move forward | Move back", Program.Run("show"));
        // The first row is "Move forward": click it, then press the new key.
        Program.Run("click remap_button");
        Assert.Contains("Move forward | Press a key...", Program.Run("show"));
        Program.Run("key T");
        Assert.Contains("Move forward | T | Move back", Program.Run("show"));
        foreach (string line in "key Escape|wait 1s|key Escape|wait 1s|click mainMenu_playButton|wait 2s|key T|wait 1s".Split('|'))
            Program.Run(line);
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(new Vector3i(1, 2, 1), player.position);
    }

    /// <summary>Strings.Get gives back the id itself for an id that the strings lack, and a label shows it.</summary>
    [Fact]
    public void ALabelWhoseIdIsMissingFromTheStringsShowsTheId()
    {
        Run.ToMenu();
        var strings = (System.Collections.IList)typeof(Localization.Strings).GetField("strings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Globals.strings);
        int index = 0;
        while ((string)strings[index].GetType().GetField("id").GetValue(strings[index]) != "mainmenu_about")
            index++;
        object entry = strings[index];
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
}
