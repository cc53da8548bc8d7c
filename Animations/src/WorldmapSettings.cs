/*
 * Asset holding the world map texture, its bounds and adjustment, and the grid positions of baked
 * pieces, with a lookup by piece position.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldmapSettings : ScriptableObject
{
    public int padding = -30;

    public bool forceIncludeInBuilds;

    public Texture2D texture;

    public Boundsi bounds;

    public Bounds adjustment;

    public Vector3i[] bakedPieces = new Vector3i[0];

    private static HashSet<Vector3i> isBaked;

    public bool IsBakedToImage(Piece piece)
    {
        // The set is static and shared by all instances; it is rebuilt when missing or when its
        // size differs from the array's length.
        if (isBaked == null || isBaked.Count != bakedPieces.Length)
        {
            isBaked = new HashSet<Vector3i>();
            for (int i = 0; i < bakedPieces.Length; i++)
            {
                isBaked.Add(bakedPieces[i]);
            }
        }
        Vector3i position = piece.position;
        return isBaked.Contains(position);
    }
}
