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
        Program.Run("choose trailer_toggleTransitionEase 2");
        Program.Run("wait 1s");
        Assert.Contains("\"analogueStickPanSpeed\":0.75", File.ReadAllText(Path.Combine(folder, "trailer_camera_controls")));
        Assert.Contains("\"toggleTransitionEase\":2", File.ReadAllText(Path.Combine(folder, "trailer_camera_controls")));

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

    /// <summary>The zoom's smoothing slider blends within the scene's smoothing range (0.02 to 0.5), as the pan's does:
    /// at 1 a trigger pressed fully takes half of its zoom speed in the first frame, not all of it.</summary>
    [Fact]
    public void TheTriggerZoomSmoothingBlendsWithinTheSmoothingRange()
    {
        Run.NewGame();
        GameplayCamera camera = Object.FindObjectOfType<GameplayCamera>();
        Program.Run("key JoystickButton3");
        Program.Run("slide trailer_triggerZoomSpeed 1");
        Program.Run("slide trailer_triggerZoomSmoothing 1");
        Program.Run("axis Zoom Out 1");
        Program.Run("wait 1");
        Assert.Equal(1f, camera.trailerCameraZoom);
        // The full zoom speed is 2 (the scene's maximum); half of it for one frame of 1/60 s.
        Program.Run("axis Zoom Out -1");
        Program.Run("wait 1");
        Program.Run("axis Zoom Out 0");
        Assert.Equal(1f - 1f / 60f, camera.trailerCameraZoom, 4);
    }

    /// <summary>
    /// AutoReset, the expo build's idle reset, which the host's Play scene does not hold: added to the running
    /// scene with its references filled as the host fills the scene's (Wire.Fill), its panel hidden as at rest.
    /// </summary>
    [Fact]
    public void AutoResetWarnsWhenIdleThenResetsAndEscapeTwiceResetsAtOnce()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        GameObject holder = new GameObject("AutoReset");
        holder.SetActive(false);
        AutoReset auto = holder.AddComponent<AutoReset>();
        typeof(Program).Assembly.GetType("Wire").GetMethod("Fill").Invoke(null, new object[] { auto, 0 });
        auto.background.gameObject.SetActive(false);
        auto.text.gameObject.SetActive(false);
        (auto.totalTime, auto.visibleTime, auto.resetWarning) = (3f, 2f, "Resetting in {0}");
        (auto.manualResetVisibleTime, auto.manualResetConfirmation) = (3f, "Press Escape again to reset");
        holder.SetActive(true);
        try
        {
            uint slot = Globals.simulator.progress.profile.slotUniqueID;
            Program.Run("key UpArrow");
            Program.Run("wait 0.5s");
            Assert.False(auto.background.gameObject.activeSelf);
            Program.Run("wait 1s");
            Assert.True(auto.text.gameObject.activeSelf);
            Assert.Equal("Resetting in 2", auto.text.text);
            Program.Run("wait 3s");
            Assert.False(auto.text.gameObject.activeSelf);
            Assert.False(Directory.Exists(Path.Combine(folder, slot.ToString())));
            Assert.True(Globals.simulator.progress.profile.isDummySave);
            Assert.Equal(GameState.Menu, GameState.Current);

            auto.totalTime = 600f;
            Program.Run("click mainMenu_playButton");
            Program.Run("wait 10s");
            slot = Globals.simulator.progress.profile.slotUniqueID;
            Assert.True(Directory.Exists(Path.Combine(folder, slot.ToString())));
            Program.Run("key Escape");
            Assert.Equal("Press Escape again to reset", auto.text.text);
            Assert.True(auto.background.gameObject.activeSelf);
            Program.Run("key Escape");
            Program.Run("wait 1s");
            Assert.False(auto.background.gameObject.activeSelf);
            Assert.False(Directory.Exists(Path.Combine(folder, slot.ToString())));
            Assert.True(Globals.simulator.progress.profile.isDummySave);
        }
        finally
        {
            Object.Destroy(holder);
            Program.Run("wait 1");
        }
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
