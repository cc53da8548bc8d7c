/*
 * Slides a log into the next cell onto parallel logs that roll in place underneath it. Each log
 * under the target is sorted into `log2` or `log3` depending on whether its footprint overlaps the
 * sliding log's starting footprint. The next state's height picks between the water clip with a
 * splash and the platform clip with the slid event. Obstacles trigger `StutterAndTrigger`, and
 * `Displacer` tracks the log until impact or `PreFinish`.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class SlideLogOntoParallelLogs : PieceAnimationWithHelper {
    Log log;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    Vector3i direction;
    List<Log> logsUnderTarget;
    List<Piece> obstacles;

    public SlideLogOntoParallelLogs(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, List<Log> logsUnderTarget, List<Piece> obstacles = null) : base(log, true, true) {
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
      // Flips when the log's direction matches the water-level step from the current position to
      // the next.
      helper.log1.flipRotationDirection = log.direction == nextPieceState.position.AtWater() - pieceState.position.AtWater();

      // Footprint of the log at its starting lying state, compared with each log under the target.
      var logBounds = log.GetLogBounds(pieceState, Log.LogState.Lying);
      foreach (var logUnderTarget in logsUnderTarget) {
        var logUnderTargetBounds = logUnderTarget.bounds;
        if (logBounds.IntersectsFlat(logUnderTargetBounds)) {
          // Overlapping logs go on `log2`; the rest go on `log3`. Both start and end at their
          // current lying position, so they turn in place.
          helper.log2.SetParameters(
            logUnderTarget,
            logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
            logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
            logUnderTarget.pieceState.ToTransformRotation(),
            direction.ToVector3()
          );
          // Rotation reverses when the log under the target does not point along the slide.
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

      // A next height of 0 selects the water clip and splash; any other height selects the
      // platform clip.
      if (nextPieceState.position.y == 0) {
        helper.animator.Play("Slide Onto Parallel Logs In Water");
        onImpact += LogSplashed;
        shouldSplash = true;
      }
      else {
        helper.animator.Play("Slide Onto Parallel Logs On Platform");
        onImpact += LogSlid;
      }

      helper.log1.NotifyAboutCollisionWith(obstacles, StutterAndTrigger);
      sounds.slideLog.Play();
      Displacer.Register(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    protected override void OnStop() {
      // Snaps instead of tweening.
      log.SetTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      Displacer.Deregister(log);
    }

    void LogSlid() {
      Events.logSlid?.Invoke(log);
      Displacer.Deregister(log);
    }
    void LogSplashed() => Events.logSplashed?.Invoke(log);
  }
}
