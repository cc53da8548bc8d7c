using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds the host's prefabs, loads the shipped world data and spawns the starting level through
/// LoadLevels; every piece of the data must then stand on its island's board where the data says.
/// </summary>
[Collection("Engine")]
public class WorldTests
{
    [Fact]
    public void ShippedWorldSpawnsItsStartingLevelThroughLoadLevels()
    {
        Engine.Reset();
        PiecePrefabs prefabs = Prefabs.Create();
        SerializedWorld serializedWorld = WorldLoader.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "World.json"), prefabs);
        Assert.Equal(1, serializedWorld.startingSerializedIsland.id.uid);

        World world = null;
        LoadLevels levelLoader = null;
        Engine.Build(() =>
        {
            Prefabs.SetField(new GameObject("Worldmap").AddComponent<Worldmap>(), "settings", ScriptableObject.CreateInstance<WorldmapSettings>());
            Prefabs.SetField(new GameObject("Biomes").AddComponent<Biomes>(), "defaultBiome", Prefabs.Biome("Meadow"));
            Globals.decorator = new GameObject("Decorator").AddComponent<Decorator>();
            world = new GameObject("World").AddComponent<World>();
            world.board = world.gameObject.AddComponent<Board>();
            // Simulator and Progress stay inactive: spawning only asks them about the new islands.
            GameObject inactive = new GameObject("Inactive");
            inactive.SetActive(false);
            Simulator simulator = inactive.AddComponent<Simulator>();
            Progress progress = inactive.AddComponent<Progress>();
            Globals.simulator = simulator;
            levelLoader = new GameObject("LoadLevels").AddComponent<LoadLevels>();
            levelLoader.prefabs = prefabs;
            levelLoader.world = simulator.world = progress.world = world;
            levelLoader.simulator = progress.simulator = simulator;
            levelLoader.progress = progress;
            levelLoader.serializedWorld = serializedWorld;
            simulator.levelLoader = progress.levelLoader = levelLoader;
            simulator.board = world.board;
            simulator.prefabs = prefabs;
        });

        Island start = levelLoader.SpawnStartingIsland();
        Assert.Equal(1, start.id.uid);
        Assert.Equal(2, world.GetIslands().Count);
        foreach (Island island in world.GetIslands())
        {
            SerializedIsland serializedIsland = island.serializedIsland;
            Assert.Equal(serializedIsland.serializedPieces.Count + serializedIsland.serializedLogs.Count, island.board.Count);
            Assert.Equal(serializedIsland.bounds.OffsetBy(serializedIsland.serializedLevel.position), island.originalBounds);
            foreach (Piece.SerializedPiece serializedPiece in serializedIsland.serializedPieces)
                Assert.Contains(island.board.GetPiecesAt(serializedIsland.TransformPieceState(serializedPiece.pieceState).position), p => p.prefab == serializedPiece.prefab);
            foreach (Log.SerializedLog serializedLog in serializedIsland.serializedLogs)
                Assert.Contains(island.board.GetPiecesAt(serializedIsland.TransformPieceState(serializedLog.pieceState).position), p => p.prefab == serializedLog.prefab && ((Log)p).logState == serializedLog.logState);
        }

        // The start island as its grid says: a tree on land, a log in the bay at water level, the spawn point.
        Assert.IsType<TreeLog>(world.board.GetPhysicalPieceAt(new Vector3i(1, 2, 4)));
        Assert.IsType<Land>(world.board.GetPhysicalPieceAt(new Vector3i(1, 0, 4)));
        Assert.Equal(Vector3i.east, world.board.GetPieceAt<Log>(new Vector3i(7, 0, 3)).direction);
        Assert.True(world.board.GetPieceAt<Log>(new Vector3i(4, 2, 4)).standing);
        Assert.NotNull(start.board.GetPiece<PassiveSpawnPoint>());
        Assert.Null(world.GetIsland(3));
        Assert.Equal(0, Engine.ExceptionCount);
        Engine.Reset();
    }
}
