using System;
using UnityEngine;

/// <summary>
/// A landmark group as placed in the world: its prefab and the pose it stands at.
/// </summary>
[Serializable]
public class SerializedLandmarkGroup
{
    public GameObject prefab;
    public Piece.PieceState pieceState;

    /// <summary>
    /// Puts a copy of the prefab at the pose, takes each landmark's state from where it now
    /// stands, and adds the group to the world.
    /// </summary>
    public LandmarkGroup Spawn(World world)
    {
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab, pieceState.ToTransformPosition(), pieceState.ToTransformRotation());
        LandmarkGroup landmarkGroup = gameObject.GetComponent<LandmarkGroup>();
        landmarkGroup.prefab = prefab;
        landmarkGroup.pieceState = pieceState;
        landmarkGroup.landmarks.Clear();
        landmarkGroup.landmarks.AddRange(gameObject.GetComponentsInChildren<Landmark>());
        foreach (Landmark landmark in landmarkGroup.landmarks)
        {
            landmark.group = landmarkGroup;
            landmark.original = true;
            landmark.pieceState = landmark.GetPieceStateFromTransform();
            landmark.StoreOriginalState();
        }
        world.AddLandmarkGroup(landmarkGroup);
        return landmarkGroup;
    }
}
