/*
 * Rolls a lying log one step: into the water, down onto a lower platform, or along level ground.
 * OnPlay picks the clip from the target height, stutters and triggers on obstacle hits, raises the
 * started-rolling event and reserves the cells the log will occupy with the piece animator;
 * PreFinish releases the same cells. The log is registered with Displacer for the length of the
 * roll.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class RollLog : PieceAnimationWithHelper
    {

        Log log;
        bool continuing;
        Piece.PieceState pieceState;
        Piece.PieceState nextPieceState;
        List<Piece> obstacles;

        public RollLog(Log log, bool continuing, Piece.PieceState pieceState, Piece.PieceState nextPieceState, List<Piece> obstacles = null) : base(log, true, true) {
            this.log = log;
            this.continuing = continuing;
            this.pieceState = pieceState;
            this.nextPieceState = nextPieceState;
            this.obstacles = obstacles;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            helper.log1.SetParameters(
                log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying), 
                nextPieceState.ToTransformRotation()
            );
            // Height zero is water and gets the splash; a target lower than the log's current
            // height is a platform, where continuing picks the clip without the stop.
            if (nextPieceState.position.y == 0) {
                helper.animator.Play("Roll Into Water");
                onImpact += LogSplashed;
                shouldSplash = true;
            } else if (nextPieceState.position.y < log.pieceState.position.y) {
                if (continuing) {
                    helper.animator.Play("Roll Onto Platform");
                } else {
                    helper.animator.Play("Roll Onto Platform And Stop");
                }
            } else {
                helper.animator.Play("Roll");
            }
            helper.log1.NotifyAboutCollisionWith(obstacles, ImpactStutterAndTrigger);
            sounds.rollLog.Play();
            if (Events.logStartedRolling != null) Events.logStartedRolling(log);
            Displacer.Register(log);

            helper.animator.Update(0);
            helper.animator.Update(startTime);
            // Rolling into water reserves the starting cell, otherwise the target cell is
            // reserved; a two-long log also reserves the next cell along its direction. Example: a
            // two-long log rolling to (2,1,0) with direction +z reserves (2,1,0) and (2,1,1).
            Globals.simulator.pieceAnimator.Register(this, nextPieceState.position.y == 0 ? pieceState.position : nextPieceState.position);
            if (log.length == 2) {
                Globals.simulator.pieceAnimator.Register(this, (nextPieceState.position.y == 0 ? pieceState.position : nextPieceState.position) + log.direction);
            }
        }

        protected override void OnStop()
        {
            log.TweenToTransformFromState();
            if (Events.logFinishedRolling != null) Events.logFinishedRolling(log);
        }

        protected override void PreFinish()
        {
            base.PreFinish();

            sounds.rollLog.StopAtEndOfNextFrame();
            if (Events.logFinishedRolling != null) Events.logFinishedRolling(log);
            Displacer.Deregister(log);
            // These calls have to match the Register calls in OnPlay cell for cell.
            Globals.simulator.pieceAnimator.Deregister(this, nextPieceState.position.y == 0 ? pieceState.position : nextPieceState.position);
            if (log.length == 2) {
                Globals.simulator.pieceAnimator.Deregister(this, (nextPieceState.position.y == 0 ? pieceState.position : nextPieceState.position) + log.direction);
            }
        }

        void LogSplashed() {
            if (Events.logSplashed != null)
                Events.logSplashed(log);
            if (Events.logFinishedRolling != null) Events.logFinishedRolling(log);
            if (Events.logFellIntoWater != null) Events.logFellIntoWater();
        }

    }

}
