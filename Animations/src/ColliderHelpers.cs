using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper methods for gathering the colliders of pieces and resolving overlaps between them.
/// </summary>
public static class ColliderHelpers
{
    /// <summary>
    /// Returns a list of colliders for a board.
    /// </summary>
    public static List<Collider> GetColliders(Piece piece)
    {
        if (piece == null)
        {
            return null;
        }

        // This includes colliders on the piece and on all its children, including inactive
        // children.
        return new List<Collider>(piece.GetComponentsInChildren<Collider>());
    }

    /// <summary>
    /// Returns a list of colliders for all boards in the given list.
    /// </summary>
    public static List<Collider> GetColliders<P>(List<P> pieces) where P : Piece
    {
        // Both a null list and an empty list return null, not an empty list.
        if (pieces == null || pieces.Count == 0)
        {
            return null;
        }

        List<Collider> result = new List<Collider>();

        foreach (var piece in pieces)
        {
            if (piece == null)
            {
                continue;
            }

            result.AddRange(piece.GetComponentsInChildren<Collider>());
        }

        return result;
    }

    /// <summary>
    /// Work-in-progress method that will return the deepest penetration of a given set of colliders,
    /// and returns the deepest penetration.
    /// </summary>
    public static bool GetPenetration(List<Collider> ourColliders, List<Collider> theirColliders, out Vector3 penetration)
    {
        penetration = Vector3.zero;

        if (ourColliders == null || ourColliders.Count == 0 || theirColliders == null || theirColliders.Count == 0)
        {
            return false;
        }

        bool collided = false;

        // There are at most ten refinement passes. Each one moves our colliders by the average
        // push found and tests again.
        for (int j = 0; j < 10; j++)
        {
            Vector3 penetrationVector = Vector3.zero;
            int vectors = 0;

            foreach (Collider theirCollider in theirColliders)
            {
                foreach (Collider ourCollider in ourColliders)
                {
                    // Only our colliders are shifted by the accumulated penetration; their
                    // colliders stay at their transforms.
                    if (Physics.ComputePenetration(ourCollider, ourCollider.transform.position + penetration, ourCollider.transform.rotation,
                        theirCollider, theirCollider.transform.position, theirCollider.transform.rotation, out Vector3 direction, out float distance))
                    {
                        penetrationVector += direction * distance;
                        vectors++;
                    }
                }
            }

            if (vectors == 0)
            {
                break;
            }

            collided = true;
            // An average is used instead of a sum, so several overlapping pairs do not overshoot.
            // For example, pushes of (1,0,0) and (0,0,1) give (0.5,0,0.5).
            penetration += penetrationVector / vectors;
        }

        return collided;
    }
}
