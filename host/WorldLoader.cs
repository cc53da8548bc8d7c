// Units: positions are Vector3i cells, x east and z north, one per cell; y is in height units of a quarter of the player's column (player 4, land 2, lying log 2, standing log 4 per length, stump 1, tree stump + 4 per log length).
// Water is y = 0 (Vector3i.AtWater()); land pieces stand at y = 0 with their top at y = 2 where the player, trees, rocks and logs on land stand; logs and rafts in water lie at y = 0, flush with the land top.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Reads the world data (Resources/World.json) into the SerializedWorld that LoadLevels streams:
/// levels with their islands, each island a text grid of cells plus a list of the pieces a grid
/// character can't say, and the landmark groups.
/// </summary>
public static class WorldLoader
{
    class WorldData
    {
        public int startingIsland = 1;
        public List<LevelData> levels = new List<LevelData>();
        public List<PlacedData> landmarkGroups = new List<PlacedData>();
    }

    class LevelData
    {
        public string name;
        public int[] position;
        public string biome;
        public string soundSet;
        public string[] weather;
        public string group;
        public bool conjoined;
        public bool editorOnly;
        public List<IslandData> islands = new List<IslandData>();
    }

    class IslandData
    {
        public int uid;
        public string name;
        public int[] origin;
        public string cameraFocus;
        public string failureBehaviour;
        public bool hidden;
        public bool intro;
        public string exhibit;
        public int postboxPriority;
        public int[] reachable;
        public List<string> grid = new List<string>();
        public List<PlacedData> pieces = new List<PlacedData>();
    }

    /// <summary>A piece of an island's list (at = [x, z] in the island's grid, y defaults to the ground there) or a landmark group (at = [x, y, z] in the world).</summary>
    class PlacedData
    {
        public string type;
        public int[] at;
        public int? y;
        public string dir;
        public bool standing;
        public string @event;
        public string condition;
    }

    /// <summary>Grid characters: ground height, and the prefab standing on the ground (y = height) or in the water (y = 0).</summary>
    static readonly Dictionary<char, (int height, string prefab)> cells = new Dictionary<char, (int, string)>
    {
        ['.'] = (0, null), [' '] = (0, null), ['~'] = (0, "shallow_water"), ['o'] = (0, "rock"),
        ['#'] = (2, null), ['4'] = (4, null), ['6'] = (6, null), ['8'] = (8, null),
        ['T'] = (2, "tree"), ['Y'] = (2, "tree_tall"), ['s'] = (2, "stump"), ['S'] = (2, "stump_tall"),
        ['r'] = (2, "rock"), ['R'] = (2, "rock_tall"), ['x'] = (2, "obstacle"), ['p'] = (2, "spawn"),
        ['a'] = (2, "spawn_active"), ['P'] = (2, "postbox"),
    };

    static readonly Dictionary<string, Vector3i> directions = new Dictionary<string, Vector3i>(StringComparer.OrdinalIgnoreCase)
    {
        ["N"] = Vector3i.north, ["E"] = Vector3i.east, ["S"] = Vector3i.south, ["W"] = Vector3i.west,
    };

    public static SerializedWorld Load(string path, PiecePrefabs prefabs)
    {
        var options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        WorldData data = JsonSerializer.Deserialize<WorldData>(File.ReadAllText(path), options);
        // The world may be split over files beside it named World.<part>.json, each adding levels and landmark groups.
        foreach (string part in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".*.json").OrderBy(p => p, StringComparer.Ordinal))
        {
            WorldData more = JsonSerializer.Deserialize<WorldData>(File.ReadAllText(part), options);
            data.levels.AddRange(more.levels ?? new List<LevelData>());
            data.landmarkGroups.AddRange(more.landmarkGroups ?? new List<PlacedData>());
        }

        SerializedWorld world = ScriptableObject.CreateInstance<SerializedWorld>();
        world.name = Path.GetFileNameWithoutExtension(path);
        var groups = new Dictionary<string, SerializedLevelGroup>();
        var reachable = new Dictionary<SerializedIsland, int[]>();

        foreach (LevelData levelData in data.levels)
        {
            SerializedLevel level = ScriptableObject.CreateInstance<SerializedLevel>();
            level.name = levelData.name;
            level.serializedWorld = world;
            level.position = ToVector3i(levelData.position);
            level.biome = Prefabs.Biome(levelData.biome);
            // A biome's sound set and weather ("foggy", "raining", "snowing"), where a level names them.
            if (levelData.soundSet != null)
                level.biome.soundSet = Parse(levelData.soundSet, Sounds.Set.Any);
            foreach (string weather in levelData.weather ?? new string[0])
                typeof(Biome).GetField(weather).SetValue(level.biome, true);
            level.conjoined = levelData.conjoined;
            level.editorOnly = levelData.editorOnly;
            if (!string.IsNullOrEmpty(levelData.group))
            {
                if (!groups.TryGetValue(levelData.group, out SerializedLevelGroup group))
                {
                    groups[levelData.group] = group = ScriptableObject.CreateInstance<SerializedLevelGroup>();
                    group.name = levelData.group;
                }
                level.serializedLevelGroup = group;
            }

            Boundsi levelBounds = default(Boundsi);
            foreach (IslandData islandData in levelData.islands)
            {
                SerializedIsland island = LoadIsland(islandData, level);
                reachable[island] = islandData.reachable ?? new int[0];
                levelBounds = level.serializedIslands.Count == 0 ? island.bounds : Boundsi.Union(levelBounds, island.bounds);
                level.serializedIslands.Add(island);
            }
            // Progress recalculates this from the profile; until then the level covers its islands.
            level.loadedBounds = level.TransformBounds(levelBounds);
            world.serializedLevels.Add(level);
        }

        foreach (var pair in reachable)
            foreach (int uid in pair.Value)
            {
                SerializedIsland other = world.GetSerializedIsland(uid) ?? throw new InvalidDataException($"Island {pair.Key.id} names unknown island {uid}");
                pair.Key.serializedIslandsReachableFromHere.Add(other);
                other.serializedIslandsThisIsReachableFrom.Add(pair.Key);
            }

        foreach (PlacedData groupData in data.landmarkGroups)
            world.serializedLandmarkGroups.Add(new SerializedLandmarkGroup
            {
                prefab = Prefabs.Get(groupData.type),
                pieceState = new Piece.PieceState { position = ToVector3i(groupData.at), direction = Direction(groupData.dir) },
            });

        world.startingSerializedIsland = world.GetSerializedIsland(data.startingIsland);
        return world;
    }

    static SerializedIsland LoadIsland(IslandData data, SerializedLevel level)
    {
        SerializedIsland island = ScriptableObject.CreateInstance<SerializedIsland>();
        island.name = data.name ?? "Island " + data.uid;
        island.id = new SerializedIsland.Identifier { uid = data.uid };
        island.serializedLevel = level;
        island.cameraFocus = Parse(data.cameraFocus, SerializedIsland.CameraFocus.Island);
        island.failureBehaviour = Parse(data.failureBehaviour, TutorialPromptFailureBehaviour.None);
        island.isHiddenIsland = data.hidden;
        island.isIntroIsland = data.intro;
        island.exhibitDescriptionId = data.exhibit ?? "";
        island.postboxPriority = data.postboxPriority;

        int originX = data.origin != null ? data.origin[0] : 0;
        int originZ = data.origin != null ? data.origin[1] : 0;
        int rows = data.grid.Count;
        var ground = new Dictionary<(int, int), int>();
        bool first = true;

        void Add(GameObject prefab, Vector3i position, Vector3i direction, bool standing)
        {
            var pieceState = new Piece.PieceState { position = position, direction = direction };
            Piece piece = prefab.GetComponent<Piece>();
            Boundsi bounds;
            if (piece is Log log)
            {
                var logState = new Log.LogState(standing);
                island.serializedLogs.Add(new Log.SerializedLog(pieceState, logState) { prefab = prefab });
                bounds = Log.GetLogBounds(log.length, pieceState, logState);
            }
            else
            {
                island.serializedPieces.Add(new Piece.SerializedPiece(pieceState) { prefab = prefab });
                bounds = piece is Raft raft ? Raft.GetRaftBounds(raft.length, pieceState) : piece.GetPieceBounds(pieceState);
            }
            island.bounds = first ? bounds : Boundsi.Union(island.bounds, bounds);
            first = false;
        }

        for (int row = 0; row < rows; row++)
        {
            // The first row is the north edge.
            int z = originZ + rows - 1 - row;
            for (int column = 0; column < data.grid[row].Length; column++)
            {
                int x = originX + column;
                char c = data.grid[row][column];
                if (!cells.TryGetValue(c, out var cell))
                    throw new InvalidDataException($"Island {data.uid}: unknown grid character '{c}'");
                ground[(x, z)] = cell.height;
                for (int y = 0; y < cell.height; y += 2)
                    Add(Prefabs.Get("land"), new Vector3i(x, y, z), Vector3i.north, false);
                if (cell.prefab != null)
                    Add(Prefabs.Get(cell.prefab), new Vector3i(x, cell.height, z), Vector3i.north, false);
            }
        }

        foreach (PlacedData piece in data.pieces)
        {
            int x = originX + piece.at[0], z = originZ + piece.at[1];
            int y = piece.y ?? (ground.TryGetValue((x, z), out int height) ? height : 0);
            GameObject prefab = piece.type == "trigger"
                ? Prefabs.Trigger(piece.@event ?? "", Parse(piece.condition, Trigger.Condition.EnterTile)).gameObject
                : Prefabs.Get(piece.type);
            Add(prefab, new Vector3i(x, y, z), Direction(piece.dir), piece.standing);
        }
        return island;
    }

    static Vector3i Direction(string name)
    {
        if (string.IsNullOrEmpty(name))
            return Vector3i.north;
        return directions.TryGetValue(name, out Vector3i direction) ? direction : throw new InvalidDataException($"Unknown direction '{name}'");
    }

    static Vector3i ToVector3i(int[] v)
    {
        return v == null ? Vector3i.zero : new Vector3i(v[0], v[1], v[2]);
    }

    static E Parse<E>(string value, E fallback) where E : struct, Enum
    {
        return string.IsNullOrEmpty(value) ? fallback : Enum.Parse<E>(value, true);
    }
}
