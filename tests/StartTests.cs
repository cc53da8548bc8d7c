using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Starts the program as the README's start command does, through the splash and the main menu.</summary>
public static class Run
{
    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Starts the program on a save folder, as a new process without the save mapper's slot cache, and waits until the main menu shows.</summary>
    public static void ToMenu(string folder = null)
    {
        Engine.Reset();
        typeof(Persistence.PersistenceMapper).GetField("localProfiles", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        Program.Start(folder ?? NewFolder());
        Program.Run("wait 20s");
    }

    /// <summary>Starts the program, clicks Play and waits until the player stands on the starting island.</summary>
    public static Player.GridMovement NewGame(string folder = null)
    {
        ToMenu(folder);
        Program.Run("click mainMenu_playButton");
        Program.Run("wait 10s");
        return Globals.simulator.player;
    }
}

[Collection("Engine")]
public class StartTests
{
    [Fact]
    public void SplashLeadsToTheMainMenuAndPlayPutsThePlayerOnTheStartingIslandWhereArrowsWalk()
    {
        Run.ToMenu();
        Assert.Equal(GameState.Menu, GameState.Current);
        Program.Run("click mainMenu_playButton");
        Program.Run("wait 10s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Player.GridMovement player = Globals.simulator.player;
        Assert.Equal(1, Globals.simulator.island.serializedIsland.id.uid);
        Vector3i before = player.position;
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Assert.Equal(before + Vector3i.north, player.position);
        Assert.Contains("player at " + player.position, Program.Run("show"));
    }
}
