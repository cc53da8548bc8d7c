/*
 * A piece that only reports its type as ActiveSpawnPoint.
 */
using UnityEngine;

public class ActiveSpawnPoint : Piece {
    public override PieceType type => PieceType.ActiveSpawnPoint;
}
