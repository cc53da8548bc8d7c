/*
 * Turns two reference logs into a raft. When the raft is created, its trunk containers are emptied
 * and its straps are hidden. On play each trunk copies its spawn data from a source log and is
 * rotated to lie along the raft. Then the reference logs are hidden, the straps bind, and
 * raftFormed is raised. If both reference logs sit above the raft's cell, the raft then drops from
 * the spawn height to its final position. Otherwise the animation finishes straight away. On stop
 * the raft tweens to its state pose and every strap animator receives its Finish trigger.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class FormRaft : PieceAnimationWithHelper
    {
        private Log firstReferenceLog;
        private Log secondReferenceLog;
        private Raft raft;
        private Vector3i spawnPosition;
        private bool falling;
        private List<RaftTweener.RaftWithPositions> raftsWithPositions;

        public FormRaft(
            Log firstReferenceLog, 
            Log secondReferenceLog, 
            Raft raft, 
            Vector3i spawnPosition
        ) : base(raft, true, true)
        {
            this.firstReferenceLog = firstReferenceLog;
            this.secondReferenceLog = secondReferenceLog;
            this.raft = raft;
            this.spawnPosition = spawnPosition;
            raft.firstTrunk.Clear();
            raft.secondTrunk.Clear();
            raft.raftStraps.SetActive(false);
            // The start position uses only the height of the spawn position. Its x and z are
            // overwritten with the final ones, so any drop is straight down.
            Vector3 finalPosition = raft.GetRaftTransformPosition(raft.pieceState);
            Vector3 initialPosition = raft.GetRaftTransformPosition(new Piece.PieceState
            {
                position = spawnPosition, direction = raft.direction
            });
            initialPosition.x = finalPosition.x;
            initialPosition.z = finalPosition.z;
            // The raft falls only when the lower of the two reference logs is higher than the
            // raft. For example, logs at y 2 and 1 with the raft at y 1 give min 1, which is not
            // greater than 1, so there is no fall.
            this.falling = 
                Mathf.Min(firstReferenceLog.position.y, secondReferenceLog.position.y) >
                    raft.position.y;
            this.raftsWithPositions = new List<RaftTweener.RaftWithPositions>(1);
            this.raftsWithPositions.Add(
                new RaftTweener.RaftWithPositions(
                    raft, 
                    initialPosition,
                    finalPosition,
                    true
                ) 
            );
        }

        protected override void OnPlay()
        {
            base.OnPlay();
            sounds.formRaft.Play();
            Log firstSourceLog = firstReferenceLog;
            // A reference log longer than the raft contributes only a split piece. Index 0 is used
            // when the raft and the log give the same AtWater result, and index 1 otherwise.
            if (this.firstReferenceLog.length > this.raft.length)
            {
                firstSourceLog = this.raft.position.AtWater() ==
                    firstReferenceLog.position.AtWater() ? 
                        this.firstReferenceLog.splitLogPrefabs[0] : 
                        this.firstReferenceLog.splitLogPrefabs[1];
            }
            raft.firstTrunk.localSpawnPosition = firstSourceLog.trunk.localSpawnPosition;
            raft.firstTrunk.localSpawnRotation = firstSourceLog.trunk.localSpawnRotation;
            raft.firstTrunk.localSpawnScale = firstSourceLog.trunk.localSpawnScale;
            raft.firstTrunk.spawnType = firstSourceLog.trunk.spawnType;
            // The rotation is taken from the reference log itself, not from the split piece, so
            // the trunk keeps the orientation the log had in the world.
            raft.firstTrunk.container.rotation = 
                GetRaftLogRotation(this.raft, this.firstReferenceLog); 

            Log secondSourceLog = this.secondReferenceLog;
            if (this.secondReferenceLog.length > this.raft.length)
            {
                secondSourceLog = this.raft.position.AtWater() == 
                    this.secondReferenceLog.position.AtWater() ?  
                        this.secondReferenceLog.splitLogPrefabs[0] :
                        this.secondReferenceLog.splitLogPrefabs[1];
            }
            this.raft.secondTrunk.localSpawnPosition = secondSourceLog.trunk.localSpawnPosition;
            this.raft.secondTrunk.localSpawnRotation = secondSourceLog.trunk.localSpawnRotation;
            this.raft.secondTrunk.spawnType = secondSourceLog.trunk.spawnType;
            this.raft.secondTrunk.localSpawnScale = secondSourceLog.trunk.localSpawnScale;
            this.raft.secondTrunk.container.rotation = 
                GetRaftLogRotation(this.raft, this.secondReferenceLog);

            // Redraw runs after both trunks have their spawn data, so the raft is rebuilt from the
            // copied values.
            this.raft.Redraw();
            this.firstReferenceLog.gameObject.SetActive(false);
            this.secondReferenceLog.gameObject.SetActive(false);
            this.raft.raftStraps.SetActive(true);
            foreach (Animator strapAnimator in this.raft.raftStrapAnimators)
            {
                strapAnimator.Play("Bind");
                strapAnimator.Update(0.0f);
            }
            // This event is raised before the falling check, so it fires whether or not a drop
            // follows.
            Events.raftFormed?.Invoke();
            if (!this.falling)
            {
                // A raft that does not fall ends here, and the helper and drop clip are never set
                // up.
                this.Finish();
                return;
            }
            this.helper.raft1.SetParameters(this.raftsWithPositions);
            // A final height of 0 selects the water clip and the splash event. Any other height
            // selects the platform clip with no impact event.
            if (this.raftsWithPositions[0].finalPosition.y == 0)
            {
                this.helper.animator.Play("Drop Into Water");
                this.onImpact += RaftSplashed;
            }
            else
            {
                this.helper.animator.Play("Drop Onto Platform");
            }
            this.helper.animator.Update(0.0f);
            this.helper.animator.Update(this.startTime);
        }

        protected override void OnStop()
        {
            this.raft.TweenToTransformFromState();
            foreach (Animator strapAnimator in this.raft.raftStrapAnimators)
            {
                strapAnimator.SetTrigger("Finish");
            }
        }

        /// <summary>
        /// The log's forward is turned onto whichever of the raft's forward or backward is nearer,
        /// so the turn is the smaller one and the log's roll is kept. For example, a log forward of
        /// (0,0,-1) and a raft forward of (0,0,1) give a negative dot, the target becomes (0,0,-1),
        /// the difference is identity, and the log's rotation is returned unchanged.
        /// </summary>
        private static Quaternion GetRaftLogRotation(Raft raft, Log referenceLog)
        {
            bool opposite = Vector3.Dot(referenceLog.logTransform.forward, raft.transform.forward) < 0.0f;
            Quaternion difference = Quaternion.FromToRotation(
                referenceLog.logTransform.forward, 
                opposite ? -raft.transform.forward : raft.transform.forward
            );
            return difference * referenceLog.logTransform.rotation;
        }

        private void RaftSplashed()
        {
           Events.raftSplashed?.Invoke(this.raft);
        }
    }
}
