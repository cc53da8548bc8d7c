/*
 * A Piece with no behaviour of its own beyond reporting the PassiveSpawnPoint type.
 */
using UnityEngine;

public class PassiveSpawnPoint : Piece {
    public override PieceType type {
        get { return PieceType.PassiveSpawnPoint; }
    }
}
