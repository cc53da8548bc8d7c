/*
 * Rolls a lying log into the next cell, where it lands against up to two parallel logs at height 0
 * and pushes them. All moved logs share a quarter-unit displacement along `direction`. The rolling
 * log stops a quarter unit short of its target, and each pushed log moves a quarter unit further
 * along. The moving log is registered with `Displacer` from `OnPlay` until `PreFinish`, and its
 * impact raises the splash event.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class RollLogIntoParallelLogsInWater : PieceAnimationWithHelper {
    Log log;
    List<Log> logsUnderTarget;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    Vector3i direction;
    
    public RollLogIntoParallelLogsInWater(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, List<Log> logsUnderTarget) : base(log, true, true) {
      this.log = log;
      this.pieceState = pieceState;
      this.nextPieceState = nextPieceState;
      this.direction = direction;
      this.logsUnderTarget = logsUnderTarget;
    }

    protected override void OnPlay() {
      base.OnPlay();

      // For example, `direction` (0, 0, 1) gives (0, 0, 0.25). A next lying position of (2, 0, 4)
      // then makes the rolling log end at (2, 0, 3.75).
      var displacement = direction.ToVector3() * 0.25f;
      // Unlike the bounce animations, the rotation here is that of `nextPieceState`.
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying) - displacement,
        nextPieceState.ToTransformRotation()
      );

      // Only the first two logs are animated, on `log2` and `log3`; an empty list animates the
      // rolling log alone, and any entries beyond the second get no motion.
      if (logsUnderTarget.Count >= 1) {
        var logUnderTarget = logsUnderTarget[0];
        helper.log2.SetParameters(
          logUnderTarget,
          logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
          logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying) + displacement,
          logUnderTarget.pieceState.ToTransformRotation()
        );
      }

      if (logsUnderTarget.Count >= 2) {
        var logUnderTarget = logsUnderTarget[1];
        helper.log3.SetParameters(
          logUnderTarget,
          logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
          logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying) + displacement,
          logUnderTarget.pieceState.ToTransformRotation()
        );
      }

      onImpact += LogSplashed;
      shouldSplash = true;

      helper.animator.Play("Roll Into Parallel Logs In Water");
      sounds.rollLog.Play();
      Displacer.Register(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    protected override void OnStop() {
      // Snaps to the state transform instead of tweening.
      log.SetTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      sounds.rollLog.StopAtEndOfNextFrame();
      // Ends the registration made in `OnPlay`.
      Displacer.Deregister(log);
    }
    
    void LogSplashed() => Events.logSplashed?.Invoke(log);
  }
}
