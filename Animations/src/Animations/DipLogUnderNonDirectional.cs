/*
 * Plays the non-directional dip-under clip for a lying log in place, tilted along the log's own
 * direction rather than a given one. The dipping flag is set on play and cleared by whichever
 * comes first, the helper's trigger or PreFinish. After that the log tweens to the pose given by
 * its state.
 */
using UnityEngine;

namespace Animations
{
    public class DipLogUnderNonDirectional : PieceAnimationWithHelper
    {
        private Log log;

        public DipLogUnderNonDirectional(Log log) : base(log, true, false)
        {
            this.log = log;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            Vector3 position = log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying);
            this.helper.log1.SetParameters(
                log, position, 
                position, 
                log.pieceState.ToTransformRotation(), 
                log.direction.ToVector3()
            );
            this.helper.animator.Play("Dip Under (Non-Directional)");
            this.helper.onTrigger += this.StopDipping;
            log.dipping = true;
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        private void StopDipping()
        {
            log.dipping = false;
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            // This repeats the clear done by StopDipping, so the flag ends false even if the clip
            // finishes without firing its trigger.
            log.dipping = false;
        }

        protected override void OnStop()
        {
            log.TweenToTransformFromState();
        }
    }
}
