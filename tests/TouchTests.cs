/*
 * Exercises touch input, meaning taps and drags given as board x and z coordinates, the setting
 * that enables them, and PathFinding's route search called directly. Most tests start a game and
 * turn touch on through the settings menu; Dispose switches Config.useTouchControls off after each
 * test so the setting never carries into later ones. Board state is checked through the player and
 * through At, which looks down a column for a piece.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Route = PathFinding.PathFinding;

/// <summary>
/// Touch controls on island 1 "Landing": a tap walks a route, a swipe pushes a log, one undo takes back
/// the gesture; the touch setting; the drag previews; and the path-finder's branches.
/// </summary>
[Collection("Engine")]
public class TouchTests : System.IDisposable
{
    static Player.GridMovement player => Globals.simulator.player;
    /// <summary>
    /// Looks down from height 8 at column (x, z) for the first physical piece below, such as the
    /// log at (3, 2).
    /// </summary>
    static Piece At(int x, int z) => Globals.simulator.board.GetPhysicalPieceBelow(new Vector3i(x, 8, z));

    static void NewGameWithTouch()
    {
        Run.NewGame();
        TurnTouchOn();
    }

    /// <summary>Turns touch controls on in the settings and goes back to the game.</summary>
    internal static void TurnTouchOn() => Commands("key Escape|wait 1s|click mainMenu_settingsButton|wait 1s|click controls_allowTouchContol|key Escape|wait 1s|key Escape|wait 1s|click mainMenu_playButton|wait 2s");

    /// <summary>
    /// xUnit disposes each test's instance, so touch controls are off again whatever the test did.
    /// </summary>
    public void Dispose() => Config.useTouchControls = false;

    static void Commands(string lines)
    {
        foreach (string line in lines.Split('|'))
            Program.Run(line);
    }

    [Fact]
    public void TheTouchSettingTurnsTapsAndHudButtonsOnAndOffAndIsKeptAcrossARestart()
    {
        string folder = Run.NewFolder();
        // Using one folder for both starts checks that the touch setting is saved and loaded with
        // it.
        MenuTests.Restart(folder);
        Run.NewGame(folder);
        Vector3i start = player.position;
        // With touch off, a tap moves nothing and the HUD has no reset button.
        Commands("tap 1 6|wait 3s");
        Assert.Equal(start, player.position);
        Assert.DoesNotContain("hud_resetButton", Program.Run("show"));
        Commands("key Escape|wait 1s|click mainMenu_settingsButton|wait 1s|click controls_allowTouchContol");
        Assert.Contains("controls_allowTouchContol [x]", Program.Run("show"));
        Commands("key Escape|wait 1s|key Escape|wait 1s|click mainMenu_playButton|wait 2s");
        Assert.Contains("hud_resetButton", Program.Run("show"));
        Commands("tap 1 6|wait 3s");
        Assert.Equal(new Vector3i(1, 2, 6), player.position);
        Program.Run("quit");

        MenuTests.Restart(folder);
        Run.NewGame(folder);
        // After the restart touch is still on, so a tap plans a route at once.
        Program.Run("tap 2 2");
        Assert.Contains("route:", Program.Run("show"));
        Commands("wait 3s|key Escape|wait 1s|click mainMenu_settingsButton|wait 1s|click controls_allowTouchContol");
        Assert.Contains("controls_allowTouchContol [ ]", Program.Run("show"));
        Commands("key Escape|wait 1s|key Escape|wait 1s|click mainMenu_playButton|wait 2s");
        Assert.DoesNotContain("hud_resetButton", Program.Run("show"));
        start = player.position;
        Commands("tap 1 6|wait 3s");
        Assert.Equal(start, player.position);
        // Turning the setting off again also clears Config.useTouchControls.
        Assert.False(Config.useTouchControls);
    }

    [Fact]
    public void DragPreviewsShowTheGhostThePathTheHighlightAndTheLeaningTree()
    {
        NewGameWithTouch();
        // Holding the drag shows a ghost of the log at its end cell, the player's path preview to
        // (2, 2, 2) and a highlight on the dragged log.
        Program.Run("drag 3 2 5 2 hold");
        string held = Program.Run("show");
        Assert.Contains("ghost: smallLog at (5,2,2)", held);
        Assert.Contains("to (2,2,2)", held.Split('\n').First(l => l.StartsWith("path preview:")));
        Assert.Contains("highlight at (3,2,2)", held);
        Commands("lift|wait 4s");
        string after = Program.Run("show");
        Assert.DoesNotContain("ghost:", after);
        Assert.DoesNotContain("highlight", after);
        // Dragging the tree north by one step and holding for five frames makes it lean; lifting
        // ends the lean.
        Commands("drag 1 4 1 5 hold|wait 5");
        string leaning = Program.Run("show");
        Assert.Contains("tree at (1,2,4) leans", leaning);
        Assert.Contains("swipe: tree(Clone) 1 step(s) along (0,1)", leaning);
        Commands("lift|wait 2s");
        Assert.DoesNotContain("leans", Program.Run("show"));
    }

    [Fact]
    public void TapWalksAroundTheTreeAndOneUndoTakesBackTheWalk()
    {
        NewGameWithTouch();
        Vector3i start = player.position;
        Program.Run("tap 1 6");
        // The tree at (1, 2, 4) blocks the straight line, so the route steps east to x = 2 for
        // rows 3 to 6 and comes back west at row 6.
        Assert.Contains("route: (1,2,1) (1,2,2) (1,2,3) (2,2,3) (2,2,4) (2,2,5) (2,2,6) (1,2,6)", Program.Run("show"));
        Program.Run("wait 3s");
        Assert.Equal(new Vector3i(1, 2, 6), player.position);
        // A single undo takes back the whole tapped walk, not just its last step.
        Program.Run("key Z");
        Program.Run("wait 2s");
        Assert.Equal(start, player.position);
    }

    [Fact]
    public void SwipeOnALogPushesItAndOneUndoPutsItBack()
    {
        NewGameWithTouch();
        Program.Run("tap 2 2");
        Program.Run("wait 2s");
        Assert.Equal(new Vector3i(2, 2, 2), player.position);
        Piece log = At(3, 2);
        Assert.Equal(PieceType.Log, log.type);
        Program.Run("drag 3 2 5 2");
        Program.Run("wait 3s");
        Assert.NotEqual(3, log.position.x);
        Program.Run("key Z");
        Program.Run("wait 2s");
        // Undo returns the log to x 3, z 2 at whatever height it now has, and the player stays at
        // (2, 2, 2).
        Assert.Equal(new Vector3i(3, log.position.y, 2), log.position);
        Assert.Equal(new Vector3i(2, 2, 2), player.position);
    }

    [Fact]
    public void PathFinderAvoidsClimbsStopsAtUnreachableTilesAndResumesFromLeftovers()
    {
        Run.NewGame();
        Vector3i from = new Vector3i(2, 2, 2);
        // Climbing onto the log at (3, 2) costs more than the detour around it.
        Route.Reset();
        List<Vector3i> around = Route.RouteWithLeftovers(from, new Vector3i(4, 2, 2), null, true);
        Assert.NotNull(around);
        Assert.DoesNotContain(around, c => c.x == 3 && c.z == 2);
        // Five cells reach (4, 2, 2) without entering x 3, z 2.
        Assert.Equal(5, around.Count);
        // A second search without a reset resumes the cells left by the first and agrees with a fresh one.
        List<Vector3i> resumed = Route.RouteWithLeftovers(from, new Vector3i(6, 2, 1), null, true);
        Route.Reset();
        List<Vector3i> fresh = Route.RouteWithLeftovers(from, new Vector3i(6, 2, 1), null, true);
        Assert.Equal(fresh, resumed);
        // Far Shore's land lies over water: no route reaches it.
        Route.Reset();
        // An unreachable goal gives either null or an empty list, so both are accepted.
        List<Vector3i> none = Route.RouteWithLeftovers(from, new Vector3i(13, 2, 2), null, true);
        Assert.True(none == null || none.Count == 0);
        // A long log lying across another and reaching over (2, 4) leaves no headroom there: the walk
        // past the tree at (1, 4) goes round the west side instead.
        Board island = At(4, 4).board;
        // The first log lies at (3, 2, 4) pointing north; the second, at height 4 pointing west
        // with length 2, overhangs (2, 4).
        island.AddPiece(island.CreateLog((Log)At(4, 4), new Vector3i(3, 2, 4), Vector3i.north, false));
        Log over = island.CreateLog((Log)At(4, 4), new Vector3i(3, 4, 4), Vector3i.west, false);
        over.length = 2;
        island.AddPiece(over);
        Route.Reset();
        List<Vector3i> under = Route.RouteWithLeftovers(new Vector3i(1, 2, 1), new Vector3i(1, 2, 6), null, true);
        Assert.DoesNotContain(new Vector3i(2, 2, 4), under);
        // With no headroom at (2, 4), the route passes the tree on the west, through (0, 2, 4).
        Assert.Equal(new Vector3i(0, 2, 4), under[4]);
    }
}
