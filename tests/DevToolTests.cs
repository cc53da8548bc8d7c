using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The developers' tools run from the start: the solver, the tile patterns, the trailer camera panel and the friend hugger.</summary>
[Collection("Engine")]
public class DevToolTests
{
    /// <summary>Runs the command with the engine's log caught, and returns the log.</summary>
    static string Logged(string command)
    {
        TextWriter before = Engine.LogWriter;
        var log = new StringWriter();
        Engine.LogWriter = log;
        try { Program.Run(command); }
        finally { Engine.LogWriter = before; }
        return log.ToString();
    }

    [Fact]
    public void SolveOnThePondLogsTheRaftMovesAndTheFirstOnesPlayedMakeARaft()
    {
        Run.NewGame();
        Program.Run("teleport 80");
        Program.Run("wait 1s");
        string log = Logged("solve");
        Assert.Contains("U[>] URRRRD[<] \n", log);
        Assert.Contains("RRRRU[<] ULLLLD[>] \n", log);
        Assert.Matches(@"0 steps, 13 states in [0-9.E-]+ seconds\.", log);
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(new Vector3i(-40, 2, 30), Globals.simulator.player.position);
        Assert.DoesNotContain(Globals.simulator.island.board.Pieces, p => p.type == PieceType.Raft);

        foreach (string key in new[] { "UpArrow", "RightArrow", "UpArrow", "RightArrow", "RightArrow", "RightArrow", "RightArrow", "DownArrow", "LeftArrow" })
        {
            Program.Run("key " + key);
            Program.Run("wait 1s");
        }
        Assert.Contains("#tRt<", Program.Run("show"));
    }

    [Fact]
    public void TilePatternsLogsTheFifteenCanonicalPatterns()
    {
        Run.NewGame();
        string log = Logged("tilepatterns");
        int[] patterns = log.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && char.IsDigit(l[0])).Select(int.Parse).ToArray();
        Assert.Equal(new[] { 0, 1, 5, 7, 17, 21, 23, 29, 31, 85, 87, 95, 119, 127, 255 }, patterns);
        Assert.Contains("░██\n███\n██░\n119", log);
    }

    [Fact]
    public void TrailerSettingsFileIsReadBackAndButtonsAndTriggersWork()
    {
        string folder = Run.NewFolder();
        File.WriteAllText(Path.Combine(folder, "trailer_camera_controls"), "{\"triggerZoomSpeed\":0.9,\"toggleTransitionTime\":0.25}");
        Run.NewGame(folder);
        TrailerCameraControls trailer = Object.FindObjectOfType<TrailerCameraControls>();
        Assert.Equal(0.9f, trailer.state.triggerZoomSpeed);
        Assert.Equal(0.9f, trailer.triggerZoomSpeed.value);
        Assert.False(trailer.container.activeSelf);
        Program.Run("key JoystickButton3");
        Assert.True(trailer.container.activeSelf);

        Program.Run("slide trailer_analogueStickPanSpeed 0.75");
        Program.Run("wait 1s");
        Assert.Contains("\"analogueStickPanSpeed\":0.75", File.ReadAllText(Path.Combine(folder, "trailer_camera_controls")));

        GameplayCamera camera = Object.FindObjectOfType<GameplayCamera>();
        // A trigger reads 1 at rest once moved, and -1..1 pressed maps to zooming in at up to half speed.
        Program.Run("axis Zoom Out 1");
        Program.Run("wait 1");
        Program.Run("axis Zoom Out 0");
        Program.Run("wait 1s");
        Program.Run("axis Zoom Out 1");
        Program.Run("wait 1s");
        Assert.InRange(camera.trailerCameraZoom, 0.1f, 0.9f);
        Program.Run("axis X axis 1");
        Program.Run("wait 30");
        Program.Run("axis X axis 0");
        Assert.True(camera.trailerCameraOffset.x > 0);

        // Button 0 eases back to the default framing, and again to the custom one.
        float custom = camera.trailerCameraZoom;
        Program.Run("key JoystickButton0");
        Program.Run("wait 1s");
        Assert.Equal(1f, camera.trailerCameraZoom);
        Program.Run("key JoystickButton0");
        Program.Run("wait 1s");
        Assert.Equal(custom, camera.trailerCameraZoom);
        Program.Run("key JoystickButton1");
        Assert.True(camera.pauseTransitions);
        Program.Run("key JoystickButton1");
        Program.Run("axis Zoom Out 0");
        camera.trailerCameraOffset = Vector3.zero;
    }

    [Fact]
    public void PeriodHugsTheNextFriend()
    {
        Run.NewGame();
        string log = Logged("key Period");
        Assert.Contains("Hugged 1/1 friends", log);
        Assert.Equal(20, Globals.simulator.island.serializedIsland.id.uid);
        Program.Run("wait 3s");
        Assert.Contains("You made a friend!", Program.Run("show"));
    }
}
