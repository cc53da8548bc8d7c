/*
 * Stands a lying log up: it moves from the current lying position to the next state's standing
 * position. The plain or continuing clip is chosen by `continuing`. The lifted event fires when
 * play starts, obstacles trigger `StutterAndTrigger`, and on stop the log tweens using the
 * helper's final log vector.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class StandUpLog : PieceAnimationWithHelper {
    Log log;
    bool continuing;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    List<Piece> obstacles;
    
    public StandUpLog(Log log, bool continuing, Piece.PieceState pieceState, Piece.PieceState nextPieceState, List<Piece> obstacles) : base(log, true, true) {
      this.log = log;
      this.continuing = continuing;
      this.pieceState = pieceState;
      this.nextPieceState = nextPieceState;
      this.obstacles = obstacles;
    }

    protected override void OnPlay() {
      base.OnPlay();
      // The end uses the standing state, so the log finishes upright in the next cell.
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(nextPieceState, Log.LogState.Standing),
        nextPieceState.ToTransformRotation()
      );
      // Flips when the log's direction equals the water-level step between the two states.
      helper.log1.flipRotationDirection = log.direction == nextPieceState.position.AtWater() - pieceState.position.AtWater();

      helper.animator.Play(continuing ? "Stand Up And Continue" : "Stand Up");
      helper.log1.NotifyAboutCollisionWith(obstacles, StutterAndTrigger);
      sounds.standUpLog.Play();
      // Raised at the start of play, not on impact.
      Events.logLifted?.Invoke(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    protected override void OnStop() {
      // Passes the helper's final log vector to the tween.
      log.TweenToTransformFromState(helper.log1.GetFinalLogVector());
    }

    protected override void PreFinish() {
      base.PreFinish();
      Displacer.Deregister(log);
    }
  }
}
