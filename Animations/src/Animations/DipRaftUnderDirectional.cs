/*
 * Dips a raft under in place in a given direction, feeding the raft tweener a one-entry list whose
 * start and end positions are both the raft's current transform position. The list is built once
 * in the constructor from the raft's state at that moment. The raft's dipping flag is raised on
 * play and lowered by the helper's trigger or by PreFinish. On stop the raft tweens back to its
 * state pose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class DipRaftUnderDirectional : PieceAnimationWithHelper
    {
        private Raft raft;
        private Vector3i direction;
        private List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public DipRaftUnderDirectional(Raft raft, Vector3i direction) : base(raft, true, false)
        {
            this.raft = raft;
            this.direction = direction;
            // The boolean passed is true only when the dip direction equals the raft's own
            // direction. The non-directional variant always passes false.
            this.raftsWithPositions = new List<RaftTweener.RaftWithPositions>
            {
                new RaftTweener.RaftWithPositions(
                    raft, 
                    raft.GetRaftTransformPosition(raft.pieceState),
                    raft.GetRaftTransformPosition(raft.pieceState),
                    direction == raft.direction,
                    direction.ToVector3()
                )
            };
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            Vector3 position = raft.position.ToVector3();
            this.helper.raft1.SetParameters(this.raftsWithPositions);
            this.helper.onTrigger += this.StopDipping;
            this.raft.dipping = true;
            // A raft of length 1 gets the short clip and any other length gets the tall one.
            this.helper.animator.Play(this.raft.length == 1 ? "Dip Under (Directional)" : "Dip Under (Directional, Tall)");
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        private void StopDipping()
        {
            // This runs when the helper's trigger fires, which can be before the clip ends.
            this.raft.dipping = false;
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            this.raft.dipping = false;
        }

        protected override void OnStop()
        {
            this.raft.TweenToTransformFromState();
        }
    }
}
