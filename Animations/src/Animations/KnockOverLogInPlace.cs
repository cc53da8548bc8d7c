/*
 * Knocks a standing log over in place. The first fall aims one step past the real lying position,
 * in the given direction. When that fall hits an obstacle, or ends without a hit, the pose is
 * rewound by 1/60 s if needed. Then Fall Over In Place carries the log from where it is to the
 * actual lying position, keeping the blend value it had reached. The log is registered with the
 * Displacer until PreFinish, and on stop it tweens using the helper's final log vector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class KnockOverLogInPlace: PieceAnimationWithHelper
    {
        private Log log;
        private bool continuing;
        private Piece.PieceState pieceState;
        private Piece.PieceState nextPieceState;
        private Vector3i direction;
        List<Piece> obstacles;

        public KnockOverLogInPlace(
            Log log, 
            Piece.PieceState pieceState, 
            Piece.PieceState nextPieceState,
            Vector3i direction,
            List<Piece> obstacles = null
        ) : base(log, true, true)
        {
            this.log = log;
            this.pieceState = pieceState;
            this.nextPieceState = nextPieceState;
            this.direction = direction;
            this.obstacles = obstacles;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            // The target is offset by one unit in the direction, so the first fall overshoots the
            // cell where the log will finally lie.
            this.helper.log1.SetParameters(
                this.log, 
                this.log.GetLogTransformPosition(this.pieceState, Log.LogState.Standing),
                this.log.GetLogTransformPosition(this.nextPieceState, Log.LogState.Lying) + this.direction.ToVector3(),
                this.nextPieceState.ToTransformRotation()
            );
            this.helper.log1.flipRotationDirection = false;
            this.helper.animator.Play("Fall Over");
            sounds.knockOverLog.Play();
            this.helper.log1.NotifyAboutCollisionWith(this.obstacles, this.Collided, true);
            // Without a collision, the end of the first clip triggers the same hand-over to the
            // in-place fall.
            this.helper.onFinish += this.FinishedBeforeCollision;
            Displacer.Register(this.log);
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        private void FinishedBeforeCollision()
        {
            this.helper.animator.Update(0.0f);
            this.helper.log1.UpdateLogTransforms();
            Vector3 collision;
            if (this.helper.log1.IsColliding(out collision))
            {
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
            // The fell handler is added only after Impact() has run here, so logFell is raised by
            // a later impact, not by this one.
            this.onImpact += LogFell;
            // The blend value is carried over unchanged, so the in-place fall resumes the
            // standing-to-lying blend where the first fall stopped.
            float logState = this.helper.log1.tLogState;
            this.helper.log1.SetParameters(
                this.log, 
                this.log.transform.position,
                this.log.GetLogTransformPosition(this.nextPieceState, Log.LogState.Lying),
                this.nextPieceState.ToTransformRotation()
            );
            this.helper.log1.initialLogStateValue = logState;
            this.helper.animator.Play("Fall Over In Place");
            this.helper.animator.Update(0.0f);
        }

        protected override void OnStop()
        {
            this.log.TweenToTransformFromState(this.helper.log1.GetFinalLogVector());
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
    }
}
