/*
 * Moves a group of rafts through the water into an obstacle and bounces them back to their
 * starting positions. Collision watching is hooked up only when the helper raises its setup event,
 * and the outward clip's trigger or finish stands in for a collision if none was reported.
 * BounceBack clears undo history when the constructor decided to, returns a group carrying the
 * player to gameplay, and plays the return clip at a speed matched to how far the outward clip had
 * run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class MoveRaftGroupAndBounceInWater : PieceAnimationWithHelper
    {

        RaftGroup raftGroup;
        Vector3i direction;
        List<Piece> obstacles;
        bool clearUndoHistory;
        List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public MoveRaftGroupAndBounceInWater(RaftGroup raftGroup, Vector3i direction, List<Piece> obstacles) 
        : base(new List<Piece>(raftGroup.rafts), false, false) {
            this.raftGroup = raftGroup;
            this.direction = direction;
            this.obstacles = obstacles;
            // Undo history is cleared only for groups carrying the player once the simulator's
            // iteration count reaches the long-journey threshold; the camera switches to its
            // long-ride mode here, at construction.
            clearUndoHistory = raftGroup.includesPlayer && Globals.simulator.iteration >= Globals.simulator.minimumLongRaftJourneyDistance;
            if (clearUndoHistory) {
                Globals.simulator.gameplayCamera.StartLongRaftRide();
            }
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
            helper.animator.Play("Move Raft In Water");
            helper.onSetup += SetupBounceBack;
            helper.onTrigger += FinishedBeforeCollision;
            helper.onFinish += FinishedBeforeCollision;
            sounds.moveRaftAndBounce.Play();
            if (GameState.Is(GameState.TitleScreen)) {
                helper.animator.SetFloat(AKEY.speed, 0.65f);
            }
            helper.animator.Update(0);
            helper.animator.Update(startTime);
        }

        void SetupBounceBack() {
            helper.raft1.NotifyAboutCollisionWith(obstacles, Collided);
        }

        /// <summary>
        /// Re-samples the current pose and rewinds by one 1/60 s step if the rafts already overlap,
        /// then fires hit events before bouncing.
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
            if (clearUndoHistory) {
                Globals.simulator.history.Clear();
            }
            Impact();
            Trigger();
            if (Events.raftJourneyStopped != null) Events.raftJourneyStopped();
            if (raftGroup.includesPlayer) {
                GameState.Set(GameState.Gameplay);
            }
            if (!PieceAnimator.finishing) {
                sounds.moveRaftAndBounceImpact.Play();
            }
            // Layer 0's normalized time tells how far the outward clip got; at exactly zero there
            // is nothing to return from, so the animation ends.
            AnimatorStateInfo stateInfo = helper.animator.GetCurrentAnimatorStateInfo(0);
            float returnSpeedMultiplier = stateInfo.normalizedTime;
            if (returnSpeedMultiplier == 0f) {
                Finish();
                return;
            }

            helper.Reset();
            // Start and end are swapped in effect: the old start becomes the target and each
            // raft's current position becomes the new start, with each entry stored back into the
            // list.
            for (int i = 0; i < raftsWithPositions.Count; i++) {
                RaftTweener.RaftWithPositions raftWithPositions = raftsWithPositions[i];
                raftWithPositions.finalPosition = raftWithPositions.initialPosition;
                raftWithPositions.initialPosition = raftWithPositions.raft.transform.position;
                raftsWithPositions[i] = raftWithPositions;
            }
            helper.raft1.SetParameters(raftsWithPositions);
            helper.animator.Play("Move Raft In Water (Bounce Back)");
            helper.animator.Update(0);
            // Example: normalized time 0.4 gives speed 2.5, so the return clip takes 0.4 of its
            // normal length, matching the outward time when both clips are equally long.
            helper.animator.speed = 1f / returnSpeedMultiplier; // change speed to start from 'time elapsed'
            helper.onFinish += Finish;
        }

        protected override void PreFinish()
        {
            base.PreFinish();
            if (raftGroup.includesPlayer) {
                GameState.Set(GameState.Gameplay);
            }
        }

        protected override void OnStop() {
            foreach (Raft raft in raftGroup.rafts) {
                raft.TweenToTransformFromState();
            }
        }
    }
}
