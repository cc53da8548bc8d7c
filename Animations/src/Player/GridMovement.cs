/*
 * Moves a grid-based player character: a requested direction becomes a queued move (walk, climb,
 * fall, turn, chop, push, sit, balance, peek and so on), which is staged, committed to the logical
 * grid state and the simulator's history, and then animated by a coroutine. SetQueuedMove sorts
 * the request into a move type; if no move coroutine is running, PerformQueuedMove at once runs
 * StageMove, CommitMove and a coroutine, otherwise the request waits and most coroutines call
 * PerformQueuedMove when they end, chaining moves. Logical position and direction change at commit
 * time, before any animation, while TransformTween eases the visible transform toward
 * transformPosition and transformRotation and adds the motion of a ridden raft group.
 * GridMovementStateChanged lets history snap back and forth between recorded states, and animation
 * "Trigger" events or FinishCurrentMove fire the staged interaction's animator callback.
 */
using System.Collections;
using System.Collections.Generic;
using PathFinding;
using UnityEngine;

namespace Player
{
    public class GridMovement : MonoBehaviour
    {
        /// <summary>
        /// Kind of move held in the queued and staged slots; None means the slot is empty, and
        /// PerformQueuedMove and CommitMove both do nothing for it.
        /// </summary>
        private enum MoveType
        {
            None, Walk, Climb, Fall, Turn, Chop, Push, Interact, Sit, Stand, Wake, Balance, Peek, StandFromBench
        }
        /// <summary>
        /// History record of one player change, holding position, direction and sitting before and
        /// after; Undo and Redo snap straight to one side through SetState without playing any move
        /// animation.
        /// </summary>
        public class GridMovementStateChanged : IStateChange
        {
            private GridMovement gridMovement;
            private Vector3i originalPosition;
            private Vector3i updatedPosition;
            private Vector3i originalDirection;
            private Vector3i updatedDirection;
            private bool originalSitting;
            private bool updatedSitting;

            public GridMovementStateChanged(GridMovement gridMovement, Vector3i originalPosition, Vector3i updatedPosition, Vector3i originalDirection, Vector3i updatedDirection, bool originalSitting, bool updatedSitting)
            {
                this.gridMovement = gridMovement;
                this.originalPosition = originalPosition;
                this.updatedPosition = updatedPosition;
                this.originalDirection = originalDirection;
                this.updatedDirection = updatedDirection;
                this.originalSitting = originalSitting;
                this.updatedSitting = updatedSitting;
            }

            /// <summary>
            /// Reapplies the after-state; unlike Undo it leaves the progress undo steps alone.
            /// </summary>
            public void Redo()
            {
                SetState(updatedPosition, updatedDirection, updatedSitting);
            }

            /// <summary>
            /// Removes one progress undo step, the one PerformQueuedMove added with AddUndoStep for
            /// this move, before restoring the earlier state.
            /// </summary>
            public void Undo()
            {
                gridMovement.simulator.progress.RemoveUndoStep();
                SetState(originalPosition, originalDirection, originalSitting);
            }
            
            /// <summary>
            /// Cancels the running move first so its coroutine and tween stop writing the
            /// transform, then snaps logical state and transform to the given values.
            /// </summary>
            private void SetState(Vector3i position, Vector3i direction, bool sitting)
            {
                gridMovement.StopCurrentMove();
                // Both transitions are worked out against the current sitting flag before it is
                // overwritten below; for example restoring sitting=false while currently sitting
                // gives stoodUp and fires playerStood.
                bool startedSitting = sitting && !gridMovement.sitting;
                bool stoodUp = !sitting && gridMovement.sitting;
                // The bench flag is read before it is cleared two lines down, so
                // playerStoodFromBench fires exactly once when a restore takes the player off a
                // bench.
                bool standingOnBench = gridMovement.sittingOnBench;
                gridMovement.position = position;
                gridMovement.direction = direction;
                gridMovement.sitting = sitting;
                gridMovement.sittingOnBench = false;
                gridMovement.sleeping = false;
                gridMovement.SetTransformFromState();
                // Detaching with worldPositionStays true keeps the snapped world position while
                // dropping any parent the player was attached to.
                gridMovement.transform.SetParent(null, true);
                // When the snapped cell has nothing under it, the ridden raft group is kept as is
                // instead of being looked up again from the new bounds, which would otherwise find
                // no raft and stop the ride.
                bool probablyInMidRaftUndo = gridMovement.simulator.board.GetPieceBelow<Piece>(gridMovement.position) == null;
                gridMovement.AutoUpdateRiddenRaftGroup(gridMovement.bounds, probablyInMidRaftUndo);
                gridMovement.simulator.gameplayCamera.SetBridgeOffset(Vector3.zero);
                // Play on layer 0 from normalized time 0 shows the resting pose immediately,
                // skipping any transition from the interrupted animation.
                if (sitting)
                    gridMovement.animator.Play(AKEY.SitIdle, 0, 0);
                else
                    gridMovement.animator.Play(AKEY.Idle, 0, 0);
                if (startedSitting)
                {
                    gridMovement.sittingTime = Time.time;
                    Events.playerSat?.Invoke();
                }
                if (stoodUp)
                {
                    gridMovement.standingTime = Time.time;
                    Events.playerStood?.Invoke();
                }
                if (standingOnBench)
                    Events.playerStoodFromBench?.Invoke();
            }

            public Piece GetPiece()
            {
                return null;
            }
        }

        /// <summary>
        /// Returned by SetQueuedMove: Move when the player changes cell or must first stand up,
        /// Interaction for chop and push, None for everything else, including turns, sits, peeks,
        /// balances and interactions in place.
        /// </summary>
        public enum MoveResult
        {
            None, Move, Interaction
        }
        #region Variables
        [SerializeField]
        private Board board;
        [SerializeField]
        private Simulator simulator;
        [SerializeField]
        private SoundLibrary sounds;
        [SerializeField]
        private Animator animator;
        /// <summary>
        /// Set by Sleep; cleared when a Wake move is performed, by teleporting and by history
        /// restores; while true, SetQueuedMove turns any direction into a Wake.
        /// </summary>
        public bool sleeping { get; private set; }
        /// <summary>
        /// When true, Walk multiplies maxWalkSpeed by interactionWalkSpeedMultiplier; with
        /// maxWalkSpeed 2 and the default 1.5 the player walks 3 units per second.
        /// </summary>
        public bool walkingToInteraction;
        public float interactionWalkSpeedMultiplier = 1.5f;
        public float maxWalkSpeed;
        /// <summary>
        /// Committed grid cell of the player's lowest occupied block; it changes in CommitMove
        /// before the move animation starts.
        /// </summary>
        public Vector3i position;
        public Vector3i direction;
        /// <summary>
        /// Staged values are copied from the queued ones by StageMove and consumed by CommitMove;
        /// PerformInteraction may still move stagedPosition one cell forward in between.
        /// </summary>
        public Vector3i stagedPosition;
        public Vector3i stagedDirection;
        /// <summary>
        /// Values from before the latest commit; coroutines use them as animation start points, and
        /// CommitMove compares them with the new values to decide on history records and events.
        /// </summary>
        public Vector3i previousPosition;
        public Vector3i previousDirection;
        public bool sitting;
        public bool stagedSitting;
        public bool previousSitting;
        public bool sittingOnBench { get; private set; }
        /// <summary>
        /// Queued fields describe a move requested while another may still be playing; they are
        /// filled by SetQueuedMove and emptied by StageMove.
        /// </summary>
        private MoveType queuedMove;
        private MoveType stagedMove;
        /// <summary>
        /// Platforms are the pieces under the landing cell and under the starting cell, as returned
        /// by GetPositionAfterMove; the move coroutines use them to choose which log or raft dips.
        /// </summary>
        private Piece queuedPlatform;
        private Piece stagedPlatform;
        private Piece platform;
        private Piece queuedPreviousPlatform;
        private Piece stagedPreviousPlatform;
        private Piece previousPlatform;
        private Vector3i queuedPosition;
        private Vector3i queuedDirection;
        private bool queuedIsTouch;
        private bool stagedIsTouch;
        private bool queuedSitting;
        private Simulator.InteractionPreviewResult queuedInteraction;
        private Simulator.InteractionPreviewResult stagedInteraction;
        private Simulator.InteractionResult stagedInteractionResult;
        /// <summary>
        /// Exposes the committed position and direction as a Piece.PieceState; the setter writes
        /// only those two fields, without moving the transform or recording history.
        /// </summary>
        public Piece.PieceState pieceState
        {
            get => new Piece.PieceState { position = position, direction = direction };
            set
            {
                position = value.position;
                direction = value.direction;
            }
        }
        /// <summary>
        /// The player fills four stacked cells, so bounds runs from position to position + up * 3;
        /// a player at (2, 1, 5) spans (2, 1, 5) to (2, 4, 5).
        /// </summary>
        public int height => 4;
        public Boundsi bounds
        {
            get
            {
                return new Boundsi(position, position + Vector3i.up * (height - 1));
            }
        }
        /// <summary>
        /// Same column for the staged cell; CommitMove uses it to find the raft group under the
        /// destination before position is updated.
        /// </summary>
        public Boundsi stagedBounds => new Boundsi(stagedPosition, stagedPosition + Vector3i.up * (height - 1));
        /// <summary>
        /// One-shot callback run on the next "Trigger" animation event; Kick sets it, and
        /// PerformInteraction, StopCurrentMove and the event handler itself clear it.
        /// </summary>
        private Events.VoidEvent onTrigger;
        /// <summary>
        /// Counts committed moves, including in-place ones such as turns; reset to zero in
        /// OnEnable.
        /// </summary>
        public int moveCount { get; private set; }
        private bool shouldInteract;
        /// <summary>
        /// Reset to false by SetQueuedMove and by each CommitMove, and set true only inside
        /// CommitMove when it pushes a history group that is not a lone in-place turn.
        /// </summary>
        public bool stateChangedConsequentially = false;
        /// <summary>
        /// True while a move coroutine is running; most coroutines clear moveTransition themselves
        /// as they end, while EnterPostbox keeps it set until another action stops it.
        /// </summary>
        public bool moving => moveTransition != null;
        private float sittingTime;
        private float standingTime;
        /// <summary>
        /// Seconds since the last sit started; the sit time is updated by CommitMove and SetState.
        /// </summary>
        public float timeSitting => Time.time - sittingTime;
        public float timeStanding => Time.time - standingTime;
        public bool grabbingTrophy => animator.GetBool(AKEY.Grabbing_Trophy);
        public bool pocketingTrophy => animator.GetBool(AKEY.Pocketing_Trophy);
        public bool ridingRaftGroup => raftGroupRidden != null;

        /// <summary>
        /// Evaluated with the seconds elapsed since the tween started, not a 0–1 fraction; its
        /// value is the interpolation progress, so the curve's time span sets how long the
        /// transform takes to settle.
        /// </summary>
        [SerializeField]
        private AnimationCurve transformTweenCurve;
        private float transformTweenStartTime;
        private Vector3 transformPosition;
        private Vector3 transformStartPosition;
        private Quaternion transformRotation;
        private Quaternion transformStartRotation;

        /// <summary>
        /// Running move coroutine; PerformQueuedMove is only called directly from SetQueuedMove
        /// when this is null, otherwise the coroutine starts the next move when it finishes.
        /// </summary>
        private Coroutine moveTransition;
        private Coroutine transformTweenTransition;
        /// <summary>
        /// Sound played once by FireStagedAnimatorCallback at the moment of impact; Chop, Push and
        /// Kick set it, and Peek clears it.
        /// </summary>
        private Sounds.Sound impactSound;

        /// <summary>
        /// Raft group the player is riding, or null; TransformTween adds its movement to the
        /// player's transform while it is set.
        /// </summary>
        private RaftGroup raftGroupRidden;
        /// <summary>
        /// Flipped on every performed queued move so that consecutive moves alternate the L and R
        /// animator parameters chosen by GetFoot.
        /// </summary>
        private bool alternateFoot;

        [SerializeField]
        private Transform leftHand;
        [SerializeField]
        private Transform rightHand;
        [SerializeField]
        private Stutterer stutterer;

        [SerializeField]
        private GameObject partyHat;
        [SerializeField]
        private ParticleSystem[] confetti;
        /// <summary>
        /// Length in seconds of the party hat's scale-in, split evenly into the curve's 0–1 input.
        /// </summary>
        [SerializeField]
        private float partyHatIntroDuration;
        [SerializeField]
        private AnimationCurve partyHatIntroCurve;

        #endregion
        #region Initialization
        /// <summary>
        /// Clears the queue, move count and ridden raft, and subscribes to the shared events; undo
        /// and redo stop the running move so its coroutine cannot keep animating against the
        /// restored state.
        /// </summary>
        private void OnEnable()
        {
            queuedMove = MoveType.None;
            moveCount = 0;
            raftGroupRidden = null;
            Events.animationEvent += OnAnimationEvent;
            Events.undo += StopCurrentMove;
            Events.redo += StopCurrentMove;
            
            AKEY.Init();
        }
        /// <summary>
        /// Unsubscribes exactly the three handlers added in OnEnable, so enabling and disabling
        /// repeatedly does not stack handlers.
        /// </summary>
        private void OnDisable()
        {
            Events.animationEvent -= OnAnimationEvent;
            Events.undo -= StopCurrentMove;
            Events.redo -= StopCurrentMove;
        }
        #endregion
        #region Movement Functions
        /// <summary>
        /// Advances the stutter effect by the frame's delta time every frame, whether or not a move
        /// is running.
        /// </summary>
        private void Update()
        {
            stutterer.Update(Time.deltaTime);
        }
        /// <summary>
        /// Returns if the player can move to the specified location.
        /// Assumes a one board height difference ABOVE the player,
        /// as raft movement can falsely say it's always unobstructed.
        /// </summary>
        public bool CanMove(Vector3i direction)
        {
            // Every blocked case in GetPositionAfterMove returns the start cell, so a differing
            // result means the player can step; the call also spawns any levels at the target as a
            // side effect.
            Piece platformUnderPlayer;
            Piece platformUnderTarget;
            return GetPositionAfterMove(position, direction, out platformUnderPlayer, out platformUnderTarget) != position;
        }

        /// <summary>
        /// Returns the ending position and sets up some details of the move in the process of calling.
        /// Assumes a one board height difference ABOVE the player,
        /// as raft movement can falsely say it's always unobstructed.
        /// </summary>
        private Vector3i GetPositionAfterMove(Vector3i position, Vector3i direction, out Piece platformUnderPlayer, out Piece platformUnderTarget)
        {
            // Without a physical piece under the player there is nothing to step from, and both
            // outputs end up null.
            platformUnderPlayer = board.GetPhysicalPieceBelow(position);
            if (!platformUnderPlayer)
            {
                platformUnderTarget = null;
                return position;
            }
            
            //This spawns any levels that might be at the target. This is useful as it ensures calls to CanMove work correctly, as it will not see levels before they've been spawned yet.
            simulator.levelLoader.SpawnLevelsContainingFlat(position + direction, 0);
            
            // The probe starts one cell above the target column, so a platform up to one level
            // higher than the player is still found; the landing height comes from that piece's
            // top.
            platformUnderTarget = board.GetPhysicalPieceBelow(position + direction + Vector3i.up);
            if (!platformUnderTarget)
            {
                // On every failure after this point platformUnderTarget is set to the player's own
                // platform, so callers see a non-null target platform whenever the player is
                // supported.
                platformUnderTarget = platformUnderPlayer;
                return position;
            }
            if (!simulator.CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTarget))
            {
                platformUnderTarget = platformUnderPlayer;
                return position;
            }
            // Example: at (3, 1, 4) moving east (1, 0, 0), the probe is (4, 2, 4); a piece below
            // it with top.y 2 gives (4, 2, 4), a climb, and one with top.y 0 gives (4, 0, 4), a
            // fall.
            return new Vector3i(position.x + direction.x, platformUnderTarget.top.y, position.z + direction.z);
        }
        
        /// <summary>
        /// Turns a direction request into one queued move and returns how it was classified; later
        /// checks overwrite earlier ones, so the order of the blocks below is the order of
        /// priority.
        /// </summary>
        public MoveResult SetQueuedMove(Vector3i moveDirection, bool allowInteraction, bool finishPreviousMove = false, bool standUpDuringMove = false, bool preventSitting = false, bool fromTouchControls = false)
        {
            stateChangedConsequentially = false;
            queuedIsTouch = fromTouchControls;
            // A zero direction empties the queue and returns None without starting or finishing
            // anything; a move already playing continues.
            if (moveDirection == Vector3i.zero)
            {
                queuedMove = MoveType.None;
                queuedPosition = position;
                queuedDirection = direction;
                return MoveResult.None;
            }
            shouldInteract = allowInteraction;
            // Landing cell and both platforms are worked out even when an interaction wins below;
            // the platforms are kept for the move coroutines.
            queuedPosition = GetPositionAfterMove(position, moveDirection, out queuedPreviousPlatform, out queuedPlatform);
            queuedDirection = moveDirection;
            // The interaction is previewed from the current cell in the requested direction,
            // whatever the direction the player is facing.
            queuedInteraction = simulator.PreviewInteraction(position, moveDirection);
            queuedSitting = false;
            //Remove danger of chopping being performed again via touch controls
            if (queuedInteraction.type == Simulator.InteractionType.Chop && !allowInteraction)
                queuedInteraction = default;
            MoveResult result = MoveResult.None;
            // Chop and push keep the player on the current cell and report Interaction; the piece
            // itself is changed later, when PerformInteraction runs the preview's callback.
            if (queuedInteraction.type == Simulator.InteractionType.Chop)
            {
                result = MoveResult.Interaction;
                queuedPosition = position;
                queuedMove = MoveType.Chop;
            }
            else if (queuedInteraction.type == Simulator.InteractionType.Push)
            {
                result = MoveResult.Interaction;
                queuedPosition = position;
                queuedMove = MoveType.Push;
            }
            else if (position == queuedPosition || board.GetPhysicalPiecesIntersecting(new Boundsi(queuedPosition, queuedPosition + Vector3i.up * (height - 1))).Count > 0)
            {
                queuedPosition = position;
                queuedMove = MoveType.None;
                // A blocked press in a new direction turns the player, but only when interaction
                // is allowed.
                if (allowInteraction && queuedDirection != direction)
                    queuedMove = MoveType.Turn;
                // Looks only at the single cell directly in front, at the player's own level, to
                // judge whether the player can sit or peek facing it.
                List<Piece> touchingPieces = board.GetPhysicalPiecesIntersectingFlat(new Boundsi(position + moveDirection, position + moveDirection));
                Piece piece = board.GetPhysicalPieceBelow(position);
                Log log = piece as Log;
                // A log counts as balanceable only when it lies perpendicular to the requested
                // direction and sits at water level (y == 0).
                bool onLog = log && log.IsPerpendicularTo(moveDirection) && log.position.y == 0;
                bool onTreeStump = piece && piece.type == PieceType.TreeStump;
                bool touchingPerpendicularLog = touchingPieces.Count == 1 && touchingPieces[0].type == PieceType.Log && (touchingPieces[0] as Log).direction.IsPerpendicularTo(moveDirection);
                // Sitting or peeking needs the front cell to be empty, or to hold exactly one log
                // lying perpendicular to the move.
                bool sittable = touchingPieces.Count == 0 || touchingPerpendicularLog;
                // Peek is only the fallback; the sit/stand and balance checks below can overwrite
                // it. piece can be null here when nothing lies below the player.
                if (sittable && !preventSitting && piece && piece.animations.Count == 0)
                    queuedMove = MoveType.Peek;
                // On a still platform that is neither a log nor a tree stump, a blocked press
                // toggles sitting; when already sitting it becomes Stand and keeps the current
                // facing instead of turning.
                if (!log && !onTreeStump && sittable && !preventSitting && piece && piece.animations.Count == 0)
                {
                    queuedSitting = !sitting;
                    queuedMove = queuedSitting ? MoveType.Sit : MoveType.Stand;
                    if (sitting)
                        queuedDirection = direction;
                }
                // Balance needs the log under the player to have nothing resting on it; it
                // replaces any previewed interaction with one that rolls that log.
                if (onLog && board.GetPhysicalPiecesOnTopOf(piece.bounds).Count == 0)
                {
                    queuedMove = MoveType.Balance;
                    Log rolledLog = log as Log;
                    Vector3i rollDirection = queuedDirection;
                    // The callback captures the log and the direction now, so later changes to the
                    // queued fields cannot alter which log rolls or which way; PerformInteraction
                    // calls it once when the move is performed.
                    queuedInteraction = new Simulator.InteractionPreviewResult(
                        Simulator.InteractionType.Balance, rolledLog,
                        () => {
                            simulator.pieceAnimator.PushUnassignedAnimationList();
                            simulator.pieceAnimator.Play(new Animations.RollLogUnderPlayerInWater(rolledLog, rollDirection));
                            return new Simulator.InteractionResult(simulator.pieceAnimator.AssignAnimationsOnCallback(), Simulator.InteractionExtraBehaviour.None, Simulator.InteractionResultHint.None, null);
                        }
                    );
                }
                // In-place results all report None, even Sit, Balance or Peek, leaving
                // MoveResult.Move for real cell changes.
                result = MoveResult.None;
            }
            else if (queuedPosition.y > position.y)
            {
                queuedMove = MoveType.Climb;
                result = MoveResult.Move;
            }
            else if (queuedPosition.y < position.y)
            {
                queuedMove = MoveType.Fall;
                result = MoveResult.Move;
            }
            else
            {
                queuedMove = MoveType.Walk;
                result = MoveResult.Move;
            }
            // A blocked press with no interaction or cell change may still be an Interact in place
            // when something interactable lies that way; while sitting this only applies if
            // standUpDuringMove is set.
            if ((standUpDuringMove || !sitting) && allowInteraction && result == MoveResult.None && simulator.GetInteractableInDirection(position, moveDirection))
            {
                queuedMove = MoveType.Interact;
                queuedPosition = position;
            }
            // While sitting, a move or interaction without standUpDuringMove only stands the
            // player up on the same cell; for example a walk east while seated becomes Stand
            // facing the old direction, and a second press walks.
            if (result != MoveResult.None && !standUpDuringMove && sitting)
            {
                queuedInteraction = default;
                queuedSitting = false;
                queuedMove = MoveType.Stand;
                queuedPosition = position;
                queuedDirection = direction;
                result = MoveResult.Move;
            }
            // Turning while seated is replaced by standing up, keeping the current facing.
            if (sitting && queuedMove == MoveType.Turn)
            {
                queuedDirection = direction;
                queuedMove = MoveType.Stand;
            }
            // Sleeping overrides every case above: any press wakes the player in place, facing
            // south, and drops any interaction or sit.
            if (sleeping)
            {
                queuedMove = MoveType.Wake;
                queuedPosition = position;
                queuedDirection = Vector3i.south;
                queuedInteraction = default;
                queuedSitting = false;
            }
            // Checked after the sleep override, so a player seated on a bench always gets
            // StandFromBench for any non-zero direction.
            if (sittingOnBench)
            {
                queuedMove = MoveType.StandFromBench;
                queuedPosition = position;
                queuedDirection = direction;
                queuedInteraction = default;
                queuedSitting = false;
            }
            // finishPreviousMove forces the running move to complete before this one, except for
            // None and Turn, which can wait for the coroutine to end.
            if (finishPreviousMove && queuedMove != MoveType.None && queuedMove != MoveType.Turn)
                FinishCurrentMove();
            // When a coroutine is running the move stays queued; a later request before it ends
            // overwrites it, since there is only one queued slot.
            if (moveTransition == null)
                PerformQueuedMove();
            return result;
        }
        
        /// <summary>
        /// Stages the queued move, commits it to logical state, then starts the coroutine that
        /// animates it; coroutines call this again when they end, which is how queued moves chain.
        /// </summary>
        private void PerformQueuedMove()
        {
            if (queuedMove == MoveType.None)
                return;
            //Queue a new undo step before anything else, assuming update the player's state.
            if (queuedMove != MoveType.Interact && queuedMove != MoveType.Wake)
                simulator.progress.AddUndoStep(queuedDirection);
            StageMove();
            // Toggled here for every performed move, so the coroutine started below reads the new
            // foot from GetFoot.
            alternateFoot = !alternateFoot;
            animator.SetBool("Alternate", alternateFoot);
            switch (stagedMove)
            {
                // Committing first makes previousPosition the start and position the landing,
                // which the coroutine animates between.
                case MoveType.Climb:
                    CommitMove();
                    moveTransition = StartCoroutine(Climb(previousPosition.ToVector3(), position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.Fall:
                    CommitMove();
                    moveTransition = StartCoroutine(Fall(previousPosition.ToVector3(), position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.Push:
                {
                    // Staged position, direction and piece are copied before PerformInteraction,
                    // because it clears stagedInteraction and can move stagedPosition forward; the
                    // animation starts from the pushing cell and lerps to the committed cell.
                    Vector3i simPos = stagedPosition;
                    Vector3i simDir = stagedDirection;
                    Piece piece = stagedInteraction.piece;
                    PerformInteraction();
                    CommitMove();
                    // The interaction is performed before the commit so any MoveForwards step and
                    // raft ride it starts are included in the committed state and the island
                    // checks.
                    simulator.gameplayCamera.StopFollowingPlayerIfSameIsland();
                    simulator.setRaftLaunchIsland();
                    moveTransition = StartCoroutine(Push(simPos.ToVector3(), simDir.ToVector3(), piece));
                    break;
                }
                // Same capture of position and direction before PerformInteraction as for Push,
                // though chopping keeps the player in place.
                case MoveType.Chop:
                {
                    Vector3i simPos = stagedPosition;
                    Vector3i simDir = stagedDirection;
                    PerformInteraction();
                    CommitMove();
                    moveTransition = StartCoroutine(Chop(simPos.ToVector3(), simDir.ToVector3()));
                    break;
                }
                // simulator.Interact may start a coroutine on this object; the Turn only plays
                // when nothing has taken moveTransition by then.
                case MoveType.Interact:
                    CommitMove();
                    simulator.Interact();
                    if (moveTransition == null)
                        moveTransition = StartCoroutine(Turn(position.ToVector3(), direction.ToVector3(), direction != previousDirection));
                    break;
                case MoveType.Walk:
                    CommitMove();
                    moveTransition = StartCoroutine(Walk(previousPosition.ToVector3(), position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.Turn:
                    CommitMove();
                    moveTransition = StartCoroutine(Turn(position.ToVector3(), direction.ToVector3(), direction != previousDirection));
                    break;
                case MoveType.Sit:
                    CommitMove();
                    moveTransition = StartCoroutine(Sit(position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.Stand:
                    CommitMove();
                    moveTransition = StartCoroutine(Stand(position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.Wake:
                    CommitMove();
                    // The sleeping flag is cleared at commit time, so a new request during the
                    // wake animation is treated as awake.
                    sleeping = false;
                    moveTransition = StartCoroutine(Wake(position.ToVector3(), direction.ToVector3()));
                    break;
                // The balance callback starts the log roll before the commit, so the roll and the
                // player's animation begin in the same frame.
                case MoveType.Balance:
                    PerformInteraction();
                    CommitMove();
                    moveTransition = StartCoroutine(Balance(position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.Peek:
                    CommitMove();
                    moveTransition = StartCoroutine(Peek(position.ToVector3(), direction.ToVector3()));
                    break;
                case MoveType.StandFromBench:
                    CommitMove();
                    // The bench flag is cleared at commit time, so new requests during the
                    // stand-up animation are not forced into StandFromBench again.
                    sittingOnBench = false;
                    moveTransition = StartCoroutine(StandFromBenchMove(position.ToVector3(), direction.ToVector3()));
                    break;
                default:
                    return;
            }

        }
        /// <summary>
        /// Moves the queued request into the staged slot; only the move type and interaction are
        /// cleared from the queue, the other queued fields keep their values until SetQueuedMove
        /// overwrites them.
        /// </summary>
        private void StageMove()
        {
            stagedMove = queuedMove;
            stagedPosition = queuedPosition;
            stagedDirection = queuedDirection;
            stagedInteraction = queuedInteraction;
            stagedSitting = queuedSitting;
            stagedIsTouch = queuedIsTouch;
            stagedPlatform = queuedPlatform;
            stagedPreviousPlatform = queuedPreviousPlatform;
            queuedMove = MoveType.None;
            queuedInteraction = default;
        }
        /// <summary>
        /// Applies the staged move to the logical state, records it in history, handles island
        /// changes and fires the player events; the staged slot is then empty.
        /// </summary>
        private void CommitMove()
        {
            // Returns when nothing is staged, so FinishCurrentMove calling this after
            // PerformQueuedMove already committed does nothing more.
            if (stagedMove == MoveType.None)
                return;
            // The raft group is looked up under the destination before position changes; if none
            // is found there, riding stops.
            AutoUpdateRiddenRaftGroup(stagedBounds);
            bool isTouch = stagedIsTouch;
            bool startedSitting = stagedSitting && !sitting;
            bool stoodUp = !stagedSitting && sitting;
            previousPosition = position;
            previousDirection = direction;
            previousSitting = sitting;
            position = stagedPosition;
            direction = stagedDirection;
            sitting = stagedSitting;
            platform = stagedPlatform;
            previousPlatform = stagedPreviousPlatform;
            moveCount++;
            stagedMove = MoveType.None; // moved commited
            // Opens a new history group when the player changes cell or earlier changes are still
            // unpushed; moves from touch controls instead stop at the current group.
            if (position != previousPosition || simulator.history.HasUnpushedStateChanges())
            {
                if (!isTouch)
                {
                    simulator.history.IncrementStateChangeGroupID();
                }
                else
                {
                    simulator.history.StopAtCurrentStateChangeGroup();
                }
            }
            // A history record is pushed only if position, direction or sitting actually changed;
            // riding uses the raft island check, otherwise only a change of cell triggers the
            // island check.
            if (position != previousPosition || direction != previousDirection || sitting != previousSitting)
            {
                simulator.history.PushStateChange(new GridMovementStateChanged(this, previousPosition, position, previousDirection, direction, previousSitting, sitting));
                if (ridingRaftGroup)
                    TryToUpdateIslandAfterRaftRide();
                else if (position != previousPosition)
                    TryToUpdateIslandFromPosition();
                Events.playerActed?.Invoke();
            }
            if (startedSitting)
            {
                sittingTime = Time.time;
                Events.playerSat?.Invoke();
            }
            if (stoodUp)
            {
                standingTime = Time.time;
                Events.playerStood?.Invoke();
            }
            stateChangedConsequentially = false;
            // Unpushed history means this commit closes a group: cell changes fire playerMoved and
            // the simulator's state change event, then the group is pushed with the new direction.
            if (simulator.history.HasUnpushedStateChanges())
            {
                if (position != previousPosition)
                {
                    Events.playerMoved?.Invoke();
                    simulator.onStateChange.Invoke();
                }
                // Only an in-place turn that is the only change in its group is left
                // non-consequential; turning from north to east on the same cell with a group
                // count of 1 keeps the flag false.
                if (previousPosition != position || previousDirection == direction || simulator.history.GetCurrentStateChangeGroupCount() != 1)
                {
                    stateChangedConsequentially = true;
                }
                simulator.history.PushStateChangeGroup(direction);
            }
            // When the difference between the new and old water-level cells is cardinal, the
            // camera's bridge offset is re-evaluated for the new cell.
            if ((position.AtWater() - previousPosition.AtWater()).IsCardinal())
                simulator.gameplayCamera.AutoSetBridgeOffset(position, stagedIsTouch);
            // A change of cell stops the piece animations at the new position.
            if (position != previousPosition)
                Globals.simulator.pieceAnimator.StopAt(position);
        }
        /// <summary>
        /// After a raft ride, adjacent islands found at the player's cell are announced, and the
        /// first one becomes the player's island; nothing happens if none are found.
        /// </summary>
        private void TryToUpdateIslandAfterRaftRide()
        {
            List<Island> newAdjacentIslands = PathFinding.PathFinding.ConnectedIslands(position);
            if (newAdjacentIslands.Count == 0)
                return;
            foreach (Island other in newAdjacentIslands)
                if (simulator.island != other)
                    Events.raftArrivedAtIsland?.Invoke(other);
            // Only the first connected island is tried; the others only receive the
            // raftArrivedAtIsland event.
            Island targetIsland = newAdjacentIslands[0];
            if (simulator.UpdateIslandTo(targetIsland))
            {
                Events.playerTravelledToIsland?.Invoke(simulator.island);
                foreach (Raft raft in raftGroupRidden.rafts)
                {
                    Raft.AdoptiveState originalAdoptState = raft.adoptiveState;
                    // Each raft's reset state is expressed in the new island's local space; the
                    // history record is pushed before adoptiveState changes so undo can restore
                    // the old adoption.
                    Raft.AdoptiveState updatedAdoptState = new Raft.AdoptiveState { islandId = targetIsland.id, resetPieceState = targetIsland.InverseTransformPieceState(raft.pieceState) };
                    simulator.history.PushStateChange(new Raft.RaftAdopted(raft, originalAdoptState, updatedAdoptState));
                    raft.adoptiveState = updatedAdoptState;
                    simulator.MarkAsChanged(raft.island);
                }
                simulator.MarkAsChanged(targetIsland);
            }
        }
        /// <summary>
        /// After walking to a new cell, the player's island is updated to the land under it; a
        /// water-level raft the player just stepped off is adopted by that island.
        /// </summary>
        private void TryToUpdateIslandFromPosition()
        {
            if (simulator.UpdateIslandTo(GetIslandUnderPosition(position, true)))
            {
                Events.playerSteppedOntoIsland?.Invoke(simulator.island);
                Events.playerTravelledToIsland?.Invoke(simulator.island);
                // Reads the piece under the previous cell, which is the platform the player walked
                // off, to see whether it was a raft at water level.
                Piece piece = board.GetPhysicalPieceBelow(previousPosition);
                if (piece.type == PieceType.Raft && piece.position.y == 0)
                {
                    Raft raft = piece as Raft;
                    Raft.AdoptiveState originalAdoptState = raft.adoptiveState;
                    Raft.AdoptiveState updatedAdoptState = new Raft.AdoptiveState { islandId = simulator.island.id, resetPieceState = simulator.island.InverseTransformPieceState(raft.pieceState) };
                    simulator.history.PushStateChange(new Raft.RaftAdopted(raft, originalAdoptState, updatedAdoptState));
                    raft.adoptiveState = updatedAdoptState;
                    simulator.MarkAsChanged(raft.island);
                }
            }
        }
        /// <summary>
        /// Returns the island of the piece below the given cell, or null if there is none.
        /// </summary>
        private Island GetIslandUnderPosition(Vector3i position, bool onlyPiecesSupportedByLand)
        {
            Piece pieceBelow = board.GetPhysicalPieceBelow(position);
            if (!pieceBelow)
                return null;
            // With onlyPiecesSupportedByLand, a non-land piece contributes the island of the first
            // Land below its bounds, or null if no land lies under it.
            if (onlyPiecesSupportedByLand && pieceBelow.type != PieceType.Land)
            {
                foreach (Land land in board.GetPiecesBelow<Land>(pieceBelow.bounds))
                    return land.island;
                return null;
            }
            return pieceBelow.island;
        }
        /// <summary>
        /// Direct movement
        /// For undo/redo or reset
        /// </summary>
        public void TeleportTo(Vector3i updatedPosition)
        {
            // Keeps the current facing.
            TeleportTo(updatedPosition, direction);
        }
        /// <summary>
        /// Direct movement
        /// For undo/redo or reset
        /// </summary>
        public void TeleportTo(Vector3i updatedPosition, Vector3i updatedDirection)
        {
            bool wasSitting = false;
            FinishCurrentMove();
            StopRidingRaftGroup();
            animator.Play("Idle", 0, 0);
            animator.SetBool("Sitting", false);
            // Nothing is recorded when the cell and facing are unchanged and the player is already
            // standing; the reset of move, raft and animator above still happens.
            if (updatedPosition == position && updatedDirection == direction && sitting == wasSitting)
                return;
            // Here startedSitting is true when the player was sitting before the teleport, which
            // leads to the standing time reset and playerStood below.
            bool startedSitting = sitting && !wasSitting;
            bool wasOnBench = sittingOnBench;
            simulator.history.PushStateChange(new GridMovementStateChanged(this, position, updatedPosition, direction, updatedDirection, sitting, wasSitting));
            previousSitting = sitting;
            previousPosition = position;
            previousDirection = direction;
            position = updatedPosition;
            direction = updatedDirection;
            sitting = wasSitting;
            sittingOnBench = false;
            sleeping = false;
            SetTransformFromState();
            // The camera's bridge offset is taken from the island's offset for the bridge bounds
            // at the new cell.
            simulator.gameplayCamera.SetBridgeOffset(simulator.island.GetBridgeOffset(PathFinding.PathFinding.BridgeBounds(position)));
            if (simulator.UpdateIslandTo(GetIslandUnderPosition(position, true)))
                Events.playerTeleportedToIsland?.Invoke(simulator.island);
            if (startedSitting)
            {
                standingTime = Time.time;
                Events.playerStood?.Invoke();
            }
            if (wasOnBench)
                Events.playerStoodFromBench?.Invoke();
        }
        #endregion
        #region Animation
        /// <summary>
        /// Completes the running move at once: runs a pending interaction, commits staged state,
        /// fires the animator callback normally left for the "Trigger" event, then stops the
        /// animation; the order makes an interrupted move leave the same logical result as a
        /// finished one.
        /// </summary>
        public void FinishCurrentMove()
        {
            PerformInteraction();
            CommitMove();
            FireStagedAnimatorCallback();
            StopCurrentMove();
        }
        /// <summary>
        /// Stops the move coroutine and the tween, leaving the transform where it currently is, and
        /// resets every animator bool and trigger the moves use.
        /// </summary>
        public void StopCurrentMove()
        {
            if (moveTransition != null)
            {
                StopCoroutine(moveTransition);
                moveTransition = null;
            }
            if (transformTweenTransition != null)
            {
                StopCoroutine(transformTweenTransition);
                transformTweenTransition = null;
            }
            animator.SetBool(AKEY.Moving, false);
            animator.SetBool(AKEY.Sitting, false);
            animator.SetBool(AKEY.Performing_L, false);
            animator.SetBool(AKEY.Performing_R, false);
            animator.SetBool(AKEY.Climbing_L, false);
            animator.SetBool(AKEY.Climbing_R, false);
            animator.SetBool(AKEY.Falling_L, false);
            animator.SetBool(AKEY.Falling_R, false);
            animator.SetBool(AKEY.Exiting_Postbox, false);
            animator.SetBool(AKEY.Grabbing_Trophy, false);
            animator.SetBool(AKEY.Pocketing_Trophy, false);
            animator.SetBool(AKEY.Raising_Trophy, false);
            animator.SetBool(AKEY.Balancing, false);
            animator.SetBool(AKEY.Peeking_L, false);
            animator.SetBool(AKEY.Peeking_R, false);
            animator.SetBool(AKEY.Sleeping, false);
            animator.SetBool(AKEY.Grabbing_Bag, false);
            animator.SetBool(AKEY.Taking_Popcorn, false);
            animator.SetBool(AKEY.Turning_To_Sit_On_Bench, false);
            animator.SetBool(AKEY.Sitting_On_Bench, false);
            animator.ResetTrigger(AKEY.Climb);
            animator.ResetTrigger(AKEY.Fall);
            animator.ResetTrigger(AKEY.Chop);
            animator.ResetTrigger(AKEY.Push_High);
            animator.ResetTrigger(AKEY.Push_Low);
            animator.ResetTrigger(AKEY.Sit);
            animator.ResetTrigger(AKEY.Stand);
            animator.ResetTrigger(AKEY.Wave);
            animator.ResetTrigger(AKEY.Grab_Trophy);
            animator.ResetTrigger(AKEY.Pocket_Trophy);
            animator.ResetTrigger(AKEY.Enter_Postbox);
            animator.ResetTrigger(AKEY.Kick);
            animator.ResetTrigger(AKEY.Inspect);
            animator.ResetTrigger(AKEY.Balance);
            animator.ResetTrigger(AKEY.Hug);
            animator.ResetTrigger(AKEY.Pour_Coffee);
            animator.ResetTrigger(AKEY.Grab_Popcorn);
            animator.ResetTrigger(AKEY.Peek);
            animator.ResetTrigger(AKEY.Wake);
            animator.ResetTrigger(AKEY.Sit_On_Bench);
            animator.ResetTrigger(AKEY.Stand_From_Bench);
            sounds.playerBalancing.StopAtEndOfNextFrame();
            sounds.playerSittingOnBench.StopAtEndOfNextFrame();
            // The staged interaction and its result are dropped without their callbacks firing;
            // FinishCurrentMove fires them before reaching this point.
            stagedInteraction = default;
            stagedInteractionResult = default;
            onTrigger = null;
            stutterer.Stop();
        }
        /// <summary>
        /// Re-enables the first renderer found under the animator's object.
        /// </summary>
        public void EnsureNotHidden()
        {
            animator.GetComponentInChildren<Renderer>().enabled = true;
        }
        /// <summary>
        /// Snaps the visible transform to the logical cell and facing, with unit scale.
        /// </summary>
        public void SetTransformFromState()
        {
            transform.position = position.ToVector3();
            transform.rotation = Quaternion.LookRotation(direction.ToVector3(), Vector3.up);
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Interacts only with a piece found in the direction the player already faces.
        /// </summary>
        public void Interact()
        {
            Piece piece = simulator.GetInteractableInDirection(position, direction);
            if (piece)
                simulator.Interact(piece);
        }
        /// <summary>
        /// EnterPostbox never clears moveTransition, so queued moves wait until something stops it,
        /// such as LeavePostbox, whose FinishCurrentMove stops the coroutine.
        /// </summary>
        public void GetInPostbox(Vector3i position, Vector3i direction)
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(EnterPostbox(position.ToVector3(), direction.ToVector3()));
        }
        public void LeavePostbox(Vector3i start, Vector3i end, Vector3i direction)
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(ExitPostbox(start.ToVector3(), end.ToVector3(), direction.ToVector3()));
        }
        /// <summary>
        /// Each of these actions first finishes the current move, so the new coroutine starts from
        /// committed state and replaces moveTransition.
        /// </summary>
        public void CollectTrophy(TrophyCollectible collectible)
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(GrabTrophyMove(position.ToVector3(), direction.ToVector3(), collectible));
        }
        public void PocketTrophy(TrophyCollectible collectible)
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(PocketTrophyMove(position.ToVector3(), direction.ToVector3(), collectible));
        }
        public void Kick(Obstacle obstacle)
        {
            FinishCurrentMove();
            // Set after FinishCurrentMove, which clears onTrigger; the obstacle wobbles at the
            // kick's "Trigger" event, using the direction current at that moment.
            onTrigger = () => obstacle.Wobble(direction);
            moveTransition = StartCoroutine(KickMove(position.ToVector3(), direction.ToVector3()));
        }

        public void Inspect()
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(InspectMove(position.ToVector3(), direction.ToVector3()));
        }

        public void Hug()
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(HugMove(position.ToVector3(), direction.ToVector3()));
        }

        public void PourCoffee(GameObject cup)
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(PourCoffeeMove(position.ToVector3(), direction.ToVector3(), cup));
        }

        public void GrabPopcorn(GameObject bag)
        {
            FinishCurrentMove();
            moveTransition = StartCoroutine(GrabPopcornMove(position.ToVector3(), direction.ToVector3(), bag));
        }

        /// <summary>
        /// The bench flag is set before the animation, so SetQueuedMove turns any request into
        /// StandFromBench even while the sitting animation is still playing.
        /// </summary>
        public void SitOnBench()
        {
            FinishCurrentMove();
            sittingOnBench = true;
            moveTransition = StartCoroutine(SitOnBenchMove(position.ToVector3(), direction.ToVector3()));
        }
        /// <summary>
        /// Builds and commits a staged Fall directly, bypassing the queue, so history, island and
        /// raft checks run as for a normal move; the landing animation starts from the current
        /// world transform rather than from a grid cell.
        /// </summary>
        public void JumpOff(Vector3i destination, Vector3i faceDirection)
        {
            FinishCurrentMove();
            stagedMove = MoveType.Fall;
            stagedPosition = destination;
            stagedDirection = faceDirection;
            stagedInteraction = default;
            stagedSitting = false;
            // The step result is discarded; the call fills the staged platforms from the
            // destination and the current facing for the commit and the landing dip, and also
            // spawns levels at that target.
            GetPositionAfterMove(destination, direction, out stagedPreviousPlatform, out stagedPlatform);
            CommitMove();
            Vector3 from = transform.position;
            sounds.playerJumpOffBoat.Play();
            moveTransition = StartCoroutine(Fall(from, destination.ToVector3(), faceDirection.ToVector3()));
            return;
        }
        /// <summary>
        /// Same direct staging as JumpOff but as a Climb, animated from the current world transform
        /// to the destination.
        /// </summary>
        public void JumpUp(Vector3i destination, Vector3i faceDirection)
        {
            FinishCurrentMove();
            stagedMove = MoveType.Climb;
            stagedPosition = destination;
            stagedDirection = faceDirection;
            stagedInteraction = default;
            stagedSitting = false;
            GetPositionAfterMove(destination, direction, out stagedPreviousPlatform, out stagedPlatform);
            CommitMove();
            Vector3 from = transform.position;
            sounds.playerJumpBackOntoBoat.Play();
            moveTransition = StartCoroutine(Climb(from, destination.ToVector3(), faceDirection.ToVector3()));
            return;
        }
        /// <summary>
        /// Refuses to sleep with nothing below or on a log or tree stump; otherwise plays the
        /// sleeping state on all layers and faces the camera side (Vector3.back) without recording
        /// history.
        /// </summary>
        public void Sleep()
        {
            Piece pieceBelow = board.GetPhysicalPieceBelow(position);
            if (pieceBelow == null || pieceBelow.type == PieceType.Log || pieceBelow.type == PieceType.TreeStump)
                return;
            sleeping = true;
            animator.Play(AKEY.Sleeping, -1, 0);
            transform.rotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
        }
        /// <summary>
        /// Plays the "Hidden" state from its start on all layers.
        /// </summary>
        public void Hide()
        {
            animator.Play("Hidden", -1, 0);
        }
        public void Stutter()
        {
            stutterer.Restart();
        }
        /// <summary>
        /// Turns off party hat.
        /// </summary>
        public void DisablePartyMode()
        {
            partyHat.SetActive(false);
            animator.SetBool(AKEY.Dance_Mode, false);
        }

        /// <summary>
        /// Turns on the hat and dancing; with explode, every confetti system plays and the hat
        /// scales in from the curve.
        /// </summary>
        public void EnablePartyMode(bool explode)
        { 
            partyHat.SetActive(true);
            animator.SetBool(AKEY.Dance_Mode, true);
            if (explode)
            {
                foreach (ParticleSystem piece in confetti)
                    piece.Play();
                StartCoroutine(ScaleInPartyHat());
            }
        }

        /// <summary>
        /// Yields before the first step, so the first scale is applied a frame later; a duration of
        /// 0 skips the loop and sets full scale directly.
        /// </summary>
        private IEnumerator ScaleInPartyHat()
        {
            float elapsed = 0f;
            float duration = partyHatIntroDuration;
            while (elapsed < duration)
            {
                yield return null;
                elapsed += Time.deltaTime;
                partyHat.transform.localScale = Vector3.one * partyHatIntroCurve.Evaluate(elapsed/duration);
            }
            partyHat.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// Runs the staged interaction's callback once, keeps its result for the animator callback
        /// and the Push coroutine, then applies any extra behaviour it asks for.
        /// </summary>
        private void PerformInteraction()
        {
            shouldInteract = false;
            // Without a staged interaction only shouldInteract is reset; onTrigger and any earlier
            // result are left as they are.
            if (stagedInteraction.type == Simulator.InteractionType.None)
                return;
            stagedInteractionResult = stagedInteraction.callback();
            onTrigger = null;
            stagedInteraction = default;
            // MoveForwards moves the player one more step only when the column at the target
            // position is clear.
            if (stagedInteractionResult.extraBehaviour == Simulator.InteractionExtraBehaviour.MoveForwards)
            {
                Piece piece, platformUnderTarget;
                // Probes from the staged cell, so the extra step lands one cell past it; from (3,
                // 0, 4) facing east the candidate is (4, y, 4) at that platform's height, taken
                // only if its four-cell column is empty.
                var posAfterMove = GetPositionAfterMove(stagedPosition, stagedDirection, out piece, out platformUnderTarget);
                if (board.GetPhysicalPiecesIntersecting(new Boundsi(posAfterMove, posAfterMove + Vector3i.up * (height - 1))).Count == 0)
                    stagedPosition = posAfterMove;
            }
            // The state change to RidingRaft only happens from Gameplay; the ride itself starts
            // regardless.
            if (stagedInteractionResult.extraBehaviour == Simulator.InteractionExtraBehaviour.RideRaftGroup)
            {
                // These events will be handled by a controller possibly switching state
                if (GameState.Is(GameState.Gameplay))
                {
                    GameState.Set(GameState.RidingRaft);
                    Events.raftPushoff?.Invoke();
                }

                StartRidingRaftGroup(stagedInteractionResult.raftGroup);
                Globals.simulator.gameplayCamera.StartFollowingPlayer();
            }
            // A ride with no end enters RidingRaftForever from Gameplay or RidingRaft, and only
            // announces raftPushoff when coming from Gameplay.
            if (stagedInteractionResult.extraBehaviour == Simulator.InteractionExtraBehaviour.RideRaftGroupForever)
            {
                // These events will be handled by a controller possibly switching state
                if (GameState.Is(GameState.Gameplay) || GameState.Is(GameState.RidingRaft))
                {
                    GameState.Set(GameState.RidingRaftForever);
                }
                if (GameState.Is(GameState.Gameplay))
                {
                    Events.raftPushoff?.Invoke();
                }

                // Removes the undo step PerformQueuedMove added for this move.
                simulator.progress.RemoveUndoStep();
                StartRidingRaftGroup(stagedInteractionResult.raftGroup);
                Events.playerDriftedOffOnRaft?.Invoke();
            }
        }
        /// <summary>
        /// Starting a ride while already riding only swaps the group and restarts the fog's raft
        /// handling, without firing playerStartedRidingRaft again.
        /// </summary>
        private void StartRidingRaftGroup(RaftGroup raftGroup)
        {
            if (ridingRaftGroup)
            {
                // Change undos while riding a raft to not reset the audio
                simulator.fog.stopRaft();
                simulator.fog.startRaft();
                raftGroupRidden = raftGroup;
            }
            else
            {
                //fog will be called elsewhere
                raftGroupRidden = raftGroup;
                Events.playerStartedRidingRaft?.Invoke();
            }
        }
        
        /// <summary>
        /// Ends the ride and fires playerStoppedRidingRaft; without bounds the camera always stops
        /// following, with bounds only when the reset context changed since the raft launched.
        /// </summary>
        private void StopRidingRaftGroup(Boundsi? forBounds = null)
        {
            if (!ridingRaftGroup)
                return;
            raftGroupRidden = null;
            Events.playerStoppedRidingRaft?.Invoke();
            if (!forBounds.HasValue)
            {
                Globals.simulator.gameplayCamera.StopFollowingPlayer();
                return;
            }
            if (Globals.simulator.HasResetContextChangedSinceRaftLaunch())
                Globals.simulator.gameplayCamera.StopFollowingPlayer();
        }
        
        /// <summary>
        /// While riding, switches to the raft group under the given bounds, or stops riding when
        /// none is there; the check is skipped when a mid-undo is suspected.
        /// </summary>
        private void AutoUpdateRiddenRaftGroup(Boundsi forBounds, bool isProbablyMidRaftUndo = false)
        {
            if (!ridingRaftGroup)
                return;
            if (isProbablyMidRaftUndo)
                return;
            RaftGroup raftGroup = board.GetRaftGroupUnder(forBounds);
            if (raftGroup == null)
            {
                StopRidingRaftGroup(forBounds);
                return;
            }
            raftGroupRidden = raftGroup;
        }
        /// <summary>
        /// Only the "Trigger" animation event is handled: it fires the interaction's animator
        /// callback first, then the one-shot onTrigger.
        /// </summary>
        private void OnAnimationEvent(string eventName)
        {
            if (eventName == "Trigger")
            {
                FireStagedAnimatorCallback();
                onTrigger?.Invoke();
                onTrigger = null;
            }
        }
        /// <summary>
        /// Plays and clears the impact sound, runs the interaction's animator callback, and
        /// announces the result by its hint; the result is cleared so a second trigger or
        /// FinishCurrentMove cannot repeat it.
        /// </summary>
        private void FireStagedAnimatorCallback()
        {
            // Without a callback nothing is played or cleared, so a set impactSound is kept until
            // a result with a callback fires it.
            if (stagedInteractionResult.animatorCallback == null)
                return;
            impactSound?.Play();
            impactSound = null;
            stagedInteractionResult.animatorCallback();
            switch (stagedInteractionResult.hint)
            {
                case Simulator.InteractionResultHint.Chopped:
                    Events.playerChopped?.Invoke();
                    break;
                case Simulator.InteractionResultHint.Pushed:
                case Simulator.InteractionResultHint.Lifted:
                    Events.playerPushed?.Invoke();
                    break;
                case Simulator.InteractionResultHint.Rolled:
                    Events.playerRolled?.Invoke();
                    break;
            }
            stagedInteractionResult = default;
        }
        /// <summary>
        /// True gives "R", false "L"; this suffix selects the per-foot animator parameters such as
        /// "Climbing R".
        /// </summary>
        private string GetFoot()
        {
            return alternateFoot ? "R" : "L";
        }

        /// <summary>
        /// Only sets the animator trigger; it does not stop or replace the running move.
        /// </summary>
        public void Wave()
        {
            animator.SetTrigger("Wave");
        }
        #endregion
        #region Movement Coroutines
        /// <summary>
        /// Walking is driven by distance, not by the animator: each frame adds deltaTime * speed,
        /// so a 1-unit walk at speed 3 and 60 frames per second takes 20 frames.
        /// </summary>
        private IEnumerator Walk(Vector3 start, Vector3 end, Vector3 forward)
        {
            ResetTransformTween();
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            float totalDistance = Vector3.Distance(start, end);
            float distanceTravelled = 0;
            float elapsed = 0;
            float modifiedWalkSpeed = maxWalkSpeed;
            if (walkingToInteraction)
                modifiedWalkSpeed *= interactionWalkSpeedMultiplier;
            animator.SetFloat("Walk Speed", modifiedWalkSpeed);
            animator.SetBool("Moving", true);
            sounds.playerMove.Play();
            PieceAnimation animationOnStart = null;
            PieceAnimation animationOnMiddle = null;
            // On the same platform, a log or raft at water level dips in place at the start; when
            // changing platforms, the old one dips away from the move at the start and the new one
            // dips toward it at the halfway mark.
            if (previousPlatform == platform)
            {
                if (platform != null && platform.type == PieceType.Log && platform.position.y == 0 && !platform.dipping)
                    animationOnStart = new Animations.DipLogUnderNonDirectional(previousPlatform as Log);
                if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0 && !platform.dipping)
                    animationOnStart = new Animations.DipRaftUnderNonDirectional(previousPlatform as Raft);
            }
            else
            {
                if (previousPlatform != null && previousPlatform.type == PieceType.Log && previousPlatform.position.y == 0 && !previousPlatform.dipping)
                    animationOnStart = new Animations.DipLogUnderDirectional(previousPlatform as Log, -direction);
                if (previousPlatform != null && previousPlatform.type == PieceType.Raft && previousPlatform.position.y == 0 && !previousPlatform.dipping)
                    animationOnStart = new Animations.DipRaftUnderDirectional(previousPlatform as Raft, -direction);

                if (platform != null && platform.type == PieceType.Log && platform.position.y == 0)
                    animationOnMiddle = new Animations.DipLogUnderDirectional(platform as Log, direction);
                if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0)
                    animationOnMiddle = new Animations.DipRaftUnderDirectional(platform as Raft, direction);
            }
                
            if (animationOnStart != null)
                simulator.pieceAnimator.Play(animationOnStart);
            bool travelledMostOfTheWay = false;
            bool moving = true;
            while (distanceTravelled < totalDistance)
            {
                elapsed += Time.deltaTime;
                distanceTravelled += Time.deltaTime * modifiedWalkSpeed;
                // Vector3.Lerp clamps the fraction, so the last frame's overshoot past 1 still
                // places the transform exactly at the end.
                var inverseLerp = distanceTravelled / totalDistance;
                transformPosition = Vector3.Lerp(start, end, inverseLerp);
                if (!travelledMostOfTheWay && inverseLerp >= 0.5f)
                {
                    travelledMostOfTheWay = true;
                    if (animationOnMiddle != null)
                    {
                        simulator.pieceAnimator.Play(animationOnMiddle);
                        animationOnMiddle = null;
                    }
                }
                // Past halfway with nothing queued, Moving is cleared early so the animator can
                // start stopping; with a move queued the walk cycle continues into the next move.
                if (travelledMostOfTheWay && moving && queuedMove == MoveType.None)
                {
                    animator.SetBool("Moving", false);
                    moving = false;
                }
                yield return null;
            }
            // The transform target is snapped to the end only when no move follows; otherwise the
            // next move's tween starts from wherever the transform is.
            if (queuedMove == MoveType.None)
            {
                transformPosition = end;
                animator.SetBool("Moving", false);
            }
            // Cleared before PerformQueuedMove, which stores the next coroutine in moveTransition;
            // clearing it afterwards would lose that reference.
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// Climbs follow the animator: after the per-foot "Climbing" bool turns on, horizontal and
        /// vertical progress are read separately from two animator floats each frame.
        /// </summary>
        private IEnumerator Climb(Vector3 start, Vector3 end, Vector3 forward)
        {
            string foot = GetFoot();
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = start;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetFloat("Climb " + foot + " % (XZ)", 0);
            animator.SetFloat("Climb " + foot + " % (Y)", 0);
            animator.SetTrigger("Climb");
            sounds.playerMove.Play();
            PieceAnimation animationOnJump = null;
            // The platform being left dips: a one-cell log or raft dips in place, a longer one
            // tilts along its own direction, with the sign chosen by whether its position's
            // water-level cell matches the cell the player leaves.
            if (previousPlatform != null && previousPlatform.type == PieceType.Log && previousPlatform.position.y == 0 && !previousPlatform.dipping)
            {
                Log log = previousPlatform as Log;
                if (log.length == 1)
                    animationOnJump = new Animations.DipLogUnderNonDirectional(log);
                else
                    animationOnJump = new Animations.DipLogUnderDirectional(log, log.position.AtWater() == previousPosition.AtWater() ? log.direction : -log.direction);
            }
            if (previousPlatform != null && previousPlatform.type == PieceType.Raft && previousPlatform.position.y == 0 && !previousPlatform.dipping)
            {
                Raft raft = previousPlatform as Raft;
                if (raft.length == 1)
                    animationOnJump = new Animations.DipRaftUnderNonDirectional(raft);
                else
                    animationOnJump = new Animations.DipRaftUnderDirectional(raft, raft.position.AtWater() == previousPosition.AtWater() ? raft.direction : -raft.direction);

            }
            while (!animator.GetBool("Climbing " + foot))
                yield return null;
            if (animationOnJump != null)
                simulator.pieceAnimator.Play(animationOnJump);
            float climbXZ = 0;
            float climbY = 0;
            // Stops once either fraction reaches 1, or when the animator clears the climbing bool;
            // LerpUnclamped lets the animation overshoot the end cell before the final snap.
            while (climbXZ < 1 && climbY < 1)
            {
                climbXZ = animator.GetFloat("Climb " + foot + " % (XZ)");
                climbY = animator.GetFloat("Climb " + foot + " % (Y)");
                transformPosition = new Vector3(Mathf.LerpUnclamped(start.x, end.x, climbXZ), Mathf.LerpUnclamped(start.y, end.y, climbY), Mathf.LerpUnclamped(start.z, end.z, climbXZ));
                if (!animator.GetBool("Climbing " + foot))
                    break;
                yield return null;
            }
            if (queuedMove == MoveType.None)
                transformPosition = end;
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// Same animator-driven shape as Climb, but the dip belongs to the landing platform and
        /// plays when the vertical fraction reaches 1.
        /// </summary>
        private IEnumerator Fall(Vector3 start, Vector3 end, Vector3 forward)
        {
            string foot = GetFoot();
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = start;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetFloat("Fall " + foot + " % (XZ)", 0);
            animator.SetFloat("Fall " + foot + " % (Y)", 0);
            animator.SetTrigger("Fall");
            sounds.playerMove.Play();
            PieceAnimation animationOnLand = null;
            if (platform != null && platform.type == PieceType.Log && platform.position.y == 0)
            {
                Log log = platform as Log;
                if (log.length == 1)
                    animationOnLand = new Animations.DipLogUnderNonDirectional(log);
                else
                    animationOnLand = new Animations.DipLogUnderDirectional(log, log.position.AtWater() == position.AtWater() ? log.direction : -log.direction);
            }
            if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0)
            {
                Raft raft = platform as Raft;
                if (raft.length == 1)
                    animationOnLand = new Animations.DipRaftUnderNonDirectional(raft);
                else
                    animationOnLand = new Animations.DipRaftUnderDirectional(raft, raft.position.AtWater() == position.AtWater() ? raft.direction : -raft.direction);
            }
            while (!animator.GetBool("Falling " + foot))
                yield return null;
            float fallXZ = 0;
            float fallY = 0;
            while (fallXZ < 1 && fallY < 1)
            {
                fallXZ = animator.GetFloat("Fall " + foot + " % (XZ)");
                fallY = animator.GetFloat("Fall " + foot + " % (Y)");
                transformPosition = new Vector3(Mathf.LerpUnclamped(start.x, end.x, fallXZ), Mathf.LerpUnclamped(start.y, end.y, fallY), Mathf.LerpUnclamped(start.z, end.z, fallXZ));
                if (fallY >= 1 && animationOnLand != null)
                {
                    simulator.pieceAnimator.Play(animationOnLand);
                    animationOnLand = null;
                }
                if (!animator.GetBool("Falling " + foot))
                    break;
                yield return null;
            }
            // If the loop ended before the vertical fraction reached 1, the landing dip still
            // plays here.
            if (animationOnLand != null)
                simulator.pieceAnimator.Play(animationOnLand);
            if (queuedMove == MoveType.None)
                transformPosition = end;
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// Lasts one frame; the tween carries out the rotation, and the turn sound plays only when
        /// the facing really changed.
        /// </summary>
        private IEnumerator Turn(Vector3 position, Vector3 forward, bool playTurnSound)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            if (playTurnSound)
                sounds.playerTurnLeft.Play();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            yield return null;
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// Turns to the chop target, stores the impact sound for the trigger, dips the water-level
        /// platform under the player, then waits until the animator clears "Performing" for this
        /// foot.
        /// </summary>
        private IEnumerator Chop(Vector3 position, Vector3 forward)
        {
            string foot = GetFoot();
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            sounds.playerChop.Play();
            impactSound = sounds.playerChopImpact;
            animator.SetTrigger("Chop");
            PieceAnimation animation = null;
            if (platform != null && platform.type == PieceType.Log && platform.position.y == 0 && !platform.dipping)
            {
                Log log = platform as Log;
                if (log.length == 1)
                    animation = new Animations.DipLogUnderDirectional(log, -direction);
                else
                    animation = new Animations.DipLogUnderDirectional(log, log.position.AtWater() == this.position.AtWater() ? log.direction : -log.direction);
            }
            if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0 && !platform.dipping)
            {
                Raft raft = platform as Raft;
                if (raft.length == 1)
                    animation = new Animations.DipRaftUnderDirectional(raft, -direction);
                else
                    animation = new Animations.DipRaftUnderDirectional(raft, raft.position.AtWater() == this.position.AtWater() ? raft.direction : -raft.direction);
            }
            if (animation != null)
                simulator.pieceAnimator.Play(animation);
            animator.SetBool("Performing " + foot, true);
            // The do-while always yields at least one frame, giving the animator time before the
            // bool is read.
            do
            {
                yield return null;
            } while (animator.GetBool("Performing " + foot));
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// Plays a low push when the interaction lifted the piece and a high one otherwise; with
        /// MoveForwards the player also slides one cell, using the animator's "Move %" float as
        /// progress.
        /// </summary>
        private IEnumerator Push(Vector3 position, Vector3 forward, Piece piece)
        {
            string foot = GetFoot();
            bool lifted = stagedInteractionResult.hint == Simulator.InteractionResultHint.Lifted;
            bool moveForwards = stagedInteractionResult.extraBehaviour == Simulator.InteractionExtraBehaviour.MoveForwards;
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            impactSound = sounds.playerPushImpact;
            if (lifted)
                animator.SetTrigger("Push Low");
            else
                animator.SetTrigger("Push High");
            animator.SetFloat("Move " + foot + " %", 0);
            PieceAnimation animationOnStart = null;
            PieceAnimation animationOnMiddle = null;
            if (moveForwards)
            {
                if (previousPlatform == platform)
                {
                    if (platform != null && platform.type == PieceType.Log && platform.position.y == 0 && !platform.dipping)
                        animationOnStart = new Animations.DipLogUnderNonDirectional(previousPlatform as Log);
                    if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0 && !platform.dipping)
                        animationOnStart = new Animations.DipRaftUnderNonDirectional(previousPlatform as Raft);
                }
                else
                {
                    if (previousPlatform != null && previousPlatform.type == PieceType.Log && previousPlatform.position.y == 0 && !previousPlatform.dipping)
                        animationOnStart = new Animations.DipLogUnderDirectional(previousPlatform as Log, -direction);
                    if (previousPlatform != null && previousPlatform.type == PieceType.Raft && previousPlatform.position.y == 0 && !previousPlatform.dipping)
                        animationOnStart = new Animations.DipRaftUnderDirectional(previousPlatform as Raft, -direction);

                    if (platform != null && platform.type == PieceType.Log && platform.position.y == 0)
                        animationOnMiddle = new Animations.DipLogUnderDirectional(platform as Log, direction);
                    if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0)
                        animationOnMiddle = new Animations.DipRaftUnderDirectional(platform as Raft, direction);
                }
            }
            else
            {
                // Pushing without moving dips only the platform under the player, and a raft is
                // left still while the player rides a raft group.
                if (previousPlatform != null && previousPlatform.type == PieceType.Log && previousPlatform.position.y == 0 && !previousPlatform.dipping)
                {
                    Log log = previousPlatform as Log;
                    if (log.length == 1)
                        animationOnStart = new Animations.DipLogUnderDirectional(log, -direction);
                    else
                        animationOnStart = new Animations.DipLogUnderDirectional(log, log.position.AtWater() == this.position.AtWater() ? log.direction : -log.direction);
                }
                if (previousPlatform != null && previousPlatform.type == PieceType.Raft && previousPlatform.position.y == 0 && !previousPlatform.dipping)
                {
                    if (!ridingRaftGroup)
                    {
                        Raft raft = previousPlatform as Raft;
                        if (raft.length == 1)
                            animationOnStart = new Animations.DipRaftUnderDirectional(raft, -direction);
                        else
                            animationOnStart = new Animations.DipRaftUnderDirectional(raft, raft.position.AtWater() == this.position.AtWater() ? raft.direction : -raft.direction);
                    }
                }
            }

            if (animationOnStart != null)
                simulator.pieceAnimator.Play(animationOnStart);
            while (!animator.GetBool("Performing " + foot))
                yield return null;
            // The position parameter is the pushing cell captured before the interaction, while
            // this.position is the committed cell, which MoveForwards may have moved one step.
            Vector3 initialPosition = position;
            Vector3 finalPosition = this.position.ToVector3();
            bool travelledMostOfTheWay = false;
            do
            {
                if (moveForwards)
                {
                    float movePercent = animator.GetFloat("Move " + foot + " %");
                    transformPosition = Vector3.Lerp(initialPosition, finalPosition, movePercent);
                    if (!travelledMostOfTheWay && movePercent >= 0.5f)
                    {
                        travelledMostOfTheWay = true;
                        if (animationOnMiddle != null)
                        {
                            simulator.pieceAnimator.Play(animationOnMiddle);
                            animationOnMiddle = null;
                        }
                    }
                }
                yield return null;
            } while (animator.GetBool("Performing " + foot));
            if (moveForwards)
                transformPosition = finalPosition;
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// Ends once the animator reports "Sitting"; unlike the walking moves it does not call
        /// PerformQueuedMove, so a request queued meanwhile waits for the next SetQueuedMove.
        /// </summary>
        private IEnumerator Sit(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetTrigger("Sit");
            if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0 && !platform.dipping)
            {
                Raft raft = platform as Raft;
                if (raft.length == 1)
                    simulator.pieceAnimator.Play(new Animations.DipRaftUnderDirectional(raft, -direction));
                else
                    simulator.pieceAnimator.Play(new Animations.DipRaftUnderDirectional(raft, raft.position.AtWater() == this.position.AtWater() ? raft.direction : -raft.direction));
            }
            while (!animator.GetBool("Sitting"))
                yield return null;
            moveTransition = null;
        }

        /// <summary>
        /// The transform target is reset only after the animator leaves the sitting state, so the
        /// stand-up animation plays from the seated pose first.
        /// </summary>
        private IEnumerator Stand(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            animator.SetTrigger("Stand");
            if (platform != null && platform.type == PieceType.Raft && platform.position.y == 0 && !platform.dipping)
            {
                Raft raft = platform as Raft;
                if (raft.length == 1)
                    simulator.pieceAnimator.Play(new Animations.DipRaftUnderDirectional(raft, -direction));
                else
                    simulator.pieceAnimator.Play(new Animations.DipRaftUnderDirectional(raft, raft.position.AtWater() == this.position.AtWater() ? raft.direction : -raft.direction));
            }
            while (animator.GetBool("Sitting"))
                yield return null;
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            moveTransition = null;
        }

        /// <summary>
        /// Waits until the animator clears "Sleeping" before turning toward the stored forward
        /// direction, which a Wake sets to south.
        /// </summary>
        private IEnumerator Wake(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            animator.SetTrigger("Wake");
            sounds.playerWake.Play();
            while (animator.GetBool("Sleeping"))
                yield return null;
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            moveTransition = null;
        }

        private IEnumerator EnterPostbox(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetTrigger("Enter Postbox");
            sounds.goingIntoPostbox.Play();
            //don't set moveTransition to null because this is special and needs manual intervention to exit
            yield break;
        }

        /// <summary>
        /// Animates from the postbox to the end cell with separate horizontal and vertical animator
        /// fractions, like Climb and Fall, then continues with any queued move.
        /// </summary>
        private IEnumerator ExitPostbox(Vector3 start, Vector3 end, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetFloat("Exit Postbox % (XZ)", 0);
            animator.SetFloat("Exit Postbox % (Y)", 0);
            animator.SetBool("Exiting Postbox", false);
            //we need to do the following as the exit animation playing state takes a frame to kick in and the transform tween overwrites it
            animator.Play("Exit Postbox", -1, 0);
            sounds.exitingPostbox.Play();
            while (!animator.GetBool("Exiting Postbox"))
                yield return null;
            float exitXZ = 0;
            float exitY = 0;
            while (exitXZ < 1 && exitY < 1)
            {
                exitXZ = animator.GetFloat("Exit Postbox % (XZ)");
                exitY = animator.GetFloat("Exit Postbox % (Y)");
                transformPosition = new Vector3(Mathf.LerpUnclamped(start.x, end.x, exitXZ), Mathf.LerpUnclamped(start.y, end.y, exitY), Mathf.LerpUnclamped(start.z, end.z, exitXZ));
                if (!animator.GetBool("Exiting Postbox"))
                    break;
                yield return null;
            }
            if (queuedMove == MoveType.None)
                transformPosition = end;
            moveTransition = null;
            PerformQueuedMove();
        }
        /// <summary>
        /// Grabs in three animator phases: waits for the grab to finish, parents the trophy to the
        /// left hand, then while raising turns the player toward Vector3.back by the "Turn To
        /// Camera %" float.
        /// </summary>
        private IEnumerator GrabTrophyMove(Vector3 position, Vector3 forward, TrophyCollectible collectible)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            //face the camera
            animator.SetFloat("Turn To Camera %", 0);
            animator.SetBool("Grabbing Trophy", false);
            animator.SetTrigger("Grab Trophy");
            sounds.playerMove.Play();
            while (!animator.GetBool("Grabbing Trophy"))
                yield return null;
            while (animator.GetBool("Grabbing Trophy"))
                yield return null;
            // The trophy is reparented without worldPositionStays false, so it keeps its world
            // placement when attached to the hand.
            collectible.trophy.transform.SetParent(leftHand);
            while (!animator.GetBool("Raising Trophy"))
                yield return null;
            Quaternion initialTransformRotation = transformRotation;
            Quaternion faceCameraRotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
            while (animator.GetBool("Raising Trophy"))
            {
                float progress = animator.GetFloat("Turn To Camera %");
                transformRotation = Quaternion.SlerpUnclamped(initialTransformRotation, faceCameraRotation, progress);
                yield return null;
            }
            transformRotation = faceCameraRotation;
            moveTransition = null;
            PerformQueuedMove();
        }
        /// <summary>
        /// Shrinks the trophy by the animator's "Trophy Scale" float; once it reaches 0.5 or less,
        /// the trophy returns under the collectible and is hidden, which stops further scaling.
        /// </summary>
        private IEnumerator PocketTrophyMove(Vector3 position, Vector3 forward, TrophyCollectible collectible)
        {
            //Do not play "moving" as this actor must be always controllable.
            animator.SetBool("Moving", false);
            animator.SetFloat("Trophy Scale", 1);
            animator.SetBool("Pocketing Trophy", false);
            animator.SetTrigger("Pocket Trophy");
            sounds.playerMove.Play();
            while (!animator.GetBool("Pocketing Trophy"))
                yield return null;
            while (animator.GetBool("Pocketing Trophy"))
            {
                if (collectible.trophy.activeSelf)
                {
                    float progress = animator.GetFloat("Trophy Scale");
                    collectible.trophy.transform.localScale = Vector3.one * progress;
                    if (progress <= 0.5f)
                    {
                        collectible.trophy.transform.SetParent(collectible.transform);
                        collectible.trophy.SetActive(false);
                    }
                }
                yield return null;
            }
            moveTransition = null;
            PerformQueuedMove();
        }
        /// <summary>
        /// Same shape as Chop; the obstacle's wobble set by Kick happens at the animation's
        /// "Trigger" event, not here.
        /// </summary>
        private IEnumerator KickMove(Vector3 position, Vector3 forward)
        {
            string foot = GetFoot();
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            sounds.playerKick.Play();
            impactSound = sounds.playerKickImpact;
            animator.SetTrigger("Kick");
            animator.SetBool("Performing " + foot, true);
            do
            {
                yield return null;
            } while (animator.GetBool("Performing " + foot));
            moveTransition = null;
            PerformQueuedMove();
        }
        /// <summary>
        /// Only fires the trigger and yields one frame, so queued moves may start while the inspect
        /// animation plays.
        /// </summary>
        private IEnumerator InspectMove(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            sounds.playerInspect.Play();
            animator.SetTrigger("Inspect");
            yield return null;
            moveTransition = null;
            PerformQueuedMove();
        }
        /// <summary>
        /// Plays the balance sounds and loop; the loop sound is stopped when the animator clears
        /// "Balancing", and also by StopCurrentMove.
        /// </summary>
        private IEnumerator Balance(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            sounds.playerBalance.Play();
            sounds.playerBalancing.Play();
            Events.playerBalanced?.Invoke();
            animator.SetTrigger("Balance");
            animator.SetBool("Balancing", true);
            do
            {
                yield return null;
            } while (animator.GetBool("Balancing"));
            sounds.playerBalancing.StopAtEndOfNextFrame();
            moveTransition = null;
            PerformQueuedMove();
        }
        private IEnumerator HugMove(Vector3 position, Vector3 forward)
        {
            string foot = GetFoot();
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            sounds.playerHug.Play();
            animator.SetTrigger("Hug");
            animator.SetBool("Performing " + foot, true);
            do
            {
                yield return null;
            } while (animator.GetBool("Performing " + foot));
            moveTransition = null;
            PerformQueuedMove();
        }

        /// <summary>
        /// The cup is shown and parented to the right hand with worldPositionStays false, so it
        /// takes the hand-local placement it already carries; the player then turns toward the
        /// camera while pouring.
        /// </summary>
        private IEnumerator PourCoffeeMove(Vector3 position, Vector3 forward, GameObject cup)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetFloat("Turn To Camera %", 0);
            animator.SetBool("Grabbing Cup", false);
            animator.SetBool("Pouring Coffee", false);
            animator.SetTrigger("Pour Coffee");
            while (!animator.GetBool("Grabbing Cup"))
                yield return null;
            sounds.playerPourCoffee.Play();
            while (animator.GetBool("Grabbing Cup"))
                yield return null;
            cup.SetActive(true);
            cup.transform.SetParent(rightHand, false);
            while (!animator.GetBool("Pouring Coffee"))
                yield return null;
            Quaternion initialTransformRotation = transformRotation;
            Quaternion faceCameraRotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
            while (animator.GetBool("Pouring Coffee"))
            {
                float progress = animator.GetFloat("Turn To Camera %");
                transformRotation = Quaternion.SlerpUnclamped(initialTransformRotation, faceCameraRotation, progress);
                yield return null;
            }
            transformRotation = faceCameraRotation;
            // No PerformQueuedMove here; a queued request waits for the next SetQueuedMove.
            moveTransition = null;
        }

        /// <summary>
        /// Same phases as PourCoffeeMove, with the popcorn bag placed in the right hand.
        /// </summary>
        private IEnumerator GrabPopcornMove(Vector3 position, Vector3 forward, GameObject bag)
        {
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            animator.SetFloat("Turn To Camera %", 0);
            animator.SetBool("Grabbing Bag", false);
            animator.SetBool("Taking Popcorn", false);
            animator.SetTrigger("Grab Popcorn");
            while (!animator.GetBool("Grabbing Bag"))
                yield return null;
            sounds.playerGrabPopcorn.Play();
            while (animator.GetBool("Grabbing Bag"))
                yield return null;
            bag.SetActive(true);
            bag.transform.SetParent(rightHand, false);
            while (!animator.GetBool("Taking Popcorn"))
                yield return null;
            Quaternion initialTransformRotation = transformRotation;
            Quaternion faceCameraRotation = Quaternion.LookRotation(Vector3.back, Vector3.up);
            while (animator.GetBool("Taking Popcorn"))
            {
                float progress = animator.GetFloat("Turn To Camera %");
                transformRotation = Quaternion.SlerpUnclamped(initialTransformRotation, faceCameraRotation, progress);
                yield return null;
            }
            transformRotation = faceCameraRotation;
            moveTransition = null;
        }

        /// <summary>
        /// Holds the game state at SittingOnBench from the start until the player is seated, then
        /// returns to Gameplay.
        /// </summary>
        private IEnumerator SitOnBenchMove(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            animator.SetFloat("Turn To Camera %", 0);
            animator.SetBool("Turning To Sit On Bench", false);
            animator.SetBool("Sitting On Bench", false);
            animator.ResetTrigger("Stand From Bench");
            animator.SetTrigger("Sit On Bench");
            GameState.Set(GameState.SittingOnBench);
            ResetTransformTween();
            transformPosition = position;
            while (!animator.GetBool("Turning To Sit On Bench"))
                yield return null;
            // The turn starts from the actual transform rotation and ends facing opposite to
            // forward.
            Quaternion initialTransformRotation = transform.rotation;
            Quaternion faceCameraRotation = Quaternion.LookRotation(-forward, Vector3.up);
            while (animator.GetBool("Turning To Sit On Bench"))
            {
                float progress = animator.GetFloat("Turn To Camera %");
                transformRotation = Quaternion.SlerpUnclamped(initialTransformRotation, faceCameraRotation, progress);
                yield return null;
            }
            transformRotation = faceCameraRotation;
            while (!animator.GetBool("Sitting On Bench"))
                yield return null;
            sounds.playerSitOnBench.Play();
            sounds.playerSittingOnBench.Play();
            Events.playerSatOnBench?.Invoke();
            GameState.Set(GameState.Gameplay);
            moveTransition = null;
        }

        /// <summary>
        /// Stops the seated loop sound and waits for the animator to leave "Sitting On Bench"; the
        /// logical position does not change.
        /// </summary>
        private IEnumerator StandFromBenchMove(Vector3 position, Vector3 forward)
        {
            animator.SetBool("Moving", false);
            animator.SetTrigger("Stand From Bench");
            sounds.playerSittingOnBench.StopAtEndOfNextFrame();
            sounds.playerStandFromBench.Play();
            Events.playerStoodFromBench?.Invoke();
            while (animator.GetBool("Sitting On Bench"))
                yield return null;
            moveTransition = null;
        }

        /// <summary>
        /// Clears impactSound so a later animator callback cannot play a sound left over from an
        /// earlier chop, push or kick.
        /// </summary>
        private IEnumerator Peek(Vector3 position, Vector3 forward)
        {
            string foot = GetFoot();
            animator.SetBool("Moving", false);
            ResetTransformTween();
            transformPosition = position;
            transformRotation = Quaternion.LookRotation(forward, Vector3.up);
            sounds.playerPeek.Play();
            Events.playerPeeked?.Invoke();
            impactSound = null;
            animator.SetTrigger("Peek");
            animator.SetBool("Peeking " + foot, true);
            do
            {
                yield return null;
            } while (animator.GetBool("Peeking " + foot));
            moveTransition = null;
            PerformQueuedMove();
        }
        /// <summary>
        /// Restarts the tween from the current visible transform; coroutines set transformPosition
        /// and transformRotation after this call and the tween reads them every frame.
        /// </summary>
        private void ResetTransformTween()
        {
            if (transformTweenTransition != null)
            {
                StopCoroutine(transformTweenTransition);
                transformTweenTransition = null;
            }
            transformPosition = transform.position;
            transformRotation = transform.rotation;
            transformStartPosition = transform.position;
            transformStartRotation = transform.rotation;
            // Starting the clock one frame back means the first evaluation, after the end-of-frame
            // wait, already has at least one frame of elapsed time.
            transformTweenStartTime = Time.time - Time.deltaTime;
            transformTweenTransition = StartCoroutine(TransformTween());
        }
        private IEnumerator TransformTween()
        {
            Vector3 originalRaftPosition = Vector3.zero;
            if (ridingRaftGroup)
            {
                //We round this section of the raft group's position to make it snap properly with the player until they perform their actual raft move, in order to keep the position up to date again. Because of rounding, there should never be a non-integer value in the raft group's position
                originalRaftPosition = raftGroupRidden.rafts[0].transform.position;
                // Example of the half-unit rounding: an x of 3.26 becomes Round(6.52) / 2 = 3.5.
                originalRaftPosition.x = Mathf.Round(originalRaftPosition.x*2)/2;
                originalRaftPosition.z = Mathf.Round(originalRaftPosition.z*2)/2;
            }
            yield return new WaitForEndOfFrame();
            // Each frame interpolates from the start to the current targets, so targets changed
            // during the tween take effect at once.
            while (enabled)
            {
                var elapsed = Time.time - transformTweenStartTime;
                var progress = transformTweenCurve.Evaluate(elapsed);
                // Vector3.SlerpUnclamped interpolates the position vectors spherically, around the
                // world origin, not in a straight line.
                transform.position = Vector3.SlerpUnclamped(transformStartPosition, transformPosition, progress);
                transform.rotation = Quaternion.SlerpUnclamped(transformStartRotation, transformRotation, progress);
                if (ridingRaftGroup)
                {
                    Vector3 currentPosition = raftGroupRidden.rafts[0].transform.position;
                    // Adds how far the first raft has moved since the tween began, so the player
                    // is carried along with the raft.
                    transform.position += (currentPosition - originalRaftPosition);
                }
                // The tween only ends once the curve reaches 1 and no move coroutine is running,
                // so it keeps following targets for the whole move.
                if (progress >= 1 && moveTransition == null)
                    yield break;
                yield return null;
            }
        }
    #endregion
    }
}
