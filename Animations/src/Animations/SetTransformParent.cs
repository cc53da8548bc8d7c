using UnityEngine;

namespace Animations {
  /// <summary>
  /// Reparents a piece under a given transform, or under its board's transform when no parent is
  /// given, keeping its world position and resetting its local scale to one. Nothing changes when
  /// the piece has no board, and `OnPlay` finishes immediately either way.
  /// </summary>
  public class SetTransformParent : PieceAnimation {
    Transform parent;

    public SetTransformParent(Piece piece, Transform parent) : base(piece) {
      this.parent = parent;
    }

    protected override void OnPlay() {
      if (piece.board != null) {
        // A null or destroyed `parent` is false here, so the board's transform is used.
        piece.transform.SetParent((parent ? parent : piece.board.transform), worldPositionStays: true);
        piece.transform.localScale = Vector3.one;
      }
      Finish();
    }
  }
}
