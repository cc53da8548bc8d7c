/*
 * Rolls a log half a cell toward an obstacle and then rolls it back. The forward roll plays the
 * normal clip at double speed; a reported collision or the clip's end both rewind to just before
 * contact and call BounceBack. BounceBack replays a bounce-back clip from the log's current
 * transform to its original position, rolling the other way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class RollLogAndBounce : PieceAnimationWithHelper
    {

        const float maxRollDistance = 0.5f;
        const float rollAnimationSpeed = 2f;
        Log log;
        Piece.PieceState pieceState;
        Vector3i direction;
        List<Piece> obstacles;

        public RollLogAndBounce(Log log, Piece.PieceState pieceState, Vector3i direction, List<Piece> obstacles) : base(log, false, true) {
            this.log = log;
            this.pieceState = pieceState;
            this.direction = direction;
            this.obstacles = obstacles;
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            helper.log1.SetParameters(
                log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(pieceState, Log.LogState.Lying) + direction.ToVector3() * maxRollDistance, 
                pieceState.ToTransformRotation()
            );
            helper.animator.Play("Roll");
            helper.animator.speed = rollAnimationSpeed;
            helper.onFinish += FinishedBeforeCollision;
            helper.log1.NotifyAboutCollisionWith(obstacles, Collided);
            sounds.rollLog.Play();
            if (Events.logStartedRolling != null) Events.logStartedRolling(log);
            Displacer.Register(log);
            helper.animator.Update(0);
            helper.animator.Update(startTime);
        }

        /// <summary>
        /// Re-samples the pose at the clip's end and rewinds by one 1/60 s step if the log already
        /// overlaps something, then fires hit events before bouncing.
        /// </summary>
        void FinishedBeforeCollision() {
            helper.animator.Update(0);
            helper.log1.UpdateLogTransforms();
            Vector3 collisionNormal;
            if (helper.log1.IsColliding(out collisionNormal)) {
                RewindToPreCollision(helper.log1, 1f / 60f);
            }
            helper.log1.InvokeHitEvents();
            BounceBack();
        }

        void Collided() {
            RewindToPreCollision(helper.log1, 1f / 60f);
            BounceBack();
        }

        void BounceBack() {
            Impact();
            Trigger();
            sounds.rollLogAndBounceImpact.Play();

            helper.Reset();
            // Reset clears the forward setup; the new parameters run from wherever the log stopped
            // back to its resting position, with the roll direction reversed.
            helper.log1.SetParameters(
                log, log.transform.position, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), 
                pieceState.ToTransformRotation(), -direction.ToVector3()
            );
            // twistMultiplier is read after SetParameters; zero means there is nothing to roll
            // back, so the animation ends at once.
            if (helper.log1.twistMultiplier == 0f) {
                Finish();
                return;
            }
            helper.onFinish += Finish;
            helper.onTrigger += Trigger;
            // Example: a twist multiplier of 0.5 gives speed 2, so the bounce-back clip plays in
            // half its normal time.
            helper.animator.speed = 1f / helper.log1.twistMultiplier; // change speed to start from 'time elapsed'
            helper.animator.Play("Roll (Bounce Back)");
            helper.animator.Update(0);
            if (Events.logFinishedRolling != null) Events.logFinishedRolling(log);
            Displacer.Deregister(log);
        }

        protected override void OnStop()
        {
            log.TweenToTransformFromState();
            if (Events.logFinishedRolling != null) Events.logFinishedRolling(log);
        }

        protected override void PreFinish()
        {
            base.PreFinish();

            sounds.rollLog.StopAtEndOfNextFrame();
            if (Events.logFinishedRolling != null) Events.logFinishedRolling(log);
            Displacer.Deregister(log);
        }

    }
}
