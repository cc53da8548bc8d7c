/*
 * Dips a raft under in place along its own direction, with a single tweener entry that starts and
 * ends at the raft's current transform position. The dipping flag is raised on play and lowered
 * either at the helper's trigger or in PreFinish, whichever runs first. When stopped, the raft
 * tweens to the pose its state gives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class DipRaftUnderNonDirectional : PieceAnimationWithHelper
    {
        private Raft raft;
        private List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public DipRaftUnderNonDirectional(Raft raft) : base(raft, true, false)
        {
            this.raft = raft;
            // Unlike the directional dip, this entry always passes false for the flag and uses the
            // raft's stored direction.
            this.raftsWithPositions = new List<RaftTweener.RaftWithPositions>
            {
                new RaftTweener.RaftWithPositions(
                    raft, 
                    raft.GetRaftTransformPosition(raft.pieceState),
                    raft.GetRaftTransformPosition(raft.pieceState),
                    false,
                    raft.direction.ToVector3()
                )
            };
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            Vector3 position = raft.position.ToVector3();
            this.helper.raft1.SetParameters(this.raftsWithPositions);
            this.helper.animator.Play("Dip Under (Non-Directional)");
            this.helper.onTrigger += this.StopDipping;
            this.raft.dipping = true;
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        private void StopDipping()
        {
            this.raft.dipping = false;
        }
        
        protected override void PreFinish()
        {
            base.PreFinish();
            // This clears the flag again so it cannot stay set if the trigger never fired.
            this.raft.dipping = false;
        }

        protected override void OnStop()
        {
            this.raft.TweenToTransformFromState();
        }
    }
}
