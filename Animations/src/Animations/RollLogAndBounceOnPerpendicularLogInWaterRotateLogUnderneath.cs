/*
 * Rolls a lying log one cell along `direction` and, on hitting an obstacle or reaching the end of
 * the roll, rewinds it to just before contact. It then plays a bounce-back clip that drops it to
 * height 0 while rotating the log underneath. Control goes from `OnPlay` to `BounceBack` through
 * either the clip's finish callback or the collision callback on `obstacles`. `BounceBack` aims
 * the rolling log a quarter unit past its start and sets two flip flags from the relation between
 * the directions. The second clip's finish calls `Finish`, and its impact raises the splash event.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class RollLogAndBounceOnPerpendicularLogInWaterRotateLogUnderneath : PieceAnimationWithHelper {
    Log log;
    Log logUnderLog;
    Piece.PieceState pieceState;
    Vector3i direction;
    Vector3i perpendicularDirection;
    List<Piece> obstacles;
    
    public RollLogAndBounceOnPerpendicularLogInWaterRotateLogUnderneath(Log log, Piece.PieceState pieceState, Vector3i direction, Vector3i perpendicularDirection, Log logUnderLog, List<Piece> obstacles) : base(log, false, true) {
      this.log = log;
      this.pieceState = pieceState;
      this.direction = direction;
      this.perpendicularDirection = perpendicularDirection;
      this.logUnderLog = logUnderLog;
      this.obstacles = obstacles;
    }

    protected override void OnPlay() {
      base.OnPlay();

      // The first roll goes from the current lying position to one unit along `direction`, keeping
      // the current rotation.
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
      // Applies frame zero, then jumps ahead by `startTime` so the roll can resume mid-clip.
      helper.animator.Update(0);
      helper.animator.Update(startTime);

      shouldSplash = true;
    }

    void FinishedBeforeCollision() {
      helper.animator.Update(0);
      helper.log1.UpdateLogTransforms();
      // A finish that still overlaps an obstacle is rewound before the hit events and the bounce.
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

      // `v` is the starting lying position at height 0, and the rolling log stops a quarter unit
      // past it. For example, `v` = (3, 0, 5) with `direction` (1, 0, 0) gives (3.25, 0, 5).
      var v = log.GetLogTransformPosition(pieceState, Log.LogState.Lying);
      v.y = 0;
      helper.log1.SetParameters(
        log,
        log.transform.position,
        v + direction.ToVector3() * 0.25f,
        pieceState.ToTransformRotation()
      );
      // The roll is flipped when `perpendicularDirection` is clockwise of `direction`.
      helper.log1.flipRollDirection = perpendicularDirection.IsClockwiseOf(direction);

      helper.log2.SetParameters(
        logUnderLog,
        logUnderLog.GetLogTransformPosition(logUnderLog.pieceState, Log.LogState.Lying),
        v,
        logUnderLog.pieceState.ToTransformRotation(),
        -direction.ToVector3()
      );
      // The underneath log rotates the other way when the roll direction equals that log's own
      // direction.
      helper.log2.flipRotationDirection = direction == logUnderLog.direction;

      helper.animator.Play("Roll (Bounce Back And Fall Into Water, Rotate Log Underneath)");
      helper.animator.Update(0);
      helper.onFinish += Finish;
      helper.onTrigger += delegate {Trigger();};
      onImpact += LogSplashed;
      sounds.rollLogAndBounceImpact.Play();
    }

    /// <summary>
    /// Snaps the log back to the transform of its recorded state.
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
