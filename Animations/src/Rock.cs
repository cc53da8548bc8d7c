/*
 * An obstacle piece of PieceType.Rock with a serialized height that defaults to 2; it is physical,
 * standable and blocks land decoration.
 */
using UnityEngine;

public class Rock : Piece
{
    [SerializeField]
    private int _height = 2;
    public override int height { get { return _height; } }
    
    public override PieceType type { get { return PieceType.Rock; } }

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
