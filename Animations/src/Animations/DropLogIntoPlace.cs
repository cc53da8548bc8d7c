/*
 * Drops a log from one piece state to another, choosing a water or platform clip from the target
 * height. It also blends the log between standing and lying while it moves. Impact raises a splash
 * or fell event to match the clip. The log is registered with the Displacer for the duration and
 * deregistered in PreFinish, and on stop it tweens to its state pose.
 */
using UnityEngine;

namespace Animations
{
    public class DropLogIntoPlace : PieceAnimationWithHelper
    {
        private Log log;
        private Piece.PieceState pieceState;
        private Piece.PieceState nextPieceState;
        private Log.LogState logState;
        private Log.LogState nextLogState;
        private bool fallingIntoWater;

        public DropLogIntoPlace(
            Log log, 
            Piece.PieceState pieceState, Log.LogState logState, 
            Piece.PieceState nextPieceState, Log.LogState nextLogState
        ) : base(log, true, true)
        {
            this.log = log;
            this.pieceState = pieceState;
            this.logState = logState;
            this.nextPieceState = nextPieceState;
            this.nextLogState = nextLogState;
            // A target y of 0 counts as water level; any other height is treated as a platform.
            this.fallingIntoWater = nextPieceState.position.y == 0;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            this.helper.log1.SetParameters(
                this.log, 
                this.log.GetLogTransformPosition(this.pieceState, Log.LogState.Lying),
                this.log.GetLogTransformPosition(this.nextPieceState, Log.LogState.Lying),
                this.nextPieceState.ToTransformRotation()
            );
            // Standing maps to 0 and lying to 1, so a standing log that lands lying blends from 0
            // to 1, and a lying log that stays lying keeps 1 throughout.
            this.helper.log1.initialLogStateValue = this.logState.standing ? 0f : 1f;
            this.helper.log1.finalLogStateValue = this.nextLogState.standing ? 0f : 1f;
            if (this.fallingIntoWater)
            {
                this.helper.animator.Play("Drop Into Water");
                this.onImpact += LogSplashed;
                // Only the water branch sets shouldSplash. The platform branch raises logFell on
                // impact instead.
                this.shouldSplash = true;
            }
            else
            {
                this.helper.animator.Play("Drop Onto Platform");
                this.onImpact += LogFell;
            }
            // This Register is paired with the Deregister in PreFinish, so the log stays
            // registered only while this animation runs.
            Displacer.Register(this.log);
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        protected override void OnStop()
        {
            this.log.TweenToTransformFromState();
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
