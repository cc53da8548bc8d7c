/*
 * Plays a raft trying to move on land and settling where it was. Start and end positions are both
 * the raft's current spot, so the tween has nowhere to travel; the direction only enters as the
 * extra vector argument and the parallel flag. OnPlay releases the straps and plays the land clip
 * stepped to startTime, and the raft is registered with Displacer until PreFinish.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftFromLandAndFallBack : PieceAnimationWithHelper
    {

        Raft raft;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public MoveRaftFromLandAndFallBack(Raft raft, Vector3i direction) : base(raft, true, true) {
            this.raft = raft;
            Vector3 raftPosition = raft.GetRaftTransformPosition(raft.pieceState);
            raftsWithPositions = new List<RaftTweener.RaftWithPositions> {
                new RaftTweener.RaftWithPositions(
                    raft, raftPosition, raftPosition,
                    direction.IsParallelTo(raft.direction), direction.ToVector3()
                )
            };
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            foreach (Animator raftStrapAnimator in raft.raftStrapAnimators) {
                raftStrapAnimator.SetTrigger("Finish");
            }
            helper.raft1.SetParameters(raftsWithPositions);
            helper.animator.Play("Move Raft On Land");
            sounds.moveRaftAlongLand.Play();
            Displacer.Register(raft);

            helper.animator.Update(0);
            helper.animator.Update(startTime);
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
