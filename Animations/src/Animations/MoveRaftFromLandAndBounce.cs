/*
 * Pushes a raft on land toward an obstacle and then plays it bouncing back. The outward move ends
 * either through the collision callback or, if none came, when the clip finishes; both paths
 * rewind to just before contact and call BounceBack. BounceBack moves the end point to where the
 * raft stopped and replays a bounce-back clip at a speed taken from the tip reached. The raft is
 * registered with Displacer from OnPlay until the bounce or PreFinish.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftFromLandAndBounce : PieceAnimationWithHelper
    {

        Raft raft;
        Vector3i direction;
        List<Piece> raftStack;
        List<Piece> obstacles;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public MoveRaftFromLandAndBounce(
            Raft raft, Vector3i direction, 
            List<Piece> raftStack,
            List<Piece> obstacles
        ) : base(raft, false, false) {
            this.raft = raft;
            this.raftStack = raftStack;
            this.obstacles = obstacles;
            raftsWithPositions = new List<RaftTweener.RaftWithPositions> {
                new RaftTweener.RaftWithPositions(
                    raft, raft.GetRaftTransformPosition(raft.pieceState), raft.GetRaftTransformPosition(raft.pieceState) + direction.ToVector3(),
                    direction.IsParallelTo(raft.direction)
                )
            };
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            foreach (Animator raftStrapAnimator in raft.raftStrapAnimators) {
                raftStrapAnimator.SetTrigger("Finish");
            }
            helper.raft1.SetParameters(raftsWithPositions, raftStack);
            helper.animator.Play("Move Raft On Land");
            helper.raft1.NotifyAboutCollisionWith(obstacles, Collided);
            helper.onFinish += FinishedBeforeCollision;
            sounds.moveRaftAndBounce.Play();
            Displacer.Register(raft);

            helper.animator.Update(0);
            helper.animator.Update(startTime);
        }

        /// <summary>
        /// The clip ended without a collision callback, so the pose is re-sampled and checked for
        /// overlap; if it overlaps, it is rewound by one 1/60 s step before hit events fire.
        /// </summary>
        void FinishedBeforeCollision() {
            helper.animator.Update(0);
            helper.raft1.UpdateRaftTransforms();
            if (helper.raft1.IsColliding()) {
                RewindToPreCollision(helper.raft1, 1f / 60f);
            }
            helper.raft1.InvokeHitEvents();
            BounceBack();
        }

        void Collided() {
            RewindToPreCollision(helper.raft1, 1f / 60f);
            BounceBack();
        }

        void BounceBack() {
            Impact();
            Trigger();
            if (!PieceAnimator.finishing) {
                sounds.moveRaftAndBounceImpact.Play();
            }
            // The size of the tip reached sets the return speed; with no tip the bounce is skipped
            // and the animation ends at once.
            float returnSpeedMultiplier = Mathf.Abs(helper.raft1.tip);
            if (returnSpeedMultiplier == 0f) {
                Finish();
                return;
            }
            // Each entry's end point becomes the raft's current position, and the changed entry is
            // stored back into the list.
            for (int i = 0; i < raftsWithPositions.Count; i++) {
                RaftTweener.RaftWithPositions raftWithPositions = raftsWithPositions[i];
                raftWithPositions.finalPosition = raftWithPositions.raft.transform.position;
                raftsWithPositions[i] = raftWithPositions;
            }

            helper.Reset();
            helper.raft1.SetParameters(raftsWithPositions);
            helper.raft1.tipMultiplier = returnSpeedMultiplier;
            helper.animator.Play("Move Raft On Land (Bounce Back)");
            helper.animator.Update(0);
            // Example: a tip of -0.25 gives multiplier 0.25, tip scaling 0.25 and animator speed
            // 4.
            helper.animator.speed = 1f / returnSpeedMultiplier; // change speed to start from 'time elapsed'
            helper.onFinish += Finish;

            Displacer.Deregister(raft);
        }

        protected override void OnStop() {
            raft.TweenToTransformFromState();
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            Displacer.Deregister(raft);
        }
    }
}
