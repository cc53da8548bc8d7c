/*
 * A Piece of type Land that always reports itself physical and standable, with a serialized height
 * defaulting to 2 and serialized flags for being conjoined and for blocking land decoration; the
 * conjoined flag is read-only at runtime.
 */
using UnityEngine;

public class Land : Piece {
    public ConjoinedLandRedrawer conjoinedLandRedrawer;

    public bool conjoined {
        get { return _conjoined; }
    }

    public override int height
    {
        get { return _height; }
    }

    [SerializeField]
    private int _height = 2;

    [SerializeField]
    private bool _conjoined = false;

    [SerializeField]
    private bool _blocksLandDecoration = false;

    public override PieceType type { get {
            return PieceType.Land;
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
        return _blocksLandDecoration;
    }
}
