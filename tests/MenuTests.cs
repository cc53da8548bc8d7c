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
}
