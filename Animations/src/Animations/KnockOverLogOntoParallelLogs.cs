/*
 * Knocks a standing log over onto parallel logs lying ahead of it. log1 moves the falling log from
 * standing to lying. Logs under the target whose flat bounds cover the cell one step ahead go to
 * log2, and those covering the cell two steps ahead go to log3. Each of these is held at its
 * current lying position with the fall direction. A target height of 0 plays the water clip and
 * splashes; otherwise the platform clip plays and raises logFell. On stop the falling log is set
 * straight from its state, with no tween.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class KnockOverLogOntoParallelLogs : PieceAnimationWithHelper
    {
        private Log log;
        private Piece.PieceState pieceState;
        private Piece.PieceState nextPieceState;
        private Vector3i direction;
        private List<Log> logsUnderTarget;
        private List<Piece> obstacles;

        public KnockOverLogOntoParallelLogs(Log log, 
            Piece.PieceState pieceState, 
            Piece.PieceState nextPieceState,
            Vector3i direction,
            List<Log> logsUnderTarget,
            List<Piece> obstacles = null
        ) : base(log, true, true)
        {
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
            this.helper.log1.SetParameters(
                this.log, 
                this.log.GetLogTransformPosition(this.pieceState, Log.LogState.Standing),
                this.log.GetLogTransformPosition(this.nextPieceState, Log.LogState.Lying),
                this.nextPieceState.ToTransformRotation(),  
                this.direction.ToVector3()
            );

            // For example, a log standing at (2,1,3) falling along (1,0,0) checks (3,1,3) for log2
            // and (4,1,3) for log3.
            foreach (Log logUnderTarget in this.logsUnderTarget)
            {
                Boundsi bounds = logUnderTarget.bounds;
                // A log under the target covering neither cell is not given any helper slot.
                if (bounds.ContainsFlat(this.pieceState.position + this.direction))
                {
                    // The start and end positions are equal, so the log underneath stays where it
                    // is.
                    this.helper.log2.SetParameters(
                        logUnderTarget, 
                        logUnderTarget.GetLogTransformPosition(
                            logUnderTarget.pieceState, Log.LogState.Lying),
                        logUnderTarget.GetLogTransformPosition(
                            logUnderTarget.pieceState, Log.LogState.Lying),
                        logUnderTarget.pieceState.ToTransformRotation(),  
                        this.direction.ToVector3()
                    );
                }
                else if (bounds.ContainsFlat(this.pieceState.position + this.direction * 2))
                {
                    this.helper.log3.SetParameters(
                        logUnderTarget, 
                        logUnderTarget.GetLogTransformPosition(
                            logUnderTarget.pieceState, Log.LogState.Lying),
                        logUnderTarget.GetLogTransformPosition(
                            logUnderTarget.pieceState, Log.LogState.Lying),
                        logUnderTarget.pieceState.ToTransformRotation(),  
                        this.direction.ToVector3()
                    );
                    
                }
            }
            // The clip choice depends only on the target height, where y of 0 means water.
            if (this.nextPieceState.position.y == 0)
            {
                this.helper.animator.Play("Fall Onto Parallel Logs In Water");
                this.onImpact += LogSplashed;
                this.shouldSplash = true;
            }
            else
            {
                this.helper.animator.Play("Fall Onto Parallel Logs On Platform");
                this.onImpact += LogFell;
            }
            // Obstacle hits are passed to the base StutterAndTrigger, and the obstacle list may be
            // null when none was given.
            this.helper.log1.NotifyAboutCollisionWith(this.obstacles, StutterAndTrigger, true);
            sounds.knockOverLogOntoParallelLog.Play();
            // This Register is undone by the Deregister in PreFinish.
            Displacer.Register(this.log);
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        protected override void OnStop()
        {
            this.log.SetLogTransformFromState();
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            Displacer.Deregister(this.log);
        }

        private void LogFell()
        {
             Events.logFell?.Invoke(this.log);
        }

        private void LogSplashed()
        {
             Events.logSplashed?.Invoke(this.log);
        }
    }
}
