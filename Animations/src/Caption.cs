/*
 * Caption piece with the same flags and height as Campfire, but without an Animator or night
 * value.
 */
using UnityEngine;

public class Caption : Piece {
    public override int height => 4;

    public override PieceType type => PieceType.Caption;

    public override bool IsInteractable() {
        return true;
    }

    public override bool IsPhysical() {
        return true;
    }

    public override bool IsStandable() {
        return false;
    }

    public override bool BlocksLandDecoration() {
        return true;
    }
}
