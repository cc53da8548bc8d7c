using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The whole world as authored: every level with its islands, the landmark groups, and the island
/// a new game starts on.
/// </summary>
public class SerializedWorld : ScriptableObject
{
    [Serializable]
    public class SerializedLevelEvent : UnityEvent<SerializedLevel>
    {
    }

    public List<SerializedLevel> serializedLevels = new List<SerializedLevel>();
    public List<SerializedLandmarkGroup> serializedLandmarkGroups = new List<SerializedLandmarkGroup>();
    public SerializedIsland startingSerializedIsland;

    /// <summary>
    /// Raised when a level is made while the world is being built.
    /// </summary>
    [HideInInspector]
    public SerializedLevelEvent onSerializedLevelCreated = new SerializedLevelEvent();

    /// <summary>
    /// Every island of every level.
    /// </summary>
    public IEnumerable<SerializedIsland> serializedIslands
    {
        get
        {
            foreach (SerializedLevel serializedLevel in serializedLevels)
                foreach (SerializedIsland serializedIsland in serializedLevel.serializedIslands)
                    yield return serializedIsland;
        }
    }

    public SerializedIsland GetSerializedIsland(int uid)
    {
        foreach (SerializedIsland serializedIsland in serializedIslands)
            if (serializedIsland.id.uid == uid)
                return serializedIsland;
        return null;
    }

    public SerializedIsland GetSerializedIsland(SerializedIsland.Identifier id)
    {
        return GetSerializedIsland(id.uid);
    }

    /// <summary>
    /// The first island whose world footprint meets the bounds, or null.
    /// </summary>
    public SerializedIsland GetSerializedIslandIntersectingFlat(Boundsi bounds)
    {
        foreach (SerializedIsland serializedIsland in serializedIslands)
            if (serializedIsland.worldBounds.IntersectsFlat(bounds))
                return serializedIsland;
        return null;
    }

    /// <summary>
    /// Appends the levels whose loaded bounds meet the bounds' footprint.
    /// </summary>
    public void GetSerializedLevelsIntersectingFlat(Boundsi bounds, List<SerializedLevel> result)
    {
        foreach (SerializedLevel serializedLevel in serializedLevels)
            if (serializedLevel.loadedBounds.IntersectsFlat(bounds))
                result.Add(serializedLevel);
    }
}
