/*
 * Drops a log onto another log lying parallel below its target. Two helper slots are driven: log1
 * moves the falling log between its two lying positions, and log2 holds the lower log in place
 * with the falling log's direction. The clip and impact event depend on whether the target height
 * is water level. On stop the falling log's transform is set straight from its state, with no
 * tween.
 */
using UnityEngine;

namespace Animations
{
    public class DropLogOntoParallelLog : PieceAnimationWithHelper
    {
        private Log log;
        private Piece.PieceState pieceState;
        private Piece.PieceState nextPieceState;
        private Log logUnderTarget;

        public DropLogOntoParallelLog(Log log, 
            Piece.PieceState pieceState, 
            Piece.PieceState nextPieceState,
            Log logUnderTarget
        ) : base(log, true, true)
        {
            this.log = log;
            this.pieceState = pieceState;
            this.nextPieceState = nextPieceState;
            this.logUnderTarget = logUnderTarget;
            // The log is hidden from construction until OnPlay re-enables it, so it stays
            // invisible while this animation waits to be played.
            this.log.gameObject.SetActive(false);
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            this.log.gameObject.SetActive(true);
            this.helper.log1.SetParameters(
                this.log, 
                this.log.GetLogTransformPosition(this.pieceState, Log.LogState.Lying),
                this.log.GetLogTransformPosition(this.nextPieceState, Log.LogState.Lying),
                this.nextPieceState.ToTransformRotation(),
                this.nextPieceState.direction.ToVector3()
            );
            // Both positions for the lower log come from its own current state, so it does not
            // travel. It only receives the falling log's direction.
            this.helper.log2.SetParameters(
                this.logUnderTarget, 
                this.logUnderTarget.GetLogTransformPosition(
                    this.logUnderTarget.pieceState, Log.LogState.Lying),
                this.logUnderTarget.GetLogTransformPosition(
                    this.logUnderTarget.pieceState, Log.LogState.Lying),
                this.logUnderTarget.pieceState.ToTransformRotation(),
                this.nextPieceState.direction.ToVector3()
            );
            // A target y of 0 selects the in-water clip and a splash on impact. Any other height
            // selects the platform clip and the fell event.
            if (this.nextPieceState.position.y == 0)
            {
                this.helper.animator.Play("Drop Onto Parallel Log In Water");
                this.onImpact += LogSplashed;
                this.shouldSplash = true;
            }
            else
            {
                this.helper.animator.Play("Drop Onto Parallel Log On Platform");
                this.onImpact += LogFell;
            }
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        protected override void OnStop()
        {
            this.log.SetLogTransformFromState();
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
