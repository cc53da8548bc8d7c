/*
 * Slides a log from its current lying position to the next one, choosing the continuing or plain
 * slide clip. On touching an obstacle it calls `StutterAndTrigger`. The impact raises the slid
 * event and removes the log from `Displacer`, and `PreFinish` removes it again in case no impact
 * fired.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class SlideLog : PieceAnimationWithHelper {
    Log log;
    bool continuing;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    List<Piece> obstacles;
    
    public SlideLog(Log log, bool continuing, Piece.PieceState pieceState, Piece.PieceState nextPieceState, List<Piece> obstacles) : base(log, true, true) {
      this.log = log;
      this.continuing = continuing;
      this.pieceState = pieceState;
      this.nextPieceState = nextPieceState;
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
      // Rotation flips when the log points the same way as the step between the two positions at
      // water level.
      helper.log1.flipRotationDirection = log.direction == nextPieceState.position.AtWater() - pieceState.position.AtWater();

      // `continuing` only chooses the clip name.
      helper.animator.Play(continuing ? "Slide And Continue" : "Slide");
      helper.log1.NotifyAboutCollisionWith(obstacles, StutterAndTrigger);
      sounds.slideLog.Play();
      onImpact += LogSlid;
      Displacer.Register(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    protected override void OnStop() {
      log.TweenToTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      Displacer.Deregister(log);
    }

    void LogSlid() {
      Events.logSlid?.Invoke(log);
      // Deregisters at the impact, before the animation finishes.
      Displacer.Deregister(log);
    }
  }
}
