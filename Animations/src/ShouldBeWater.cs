/*
 * A marker piece whose only member reports PieceType.ShouldBeWater.
 */
using UnityEngine;

public class ShouldBeWater : Piece
{
    public override PieceType type { get { return PieceType.ShouldBeWater; } }
}
