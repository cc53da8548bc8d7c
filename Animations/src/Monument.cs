/*
 * A multi-cell Piece that is physical, standable and blocks land decoration, with height taken
 * from dimensions.y. Its bounds are rebuilt on every read from position and dimensions rotated by
 * direction, with Min and Max reordering the corners.
 */
using UnityEngine;

public class Monument : Piece {
    [SerializeField]
    private Vector3i dimensions = Vector3i.one;

    public override int height
    {
        get { return dimensions.y; }
    }

    public override PieceType type { get { return PieceType.Monument; } }

    public override Boundsi bounds {
        get {
            Vector3i min = position;
            Vector3i max = position + Vector3i.Rotate(dimensions - Vector3i.one, direction);

            return new Boundsi(Vector3i.Min(min, max), Vector3i.Max(min, max));
        }
    }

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
