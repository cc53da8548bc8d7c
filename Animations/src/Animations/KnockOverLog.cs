/*
 * Knocks a standing log over into a lying pose at the next state. There are three clips: in water
 * when the target y is 0, a continuing fall when continuing is set, and a plain fall otherwise.
 * Obstacle collisions are passed to the base ImpactStutterAndTrigger. The introImpact event is
 * raised on impact, or in PreFinish if no impact happened first. The log is registered with the
 * Displacer until PreFinish, and on stop it tweens using the helper's final log vector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class KnockOverLog : PieceAnimationWithHelper
    {
        private Log log;
        private bool continuing;
        private Piece.PieceState pieceState;
        private Piece.PieceState nextPieceState;
        private List<Piece> obstacles;
        /// <summary>
        /// This records whether IntroImpact has already run, so PreFinish raises introImpact only
        /// if the impact did not.
        /// </summary>
        private bool impacted;

        public KnockOverLog(
            Log log, 
            bool continuing, 
            Piece.PieceState pieceState, 
            Piece.PieceState nextPieceState,
            List<Piece> obstacles = null
        ) : base(log, true, true)
        {
            this.log = log;
            this.continuing = continuing;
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
            // The log starts in the Standing state and ends Lying.
            this.helper.log1.flipRotationDirection = false;
            if (this.nextPieceState.position.y == 0)
            {
                this.helper.animator.Play("Fall Over Into Water");
                this.onImpact += LogSplashed;
                this.shouldSplash = true;
            }
            else if (this.continuing)
            {
                // A continuing fall adds no fell or splash handler, so only introImpact is raised
                // on its impact.
                this.helper.animator.Play("Fall Over And Continue");
            }
            else
            {
                this.helper.animator.Play("Fall Over");
                this.onImpact += LogFell;
            }
            this.onImpact += IntroImpact;
            sounds.knockOverLog.Play();
            // The obstacle list defaults to null when none is given in the constructor.
            this.helper.log1.NotifyAboutCollisionWith(this.obstacles, this.ImpactStutterAndTrigger, true);
            Displacer.Register(this.log);
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        protected override void OnStop()
        {
            this.log.TweenToTransformFromState(this.helper.log1.GetFinalLogVector());
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            Displacer.Deregister(this.log);
            if (!impacted)
            {
                IntroImpact();
            }
        }

        private void LogFell()
        {
            Events.logFell?.Invoke(this.log);
        }

        private void LogSplashed()
        {
            Events.logSplashed?.Invoke(this.log);
            // A fall into water raises both the per-log splash event and the parameterless
            // logFellIntoWater event.
            Events.logFellIntoWater?.Invoke();
        }

        private void IntroImpact()
        {
            impacted = true;
            Events.introImpact?.Invoke();
        }
    }
}
