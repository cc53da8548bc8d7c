/*
 * Rolls a log from its current lying position to the next state's lying position with the "Roll
 * Through Water" clip. The log takes the next state's rotation, and on stop it tweens to its state
 * transform.
 */
using UnityEngine;

namespace Animations {
  public class RollLogThroughWater : PieceAnimationWithHelper {
    Log log;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    
    public RollLogThroughWater(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState) : base(log, true, true) {
      this.log = log;
      this.pieceState = pieceState;
      this.nextPieceState = nextPieceState;
    }

    protected override void OnPlay() {
      base.OnPlay();
      // Both ends are lying positions; only the cell and the rotation change.
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying),
        nextPieceState.ToTransformRotation()
      );
      helper.animator.Play("Roll Through Water");
    }

    protected override void OnStop() {
      // Tweens rather than snaps.
      log.TweenToTransformFromState();
    }
  }
}
