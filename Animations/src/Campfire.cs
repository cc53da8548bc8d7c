/*
 * Campfire piece: interactable and physical but not standable, blocking land decoration, with
 * height 4.
 */
using UnityEngine;

public class Campfire : Piece {
    public Animator animator;
    /// <summary>
    /// The inspector limits night to the 0 to 1 range.
    /// </summary>
    [Range(0, 1)]
    public float night;

    public override int height => 4;

    public override PieceType type => PieceType.Campfire;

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
