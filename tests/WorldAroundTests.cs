using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The world around the player: camera framing, fog of the islands in view, level streaming.</summary>
[Collection("Engine")]
public class WorldAroundTests
{
    static readonly Vector3i reefSpawn = new Vector3i(2, 2, 13);

    static Level Loaded(string name) => Object.FindObjectsOfType<Level>().FirstOrDefault(l => l.serializedLevel.name == name);

    [Fact]
    public void TeleportFramesTheNewIslandAndVisitingItClearsItsFog()
    {
        Run.NewGame();
        string before = Program.Run("show");
        Assert.Contains("fog: Landing (1) clear, Far Shore (2) half, Reef (3) fogged", before);
        Assert.Contains("biome Meadow", before);
        OffsetCamera offset = Object.FindObjectOfType<OffsetCamera>();
        Assert.InRange(offset.position.z, 0f, 6f);

        Globals.simulator.TeleportPlayerTo(reefSpawn, Vector3i.north);
        Program.Run("wait 3s");
        string after = Program.Run("show");
        Assert.Equal("Reef", Globals.simulator.island.name);
        Assert.InRange(offset.position.z, 12f, 18f);
        Assert.InRange(offset.position.x, 0f, 7f);
        Assert.Contains("Reef (3) clear", after);
        Assert.Contains("biome Reef", after);
        Assert.Contains($"camera at ({offset.position.x:0.0}, {offset.position.y:0.0}, {offset.position.z:0.0}) distance {offset.distance:0.0}", after);
    }

    [Fact]
    public void ALevelLeftOutStreamsBackInOnceTheCameraSeesIt()
    {
        Run.NewGame();
        LoadLevels levels = Object.FindObjectOfType<LoadLevels>();
        Level reef = Loaded("Reef");
        levels.DespawnLevel(reef);
        Program.Run("wait 2");
        Assert.True(reef == null);
        Assert.NotNull(Loaded("Reef"));
        Assert.Equal("Reef", Globals.simulator.world.GetIsland(3).name);
        Assert.Contains("levels: Reef, Shore", Program.Run("show"));
    }
}

[Collection("Engine")]
public class RaftJourneyTests
{
    [Fact]
    public void ALongRaftRideToAFarIslandStreamsItsLevelInAndPlaysTheJourneyStingers()
    {
        Run.NewGame();
        Program.Run("teleport 110");
        Program.Run("wait 2s");
        Assert.Contains("levels: Raft Dock, Reef, Shore\n", Program.Run("show"));
        Program.Run("key RightArrow");
        Program.Run("wait 1s");
        FMODUnity.RuntimeManager.DrainLog();
        Program.Run("key DownArrow");
        Program.Run("wait 1s");
        var started = FMODUnity.RuntimeManager.DrainLog();
        Assert.Equal(GameState.RidingRaft, GameState.Current);
        Assert.Contains("start event:/Music/Raft Journey Short", started);
        Assert.Contains("start event:/Music/Raft Journey Long", started);
        Program.Run("wait 30s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(111, Globals.simulator.island.serializedIsland.id.uid);
        Assert.Equal(new Vector3i(-78, 2, 79), Globals.simulator.player.position);
        string show = Program.Run("show");
        Assert.Contains("Far Isle", show.Split('\n').First(l => l.StartsWith("levels:")));
        Assert.Contains("stopped: event:/Music/Raft Journey Long", show);
    }
}
