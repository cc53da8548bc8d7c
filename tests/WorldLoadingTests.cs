/*
 * Builds a minimal game by hand and spawns one level through LoadLevels, then checks where every
 * piece landed. The helpers fill in data the engine would normally load: Set writes fields by
 * reflection, Prefab adds a component to an engine prefab, and SerializedPiece and
 * SerializedIsland build serialized data, the latter also adding the island to its level. The test
 * must follow an order: prefabs and serialized data first, then the scene inside Engine.Build,
 * then the spawn with an islandSpawned handler attached, then the checks. Engine.Reset runs before
 * and after so shared engine state does not carry between tests of the "Engine" collection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Loads a small world through LoadLevels, as the game streams levels in, and checks that every
/// serialized piece stands on its island's board at its world position.
/// </summary>
[Collection("Engine")]
public class WorldLoadingTests
{
    /// <summary>
    /// Reaches public and non-public instance fields, such as the worldmap's settings and the
    /// default biome. If the name matches no field, GetField returns null and the call throws.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Returns the added component, not the object; callers take .gameObject when a piece prefab is
    /// needed.
    /// </summary>
    static T Prefab<T>(string name) where T : Component
    {
        GameObject gameObject = Engine.CreatePrefab(name);
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Every piece faces north, and its position is relative to its level, so the checks below add
    /// the level position to it.
    /// </summary>
    static Piece.SerializedPiece SerializedPiece(GameObject prefab, int x, int y, int z)
    {
        return new Piece.SerializedPiece(new Piece.PieceState { position = new Vector3i(x, y, z), direction = Vector3i.north }) { prefab = prefab };
    }

    /// <summary>
    /// As a side effect, the island is added to the level's serializedIslands, so callers never add
    /// it themselves; its name comes from the uid, e.g. "Island 2".
    /// </summary>
    static SerializedIsland SerializedIsland(int uid, SerializedLevel level, Boundsi bounds, params Piece.SerializedPiece[] pieces)
    {
        SerializedIsland island = ScriptableObject.CreateInstance<SerializedIsland>();
        island.name = "Island " + uid;
        island.id = new SerializedIsland.Identifier { uid = uid };
        island.serializedLevel = level;
        island.bounds = bounds;
        island.serializedPieces.AddRange(pieces);
        level.serializedIslands.Add(island);
        return island;
    }

    [Fact]
    public void LevelWithTwoIslandsSpawnsPiecesOnTheirBoardsAtWorldPositions()
    {
        // Clears whatever an earlier test left in the engine before any prefab is created.
        Engine.Reset();

        // Prefabs: a level, an island (board, mesh baker), land and rock pieces.
        Level levelPrefab = Prefab<Level>("Level");
        // The island prefab is wired by hand: the mesh baker gets its filter and renderer, and the
        // island gets its board and baker.
        GameObject islandObject = Engine.CreatePrefab("Island");
        MeshFilter meshFilter = islandObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = islandObject.AddComponent<MeshRenderer>();
        MeshBaker meshBaker = islandObject.AddComponent<MeshBaker>();
        meshBaker.meshFilter = meshFilter;
        meshBaker.meshRenderer = meshRenderer;
        Board islandBoard = islandObject.AddComponent<Board>();
        Island islandPrefab = islandObject.AddComponent<Island>();
        islandPrefab.board = islandBoard;
        islandPrefab.meshBaker = meshBaker;
        GameObject land = Prefab<Land>("land").gameObject;
        GameObject rock = Prefab<Rock>("rock").gameObject;
        GameObject shouldBeLand = Prefab<ShouldBeLand>("should_be_land").gameObject;

        // The level and island prefabs each point back to the same PiecePrefabs.
        PiecePrefabs prefabs = ScriptableObject.CreateInstance<PiecePrefabs>();
        prefabs.level = levelPrefab;
        prefabs.island = islandPrefab;
        levelPrefab.prefabs = prefabs;
        islandPrefab.prefabs = prefabs;

        // One shaderless material serves as both land and fog material.
        Material material = new Material((Shader)null);
        Biome biome = ScriptableObject.CreateInstance<Biome>();
        biome.landMaterial = material;
        biome.fogMaterial = material;

        // The world: one level at (10, 0, 20) holding two islands.
        SerializedWorld serializedWorld = ScriptableObject.CreateInstance<SerializedWorld>();
        SerializedLevel serializedLevel = ScriptableObject.CreateInstance<SerializedLevel>();
        serializedLevel.name = "Level";
        serializedLevel.serializedWorld = serializedWorld;
        serializedLevel.position = new Vector3i(10, 0, 20);
        serializedLevel.biome = biome;
        serializedWorld.serializedLevels.Add(serializedLevel);
        // Local bounds (0,0,0) to (1,3,0) shifted by the level position (10,0,20) give the
        // original bounds (10,0,20) to (11,3,20) checked further down.
        SerializedIsland first = SerializedIsland(1, serializedLevel, new Boundsi(new Vector3i(0, 0, 0), new Vector3i(1, 3, 0)),
            SerializedPiece(land, 0, 0, 0), SerializedPiece(land, 1, 0, 0), SerializedPiece(rock, 1, 2, 0));
        SerializedIsland second = SerializedIsland(2, serializedLevel, new Boundsi(new Vector3i(5, 0, 5), new Vector3i(5, 1, 7)),
            SerializedPiece(land, 5, 0, 5), SerializedPiece(land, 5, 0, 6), SerializedPiece(shouldBeLand, 5, 0, 7));
        serializedWorld.startingSerializedIsland = first;

        // The scene: the parts of it that spawning a level touches.
        World world = null;
        LoadLevels levelLoader = null;
        // world and levelLoader are assigned inside the callback and read after it.
        Engine.Build(() =>
        {
            GameObject worldmapObject = new GameObject("Worldmap");
            Set(worldmapObject.AddComponent<Worldmap>(), "settings", ScriptableObject.CreateInstance<WorldmapSettings>());

            Biomes biomes = new GameObject("Biomes").AddComponent<Biomes>();
            Set(biomes, "defaultBiome", biome);

            Globals.decorator = new GameObject("Decorator").AddComponent<Decorator>();

            GameObject worldObject = new GameObject("World");
            world = worldObject.AddComponent<World>();
            world.board = worldObject.AddComponent<Board>();

            // Simulator and Progress stay inactive: spawning only asks them about the new islands.
            GameObject inactive = new GameObject("Inactive");
            inactive.SetActive(false);
            Simulator simulator = inactive.AddComponent<Simulator>();
            Progress progress = inactive.AddComponent<Progress>();
            Globals.simulator = simulator;

            levelLoader = new GameObject("LoadLevels").AddComponent<LoadLevels>();
            levelLoader.prefabs = prefabs;
            levelLoader.world = world;
            levelLoader.simulator = simulator;
            levelLoader.progress = progress;
            levelLoader.serializedWorld = serializedWorld;

            simulator.world = world;
            simulator.levelLoader = levelLoader;
            simulator.board = world.board;
            progress.world = world;
            progress.simulator = simulator;
            progress.levelLoader = levelLoader;
        });

        var spawned = new List<Island>();
        System.Action<Island> onSpawned = island => spawned.Add(island);
        // Subscribed before spawning, so every islandSpawned raised during the spawn is recorded;
        // the finally block detaches it even if the spawn throws.
        Events.islandSpawned += onSpawned;
        try
        {
            Assert.True(levelLoader.SpawnSerializedLevel(serializedLevel));
        }
        finally
        {
            Events.islandSpawned -= onSpawned;
        }

        List<Island> islands = world.GetIslands();
        Assert.Equal(2, islands.Count);
        // List equality compares element by element in order, so each island must be reported
        // once, in the order the world lists them.
        Assert.Equal(islands, spawned);
        // Spawning the same level again must return false.
        Assert.False(levelLoader.SpawnSerializedLevel(serializedLevel));

        foreach (SerializedIsland serializedIsland in new[] { first, second })
        {
            Island island = world.GetIsland(serializedIsland.id);
            Assert.NotNull(island);
            Assert.Same(serializedIsland, island.serializedIsland);
            Assert.Same(world, island.world);
            Assert.Same(world.board, island.board.Parent);
            Assert.Equal(serializedIsland.serializedPieces.Count, island.board.Count);
            Assert.Equal(serializedIsland.serializedPieces.Count, island.originalPieces.Count);

            foreach (Piece.SerializedPiece serializedPiece in serializedIsland.serializedPieces)
            {
                // For the rock, (1,2,0) plus (10,0,20) gives (11,2,20), the cell queried on the
                // root board below.
                Vector3i position = serializedPiece.pieceState.position + serializedLevel.position;
                // Assert.Single fails unless exactly one piece occupies the cell.
                Piece piece = Assert.Single(island.board.GetPiecesAt(position));
                Assert.Same(island, piece.island);
                Assert.True(piece.original);
                Assert.Same(serializedPiece.prefab, piece.prefab);
                Assert.Equal(position, piece.position);
                Assert.Equal(piece.pieceState, piece.originalPieceState);
                // The transform sits at the grid position converted to floats, with no offset.
                Assert.Equal(position.ToVector3(), piece.transform.position);
            }
        }

        // The root board finds the pieces through its island boards, by world position.
        Island firstIsland = world.GetIsland(1);
        Assert.IsType<Rock>(world.board.GetPhysicalPieceAt(new Vector3i(11, 2, 20)));
        Assert.Same(firstIsland, world.board.GetPhysicalPieceAt(new Vector3i(11, 2, 20)).island);
        // The second island's land at (5,0,6) lands at (15,0,26) in world space.
        Assert.Same(world.GetIsland(2), world.board.GetPhysicalPieceAt(new Vector3i(15, 0, 26)).island);
        Assert.Equal(new Boundsi(new Vector3i(10, 0, 20), new Vector3i(11, 3, 20)), firstIsland.originalBounds);
        Assert.Equal(serializedLevel, firstIsland.level.serializedLevel);
        // The second island's bounds cover its land and its should-be-land cell, half a cell around each centre.
        Bounds secondBounds = world.GetIsland(2).GetBounds().Value;
        // Land at local (5,0,5) becomes (15,0,25) and should-be-land at (5,0,7) becomes (15,0,27);
        // half a cell around those gives x 14.5 to 15.5 and z 24.5 to 27.5.
        Assert.Equal((new Vector3(14.5f, 0, 24.5f), new Vector3(15.5f, 0, 27.5f)), (secondBounds.min, secondBounds.max));
        // Exceptions the engine counts during spawning would not fail any assertion above, so the
        // count is checked separately.
        Assert.Equal(0, Engine.ExceptionCount);

        // Leaves the engine empty for the next test in the collection.
        Engine.Reset();
    }
}
