/*
 * Rolls a lying log one cell along `direction`, then bounces it back and drops it to height 0
 * while a second clip moves the log underneath it. `OnPlay` starts the "Roll" clip and gives it
 * two ways into `BounceBack`: the clip's finish callback and a collision callback on `obstacles`.
 * Either way, the log is first rewound to its pose just before contact. `BounceBack` resets the
 * helper and sets up both logs for the second clip. That clip's finish ends the animation, and its
 * impact raises the splash event.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class RollLogAndBounceOnPerpendicularLogInWaterRotateLogOnTop : PieceAnimationWithHelper {
    Log log;
    Log logUnderLog;
    Piece.PieceState pieceState;
    Vector3i direction;
    List<Piece> obstacles;
    
    /// <summary>
    /// Only stores the arguments; nothing is positioned or played until `OnPlay`.
    /// </summary>
    public RollLogAndBounceOnPerpendicularLogInWaterRotateLogOnTop(Log log, Piece.PieceState pieceState, Vector3i direction, Log logUnderLog, List<Piece> obstacles) : base(log, false, true) {
      this.log = log;
      this.pieceState = pieceState;
      this.direction = direction;
      this.logUnderLog = logUnderLog;
      this.obstacles = obstacles;
    }

    protected override void OnPlay() {
      base.OnPlay();

      // The roll runs from the current lying position to one unit further along `direction`, and
      // the rotation stays that of the current state.
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying) + direction.ToVector3(),
        pieceState.ToTransformRotation()
      );

      helper.animator.Play("Roll");
      helper.onFinish += FinishedBeforeCollision;
      helper.log1.NotifyAboutCollisionWith(obstacles, Collided);
      sounds.rollLog.Play();
      // `Update(0)` applies the clip's first frame, then `Update(startTime)` advances it so
      // playback can begin part way through.
      helper.animator.Update(0);
      helper.animator.Update(startTime);

      shouldSplash = true;
    }

    void FinishedBeforeCollision() {
      helper.animator.Update(0);
      helper.log1.UpdateLogTransforms();
      // If the roll ended while overlapping an obstacle, rewinds first so the hit events and the
      // bounce start from a pose without contact.
      if (helper.log1.IsColliding(out _)) {
        RewindToPreCollision(helper.log1);
      }
      helper.log1.InvokeHitEvents();
      BounceBack();
    }

    void Collided() {
      RewindToPreCollision(helper.log1);
      BounceBack();
    }

    void BounceBack() {
      Impact();
      Trigger();
      
      helper.Reset();

      // Bounce target: the starting cell's lying position with its height forced to 0, e.g. (3, 1,
      // 5) becomes (3, 0, 5).
      var v = log.GetLogTransformPosition(pieceState, Log.LogState.Lying);
      v.y = 0;
      helper.log1.SetParameters(
        log,
        log.transform.position,
        v,
        pieceState.ToTransformRotation()
      );
      
      // The log underneath animates from its own lying position toward the same target, and is
      // given the reversed roll direction as its extra vector.
      helper.log2.SetParameters(
        logUnderLog,
        logUnderLog.GetLogTransformPosition(logUnderLog.pieceState, Log.LogState.Lying),
        v,
        logUnderLog.pieceState.ToTransformRotation(),
        -direction.ToVector3()
      );

      helper.animator.Play("Roll (Bounce Back And Fall Into Water, Rotate Log On Top)");
      helper.animator.Update(0);
      helper.onFinish += Finish;
      helper.onTrigger += delegate {Trigger();};
      onImpact += LogSplashed;
      sounds.rollLogAndBounceImpact.Play();
    }

    /// <summary>
    /// Snaps the log to the transform of its recorded state.
    /// </summary>
    protected override void OnStop() {
      log.SetTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      sounds.rollLog.StopAtEndOfNextFrame();
    }

    void LogSplashed() => Events.logSplashed?.Invoke(log);
  }
}
