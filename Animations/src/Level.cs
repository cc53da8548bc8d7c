using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spawned level: the parent of its islands. SerializedLevel.LoadInto fills it.
/// </summary>
public class Level : MonoBehaviour
{
    public PiecePrefabs prefabs;
    public SerializedLevel serializedLevel;
    public SerializedLevelGroup serializedLevelGroup;
    public Biome biome;
    public List<Island> islands = new List<Island>();

    /// <summary>
    /// Piece animations running on the level's islands; a level is not despawned while any run.
    /// </summary>
    [System.NonSerialized]
    public int animationCount;

    /// <summary>
    /// The union of the islands' bounds, or empty bounds at the origin if none has any.
    /// </summary>
    public Bounds GetBounds()
    {
        Bounds bounds = new Bounds();
        bool first = true;
        foreach (Island island in islands)
        {
            Bounds? islandBounds = island.GetBounds();
            if (!islandBounds.HasValue)
                continue;
            if (first)
                bounds = islandBounds.Value;
            else
                bounds.Encapsulate(islandBounds.Value);
            first = false;
        }
        return bounds;
    }

    /// <summary>
    /// The first island, in order, that has an activated or a passive spawn point gives it.
    /// </summary>
    public Piece GetActiveOrPassiveSpawnPoint(Profiles.Profile profile)
    {
        foreach (Island island in islands)
        {
            Piece spawnPoint = island.GetActiveOrPassiveSpawnPoint(profile);
            if (spawnPoint)
                return spawnPoint;
        }
        return null;
    }
}

public static class LevelExtensions
{
    /// <summary>
    /// The level's biome, or the default biome when there is no level or it has none.
    /// </summary>
    public static Biome GetBiomeOrDefault(this Level level)
    {
        if (level != null && level.biome != null)
            return level.biome;
        return Biomes.Default;
    }
}
