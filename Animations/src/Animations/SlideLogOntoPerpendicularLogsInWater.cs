/*
 * Slides a lying log from its current state to the next while the logs beneath it roll in place.
 * OnPlay puts the sliding log on helper slot log1 and each log underneath on log2 or log3, then
 * starts the clip, the obstacle watch, the sound and displacement registration, and advances the
 * animator by startTime. Impact raises the splash event, and PreFinish ends the displacement that
 * OnPlay began.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  /// <summary>
  /// Like the parallel-logs slide, but the target is always water, so the splash path is fixed.
  /// </summary>
  public class SlideLogOntoPerpendicularLogsInWater : PieceAnimationWithHelper {
    Log log;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    Vector3i direction;
    List<Log> logsUnderTarget;
    List<Piece> obstacles;

    public SlideLogOntoPerpendicularLogsInWater(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, List<Log> logsUnderTarget, List<Piece> obstacles = null) : base(log, true, true) {
      this.log = log;
      this.pieceState = pieceState;
      this.nextPieceState = nextPieceState;
      this.direction = direction;
      this.logsUnderTarget = logsUnderTarget;
      this.obstacles = obstacles;
    }

    protected override void OnPlay() {
      base.OnPlay();
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying),
        nextPieceState.ToTransformRotation()
      );
      // Spin is flipped when the log's direction equals its movement measured at water level, for
      // example direction (1,0,0) with a move of one cell along x.
      helper.log1.flipRotationDirection = log.direction == nextPieceState.position.AtWater() - pieceState.position.AtWater();

      // Footprint overlap with the starting bounds decides which helper slot each log underneath
      // uses; a later log in the same group replaces an earlier one.
      var logBounds = log.GetLogBounds(pieceState, Log.LogState.Lying);
      foreach (var logUnderTarget in logsUnderTarget) {
        var logUnderTargetBounds = logUnderTarget.bounds;
        if (logBounds.IntersectsFlat(logUnderTargetBounds)) {
          // Start and end positions are the same, so this log stays in its cell and only turns,
          // with the slide direction as its last argument.
          helper.log2.SetParameters(
            logUnderTarget,
            logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
            logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
            logUnderTarget.pieceState.ToTransformRotation(),
            direction.ToVector3()
          );
          // The spin is reversed whenever this log points another way than the slide.
          helper.log2.flipRotationDirection = logUnderTarget.direction != direction;
        }
        else {
          helper.log3.SetParameters(
            logUnderTarget,
            logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
            logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
            logUnderTarget.pieceState.ToTransformRotation(),
            direction.ToVector3()
          );
          helper.log3.flipRotationDirection = logUnderTarget.direction != direction;
        }
      }

      helper.animator.Play("Slide Onto Perpendicular Logs In Water");
      onImpact += LogSplashed;
      shouldSplash = true;

      // Touching any listed obstacle during the slide calls StutterAndTrigger.
      helper.log1.NotifyAboutCollisionWith(obstacles, StutterAndTrigger);
      sounds.slideLog.Play();
      Displacer.Register(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    /// <summary>
    /// The log snaps straight to its state transform instead of tweening there.
    /// </summary>
    protected override void OnStop() {
      log.SetTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      // This call must stay paired with the Register call in OnPlay.
      Displacer.Deregister(log);
    }

    void LogSplashed() => Events.logSplashed?.Invoke(log);
  }
}
