/*
 * Animates a standing log toppling in the given direction until it lies across one perpendicular
 * log in the water, nudging that lower log. OnPlay loads the helper's two log tracks, plays one
 * clip and steps the animator to startTime. Obstacles hit by the falling log call
 * StutterAndTrigger, and the clip's impact raises the log-splashed event. The falling log stays
 * registered with Displacer from OnPlay until PreFinish.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class KnockOverLogOntoPerpendicularLogInWaterDisplacingTop : PieceAnimationWithHelper
    {

        Log log;
        Log logUnderTarget;
        Piece.PieceState pieceState;
        Piece.PieceState nextPieceState;
        Vector3i direction;
        List<Log> logsUnderTarget;
        List<Piece> obstacles;

        public KnockOverLogOntoPerpendicularLogInWaterDisplacingTop(
            Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, 
            Vector3i direction, Log logUnderTarget,
            List<Piece> obstacles = null
        ) : base(log, true, true) {
            this.log = log;
            this.pieceState = pieceState;
            this.nextPieceState = nextPieceState;
            this.direction = direction;
            this.logUnderTarget = logUnderTarget;
            this.obstacles = obstacles;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            helper.log1.SetParameters(
                log, log.GetLogTransformPosition(pieceState, Log.LogState.Standing), log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying), 
                nextPieceState.ToTransformRotation(), direction.ToVector3()
            );
            // The lower log gets the same start and end position, so it does not travel; whatever
            // it does comes from the clip.
            helper.log2.SetParameters(
                logUnderTarget, logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying), logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying),
                logUnderTarget.pieceState.ToTransformRotation(), direction.ToVector3()
            );
            // The lower log's roll is reversed when its flat bounds cover the water-level cell one
            // counter-clockwise turn from the direction, beside the falling log's landing cell.
            helper.log2.flipRollDirection = logUnderTarget.bounds.ContainsFlat(nextPieceState.position.AtWater() + Vector3i.RotateCounterClockwise(direction));
            helper.animator.Play("Fall Onto Perpendicular Log In Water, Displacing Top");
            helper.log1.NotifyAboutCollisionWith(obstacles, StutterAndTrigger);
            sounds.knockOverLogOntoParallelLog.Play();
            onImpact += LogSplashed;
            shouldSplash = true;
            Displacer.Register(log);

            // Sampling time zero applies the clip's opening pose, then the second update advances
            // it by startTime.
            helper.animator.Update(0);
            helper.animator.Update(startTime);
        }

        protected override void OnStop()
        {
            // Snaps the log to the transform its current state describes.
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
