/*
 * Moves a raft group one step through the water and lets it come to rest. Each raft tweens from
 * its current position to one cell further along the direction, with the straps released and the
 * clip stepped to startTime; on the title screen the clip's speed parameter is lowered to 0.65.
 * PreFinish switches off the water trails and returns a group carrying the player to gameplay,
 * while OnStop snaps every raft to its state and clears its trail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftGroupInWaterAndStop : PieceAnimationWithHelper
    {

        RaftGroup raftGroup;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public MoveRaftGroupInWaterAndStop(RaftGroup raftGroup, Vector3i direction) 
        : base(new List<Piece>(raftGroup.rafts), true, true) {
            this.raftGroup = raftGroup;
            raftsWithPositions = new List<RaftTweener.RaftWithPositions>(raftGroup.rafts.Count);
            foreach (Raft raft in raftGroup.rafts) {
                raftsWithPositions.Add(
                    new RaftTweener.RaftWithPositions(
                        raft, raft.GetRaftTransformPosition(raft.pieceState), raft.GetRaftTransformPosition(raft.pieceState) + direction.ToVector3(),
                        direction.IsParallelTo(raft.direction)
                    )
                );
            }
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            foreach (Raft raft in raftGroup.rafts) {
                foreach (Animator raftStrapAnimator in raft.raftStrapAnimators) {
                    raftStrapAnimator.SetTrigger("Finish");
                }
            }
            helper.raft1.SetParameters(raftsWithPositions);
            helper.animator.Play("Move Raft In Water And Stop");
            if (GameState.Is(GameState.TitleScreen)) {
                helper.animator.SetFloat(AKEY.speed, 0.65f);
            }
            helper.animator.Update(0);
            helper.animator.Update(startTime);
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            foreach (Raft raft in raftGroup.rafts) {
                raft.waterTrail.emitting = false;
            }
            if (raftGroup.includesPlayer) {
                GameState.Set(GameState.Gameplay);
            }
        }

        protected override void OnStop() {
            foreach (Raft raft in raftGroup.rafts) {
                raft.TweenToTransformFromState();
                raft.waterTrail.Clear();
            }
        }
    }
}
