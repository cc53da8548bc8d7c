/*
 * Animates a standing log toppling in the given direction onto perpendicular logs in the water,
 * nudging the lower ones. Each log under the target is matched by position to a helper track, then
 * the clip plays and the animator is stepped to startTime. Obstacles hit by the falling log call
 * StutterAndTrigger, the clip's impact raises the log-splashed event, and the falling log is
 * registered with Displacer until PreFinish.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class KnockOverLogOntoPerpendicularLogsInWaterDisplacingBottom : PieceAnimationWithHelper
    {

        Log log;
        Piece.PieceState pieceState;
        Piece.PieceState nextPieceState;
        Vector3i direction;
        List<Log> logsUnderTarget;
        List<Piece> obstacles;

        public KnockOverLogOntoPerpendicularLogsInWaterDisplacingBottom(
            Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, 
            Vector3i direction, List<Log> logsUnderTarget,
            List<Piece> obstacles = null
        ) : base(log, true, true) {
            this.log = log;
            this.pieceState = pieceState;
            this.nextPieceState = nextPieceState;
            this.direction = direction;
            this.logsUnderTarget = logsUnderTarget;
            this.obstacles = obstacles;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            helper.log1.SetParameters(
                log, log.GetLogTransformPosition(pieceState, Log.LogState.Standing), log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying), 
                nextPieceState.ToTransformRotation(), direction.ToVector3()
            );
            // Each lower log is assigned by the flat cell it covers: one step ahead of the
            // standing log goes to log2, two steps ahead to log3. For example, a log standing at
            // x=0 falling along +x sends a log covering x=1 to log2 and one covering x=2 to log3.
            // A log covering neither cell is ignored, a log covering both counts only for log2,
            // and a later match for the same cell replaces an earlier one.
            foreach (Log otherLog in logsUnderTarget) {
                Boundsi logBounds = otherLog.bounds;
                if (logBounds.ContainsFlat(pieceState.position + direction))
                    helper.log2.SetParameters(
                        otherLog, otherLog.GetLogTransformPosition(otherLog.pieceState, Log.LogState.Lying), otherLog.GetLogTransformPosition(otherLog.pieceState, Log.LogState.Lying),
                        otherLog.pieceState.ToTransformRotation(), direction.ToVector3()
                    );
                else if (logBounds.ContainsFlat(pieceState.position + direction * 2))
                    helper.log3.SetParameters(
                        otherLog, otherLog.GetLogTransformPosition(otherLog.pieceState, Log.LogState.Lying), otherLog.GetLogTransformPosition(otherLog.pieceState, Log.LogState.Lying),
                        otherLog.pieceState.ToTransformRotation(), direction.ToVector3()
                    );
            }
            helper.animator.Play("Fall Onto Perpendicular Logs In Water, Displacing Bottom");
            helper.log1.NotifyAboutCollisionWith(obstacles, StutterAndTrigger);
            sounds.knockOverLogOntoParallelLog.Play();
            onImpact += LogSplashed;
            shouldSplash = true;
            Displacer.Register(log);

            helper.animator.Update(0);
            helper.animator.Update(startTime);
        }

        protected override void OnStop()
        {
            log.SetLogTransformFromState();
        }

        protected override void PreFinish()
        {
            base.PreFinish();

            Displacer.Deregister(log);
        }

        void LogSplashed() {
            if (Events.logSplashed != null)
                Events.logSplashed(log);
        }

    }

}
