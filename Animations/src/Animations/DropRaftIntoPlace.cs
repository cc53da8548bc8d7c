/*
 * Drops a raft from one piece state to another through the raft tweener. The tweener gets a
 * single-entry list built in the constructor from the two states' transform positions. A target
 * height of 0 plays the water clip and raises raftSplashed on impact; other heights play the
 * platform clip with no impact event. The raft is registered with the Displacer from play until
 * PreFinish, and on stop it tweens to its state pose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class DropRaftIntoPlace : PieceAnimationWithHelper
    {
        private Raft raft;
        private bool fallingIntoWater;
        private List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public DropRaftIntoPlace(
            Raft raft, 
            Piece.PieceState pieceState, 
            Piece.PieceState nextPieceState
        ) : base(raft, true, true)
        {
            this.raft = raft;
            // The water test is fixed here, from the next state passed in, not re-read when the
            // animation plays.
            this.fallingIntoWater = nextPieceState.position.y == 0;
            this.raftsWithPositions = new List<RaftTweener.RaftWithPositions>(1);
            this.raftsWithPositions.Add(
                new RaftTweener.RaftWithPositions(
                    raft, 
                    raft.GetRaftTransformPosition(pieceState),
                    raft.GetRaftTransformPosition(nextPieceState),
                    true
                ) 
            );
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            this.helper.raft1.SetParameters(this.raftsWithPositions);
            if (this.fallingIntoWater)
            {
                this.helper.animator.Play("Drop Into Water");
                this.onImpact += RaftSplashed;
                this.shouldSplash = true;
            }
            else
            {
                this.helper.animator.Play("Drop Onto Platform");
            }
            Displacer.Register(this.raft);
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        protected override void OnStop()
        {
            this.raft.TweenToTransformFromState();
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            // This undoes the Register in OnPlay.
            Displacer.Deregister(this.raft);
        }

        private void RaftSplashed()
        {
            Events.raftSplashed?.Invoke(this.raft);
        }
    }
}
