/*
 * Plays a dip-under clip for a lying log. The start and end positions are the same, so the log
 * sinks and comes back in place, tilted along the given direction. The log's dipping flag is set
 * while the clip plays. The helper's trigger clears it, and PreFinish clears it again in case the
 * trigger never fired. On stop the log tweens back to the pose its state describes.
 */
using UnityEngine;

namespace Animations
{
    public class DipLogUnderDirectional : PieceAnimationWithHelper
    {
        private Log log;
        private Vector3i direction;

        public DipLogUnderDirectional(Log log, Vector3i direction) : base(log, true, false)
        {
            this.log = log;
            this.direction = direction;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            Vector3 position = log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying);
            this.helper.log1.SetParameters(log, position, position, log.pieceState.ToTransformRotation(), direction.ToVector3());
            this.helper.onTrigger += this.StopDipping;
            this.log.dipping = true;
            // One-cell logs use the short clip and any longer log uses the tall one.
            this.helper.animator.Play(this.log.length == 1 ? "Dip Under (Directional)" : "Dip Under (Directional, Tall)");
            this.helper.animator.Update(0.0f);
            // Update(0) applies the new state at once, then the animator is advanced by startTime
            // so playback can begin partway into the clip.
            this.helper.animator.Update(this.startTime);
        }

        private void StopDipping()
        {
            log.dipping = false;
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            log.dipping = false;
        }

        protected override void OnStop()
        {
            log.TweenToTransformFromState();
        }
    }
}
