/*
 * A tree stump piece of height 1 that is physical, standable and blocks land decoration; TreeLog
 * adds this height to its own.
 */
using UnityEngine;

public class TreeStump : Piece
{
    public TreeType treeType;
    public SpawnStumpPrefab stump;

    public override int height { get { return 1; } }
    public override PieceType type { get { return PieceType.TreeStump; } }

    public override bool IsPhysical()
    {
        return true;
    }

    public override bool IsStandable()
    {
        return true;
    }

    public override bool BlocksLandDecoration()
    {
        return true;
    }
}
