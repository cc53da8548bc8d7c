using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The core jobs of play on island 1 "Landing" (World.json), typed as keys into the running program:
/// walking, chopping, pushing logs (roll, stand up, fall over, bounce), making and riding a raft,
/// undo/redo and reset from the keys and the HUD buttons.
/// </summary>
[Collection("Engine")]
public class PlayTests
{
    static Player.GridMovement player => Globals.simulator.player;

    /// <summary>Presses each key in turn, a second apart (e.g. "Up Up Right"; arrows by short name).</summary>
    static void Keys(string keys)
    {
        foreach (string k in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            Program.Run("key " + (k.Length <= 5 && k != "Z" && k != "Y" && k != "R" ? k + "Arrow" : k));
            Program.Run("wait 1s");
        }
    }

    /// <summary>Starts a new game and walks (on clear land) from where the ferry leaves the player to (x, z).</summary>
    static void NewGameAt(int x, int z, string path = null)
    {
        Run.NewGame();
        Keys(path ?? "");
        Vector3i p = player.position;
        Keys(string.Concat(new string[Math.Abs(x - p.x)].Select(_ => x > p.x ? "Right " : "Left ")));
        p = player.position;
        Keys(string.Concat(new string[Math.Abs(z - p.z)].Select(_ => z > p.z ? "Up " : "Down ")));
        Assert.Equal(new Vector3i(x, 2, z), player.position);
    }

    static Piece At(int x, int z) => Globals.simulator.board.GetPhysicalPieceBelow(new Vector3i(x, 8, z));
    static string Board() => Program.Run("show").Split("player at")[0].Split('\n', 2)[1];

    [Fact]
    public void WalkTurnClimbOffTheEdgeSitsAndUndoRedoReturnTheBoards()
    {
        NewGameAt(1, 1);
        string start = Board();
        Keys("Right");
        Assert.Equal(new Vector3i(2, 2, 1), player.position);
        string walked = Board();
        Keys("Z");
        Assert.Equal(start, Board());
        Keys("Y");
        Assert.Equal(walked, Board());
        Keys("Left Left");
        Assert.Equal(new Vector3i(0, 2, 1), player.position);
        Keys("Left");
        Assert.True(player.sitting);
        Assert.Contains("sitting", Program.Run("show"));
        // Held, Z undoes step after step back to where the ferry left the player, and Y redoes them all.
        Program.Run("hold Z");
        Program.Run("wait 3s");
        Program.Run("release Z");
        Assert.Equal(new Vector3i(1, 2, 0), player.position);
        Program.Run("hold Y");
        Program.Run("wait 3s");
        Program.Run("release Y");
        Assert.True(player.sitting);
    }

    [Fact]
    public void ChoppingTheTreeLeavesAStumpAndALogFallenNorth()
    {
        NewGameAt(1, 3);
        Keys("Up");
        Program.Run("wait 2s");
        Assert.Equal(PieceType.TreeStump, At(1, 4).type);
        Log log = Assert.IsType<Log>(At(1, 5));
        Assert.Equal(Log.LogState.Lying, log.logState);
        Assert.Equal(new Vector3i(1, 2, 3), player.position);
        Keys("Z");
        Assert.Equal(PieceType.Tree, At(1, 4).type);
    }

    [Fact]
    public void PushedLogsRollIntoWaterStandUpFallOverAndBounceAndTheAnimationFinishesAtTheNewCell()
    {
        NewGameAt(2, 2);
        Log rolled = (Log)At(3, 2);
        Keys("Right");
        Program.Run("wait 2s");
        // Rolls east across the land until it floats in the water past the shore.
        Assert.Equal(new Vector3i(8, 0, 2), rolled.position);
        // Afloat it bobs, so only its place on the water is checked.
        Vector3 afloat = rolled.GetLogTransformPosition(rolled.pieceState, rolled.logState);
        Assert.Equal((afloat.x, afloat.z), (rolled.transform.position.x, rolled.transform.position.z));
        Assert.Equal(new Vector3i(3, 2, 2), player.position);

        Keys("Up Up Up");
        Log stood = (Log)At(3, 6);
        Assert.Equal(Log.LogState.Standing, stood.logState);

        // (5,3) lies north-south with a rock east of it: pushed east it bounces back.
        Keys("Down Down Right Right");
        Program.Run("wait 1s");
        Assert.Equal(new Vector3i(5, 2, 3), ((Log)At(5, 3)).position);
        Assert.Equal(new Vector3i(4, 2, 3), player.position);

        string beforeFall = Board();
        Keys("Up");
        Log fell = (Log)At(4, 5);
        Assert.Equal(Log.LogState.Lying, fell.logState);
        Assert.Equal(new Vector3i(4, 2, 4), player.position);
        // The fall-over animation ran to Finish and left the log's transform at its new cell.
        Assert.False(Globals.simulator.pieceAnimator.IsPlayingAnything());
        Assert.Equal(fell.GetLogTransformPosition(fell.pieceState, fell.logState), fell.transform.position);
        Keys("Z");
        Assert.Equal(beforeFall, Board());
    }

    [Fact]
    public void ALogRolledOntoTheLogInTheBayMakesARaftThatCarriesThePlayerToFarShore()
    {
        NewGameAt(2, 6, "Right");
        Keys("Right Right Right Right Right Down Down");
        Program.Run("wait 2s");
        Raft raft = Assert.IsType<Raft>(At(7, 3));
        var heard = new System.Collections.Generic.List<string>();
        Action<Island> discovered = i => heard.Add("discovered " + i.name), revisited = i => heard.Add("revisited " + i.name), visited = i => heard.Add("visited " + i.name), arrived = i => heard.Add("arrived " + i.name);
        Events.islandDiscovered += discovered; Events.islandRevisited += revisited; Events.islandVisited += visited; Events.raftArrivedAtIsland += arrived;
        Keys("Down Left");
        Program.Run("wait 4s");
        Events.islandDiscovered -= discovered; Events.islandRevisited -= revisited; Events.islandVisited -= visited; Events.raftArrivedAtIsland -= arrived;
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(new Vector3i(10, 2, 3), player.position);
        Assert.Equal(2, Globals.simulator.island.serializedIsland.id.uid);
        // The arrival is announced first and Progress records the visit on it, so the island change then counts as a revisit.
        Assert.Equal(new[] { "arrived Far Shore", "revisited Far Shore", "visited Far Shore" }, heard);
        Assert.True(Globals.simulator.progress.profile.HasVisitedIsland(Globals.simulator.island));
        Keys("Right");
        Assert.Equal(new Vector3i(11, 2, 3), player.position);
    }

    [Fact]
    public void ResettingLandingBreaksItsRaftLeftAtFarShoreAndPutsTheLogsBackInTheBay()
    {
        NewGameAt(2, 6, "Right");
        Keys("Right Right Right Right Right Down Down Down Left");
        Program.Run("wait 4s");
        Raft raft = Assert.IsType<Raft>(At(10, 3));
        var reset = new System.Collections.Generic.List<string>();
        Action<Island> heard = i => reset.Add(i.name);
        Events.islandReset += heard;
        // Far Shore adopted the raft where it arrived, so its reset keeps it there with the player on it.
        Keys("R");
        Assert.Same(raft, At(10, 3));
        Assert.Equal(new Vector3i(10, 2, 3), player.position);
        // Landing's reset breaks the raft made from its logs and lays them back at (7,4) and (7,3).
        Program.Run("teleport 1");
        Keys("R");
        Events.islandReset -= heard;
        Assert.Equal(new[] { "Far Shore", "Landing" }, reset);
        Assert.Null(raft.board);
        Assert.All(new[] { At(7, 4), At(7, 3) }, p => Assert.True(p is Log log && log.original && log.logState == Log.LogState.Lying));
        Assert.Equal(new Vector3i(1, 2, 1), player.position);
        Keys("Z");
        Assert.Same(raft, At(10, 3));
    }

    [Fact]
    public void ResettingAnIslandBreaksARaftOfLogsFromTwoIslandsAndRebuildsTheForeignLogOnItsIsland()
    {
        // World.mixraft.json: West Bank (150) and East Bank (151) face each other across the channel at x = 94.
        Run.NewGame();
        Program.Run("teleport 150");
        Keys("Right Right");
        Program.Run("teleport 151");
        Keys("Left Left");
        Program.Run("wait 2s");
        Raft raft = Assert.IsType<Raft>(At(94, 61));
        Assert.Equal((151, 150), (raft.raftState.firstLogIslandId.uid, raft.raftState.secondLogIslandId.uid));
        Keys("R");
        Assert.Null(raft.board);
        Assert.True(At(95, 61) is Log own && own.original && own.island.serializedIsland.id.uid == 151);
        Assert.True(At(94, 61) is Log foreign && !foreign.original && foreign.island.serializedIsland.id.uid == 150 && foreign.logState == Log.LogState.Lying);
        // The rebuilt log is a created piece, so West Bank's own reset clears it and lays its log back ashore.
        Program.Run("teleport 150");
        Keys("R");
        Assert.True(At(93, 61) is Log back && back.original && !(At(94, 61) is Log));
    }

    [Fact]
    public void TheHudButtonsUndoWhileHeldAndResetTheIsland()
    {
        // The HUD's buttons show with touch controls on.
        try
        {
            NewGameAt(1, 1);
            TouchTests.TurnTouchOn();
            string start = Board();
            Keys("Right Up Right");
            Assert.True(Globals.simulator.history.CanUndo());
            Program.Run("down hud_undoButton");
            Program.Run("wait 3s");
            Program.Run("up hud_undoButton");
            // Held, it undoes every move back to where the ferry left the player.
            Assert.Equal(new Vector3i(1, 2, 0), player.position);
            Keys("Up Right Right");
            Program.Run("click hud_resetButton");
            Program.Run("wait 2s");
            Assert.Equal(start.Replace('^', 'v'), Board());
            Keys("R");
            Assert.Equal(1, Globals.simulator.island.serializedIsland.id.uid);
        }
        finally
        {
            Config.useTouchControls = false;
        }
    }

    /// <summary>The animator states the player passes through while the key's move plays (a second).</summary>
    static string States(string key)
    {
        Animator animator = player.GetComponentInChildren<Animator>();
        Program.Run("key " + key + "Arrow");
        var states = new System.Collections.Generic.HashSet<string>();
        for (int frame = 0; frame < 60; frame++, Program.Run("wait 1"))
            states.Add(animator.GetCurrentAnimatorStateInfo(0).IsName("Climb L") || animator.GetCurrentAnimatorStateInfo(0).IsName("Climb R") ? "Climb"
                : animator.GetCurrentAnimatorStateInfo(0).IsName("Fall L") || animator.GetCurrentAnimatorStateInfo(0).IsName("Fall R") ? "Fall" : "");
        return string.Join(" ", states.Where(s => s != ""));
    }

    [Fact]
    public void KeysClimbOneLevelPeekFromAStumpSitOnTheHighEdgeFallDownAndTurnAtAWall()
    {
        // South-east corner of island 1: a stump (top 3) at (6, 0) and raised land (top 4) at (7, 0).
        NewGameAt(5, 0, "Up");
        int peeked = 0;
        Events.VoidEvent peek = () => peeked++;
        Events.playerPeeked += peek;
        Assert.Equal("Climb", States("Right"));
        Assert.Equal(new Vector3i(6, 3, 0), player.position);
        Keys("Down");
        Events.playerPeeked -= peek;
        Assert.Equal((1, new Vector3i(6, 3, 0), Vector3i.south), (peeked, player.position, player.direction));
        Assert.Equal("Climb", States("Right"));
        Assert.Equal(new Vector3i(7, 4, 0), player.position);
        Keys("Right");
        Assert.True(player.sitting);
        Keys("Up");
        Assert.Equal((false, new Vector3i(7, 4, 0)), (player.sitting, player.position));
        Assert.Equal("Fall", States("Up"));
        Assert.Equal(new Vector3i(7, 2, 1), player.position);
        // Two levels up is too high: the player only turns to face it.
        Keys("Down");
        Assert.Equal((new Vector3i(7, 2, 1), Vector3i.south), (player.position, player.direction));
    }

    [Fact]
    public void BetweenTwoRocksATurnEndsAndTheNextKeyTurnsThePlayerBack()
    {
        // (6, 4) on island 1 has a rock north (6, 5) and south (6, 3): each key there only turns the player.
        NewGameAt(5, 4, "Up Up Up Right Up Up Up");
        Keys("Right Up");
        Assert.Equal((new Vector3i(6, 2, 4), Vector3i.north, false), (player.position, player.direction, player.moving));
        Keys("Down");
        Assert.Equal((new Vector3i(6, 2, 4), Vector3i.south), (player.position, player.direction));
    }

    [Fact]
    public void ARaftPushedIntoAnOpenLaneDriftsAwayForGood()
    {
        Run.NewGame();
        Raft raft = Object.FindObjectsOfType<Raft>().Single(r => r.island != null && r.island.serializedIsland.id.uid == 2);
        // Island 2's raft lies south of raised land with open water beyond: from its spawn point the player walks
        // onto the raft, and pushing off the land sends the raft off for good.
        Program.Run("teleport 2");
        Keys("Down Right Right Right Right Up");
        Program.Run("wait 2s");
        Assert.Equal(GameState.RidingRaftForever, GameState.Current);
        Assert.Equal(16, raft.position.x);
        Assert.True(raft.position.z < -1000);
        // The screen shows the island, not every row of water down to the raft.
        Assert.Contains("island Far Shore (2)  x 11..16, z 5..0\n", Program.Run("show"));
        Keys("Z");
        Assert.Equal(new Vector3i(16, 0, 0), raft.position);
        Assert.Equal(new Vector3i(16, 2, 0), player.position);
    }

    class Counted : IStateChange
    {
        public int n;
        public void Redo() => n++;
        public void Undo() => n--;
        public Piece GetPiece() => null;
    }

    [Fact]
    public void UndoTakesTheOpenGroupInPlaceThenAllGroupsSharingAnIdAndANewChangeDropsTheRedoBranch()
    {
        Run.NewGame();
        History history = Globals.simulator.history;
        history.Clear();
        var (a, b, c) = (new Counted(), new Counted(), new Counted());
        history.IncrementStateChangeGroupID();
        history.PushStateChange(a);
        history.PushStateChangeGroup(Vector3i.north);
        history.IncrementStateChangeGroupID();
        history.PushStateChange(b);
        history.PushStateChangeGroup(Vector3i.north);
        history.PushStateChange(b);
        history.PushStateChangeGroup(Vector3i.north);
        history.PushStateChange(c);
        history.Undo();
        Assert.Equal((0, 0, -1), (a.n, b.n, c.n));
        history.Undo();
        Assert.Equal((0, -2, -1), (a.n, b.n, c.n));
        history.Redo();
        Assert.Equal((0, -1, -1), (a.n, b.n, c.n));
        Assert.True(history.CanRedo());
        var d = new Counted();
        history.PushStateChange(d);
        Assert.False(history.CanRedo());
        history.Undo();
        history.Undo();
        history.Undo();
        Assert.Equal((-1, -1, -2, -1), (a.n, d.n, b.n, c.n));
        Assert.False(history.CanUndo());
    }
}
