/*
 * Starts knocking a log over, then bounces it back to standing. The bounce happens when the fall
 * hits an obstacle, or when the clip ends before any hit. In both cases the pose is rewound by
 * 1/60 s if it overlaps an obstacle, then Stand Up plays from the current transform back to the
 * original standing position. Stand Up runs faster when less of the fall had played.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class KnockOverLogAndBounce : PieceAnimationWithHelper
    {
        private Log log;
        private Piece.PieceState pieceState;
        private Piece.PieceState nextPieceState;
        private List<Piece> obstacles;
        
        public KnockOverLogAndBounce(
            Log log, 
            Piece.PieceState pieceState, 
            Piece.PieceState nextPieceState,
            List<Piece> obstacles
        ) : base(log, false, false)
        {
            this.log = log;
            this.pieceState = pieceState;
            this.nextPieceState = nextPieceState;
            this.obstacles = obstacles;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            this.helper.log1.SetParameters(
                this.log, 
                this.log.GetLogTransformPosition(this.pieceState, Log.LogState.Standing),
                this.log.GetLogTransformPosition(this.nextPieceState, Log.LogState.Lying),
                this.nextPieceState.ToTransformRotation()
            );
            this.helper.animator.Play("Fall Over And Continue");
            this.helper.log1.NotifyAboutCollisionWith(this.obstacles, this.Collided, true);
            // If the clip ends without a collision callback, FinishedBeforeCollision performs the
            // bounce itself.
            this.helper.onFinish += this.FinishedBeforeCollision;
            sounds.standUpLog.Play();
            Displacer.Register(this.log);
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        private void FinishedBeforeCollision()
        {
            // The animator and log transforms are refreshed first, so the collision check and the
            // rewind use the final pose.
            this.helper.animator.Update(0.0f);
            this.helper.log1.UpdateLogTransforms();
            Vector3 collision;
            if (this.helper.log1.IsColliding(out collision))
            {
                // A collision found only at the end is rewound the same way as one caught
                // mid-fall.
                RewindToPreCollision(this.helper.log1, 1.0f / 60.0f);
            }
            this.helper.log1.InvokeHitEvents();
            this.BounceBack();
        }

        private void Collided()
        {
            RewindToPreCollision(this.helper.log1, 1.0f / 60.0f);
            this.BounceBack();
        }

        private void BounceBack()
        {
            Impact();
            Trigger();
            if (!PieceAnimator.finishing)
            {
                // The impact sound is skipped when PieceAnimator.finishing is set.
                sounds.standUpLogAndBounceImpact.Play();
            }
            // The clip's progress and blend value are read before helper.Reset clears the helper.
            AnimatorStateInfo animatorStateInfo = helper.animator.GetCurrentAnimatorStateInfo(0);
            float normalizedTime = animatorStateInfo.normalizedTime;
            // The blend value is stored inverted for the return clip. For example, a fall that
            // reached tLogState 0.3 starts Stand Up at 0.7.
            float logState = 1f - this.helper.log1.tLogState;
            this.helper.Reset();

            // A zero progress value ends the animation here. This also avoids dividing by zero
            // below.
            if (normalizedTime == 0.0f)
            {
                Finish();
                return;
            }

            helper.log1.SetParameters(
                log, 
                log.transform.position,
                log.GetLogTransformPosition(pieceState, Log.LogState.Standing),
                nextPieceState.ToTransformRotation()
            );
            this.helper.log1.initialLogStateValue = logState;
            helper.animator.Play("Stand Up");
            helper.animator.Update(0.0f);
            // The return speed is the inverse of how far the fall got. A fall stopped at
            // normalized time 0.25 gives speed 4, so Stand Up plays in a quarter of its normal
            // length.
            helper.animator.speed = 1.0f / normalizedTime; 
            this.helper.onFinish += this.Finish;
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
    }
}
