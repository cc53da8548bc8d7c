/*
 * Plays a roll in place under the player: the start and end are both the log's current lying
 * position. The reversed `direction` is passed as the extra vector, and on stop the log tweens
 * back to its state transform.
 */
using UnityEngine;

namespace Animations {
  public class RollLogUnderPlayerInWater : PieceAnimationWithHelper {
    Log log;
    Vector3i direction;
    
    public RollLogUnderPlayerInWater(Log log, Vector3i direction) : base(log, true, true) {
      this.log = log;
      this.direction = direction;
    }

    protected override void OnPlay() {
      base.OnPlay();
      // Identical start and end, so the clip moves the log without displacing it between cells.
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying),
        log.pieceState.ToTransformRotation(),
        -direction.ToVector3()
      );
      helper.animator.Play("Roll Under Player In Water");
      // Shows the first frame, then advances to `startTime`.
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    protected override void OnStop() {
      log.TweenToTransformFromState();
    }
  }
}
