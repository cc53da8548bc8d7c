using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of a spawned landmark prefab: an exhibit or a friend made of one or more landmarks.
/// </summary>
public class LandmarkGroup : MonoBehaviour
{
    public List<Landmark> landmarks = new List<Landmark>();

    /// <summary>
    /// The prefab it was spawned from; its name is the exhibit's id.
    /// </summary>
    public GameObject prefab;

    public Piece.PieceState pieceState;

    /// <summary>
    /// Friends are numbered in spawn order, which picks their look.
    /// </summary>
    public int friendIndex;

    public bool isFriend
    {
        get
        {
            foreach (Landmark landmark in landmarks)
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
                    return true;
            return false;
        }
    }

    public void Redraw()
    {
        foreach (Landmark landmark in landmarks)
            landmark.Redraw();
    }

    /// <summary>
    /// The world box over the landmarks' cells, each cell reaching half a unit out on x and z.
    /// </summary>
    public Bounds GetCameraBounds()
    {
        Bounds bounds = new Bounds();
        for (int i = 0; i < landmarks.Count; i++)
        {
            Bounds landmarkBounds = (Bounds)landmarks[i].bounds;
            if (i == 0)
                bounds = landmarkBounds;
            else
                bounds.Encapsulate(landmarkBounds);
        }
        bounds.Expand(new Vector3(1f, 0f, 1f));
        return bounds;
    }
}
