/*
 * Drifts a raft group through the water without end, driving the helper's position parameter by
 * hand instead of through a clip. OnPlay disables the animator, turns on bobbing at both ends and
 * a water trail, advances by startTime and then subscribes to the per-frame update. Move never
 * finishes on its own; PreFinish unsubscribes, turns the trails off and leaves the forever-riding
 * game state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftGroupForeverInWater : PieceAnimationWithHelper
    {

        const float unitsPerSecond = 0.3f;
        RaftGroup raftGroup;
        Vector3i direction;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public MoveRaftGroupForeverInWater(RaftGroup raftGroup, Vector3i direction) 
        : base(new List<Piece>(raftGroup.rafts), true, true) {
            this.raftGroup = raftGroup;
            this.direction = direction;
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
            helper.raft1.initialPositionBobs = true;
            helper.raft1.finalPositionBobs = true;
            helper.raft1.emitWaterTrail = true;
            // With the animator off, tPosition changes only through Move.
            helper.animator.enabled = false;

            Move(startTime);

            Events.update += OnUpdate;
        }

        void OnUpdate() {
            Move(Time.deltaTime);
        }

        void Move(float deltaTime) {
            // Each call adds deltaTime / 0.3 to the x of tPosition, about 3.33 per second; a 1/60
            // s frame adds about 0.056.
            helper.raft1.tPosition += new Vector2(deltaTime / unitsPerSecond, 0);
        }

        protected override void PreFinish()
        {
            Events.update -= OnUpdate;
            foreach (Raft raft in raftGroup.rafts) {
                raft.waterTrail.emitting = false;
            }
            if (GameState.Is(GameState.RidingRaftForever)) {
                GameState.Set(GameState.Gameplay);
            }
        }

        protected override void OnStop() {
            foreach (Raft raft in raftGroup.rafts) {
                raft.TweenToTransformFromState();
                // Snaps each raft to its state and erases the trail already drawn.
                raft.waterTrail.Clear();
            }
        }
    }
}
