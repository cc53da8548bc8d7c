/*
 * Carries a raft group a set number of cells through the water at constant speed while the helper
 * plays a dipping clip. Position does not come from the clip: the helper's position and trail
 * control are switched off, and Move lerps each raft from start to end every late update,
 * finishing once the fraction travelled reaches one. distance is read in OnPlay and Move, so it
 * has to be set before the animation plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftGroupInWater : PieceAnimationWithHelper
    {

        public int distance;

        RaftGroup raftGroup;
        bool continuing;
        Vector3 direction;
        float travelled;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        /// <summary>
        /// Fraction of the journey overshot in the last frame; for example, distance 3 and
        /// travelled 3.5 give 0.1667.
        /// </summary>
        public override float leftOverTime => travelled / distance - 1;

        public MoveRaftGroupInWater(RaftGroup raftGroup, bool continuing, Vector3i direction) 
        : base(new List<Piece>(raftGroup.rafts), false, false) {
            this.raftGroup = raftGroup;
            this.continuing = continuing;
            this.direction = direction.ToVector3();
            raftsWithPositions = new List<RaftTweener.RaftWithPositions>(raftGroup.rafts.Count);
            foreach (Raft raft in raftGroup.rafts) {
                Vector3 raftPosition = raft.GetRaftTransformPosition(raft.pieceState);
                raftsWithPositions.Add(
                    new RaftTweener.RaftWithPositions(
                        raft, raftPosition, raftPosition,
                        direction.IsParallelTo(raft.direction), raftGroup.includesPlayer ? this.direction : -this.direction
                    )
                );
            }
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            for (int i = 0; i < raftsWithPositions.Count; i++) {
                RaftTweener.RaftWithPositions raftWithPositions = raftsWithPositions[i];
                raftWithPositions.finalPosition = raftWithPositions.initialPosition + direction * distance;
                raftsWithPositions[i] = raftWithPositions;
                Raft raft = raftWithPositions.raft;
                raft.dipping = true;
                raft.waterTrail.emitting = true;
                foreach (Animator raftStrapAnimator in raft.raftStrapAnimators) {
                    raftStrapAnimator.SetTrigger("Finish");
                }
            }
            helper.raft1.SetParameters(raftsWithPositions);
            helper.raft1.ignoreEmitWaterTrail = true;
            helper.raft1.ignorePosition = true;
            helper.onTrigger += StopDipping;
            // The first raft's length picks the short or the tall dip clip, and the clip's trigger
            // ends dipping.
            helper.animator.Play(raftGroup.rafts[0].length == 1 ? "Dip Under (Directional)" : "Dip Under (Directional, Tall)");
            helper.animator.Update(0);
            helper.animator.Update(startTime);
            Events.lateUpdate += LateUpdate;
            Move(startTime);
        }

        void LateUpdate() {
            Move(Time.deltaTime);
        }

        void Move(float deltaTime) {
            // Speed is 3.3333333 units per second, and 0.65 times that on the title screen; a
            // two-unit trip therefore lasts 0.6 s, or about 0.92 s on the title screen.
            float multiplier = 3.3333333f;
            if (GameState.Is(GameState.TitleScreen)) {
                multiplier *= 0.65f;
            }
            travelled += multiplier * deltaTime;
            float t = travelled / distance;
            foreach (RaftTweener.RaftWithPositions raftWithPositions in raftsWithPositions) {
                Raft raft = raftWithPositions.raft;
                Vector3 initialPosition = Piece.GetPositionAtWater(raftWithPositions.initialPosition);
                Vector3 finalPosition = Piece.GetPositionAtWater(raftWithPositions.finalPosition);
                // LerpUnclamped lets the last frame go slightly past the end rather than stop
                // short, and that overshoot is what leftOverTime reports.
                Vector3 position = raftWithPositions.referenceOrientation * helper.raft1.positionOffset + Vector3.LerpUnclamped(initialPosition, finalPosition, t);
                PieceTweener.RaftTransformTween tween = PieceTweener.GetTween(raft);
                // When the raft has an active tween, the position goes into the tween instead of
                // straight onto the transform.
                if (tween != null) {
                    tween.position = position;
                } else {
                    raft.transform.position = position;
                }
            }
            if (t >= 1f) {
                Finish();
            }
        }

        void StopDipping() {
            foreach (Raft raft in raftGroup.rafts) {
                raft.dipping = false;
            }
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            Events.lateUpdate -= LateUpdate;
            StopDipping();
            foreach (Raft raft in raftGroup.rafts) {
                raft.waterTrail.emitting = false;
            }
            // A continuing journey leaves the game state as it is.
            if (raftGroup.includesPlayer && !continuing) {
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
