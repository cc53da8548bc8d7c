/*
 * Turns Rewired input into undo, redo, reset and grid moves for the player. Each frame Update
 * handles the undo, redo and reset buttons, then DirectionalInput reads the stick or the digital
 * buttons. It turns that input into a start, stop, reversal or 90-degree turn, using hysteresis
 * thresholds so that an analog stick near a diagonal does not flicker between directions. The
 * fields lastX/lastY, currentDirection, queuedDirection, lastMoveCount and queueOnFrame carry
 * state between frames. Through them, each finished move queues the next one while the direction
 * is held. While riding a raft, directions are only recorded, and they are replayed by
 * FinishRaftQueue when the game state returns to gameplay.
 */
using Rewired;
using UnityEngine;

namespace Player
{
    public class GridKeyboardInput : MonoBehaviour
    {
        /// <summary>
        /// Turn thresholds are relative angles in half-turns (multiples of π), negative on the
        /// counterclockwise side; stickThreshold is the stick magnitude needed to start or keep
        /// moving.
        /// </summary>
        float leftThreshold = .5f;
        float rightThreshold = .5f;
        float stickThreshold = .5f;
        float buffer1 = .13333334f;
        public GameplayCamera gameplayCamera;
        public History history;
        public HUD hud;
        public Progress progress;
        public Resetter resetter;
        public Simulator simulator;
        public PathFinding.PathFindingInput pathfindingInput;
        public GridMovement gridMovement;
        public float sitInputEatTime;
        public float inputQueueDiscardTime;
        public float slowdownAmount;
        /// <summary>
        /// Set by StartMoving and cleared once a continuation move is queued; SwitchDirection uses
        /// it to avoid interrupting the first move of analog input.
        /// </summary>
        private bool firstMove;
        private Vector3i currentDirection;
        private Vector3i queuedDirection;
        int lastX;
        int lastY;
        int lastMoveCount;
        float timeAtLastMove;
        float timeAtLastFrame;
        Vector2 lastStick;
        /// <summary>
        /// Analog-versus-digital guess; while true, the digital-button branch of DirectionalInput
        /// is skipped.
        /// </summary>
        bool probablyStickInput = false;

        /// <summary>
        /// Zeroing the last direction makes the next input go through the "new movement" branch.
        /// </summary>
        void OnEnable()
        {
            lastX = 0;
            lastY = 0;
            lastMoveCount = 0;
            Events.gameStateChanged += OnGameStateChanged;
            Events.preUndo += ClearRaftQueue;
        }

        /// <summary>
        /// Stops any undo or redo in progress so it does not keep running while this component is
        /// disabled.
        /// </summary>
        void OnDisable()
        {
            history.StopUndoingOrRedoing();
            Events.gameStateChanged -= OnGameStateChanged;
            Events.preUndo -= ClearRaftQueue;
        }

        void Update()
        {
            var player = Globals.rewired;

            if (!ReInput.isReady)
                return;

            if (GameState.RecentlyChanged)
                return;

            // The else-if chain gives undo priority over redo, and redo over reset, when several
            // are pressed.
            if (player.GetButton(Action.Undo))
            {
                gameplayCamera.DisableOverview();
                history.StartUndoing();
            }
            else if (player.GetButton(Action.Redo))
            {
                gameplayCamera.DisableOverview();
                history.StartRedoing();
            }
            else if (player.GetButtonDown(Action.Reset))
            {
                gameplayCamera.DisableOverview();
                resetter.ResetIsland();
            }
            // Runs even on the frame undo or redo was started, so states without AllowsUndoReset
            // stop it immediately.
            if (!(player.GetButton(Action.Undo) || player.GetButton(Action.Redo))
                || !GameState.Has(GameState.Capabilities.AllowsUndoReset))
            {
                history.StopUndoingOrRedoing();
            }

            DirectionalInput();
        }

        /// <summary>
        /// Wraps v into [min, max] by adding or subtracting the range width; for example cycle(1.5,
        /// -1, 1) gives -0.5, and cycle(-1.2, -1, 1) gives 0.8.
        /// </summary>
        float cycle(float v, float min, float max)
        {
            var diff = max - min;
            while (v > max) v -= diff;
            while (v < min) v += diff;
            return v;
        }

        int intSign(float v) => v == 0f ? 0 : (v < 0 ? -1 : +1);

        /// <summary>
        /// Counts DirectionalInput calls; queueOnFrame holds the count on which an auto-queued
        /// continuation move is sent.
        /// </summary>
        int frameCount;
        int queueOnFrame;

        void DirectionalInput()
        {
            ++frameCount;

            var player = Globals.rewired;
            var stick = new Vector2(player.GetAxis(Action.HorizontalMove), player.GetAxis(Action.ForwardBackMove));
            var stickDisabled = player.GetButton(Action.DisableDirectionalMove);

            if (stickDisabled)
                stick = Vector2.zero;

            // Digital input gives exactly 0, 1 (one axis) or 2 (diagonal) for the squared
            // magnitude, so other values indicate an analog stick.
            var stickMag2 = Vector2.Dot(stick, stick);
            var lastStickMag2 = Vector2.Dot(lastStick, lastStick);

            if (probablyStickInput)
            {
                // Leaves analog mode only when this frame and the last both hold exact digital
                // values and at least one is non-zero, which means a digital press was seen.
                if ((stickMag2 == 2
                        || stickMag2 == 1
                        || stickMag2 == 0)
                    && (lastStickMag2 == 2
                        || lastStickMag2 == 1
                        || lastStickMag2 == 0)
                    && stickMag2 + lastStickMag2 > 0
                    )
                {
                    probablyStickInput = false;
                }
            }
            else
            {
                // if either control input is neither on the unit circle
                // nor axial, the player must be using analog
                // (maybe they are using a steam controller)
                if (stickMag2 > 0f
                    && stickMag2 != 1
                    && stickMag2 != 2)
                {
                    probablyStickInput = true;
                }
                else if (lastStickMag2 > 0f
                    && lastStickMag2 != 1
                    && lastStickMag2 != 2)
                {
                    probablyStickInput = true;
                }
            }

            // x and y start as the previous direction; each branch may overwrite them, and any
            // change is detected after the branches.
            int x = lastX;
            int y = lastY;
            if (lastX * lastX + lastY * lastY == 0)
            {
                // new movement
                stickThreshold = Mathf.Min(stickThreshold, .5f * (stick.magnitude + 1));
                if (stick.magnitude >= stickThreshold)
                {
                    // Picks the dominant axis; on an exact tie the vertical axis wins.
                    if (Mathf.Abs(stick.x) > Mathf.Abs(stick.y))
                    {
                        x = intSign(stick.x);
                        y = 0;
                    }
                    else
                    {
                        x = 0;
                        y = intSign(stick.y);
                    }
                    StartMoving(x, y);

                    // Update thresholds for directional change
                    var direction = Mathf.Atan2(stick.y, stick.x);
                    // Angle from the chosen cardinal to the stick, in half-turns. For example, a
                    // stick at 30° with x = 1 gives -1/6, so leftThreshold becomes about -0.333
                    // and a turn to that side needs extra rotation.
                    var dirDiff = (Mathf.Atan2(y, x) - direction) / Mathf.PI;
                    var within90 = cycle(dirDiff, -1f, +1f);
                    if (within90 < 0)
                    {
                        leftThreshold = -.25f + within90 * .5f;
                        rightThreshold = .25f;
                    }
                    else
                    {
                        leftThreshold = -.25f;
                        rightThreshold = .25f + within90 * .5f;
                    }
                }
            }
            else if (stick.x * lastX + stick.y * lastY < 0f)
            {
                if (stick.magnitude > .5f)
                {
                    // opposite input
                    x = -lastX;
                    y = -lastY;
                    StartMoving(x, y);
                }
                else
                {
                    // fast release input
                    x = y = 0;
                    StopMoving();
                }
            }
            else
            {
                // continue moving? or change direction?
                stickThreshold = Mathf.Max(stickThreshold, .5f * stick.magnitude);
                if (stickThreshold > .75f)
                    stickThreshold = .75f;

                // stop if release
                if (stick.magnitude < stickThreshold
                    || lastStick.magnitude - stick.magnitude > .1f
                        && Vector2.Dot(stick - lastStick, stick) < -.5f)
                {
                    x = y = 0;
                    StopMoving();
                }
                else
                {
                    // Calculate relative direction from the angle between old and new vectors
                    var previousDirection = Mathf.Atan2(lastY, lastX);
                    var direction = Mathf.Atan2(stick.y, stick.x);
                    // Negative means the stick has rotated counterclockwise from the current
                    // direction, positive clockwise, in half-turns wrapped to [-1, 1].
                    var relativeDirection = cycle((previousDirection - direction) / Mathf.PI, -1f, 1f);

                    if (relativeDirection < 0f)
                    {
                        // moving right
                        leftThreshold = Mathf.Max(-.25f + relativeDirection * .5f, leftThreshold);
                        rightThreshold = .25f;
                    }
                    else
                    {
                        // moving left
                        leftThreshold = -.25f;
                        rightThreshold = Mathf.Min(.25f + relativeDirection * .5f, rightThreshold);
                    }

                    // The 0.9 factor makes the default turn point 0.225 half-turns (about 40.5°).
                    // On a turn the new direction is (-lastY, lastX), a 90° counterclockwise
                    // rotation. With relativeDirection -0.3 the stick sits at 0.2 relative to the
                    // new direction, and rightThreshold becomes 0.35, so turning back needs more
                    // than 0.315.
                    if (relativeDirection < leftThreshold * .9f)
                    {
                        // change directions
                        x = -lastY;
                        y = lastX;

                        leftThreshold = -.25f;
                        rightThreshold = .5f + relativeDirection * .5f;

                        SwitchDirection(x, y);
                    }
                    else if (relativeDirection > rightThreshold * .9f)
                    {
                        // Mirror case: (lastY, -lastX) rotates 90° clockwise.
                        x = lastY;
                        y = -lastX;

                        leftThreshold = -.5f + relativeDirection * .5f;
                        rightThreshold = .25f;

                        SwitchDirection(x, y);
                    }
                }
            }

            // directional button input, should work with either gamepad or keyboard
            if (lastStick == stick && !probablyStickInput)
            {
                var upDown = player.GetButtonDown(Action.HorizontalMove);
                var upNegDown = player.GetNegativeButtonDown(Action.HorizontalMove);
                var rightDown = player.GetButtonDown(Action.ForwardBackMove);
                var rightNegDown = player.GetNegativeButtonDown(Action.ForwardBackMove);
                var upChanged = upDown ^ upNegDown;
                var rightChanged = rightDown ^ rightNegDown;
                // Proceeds only when exactly one axis has exactly one of its two directions newly
                // pressed this frame.
                if (!stickDisabled && (upChanged ^ rightChanged))
                {
                    var upPressed = player.GetButton(Action.HorizontalMove);
                    var upNegPressed = player.GetNegativeButton(Action.HorizontalMove);
                    var rightPressed = player.GetButton(Action.ForwardBackMove);
                    var rightNegPressed = player.GetNegativeButton(Action.ForwardBackMove);
                    var newX = upDown ? 1 : upNegDown ? -1 : 0;
                    var newY = rightDown ? 1 : rightNegDown ? -1 : 0;

                    SwitchDirection(newX, newY);
                    // If the newly pressed button is still held, the button direction stands and
                    // the thresholds are reset. Otherwise the move goes back to the stick-derived
                    // x, y. lastX/lastY keep the stick-derived values either way.
                    if (upDown && upPressed || upNegDown && upNegPressed
                        || rightDown && rightPressed || rightNegDown && rightNegPressed)
                    {
                        leftThreshold = rightThreshold = .25f;
                    }
                    else
                    {
                        SwitchDirection(x, y);
                    }
                }
            }

            // A direction change drops the camera's island auto-target and fades out the path
            // preview.
            if (lastX != x || lastY != y)
            {
                simulator.gameplayCamera.SetTargetIslandForAutoSet(null);
                pathfindingInput.pathPreview.FadeOut();
            }

            // queued move from auto queueing
            if (queueOnFrame == frameCount && queuedDirection.IsCardinal())
            {
                gridMovement.SetQueuedMove(queuedDirection, false, false, false, true, false);
                if (lastMoveCount != gridMovement.moveCount)
                {
                    lastMoveCount = gridMovement.moveCount;
                    queueOnFrame = frameCount + 1;
                }
            }

            if (lastMoveCount != gridMovement.moveCount)
            {
                // Continues only while the held direction matches what was queued (StopMoving
                // zeroes queuedDirection), the last move changed state, and HaltingCheck does not
                // halt.
                if (currentDirection != Vector3i.zero
                    && currentDirection == queuedDirection
                    && gridMovement.stateChangedConsequentially
                    && !HaltingCheck(currentDirection)) // Check for collisions before continuing
                {
                    // continue in the same direction
                    firstMove = false;
                    timeAtLastMove = Time.time;
                    gridMovement.SetQueuedMove(queuedDirection, false, false, false, true, false);
                }
                lastMoveCount = gridMovement.moveCount;
            }

            lastX = x;
            lastY = y;
            lastStick = stick;
            timeAtLastFrame = Time.time;
        }

        /// <summary>
        /// Debug formatting; for example, (1, -1) gives "&gt;v (1, -1)" and (0, 0) gives "o (0,
        /// 0)".
        /// </summary>
        public static string DirectionToArrow(int x, int y)
        {
            var result = "";
            if (x != 0)
                result += (x < 0) ? "<" : ">";
            if (y != 0)
                result += (y < 0) ? "v" : "^";
            if (x == 0 && y == 0)
                result = "o";
            return result + string.Format(" ({0}, {1})", x, y);
        }

        private bool HaltingCheck(Vector3i direction)
        {
            // Looks for a log in the cell ahead, raised by the player's height. If there is none,
            // movement never halts.
            var piece = simulator.board.GetPhysicalPieceIntersecting(gridMovement.position + direction + Vector3i.up * simulator.player.height, simulator.player.height, PieceType.Log);
            {
                if (!piece)
                    return false;

                // Looks two cells ahead for the highest platform, then walks down through stacked
                // logs and rafts to the first other piece. It returns false if that column runs
                // out.
                var ground = simulator.board.GetHighestPlatformAt(gridMovement.position + direction * 2);

                if (ground)
                {
                    while (ground.type == PieceType.Log || ground.type == PieceType.Raft)
                    {
                        ground = simulator.board.GetPhysicalPieceDirectlyBeneath((gridMovement.position + direction * 2).AtY(ground.position.y));

                        if (!ground)
                            return false;
                    }
                }
                else
                    return false;

                // Halts when the landing ground's top reaches at least the log's y + 1 in this
                // case, or y + 2 in the other case.
                if (piece.height == 2 && direction.x * piece.direction.x + direction.z * piece.direction.z == 0) // Are we coming into contact with an orthogonal log that's standing up, and with something to stand on next to the side of the log?
                {
                    if (piece.position.y + 1 <= ground.top.y)
                        return true;
                }
                else if (piece.position.y + 2 <= ground.top.y) // Are we coming into contact with a same directional stacked log and with something to stand on next to the side of the log?
                    return true;
            }

            return false;
        }

        private void SwitchDirection(int x, int y)
        {
            if (!InputAllowed())
                return;
            
            // Interrupts the current move unless this is still the first move and the input is
            // analog.
            StartMoving(x, y, !firstMove || !probablyStickInput); 
        }

        private void StartMoving(int x, int y, bool interrupt = true)
        {
            // While riding a raft the direction is recorded even if input is otherwise disallowed,
            // but it is not queued. FinishRaftQueue sends it later.
            bool riding = GameState.Is(GameState.RidingRaft);
            if (!InputAllowed() && !riding)
                return;

            firstMove = true;
            timeAtLastMove = Time.time;
            currentDirection = new Vector3i(x, 0, y);
            queuedDirection = currentDirection;
            
            if (riding) return;
            
            gridMovement.SetQueuedMove(currentDirection, true, interrupt && !riding, gridMovement.timeSitting < sitInputEatTime, false, false);
            lastMoveCount = gridMovement.moveCount;
            // Schedules the frame-after auto-queue only if this move changed state and is not
            // blocked by a log.
            if (gridMovement.stateChangedConsequentially && !HaltingCheck(queuedDirection))
                queueOnFrame = frameCount + 1;
        }

        void StopMoving()
        {
            // On a raft, the released direction is kept as a fallback so that a quick tap still
            // counts when the raft arrives.
            if (GameState.Is(GameState.RidingRaft))
                raftCoyoteTimeDirection = queuedDirection;
            queuedDirection = Vector3i.zero;
            gridMovement.SetQueuedMove(queuedDirection, true, false, true);
        }

        /// <summary>
        /// Subscribed to preUndo, so no stored raft direction fires after an undo.
        /// </summary>
        void ClearRaftQueue()
        {
            queuedDirection = Vector3i.zero;
            raftCoyoteTimeDirection = Vector3i.zero;
        }

        /// <summary>
        /// A still-held direction is queued twice, with lastMoveCount updated in between. Otherwise
        /// the fallback direction is used if the last StartMoving was under 0.25 s ago, for example
        /// a tap released 0.1 s before the raft arrives.
        /// </summary>
        void FinishRaftQueue()
        {
            if (queuedDirection != Vector3i.zero)
            {
                gridMovement.SetQueuedMove(queuedDirection, true, false, true);
                lastMoveCount = gridMovement.moveCount;
                gridMovement.SetQueuedMove(queuedDirection, false, false, true);
            }
            else if (Time.time - timeAtLastMove < .25f)
            {
                gridMovement.SetQueuedMove(raftCoyoteTimeDirection, true, false, true);
                lastMoveCount = gridMovement.moveCount;
            }
        }

        Vector3i raftCoyoteTimeDirection = Vector3i.zero;

        /// <summary>
        /// Acts only when keyboard/gamepad movement has just become allowed. It finishes a raft
        /// queue on the raft-to-gameplay transition, and otherwise clears any stale queued move.
        /// </summary>
        void OnGameStateChanged()
        {
            var previousState = GameState.Previous;
            if (!previousState.Has(GameState.Capabilities.AllowsKeyboardGamepadMovement) && InputAllowed())
            {
                if (GameState.Was(GameState.RidingRaft) && GameState.Is(GameState.Gameplay))
                {
                    FinishRaftQueue();
                }
                else
                {
                    StopMoving();
                }
            }
        }

        /// <summary>
        /// Gates StartMoving, SwitchDirection and OnGameStateChanged; movement also stays blocked
        /// while the resetter is resetting.
        /// </summary>
        bool InputAllowed()
        {
            return GameState.Has(GameState.Capabilities.AllowsKeyboardGamepadMovement)
                && !resetter.resetting;
        }
    }
}
