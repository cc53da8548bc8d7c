using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level as authored: a set of islands placed together at one offset in the world. LoadLevels
/// streams levels in and out as a whole.
/// </summary>
public class SerializedLevel : ScriptableObject
{
    public SerializedWorld serializedWorld;
    public List<SerializedIsland> serializedIslands = new List<SerializedIsland>();

    /// <summary>
    /// The level's offset in the world; island pieces are stored relative to it.
    /// </summary>
    public Vector3i position;

    public Biome biome;
    public SerializedLevelGroup serializedLevelGroup;

    /// <summary>
    /// Levels only used while building the world; they are never spawned.
    /// </summary>
    public bool editorOnly;

    /// <summary>
    /// A conjoined level also spawns the conjoined levels whose land touches its own.
    /// </summary>
    public bool conjoined;

    /// <summary>
    /// The world-space area the level covers as last loaded, which decides when it is spawned.
    /// </summary>
    public Boundsi loadedBounds { get; set; }

    public Boundsi TransformBounds(Boundsi bounds)
    {
        return bounds.OffsetBy(position);
    }

    public Boundsi InverseTransformBounds(Boundsi bounds)
    {
        return bounds.OffsetBy(-position);
    }

    /// <summary>
    /// Fills a freshly instantiated level: one island from the island prefab per serialized island,
    /// each holding its pieces at their world states. Every island records its pieces as the
    /// originals and joins the world. Drawing and saved progress are left to the caller.
    /// </summary>
    public void LoadInto(Level level)
    {
        level.serializedLevel = this;
        level.biome = biome;
        level.serializedLevelGroup = serializedLevelGroup;
        level.name = name;

        World world = Globals.simulator.world;
        foreach (SerializedIsland serializedIsland in serializedIslands)
        {
            Island island = Object.Instantiate(level.prefabs.island, level.transform);
            island.name = serializedIsland.name;
            island.serializedIsland = serializedIsland;
            island.level = level;
            island.isHiddenIsland = serializedIsland.isHiddenIsland;
            island.isIntroIsland = serializedIsland.isIntroIsland;
            island.exhibitDescriptionId = serializedIsland.exhibitDescriptionId;
            island.failureBehaviour = serializedIsland.failureBehaviour;
            island.postboxPriority = serializedIsland.postboxPriority;

            foreach (Piece.SerializedPiece serializedPiece in serializedIsland.serializedPieces)
                SpawnPiece(island, serializedPiece).SetTransformFromState();
            foreach (Log.SerializedLog serializedLog in serializedIsland.serializedLogs)
            {
                Log log = (Log)SpawnPiece(island, serializedLog);
                serializedLog.CopyLogStateTo(log);
                log.SetTransformFromState();
            }

            // The states must be final before this, since it stores them as the originals.
            island.ImportOriginalPieces();
            world.AddIsland(island);
            level.islands.Add(island);
        }
    }

    static Piece SpawnPiece(Island island, Piece.SerializedPiece serializedPiece)
    {
        Piece piece = Object.Instantiate(serializedPiece.prefab, island.transform).GetComponent<Piece>();
        piece.prefab = serializedPiece.prefab;
        piece.original = true;
        piece.pieceState = island.TransformPieceState(serializedPiece.pieceState);
        return piece;
    }
}
