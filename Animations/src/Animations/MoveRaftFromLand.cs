/*
 * Moves a single raft one step off land, either onto a floating platform, along land, or down into
 * the water. The constructor fixes the case and the start and end positions; OnPlay releases the
 * strap animators, plays the matching clip and steps it to startTime. The raft is registered with
 * Displacer while it moves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftFromLand : PieceAnimationWithHelper
    {

        Raft raft;
        Vector3i direction;
        bool ontoLand;
        bool ontoFloatingPlatform;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public MoveRaftFromLand(Raft raft, Piece.PieceState pieceState, Piece.PieceState nextPieceState, bool ontoFloatingPlatform) : base(raft, true, true) {
            this.raft = raft;
            // A floating-platform move never counts as land; otherwise a target height above zero
            // is land, so y=1 slides along land and y=0 goes into the water.
            this.ontoLand = ontoFloatingPlatform ? false : nextPieceState.position.y > 0;
            this.ontoFloatingPlatform = ontoFloatingPlatform;
            raftsWithPositions = new List<RaftTweener.RaftWithPositions> {
                new RaftTweener.RaftWithPositions(
                    raft, raft.GetRaftTransformPosition(pieceState), raft.GetRaftTransformPosition(nextPieceState),
                    (nextPieceState.position.AtWater() - pieceState.position.AtWater()).IsParallelTo(raft.direction)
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
            if (ontoFloatingPlatform) {
                helper.animator.Play("Move Raft Onto Floating Platform");
            } else if (ontoLand) {
                helper.animator.Play("Move Raft On Land");
            } else {
                helper.animator.Play("Move Raft From Land Into Water");
                // Only the water case splashes and gets the impact callback.
                onImpact += RaftSplashed;
                shouldSplash = true;
            }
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

        void RaftSplashed() {
            if (Events.raftSplashed != null)
                Events.raftSplashed(raft);
            sounds.moveRaftFallIntoWaterImpact.Play();
            // The raft leaves Displacer at impact, and PreFinish deregisters it again.
            Displacer.Deregister(raft);
        }

    }
}
