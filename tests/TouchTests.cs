using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Route = PathFinding.PathFinding;

/// <summary>
/// Touch controls on island 1 "Landing": a tap walks a route, a swipe pushes a log, one undo takes back
/// the gesture; and the path-finder's branches.
/// </summary>
[Collection("Engine")]
public class TouchTests
{
    static Player.GridMovement player => Globals.simulator.player;
    static Piece At(int x, int z) => Globals.simulator.board.GetPhysicalPieceBelow(new Vector3i(x, 8, z));

    [Fact]
    public void TapWalksAroundTheTreeAndOneUndoTakesBackTheWalk()
    {
        Run.NewGame();
        Vector3i start = player.position;
        Program.Run("tap 1 6");
        Assert.Contains("route: (1,2,1) (1,2,2) (1,2,3) (2,2,3) (2,2,4) (2,2,5) (2,2,6) (1,2,6)", Program.Run("show"));
        Program.Run("wait 3s");
        Assert.Equal(new Vector3i(1, 2, 6), player.position);
        Program.Run("key Z");
        Program.Run("wait 2s");
        Assert.Equal(start, player.position);
    }

    [Fact]
    public void SwipeOnALogPushesItAndOneUndoPutsItBack()
    {
        Run.NewGame();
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
        Assert.Equal(5, around.Count);
        // A second search without a reset resumes the cells left by the first and agrees with a fresh one.
        List<Vector3i> resumed = Route.RouteWithLeftovers(from, new Vector3i(6, 2, 1), null, true);
        Route.Reset();
        List<Vector3i> fresh = Route.RouteWithLeftovers(from, new Vector3i(6, 2, 1), null, true);
        Assert.Equal(fresh, resumed);
        // Far Shore's land lies over water: no route reaches it.
        Route.Reset();
        List<Vector3i> none = Route.RouteWithLeftovers(from, new Vector3i(13, 2, 2), null, true);
        Assert.True(none == null || none.Count == 0);
    }
}
