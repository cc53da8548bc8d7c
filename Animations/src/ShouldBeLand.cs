/*
 * A marker piece whose only member reports PieceType.ShouldBeLand.
 */
using UnityEngine;

public class ShouldBeLand : Piece
{
    public override PieceType type { get { return PieceType.ShouldBeLand; } }
}
