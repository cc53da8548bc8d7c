/*
 * Turns cursor and touch events into grid moves for the player. A press either plans a walking
 * path to the tile under the finger or picks a movable piece (tree, log, raft) within finger reach
 * to push. MouseDown chooses the target and a first path. MouseMove follows the finger, settles
 * the push axis and counts how many tiles along it the player has asked for, capped by a projected
 * roll, flip, slide or push distance. MouseUp settles the final path or step count. After that,
 * Update hands the path, then any accepted push steps, to gridMovement one queued move at a time,
 * each time gridMovement's move count changes. All of these share the path list, the interaction
 * fields and the touch offset, so each handler expects the state the previous one left behind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using Player;
using MoreMountains.NiceVibrations;

namespace PathFinding
{
    /// <summary>
    /// Subscribes to the cursor, island-reset, game-state and undo events in OnEnable, and drops
    /// them in OnDisable. OnEnable dereferences simulator at once, so the serialized references
    /// must be assigned before the component is enabled.
    /// </summary>
    public class PathFindingInput : MonoBehaviour
    {

        public GameplayCamera gameplayCamera;
        public GridMovement gridMovement;
        public Resetter resetter;
        public Simulator simulator;
        public GhostLogManager ghostLog;
        public InteractionHighlight interactionHighlight;

        public PathPreview pathPreview;
        private bool mouseIsDown = false;

        private float timeAtMouseDown;

        private Vector3 lastMousePosition;
        private Vector3 initialTouchPosition;
        private float fingerRadiusInches = 0.2f;
        /// <summary>
        /// Finger reach in screen pixels. On mobile it converts 0.2 inches using the screen DPI and
        /// a config scale factor; for example, 0.2 × 326 dpi × 1.0 gives about 65 px. Elsewhere it
        /// is half the on-screen width of one tile.
        /// </summary>
        private float fingerRadius => Application.isMobilePlatform ? fingerRadiusInches * Screen.dpi * Config.amountNativeResolutionWasReducediOS : CameraExtensions.GetTileWidthOnScreen(Camera.main) * 0.5f;
        public float minInTileSwipeDistance = 0.2f;

        private Vector3i lastDirectionChecked;
        private Vector3i lastTilePosition;
        private Vector3i nextTilePosition;
        private float backtrack;
        private float backtrackThreshold = 0.2f;
        /// <summary>
        /// Upper bound on accepted push steps, set by StartInteraction. Its default of 100 matches
        /// the loop cap in the projection methods, so 100 means no limit was found within range.
        /// </summary>
        private int interactionDistanceLimit = 100;
        /// <summary>
        /// Starts at -1 so the first MouseDown always resets PathFinding. After that, a reset
        /// happens only when the history's state-change group index has moved since the last one.
        /// </summary>
        private int lastPathfindingResetIndex = -1;
        
        /// <summary>
        /// Stays false until the finger has moved more than 0.3 world units (measured on the
        /// height-2 plane) from where it went down. While it is false, releasing the finger counts
        /// as a tap.
        /// </summary>
        private bool crossedTapThreshold;

        /// <summary>
        /// Screen-space offset from the finger to the projected position of the anchor tile. It is
        /// added to the cursor so that drag distances count from the tile, not from wherever the
        /// finger landed.
        /// </summary>
        private Vector3 touchOffset;
        /// <summary>
        /// Per-component sign of touchOffset at the time it was set. ReduceTouchOffset uses it to
        /// let only movement toward the anchor use up the offset.
        /// </summary>
        private Vector3 offsetSign;

        private Piece interactionTarget;
        private Vector3i interactionAxis;
        private Vector3i interactionAnchor;
        /// <summary>
        /// Number of tiles along interactionAxis the player has asked to push. Update turns each
        /// one into a queued move and counts it down once the walking path is used up.
        /// </summary>
        private int acceptedInteractionsAlongAxis;
        private LeanTreeOnSelect leanTarget;
        private bool projectedToDropInWater;
        private bool projectedToBump;
        /// <summary>
        /// Set when a height-2 log is pushed across its length. In that case MouseUp accepts
        /// exactly one step, whatever the drag length.
        /// </summary>
        private bool rollingInteraction;

        /// <summary>
        /// Tiles to walk. Update treats path[0] as the tile just left and queues a move toward
        /// path[1], so a path needs at least two entries before any step happens.
        /// </summary>
        private List<Vector3i> path;
        /// <summary>
        /// True when the last entry cannot be walked onto from the one before it. The path then
        /// ends at a target tile, such as a piece to push or a hut, rather than a standing tile.
        /// </summary>
        private bool pathTrimmed;
        private int pathProgress = 0;
        /// <summary>
        /// Frame in which the path was last computed. Update only advances the path on a later
        /// frame.
        /// </summary>
        private int pathFrame = 0;

        /// <summary>
        /// Set when an interaction began by dragging onto a piece rather than pressing on it. The
        /// anchor and direction are kept so that dragging back behind the start can cancel it.
        /// </summary>
        private bool fromDrag;
        private Vector3i fromDragAnchor;
        private Vector3i fromDragDirection;

        private List<Piece> visiblePieces;

        /// <summary>
        /// Pushoff mode covers a raft resting at height 0. The raft and its anchor are kept so a
        /// failed push can fall back to walking to the raft and keep it as the target.
        /// </summary>
        private bool pushoffInteraction;
        private Piece pushoffTarget;
        private Vector3i pushoffAnchor;

        /// <summary>
        /// Last gridMovement.moveCount seen. Update advances only when the two differ, which means
        /// a move has finished. FinishMouseUp and Update set it to -1 so the next check differs.
        /// </summary>
        private float lastMoveCount;

        /// <summary>
        /// Within this many seconds after the press, projectionLimited stays set and the accepted
        /// push count is capped at 1, so a quick flick pushes a single tile.
        /// </summary>
        public float quickSwipeTimeThreshold = 0.25f;
        private bool projectionLimited;

        /// <summary>
        /// Floating raft at which a flip projection stopped. UpdateInteractionPreview draws it as a
        /// ghost raft.
        /// </summary>
        private Piece limitingRaft;

        private void Awake()
        {
            // The path list is created here and never replaced. Every later method clears it or
            // fills it in place.
            path = new List<Vector3i>();
            pathProgress = 0;
        }

        private void OnEnable()
        {
            simulator.history.onUndo.AddListener(onUndo);
            Events.islandReset += OnIslandReset;
            Events.gameStateChanged += OnGameStateChanged;
            Events.cursorDown += MouseDown;
            Events.cursorMove += MouseMove;
            Events.cursorUp += MouseUp;
            Config.useTouchControls = true;

            visiblePieces = new List<Piece>(256); // Count should expand to max on first use
        }

        /// <summary>
        /// Called from outside to drop touch control mid-gesture. A tree that is leaning because of
        /// the current interaction is told to stop leaning; all path and interaction state is
        /// cleared and the press is released.
        /// </summary>
        public void ExitTouchControls()
        {
            // If in the middle of an interaction, need to turn off leans.
            if (interactionTarget != null && interactionTarget.type == PieceType.Tree) {
                leanTarget = interactionTarget.GetComponent<LeanTreeOnSelect>();
                if (leanTarget != null) {
                    leanTarget.StopLean();
                }
            }
            else {
                leanTarget = null;
            }

            // Stop pathfinding.
            CancelAllPathing();
            mouseIsDown = false;
        }

        private void OnDisable()
        {
            Events.islandReset -= OnIslandReset;
            Events.gameStateChanged -= OnGameStateChanged;
            Events.cursorDown -= MouseDown;
            Events.cursorMove -= MouseMove;
            Events.cursorUp -= MouseUp;
            // While the application is quitting, the history listener removal and the Config reset
            // are skipped; the event unsubscriptions above still run.
            if (!Globals.quitting)
            {
                simulator.history.onUndo.RemoveListener(onUndo);
                Config.useTouchControls = false;
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // On mobile, losing focus cancels any interaction and path so that nothing resumes
            // when the app comes back.
            if (!hasFocus && Application.isMobilePlatform)
                CancelAllPathing();
        }

        void MouseDown()
        {
            // Ignored when the game state does not allow touch movement or the resetter is
            // running.
            if (!InputAllowed())
                return;

            // A second press while one is still held is ignored, so the first gesture keeps its
            // state.
            if (mouseIsDown)
			{
                return;
            }

            // A press over UI is ignored only while the HUD buttons are interactable. When they
            // are not, the press reaches the world.
            if (IsPointerOverUIObject() && simulator.hud.buttons.interactable)
            {
                return;
            }

            // Starts a new state-change group in the history and finishes any move in progress.
            // Path planning below then starts from a settled gridMovement.position.
            simulator.history.IncrementStateChangeGroupID();
            gridMovement.FinishCurrentMove();

            // A sleeping player is woken by queuing a south move before any path is planned.
            if (gridMovement.sleeping)
            {
                gridMovement.SetQueuedMove(Vector3i.south, true, true, true, false, false);
            }

            // Takes a snapshot of the move count so that Update does not treat a move finished
            // before this press as progress on the new path.
            lastMoveCount = gridMovement.moveCount;

            path.Clear();

            // Resets the path finder's state only when the history group index has changed since
            // the last reset, so repeated presses within one group reuse it.
            if (lastPathfindingResetIndex != simulator.history.GetCurrentStateChangeGroupIndex())
            {
                PathFinding.Reset();
                lastPathfindingResetIndex = simulator.history.GetCurrentStateChangeGroupIndex();
            }

            CancelInteraction();

            lastMousePosition = Input.mousePosition;
            // The tile under the finger is found while ignoring movable pieces, warp points and
            // obstacles. The result is the ground beneath them, which the walking fallbacks below
            // use.
            lastTilePosition = SnapMouseToTile(lastMousePosition, PieceType.Tree | PieceType.Log | PieceType.Raft | PieceType.WarpPoint | PieceType.Obstacle);
            // Every press begins limited to a single push step. UnsetProjectionLimiter lifts the
            // limit once quickSwipeTimeThreshold has passed.
            projectionLimited = true;
            fromDrag = false;

            crossedTapThreshold = false;
            initialTouchPosition = Input.mousePosition;
            mouseIsDown = true;
            timeAtMouseDown = Time.realtimeSinceStartup;

            Camera camera = GameplayCamera.MainCamera;

            // First looks for trees, logs or rafts within finger reach. Rocks also count when the
            // pressed tile touches a raft edge.
            var target = GetClosestInteractablePieceInRadius(Input.mousePosition, fingerRadius, PieceType.Tree | PieceType.Log | PieceType.Raft, true);

            pushoffInteraction = false;
            // invertMouse is cleared here so that a raft pushoff from an earlier press does not
            // flip the drag counting of this one.
            invertMouse = false;

            if (target.Item1 != null)
			{
                interactionTarget = target.Item1;
                interactionAnchor = target.Item2;
                interactionAxis = Vector3i.zero;
                lastDirectionChecked = Vector3i.zero;

                // The highlight uses the piece's world x and z, with its grid height scaled by
                // 0.25 to get a world y.
                if (TypeIsMovable(interactionTarget.type))
                {
                    interactionHighlight.MoveTo(new Vector3(interactionTarget.transform.position.x, interactionTarget.position.y * 0.25f, interactionTarget.transform.position.z));

                    // interactionAxis was just zeroed, so a lean left over from an earlier press
                    // is reset to no direction before leanTarget is replaced below.
                    if (leanTarget != null) {
                        leanTarget.SetDirection(interactionAxis);
                    }
                }

                leanTarget = null;
                
                if (interactionTarget.type == PieceType.Tree)
				{
                    leanTarget = interactionTarget.GetComponent<LeanTreeOnSelect>();
                    Events.treeHit?.Invoke(interactionTarget as TreeLog);

                    //update which log highlight is visible
                    if (interactionTarget.renderers.Count > 2)
					{
                        //Need to determine which candidate log mesh is visible
                        var mesh = interactionTarget.renderers[2].GetComponent<MeshFilter>().mesh;

                        if (mesh != null)
						{
                            // The third renderer supplies the ghost mesh for a tree. Trees taller
                            // than 5 and one named variant get their own ghost flags.
                            ghostLog.SetMesh(mesh, interactionTarget.height > 5, interactionTarget.name.Contains("Tall Split Log B"));
						}
					}
				}
                else if (interactionTarget.type == PieceType.Log && interactionTarget.renderers.Count > 0)
				{
                    //update which log highlight is visible
                    var mesh = interactionTarget.renderers[0].GetComponent<MeshFilter>().mesh;

                    if (mesh != null)
					{
                        ghostLog.SetMesh(mesh, ObjectIsLong(interactionTarget), interactionTarget.name.Contains("Tall Split Log B"));
					}
                }


                // A raft sitting at water height switches to pushoff mode, where the swipe moves
                // the raft itself by pushing off the land next to it.
                if (interactionTarget.type == PieceType.Raft && interactionTarget.position.y == 0)
                {
                    pushoffInteraction = true;
                    pushoffTarget = interactionTarget;
                    pushoffAnchor = interactionAnchor;
                }

                // The offset aims later drag coordinates at the anchor tile, so the drag counts
                // from the piece and not from the finger.
                SetTouchOffsetToTile(interactionAnchor);

                lastTilePosition = interactionAnchor;
                PathTo(lastTilePosition);
                if (leanTarget != null)
				{
                    // The tree starts leaning only if a path to it exists or the player is already
                    // directly beside it, one cardinal step away at water level.
                    if (path.Count <= 0 && !(lastTilePosition - gridMovement.position).AtWater().IsCardinal())
                    {
                        // No path to interactable
                    }
					else
					{
                        leanTarget.StartLean();
                    }
				}
            }
            else
			{
                // With no movable piece in reach, looks for warp points and obstacles instead.
                // Pieces whose names begin with "Blocker" are skipped.
                target = GetClosestInteractablePieceInRadius(Input.mousePosition, fingerRadius, PieceType.WarpPoint | PieceType.Obstacle, false);
                if (target.Item1 != null && target.Item1.name.IndexOf("Blocker") != 0)
                {
                    if (!TryCoffeePath(target.Item1))
                    {
                        // Huts and benches get their own path from TryCoffeePath. Other objects
                        // are walked to at the footprint tile nearest the player.
                        Vector3i passNearestTile = GetNearestTileInObjectToPosition(target.Item1, gridMovement.position);
                        PathTo(passNearestTile);
                    }
                }
                else
                {
                    // Pressing the player's own tile plans no path.
                    if (lastTilePosition.AtWater() == gridMovement.position.AtWater())
                    {
                        path.Clear();
                    }
                    else
                    {
                        TryStrictPathTo(lastTilePosition);

                        //remove hanging step if second to last step isn't valid
                        if (path.Count > 0 && !ValidPathStep(path.Count-2))
                        {
                            path.RemoveAt(path.Count - 1);
                            pathTrimmed = false;
                        }
                        
                        //no path found, cancel interaction
                        if (path.Count == 0 && !WillSitOnTap())
                        {
                            Piece pieceAt = simulator.board.GetPhysicalPieceAtFlat(lastTilePosition);
                            if (pieceAt != null)
                            {
                                Island island = pieceAt.island;
                                // A landmark without an island borrows the island of the first
                                // piece found in its footprint that has one.
                                if (island == null && pieceAt.type == PieceType.Landmark) 
                                    foreach (var piece in simulator.board.GetPhysicalPiecesIntersectingFlat(pieceAt.bounds))
                                        if (piece.island != null) 
                                        {
                                            island = piece.island;
                                            break;
                                        }
                                if (island == null)
                                {
                                    Debug.Log("The piece clicked on has no associated island " + pieceAt.name);
                                    mouseIsDown = false;
                                }
                                else if (!island.GetVisited() && (!TypeMatch(pieceAt.type, PieceType.Rocks) || Vector3i.ManhattanDistance(gridMovement.position.AtWater(), lastTilePosition.AtWater()) > 2))
                                {
                                    mouseIsDown = false;
                                }
                            }
                            else if (lastTilePosition.AtWater() == gridMovement.position.AtWater() + Vector3i.north)
                            {
                                // Popcorn Hut teles player 1 forward, which would mess up this check
                                SetTouchOffsetToTile(gridMovement.position);
                                path.Clear();
                            }
                            else
                            {
                                mouseIsDown = false;
                            }
                        }
                    }
                }
            }

            if (target.Item1 != null && target.Item1.type == PieceType.WarpPoint )
				{
                // The warp point's sound plays only if a path to it exists or the player is one
                // cardinal step from it.
                if (path.Count <= 0 && !(target.Item1.position - gridMovement.position).AtWater().IsCardinal())
                {
                    // No path to warp
                }
                else
                {
                    Globals.sounds.tapPostbox.Play();
                }
            }

            if (mouseIsDown)
                gameplayCamera.pauseTransitions = true;

            pathPreview.Show();
            UpdatePathPreview();
        }

        void MouseMove()
        {
            if (mouseIsDown)
            {
                // A second finger cancels everything and ends the press, so multi-touch gestures
                // never plan moves.
                if (Input.touchCount >= 2)
                {
                    CancelAllPathing();
                    FinishMouseUp();
                    return;
                }

                if (!crossedTapThreshold)
                {
                    // This block runs once per press, on the first move past the tap threshold. It
                    // turns the press into either a push or a walk.
                    if (OverTapThreshold(Input.mousePosition, initialTouchPosition))
                    {
                        crossedTapThreshold = true;

                        // Try to turn drag into interaction
                        if (interactionTarget)
                        {
                            // The axis is the dominant component of the screen swipe since the
                            // press began. lastDirectionChecked records it so that
                            // UpdateInteractionState does not test it again.
                            interactionAxis = DirectionFromVector(Input.mousePosition - initialTouchPosition);
                            lastDirectionChecked = interactionAxis;

                            if (pushoffInteraction)
                            {
                                // Pushoff along the swipe. If the land behind the raft (on the
                                // side opposite the swipe) qualifies, that land becomes the target
                                // and the axis is reversed, so the player pushes against it and
                                // the raft moves along the swipe. invertMouse then flips the sign
                                // of later drag counting.
                                if (CanRaft(interactionTarget, interactionAnchor, interactionAxis))
                                {
                                    interactionTarget = RaftPushTarget(interactionTarget, interactionAnchor, interactionAxis);
                                    interactionAnchor = raftPushTargetPosition;
                                    interactionAxis = -interactionAxis;
                                    StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                    // touchOffset is added to lastMousePosition to match the
                                    // offset-adjusted coordinates used from here on, and
                                    // lastTilePosition restarts from the first anchor that
                                    // StartInteraction recorded.
                                    lastMousePosition += touchOffset;
                                    lastTilePosition = initialAnchor;
                                    acceptedInteractionsAlongAxis = 1;
                                        invertMouse = true;
                                }
                                else if (CanRaft(interactionTarget, interactionAnchor, -interactionAxis))
                                {
                                    interactionTarget = RaftPushTarget(interactionTarget, interactionAnchor, -interactionAxis);
                                    interactionAnchor = raftPushTargetPosition;
                                    StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                    lastMousePosition += touchOffset;
                                    lastTilePosition = initialAnchor;
                                    acceptedInteractionsAlongAxis = 1;
                                }
                                else
                                {
                                    // The raft cannot be pushed either way, so the press falls
                                    // back to walking toward the current drag tile.
                                    CancelInteraction();
                                    PathTo(nextTilePosition);
                                }
                            }
                            else
                            {
                                if (CanInteract(interactionTarget, interactionAnchor, interactionAxis))
                                {
                                    StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                    lastMousePosition += touchOffset;
                                    lastTilePosition = initialAnchor;
                                    acceptedInteractionsAlongAxis = 1;
                                }
                                else if (TryInteractionStack(interactionAnchor, interactionAxis))
                                {
                                    lastMousePosition += touchOffset;
                                    lastTilePosition = initialAnchor;
                                }
                                else if (TypeMatch(interactionTarget.type, PieceType.Rocks))
                                {
                                    CancelInteraction();
                                    PathTo(nextTilePosition);
                                }
                                else
                                {
                                    // Other pieces stay selected with no axis, so
                                    // UpdateInteractionState can try other directions as the
                                    // finger moves.
                                    interactionAxis = Vector3i.zero;
                                }
                            }
                        }
                        else
                        {
                            // THE PUSH CAN START!!!
                            if (lastTilePosition == gridMovement.position)
                            {
                                var direction = DirectionFromVector(Input.mousePosition - initialTouchPosition);
                                var target = lastTilePosition + direction;
                                var piece = simulator.board.GetHighestPlatformAt(target);

                                if (piece && TypeMatch(piece.type, PieceType.InteractablePlatforms))
                                {
                                    interactionTarget = piece;
                                    interactionAnchor = target;
                                    interactionAnchor.y = piece.position.y;
                                    // The offset is aimed one tile past the target, so the
                                    // finger's current spot counts as already one step along the
                                    // push.
                                    SetTouchOffsetToTile(target + direction);
                                    lastMousePosition += touchOffset;

                                    if (CanInteract(piece, target, direction))
                                    {
                                        lastDirectionChecked = direction;
                                        interactionAxis = direction;
                                    }
                                    else if (TryInteractionStack(target, direction))
                                    {
                                        lastDirectionChecked = direction;
                                        interactionAxis = direction;
                                    }
                                    else
                                    {
                                        lastDirectionChecked = Vector3i.zero;
                                        interactionAxis = Vector3i.zero;
                                    }

                                    lastTilePosition = target;

                                    if (interactionAxis != Vector3i.zero)
                                    {
                                        interactionHighlight.MoveTo(new Vector3(interactionTarget.transform.position.x, interactionTarget.position.y * 0.25f, interactionTarget.transform.position.z));
                                    }
                                }
                                else
                                {
                                    // With nothing pushable next to the player, the swipe just
                                    // walks to the neighbouring tile.
                                    SetTouchOffsetToTile(target);
                                    PathTo(target);
                                }
                            }
                        }
                    }
                }

                // Trying to drag into interaction?
                if (interactionTarget)
                {
                    // During an interaction, finger movement toward the anchor uses up the
                    // remaining offset. The drag tile is then read on the plane at the anchor's
                    // height.
                    ReduceTouchOffset(Input.mousePosition + touchOffset - lastMousePosition);
                    nextTilePosition = GetTilePositionOnPlane(Input.mousePosition + touchOffset, interactionAnchor.y);
                    UpdateInteractionState();
                    lastTilePosition = nextTilePosition;
                }
                else
                {
                    // Drag into interaction? This is a "shortcut" to a swipe that starts this interaction
                    nextTilePosition = SnapMouseToTile(Input.mousePosition, PieceType.Tree | PieceType.Log | PieceType.Raft | PieceType.WarpPoint | PieceType.Obstacle);

                    if (nextTilePosition != lastTilePosition)
                    {
                        var tile = nextTilePosition;
                        var dir = nextTilePosition - lastTilePosition;
                        var piece = simulator.board.GetHighestPlatformAt(tile);

                        if (piece && TypeMatch(piece.type, PieceType.InteractablePlatforms))
                        {
                            // Logs lying at water height are skipped and cannot be dragged into.
                            if ( piece.type != PieceType.Log || piece.position.y != 0 )
                            {
                                // Start interaction
                                interactionTarget = piece;
                                interactionAnchor = tile;
                                interactionAnchor.y = piece.position.y;
                                // The offset points one tile past the entered tile along the
                                // overall swipe direction, so the finger sits one step into the
                                // push.
                                SetTouchOffsetToTile(tile + DirectionFromVector(Input.mousePosition - initialTouchPosition));
                                lastMousePosition += touchOffset;

                                if (interactionTarget.type == PieceType.Raft && interactionTarget.position.y == 0)
                                {
                                    pushoffInteraction = true;
                                    pushoffTarget = interactionTarget;
                                    pushoffAnchor = interactionAnchor;
                                }

                                if (CanInteract(piece, tile, dir))
                                {
                                    lastDirectionChecked = dir;
                                    interactionAxis = dir;
                                }
                                else if (TryInteractionStack(tile, dir))
                                {
                                    lastDirectionChecked = dir;
                                    interactionAxis = dir;
                                }
                                else
                                {
                                    lastDirectionChecked = Vector3i.zero;
                                    interactionAxis = Vector3i.zero;
                                }

                                if (interactionAxis != Vector3i.zero)
                                {
                                    interactionHighlight.MoveTo(new Vector3(interactionTarget.transform.position.x, interactionTarget.position.y * 0.25f, interactionTarget.transform.position.z));

                                    // Only the first drag-started push records fromDragAnchor and
                                    // fromDragDirection and calls StartInteraction. Later tile
                                    // crossings change target and axis only.
                                    if (!fromDrag)
                                    {
                                        fromDrag = true;
                                        fromDragAnchor = interactionAnchor;
                                        fromDragDirection = interactionAxis;

                                        StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                        acceptedInteractionsAlongAxis = 1;
                                    }
                                }

                                lastTilePosition = tile;
                            }
                        }
                        else
                        {
                            // Walking while dragging: huts and benches go through TryCoffeePath,
                            // landmarks are walked to at their nearest footprint tile, and any
                            // other tile is pathed to directly.
                            if (!TryCoffeePath(piece))
                            {
                                SetTouchOffsetToTile(tile);

								Piece landmark = GetPieceOfTypeAt(tile, PieceType.Landmark);
                                if (landmark != null)
                                {
                                    PathTo(GetNearestTileInObjectToPosition(landmark, gridMovement.position));
                                }
                                else
                                {
                                    PathTo(tile);
                                }
                            }
                        }

                        lastTilePosition = nextTilePosition;
                    }
                }

                // Stored with the offset included, so the next ReduceTouchOffset delta measures
                // only the real finger movement.
                lastMousePosition = Input.mousePosition + touchOffset;

                UpdateInteractionPreview();
                UpdatePathPreview();
            }
        }
		void MouseUp()
        {
            if (!mouseIsDown)
            {
                return;
            }

            // The press never passed the tap threshold. The tap becomes a vector from the player
            // to the tile under the finger, read on the player's own height plane.
            if (!crossedTapThreshold)
            {
                // Treat as tap
                Vector3i tap = GetTilePositionOnPlane(Input.mousePosition, gridMovement.position.y) - gridMovement.position;

                if (tap.IsCardinal())
                {
                    // Check for less desirable forward push
                    if (TapPushIsPossible(gridMovement.position, tap))
                    {
                        // A tap on a cardinal neighbour queues that move directly and drops any
                        // path.
                        gridMovement.SetQueuedMove(tap, true);
                        path.Clear();

                        pathPreview.FadeOut();

                        Piece tapPush = simulator.board.GetHighestPlatformAt(gridMovement.position + tap);

                        // Tapping into a landmark that does not hug sets one accepted step along
                        // the tap. Update then queues one further move in that direction once the
                        // path is empty.
                        if (tapPush != null && tapPush.type == PieceType.Landmark && (tapPush as Landmark).interactionBehaviour != Landmark.InteractionBehaviour.Hug)
                        {
                            interactionAxis = tap;
                            acceptedInteractionsAlongAxis = 1;
                        }
                    }
                }
                else if (tap == Vector3i.zero)
                {
                    // Check for less desirable "step forward" if head is not blocked but could be
                    if (!simulator.board.GetPhysicalPieceBelow(gridMovement.position + gridMovement.direction + Vector3i.up))
                    {
                        // Tapping the player's own tile steps forward in the facing direction, but
                        // only when no piece sits below the tile one level up ahead.
                        gridMovement.SetQueuedMove(gridMovement.direction, false);
                        path.Clear();

                        pathPreview.ClearPath();
                    }
                }
                else
				{
                    //could have tapped on water object adjacent to an island
                    var pass = GetClosestInteractablePieceInRadius(Input.mousePosition, fingerRadius, PieceType.WarpPoint | PieceType.Obstacle);
                    if (pass.Item1 != null && pass.Item1.name.IndexOf("Blocker") != 0)
                    {
                        if (!TryCoffeePath(pass.Item1))
                        {
                            PathTo(GetNearestTileInObjectToPosition(pass.Item1, gridMovement.position));
                        }
                    }

                }
            }

            if (path.Count == 1)
            {
                Vector3i waterStep = path[0] - gridMovement.position;
                waterStep = waterStep.AtWater();

                if (waterStep.IsCardinal())
				{
                    // Update needs a from-tile and a to-tile. A one-entry path that is a single
                    // cardinal step therefore gets the player's position put in front of it, for
                    // example [B] becomes [P, B].
                    path.Insert(0, gridMovement.position);
                }
            }

            //special case for Dinghy Dock
            if (path.Count > 0)
			{
                Piece check = simulator.board.GetHighestPlatformAt(path[path.Count-1]);
                if (check != null)
				{
					// For a dock on one particular island, the path is extended one tile west and
					// marked trimmed, so Update handles that extra tile as the final step.
					if (check.island.id.uid == 2239 && check.name.Contains("Dock"))
					{
						path.Add((path[path.Count-1] + Vector3i.west));
						pathTrimmed = true;
					}
				}
			}

            if (interactionTarget)
            {
                // Rolls and trees take exactly one step. Other pushes are capped at the projected
                // limit. A limit of 0 still gives one step, so the push is attempted and the bump
                // is seen.
                if (rollingInteraction || interactionTarget.type == PieceType.Tree) {
                    acceptedInteractionsAlongAxis = 1;
                }
                else if (acceptedInteractionsAlongAxis > interactionDistanceLimit) {
                    acceptedInteractionsAlongAxis = interactionDistanceLimit;

                    // Found projected distance to nothing because target cannot be dragged
                    if (interactionDistanceLimit == 0) {
                        acceptedInteractionsAlongAxis = 1;
                    }
                }

                // Failsafe for missing end of path for edge cannot type atm
                if (!ValidPathStep(path.Count - 2) && interactionTarget.type == PieceType.Obstacle && acceptedInteractionsAlongAxis <= 0 && path.Count >= 2) {
                    if (simulator.board.GetHighestPlatformAt(path[path.Count - 2])?.type == PieceType.Raft) {
                        pathTrimmed = false;
                    }
                    else if (simulator.board.GetRaftGroupUnder(new Boundsi(path[path.Count - 2], path[path.Count - 2])) != null) {
                        pathTrimmed = false;
                    }

                    path.RemoveAt(path.Count - 1);
                }

                interactionHighlight.Hide();
            }

            if (path.Count > 0)
            {
                // Auto camera targeting is cleared for any path. For a plain walk ending over
                // exactly one island other than the current one, that island becomes the camera's
                // target.
                simulator.gameplayCamera.SetTargetIslandForAutoSet(null);

                if (interactionTarget == null)
                {
                    List<Island> islands = simulator.GetIslandsBelow(path[path.Count - 1]);

                    if (islands.Count == 1)
                    {
                        if (islands[0] != simulator.island)
                        {
                            simulator.gameplayCamera.SetTargetIslandForAutoSet(islands[0]);
                        }
                    }
                }
            }

            FinishMouseUp();
        }

		/// <summary>
		/// Decides whether a tap on a neighbour queues a move. Once more than five unique islands
		/// have been visited it always does. Before that, a tree, log or raft the player cannot
		/// step onto blocks the tap; for example, tapping toward a tall log from flat ground
		/// returns false.
		/// </summary>
		private bool TapPushIsPossible(Vector3i position, Vector3i direction)
		{
            if (simulator.progress.profile.islandsVisitedUnique.Count > 5)
			{
                return true;
			}

            Piece el = simulator.board.GetHighestPlatformAt(position);
			Piece dest = simulator.board.GetHighestPlatformAt(position + direction);
			if (dest == null || !TypeMatch(dest.type, PieceType.Tree | PieceType.Log | PieceType.Raft))
			{
				return true;
			}
			if (simulator.CanPlayerMoveBetweenPlatforms(direction, el, dest))
			{
				return true;
			}

			return false;
		}

		void FinishMouseUp()
		{
            // Resetting lastMoveCount makes Update see a change on its next eligible frame, so the
            // first path step or push step is queued without waiting for a move.
            lastMoveCount = -1;

            ghostLog.FadeOut();

            // Cleared so that the next StartInteraction records a fresh initialAnchor for the next
            // press.
            initialAnchorSet = false;

            mouseIsDown = false;
            gameplayCamera.pauseTransitions = false;
            projectionLimited = false;
		}

        private bool WillSitOnTap()
        {
            // Same tap vector as MouseUp. It is true only for a cardinal neighbour with nothing
            // below the tile one level up there, the same test MouseUp uses for its forward step.
            Vector3i tap = GetTilePositionOnPlane(Input.mousePosition, gridMovement.position.y) - gridMovement.position;

            if (tap.IsCardinal())
                if (!simulator.board.GetPhysicalPieceBelow(gridMovement.position + tap + Vector3i.up))
                    return true;

            return false;
        }

        //unsets if slide interactions was too slow
        void UnsetProjectionLimiter(bool updatePreview = false)
        {
            // Only a limited projection has anything to lift.
            if (!projectionLimited)
                return;

            // A limit with no target has nothing to lift.
            if (interactionTarget == null)
                return;

            if (Time.realtimeSinceStartup - timeAtMouseDown >= quickSwipeTimeThreshold)
            {
                projectionLimited = false;
            }

            if (!projectionLimited)
            {
                // The accepted count is recomputed from how far the drag tile lies along the axis
                // from the first anchor, taking the product component by component and summing it.
                // For example, anchor (3,·,5), drag tile (6,·,5) and axis (1,0,0) give 3.
                acceptedInteractionsAlongAxis = Vector3i.Sum((nextTilePosition.AtWater() - (initialAnchorSet ? initialAnchor : interactionAnchor).AtWater()) * interactionAxis);

                if (acceptedInteractionsAlongAxis < 0)
                    acceptedInteractionsAlongAxis = 0;

                if (projectionLimited && acceptedInteractionsAlongAxis > 1)
                    acceptedInteractionsAlongAxis = 1;

                if (updatePreview) {
                    UpdateInteractionPreview();
                }
            }
        }

        /// <summary>
        /// Runs the gesture's result. Each frame it may lift the projection limit. When the cursor
        /// is up, a move has finished and the path is at least a frame old, it queues exactly one
        /// move.
        /// </summary>
        void Update()
        {
            if (!InputAllowed())
                return;

            UnsetProjectionLimiter(true);

            if (!ScreenInput.cursorIsDown && (lastMoveCount != gridMovement.moveCount && Time.frameCount > pathFrame))
			{
                lastMoveCount = gridMovement.moveCount;

                if (path.Count >= 2)
                {
                    // A trimmed two-entry path ends on a target, not a standing tile. The step
                    // toward it is queued only when the top piece there is not a tree, log or
                    // raft. The path is then dropped and a new history group begins.
                    if (path.Count == 2 && pathTrimmed)
                    {
                        Piece adjust = simulator.board.GetHighestPlatformAt(path[1]);

                        if (!TypeIsMovable(adjust.type))
                        {
                            gridMovement.SetQueuedMove((path[1] - gridMovement.position).AtWater(), true, false, false, false, true);
                        }
                        
                        lastMoveCount = -1;
                        path.Clear();
                        simulator.history.IncrementStateChangeGroupID();
                    }
                    else
                    {
                        // The next step is the flattened offset from the player to path[1].
                        // path[0] is removed so the following step becomes path[0] to path[1].
                        gridMovement.SetQueuedMove((path[1] - gridMovement.position).AtWater(), true, false, false, false, true);

                        if (path.Count > 0)
                        {
                            path.RemoveAt(0);
                        }
                    }

                    // Fewer than two entries left means nothing remains to walk, so the preview
                    // fades out.
                    if (path.Count >= 2)
                    {
                        UpdatePathPreview();
                    }
                    else
                    {
                        pathPreview.FadeOut();
                    }
                }
                else if (acceptedInteractionsAlongAxis > 0)
                {
                    // With the path used up, each finished move releases one accepted push step
                    // along the interaction axis until the count reaches 0.
                    gridMovement.SetQueuedMove(interactionAxis, true, false, false, false, true);
                    acceptedInteractionsAlongAxis--;
                }
            }
        }

        // Controls overlaying Canvas-UI space shouldn't respond to interaction in 3D space
        bool IsPointerOverUIObject()
        {
            var eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();

            UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);

            // Any raycast hit from the UI event system counts as being over UI.
            return results.Count > 0;
        }

        /// <summary>
        /// Clears the target, the accepted steps, the path and the drawn path together. It does not
        /// release a held press or touch the pushoff fields.
        /// </summary>
        void CancelAllPathing()
        {
            CancelInteraction();
            path.Clear();
            pathPreview.ClearPath();
        }

        void onUndo(List<Piece> pieces) {
            CancelAllPathing();
        }

        void OnIslandReset(Island island)
        {
            CancelAllPathing();
        }

        /// <summary>
        /// Leaving a state that allows input cancels pathing, except in the switches between
        /// Gameplay and RidingRaft, which keep the current path and interaction.
        /// </summary>
        void OnGameStateChanged() 
        {
            if (!InputAllowed())
            {
                if (GameState.Was(GameState.Gameplay) && GameState.Is(GameState.RidingRaft)) {
                    return;
                }
                if (GameState.Was(GameState.RidingRaft) && GameState.Is(GameState.Gameplay)) {
                    return;
                }
                CancelAllPathing();
            }
        }

        /// <summary>
        /// Advances the interaction as the drag tile changes. With no cardinal axis yet, it works
        /// one out from the drag. With an axis, it turns drag distance into accepted steps.
        /// </summary>
        private void UpdateInteractionState()
        {
            if (!interactionAxis.IsCardinal())
			{
                if (nextTilePosition != lastTilePosition && crossedTapThreshold)
				{
                    // The axis is the cardinal direction from the anchor to the drag tile. It is
                    // only re-tested when it differs from the last direction tried, so an
                    // unchanged rejected direction is not checked again every frame.
                    interactionAxis = (nextTilePosition - interactionAnchor).ToCardinal();
                    if (interactionAxis != lastDirectionChecked && interactionAxis.IsCardinal())
					{
                        if (pushoffInteraction)
						{
                            // Same pushoff choice as the first drag in MouseMove: push against the
                            // land behind the raft with a reversed axis and inverted counting, or
                            // against the land ahead, or else give up and walk.
                            if (CanRaft(interactionTarget, interactionAnchor, interactionAxis))
                            {
                                interactionTarget = RaftPushTarget(interactionTarget, interactionAnchor, interactionAxis);
                                interactionAnchor = raftPushTargetPosition;
                                interactionAxis = -interactionAxis;
                                StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                acceptedInteractionsAlongAxis = 1;
                                invertMouse = true;
                            }
                            else if (CanRaft(interactionTarget, interactionAnchor, -interactionAxis))
                            {
                                interactionTarget = RaftPushTarget(interactionTarget, interactionAnchor, -interactionAxis);
                                interactionAnchor = raftPushTargetPosition;
                                StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                acceptedInteractionsAlongAxis = 1;
                            }
                            else
                            {
                                CancelInteraction();
                                PathTo(nextTilePosition);
                            }
                        }
                        else
						{
                            // A direct push, or one on a piece stacked below, starts the
                            // interaction. The recursive call then runs the step-counting branch
                            // below in the same frame.
                            if (CanInteract(interactionTarget, interactionAnchor, interactionAxis) || TryInteractionStack(interactionAnchor, interactionAxis))
							{
                                StartInteraction(interactionTarget, interactionAnchor, interactionAxis);
                                if (interactionAxis.IsCardinal())
                                {
                                    UpdateInteractionState(); // Recursive, we want the new sister "state" to be melded inside this one
                                }
                            }
                            else if (TypeMatch(interactionTarget.type, PieceType.Rocks))
                            {
                                CancelInteraction();
                                PathTo(nextTilePosition);
                            }
                            else
                            {
                                interactionAxis = Vector3i.zero;
                            }
                        }
                        lastDirectionChecked = interactionAxis;
                    }
                    else
					{
                        // A drag that gives no cardinal direction, or repeats the last one tried,
                        // leaves the axis unset.
                        interactionAxis = Vector3i.zero;
                    }
                }
			}
            else
			{
                if (nextTilePosition != lastTilePosition && crossedTapThreshold)
                {
                    if (pushoffInteraction)
                    {
                        // Pushoff counts from the first anchor. invertMouse flips the sign when
                        // the axis was reversed, so dragging along the swipe stays positive.
                        acceptedInteractionsAlongAxis = Vector3i.Sum((nextTilePosition.AtWater() - initialAnchor.AtWater()) * interactionAxis);
                        if (invertMouse)
                        {
                            acceptedInteractionsAlongAxis *= -1;
                        }
                    }
                    else
                    {
                        acceptedInteractionsAlongAxis = Vector3i.Sum((nextTilePosition.AtWater() - (initialAnchorSet ? initialAnchor : interactionAnchor).AtWater()) * interactionAxis);
                    }

                    // Dragging a pushoff back to zero or behind drops the push. The player walks
                    // to the raft, and the raft stays targeted so another direction can be chosen.
                    if (pushoffInteraction && acceptedInteractionsAlongAxis <= 0)
                    {
                        CancelInteraction();
                        PathTo(pushoffAnchor);

                        interactionTarget = pushoffTarget;
                        interactionAnchor = pushoffAnchor;
                        invertMouse = false;
                    }
                    else
                    {
                        if (fromDrag)
                        {
                            // Dragging behind the tile where a drag-started push began cancels it
                            // and walks instead. Otherwise one step is added, because the finger
                            // is already on the piece.
                            if (Vector3i.Sum((nextTilePosition.AtWater() - fromDragAnchor.AtWater()) * fromDragDirection) < 0)
                            {
                                CancelInteraction();
                                PathTo(nextTilePosition);
                                fromDrag = false;
                                return;
                            }
                            else
                            {
                                acceptedInteractionsAlongAxis++;
                            }
                        }

                        if (acceptedInteractionsAlongAxis < 0)
                            acceptedInteractionsAlongAxis = 0;

                        if (projectionLimited && acceptedInteractionsAlongAxis > 1)
                            acceptedInteractionsAlongAxis = 1;

                        // Lateral offset of the drag from the axis line, measured along the axis
                        // rotated clockwise. It is 0 when the finger is back in line with the
                        // anchor.
                        int sign = Vector3i.Sum((nextTilePosition.AtWater() - interactionAnchor.AtWater()) * Vector3i.RotateClockwise(interactionAxis));

                        UnsetProjectionLimiter();

                        // Back on the anchor with no forward distance, the axis is released so a
                        // new direction can be picked. The lean, ghost and path are cleared with
                        // it.
                        if (sign == 0 && acceptedInteractionsAlongAxis == 0)
                        {
                            interactionAxis = Vector3i.zero;
                            lastDirectionChecked = interactionAxis;

                            if (leanTarget != null) {
                                leanTarget.SetDirection(interactionAxis);
                            }

                            ghostLog.Clear();
                            path.Clear();
                        }
                        else if (acceptedInteractionsAlongAxis < 0)
                        {
                            if (CanInteract(interactionTarget, interactionAnchor, -interactionAxis))
                            {
                                StartInteraction(interactionTarget, interactionAnchor, -interactionAxis);
                            }
                            else
                            {
                                lastDirectionChecked = -interactionAxis;

                                interactionAxis = Vector3i.zero;

                                if (leanTarget != null) {
                                    leanTarget.SetDirection(interactionAxis);
                                }

                                path.Clear();
                            }
                        }
                    }
                }
            }
        }

        private void CancelInteraction()
        {
            interactionTarget = null;
            interactionAxis = Vector3i.zero;
            lastDirectionChecked = Vector3i.zero;

            acceptedInteractionsAlongAxis = 0;

            if (leanTarget != null) {
                leanTarget.SetDirection(interactionAxis);
            }

            ghostLog.Clear();

            // Clearing this tells gridMovement the player is no longer walking toward a push.
            gridMovement.walkingToInteraction = false;
        }

        private void SetTouchOffsetToTile(Vector3i position)
        {
            Camera camera = GameplayCamera.MainCamera;
            // The offset runs from the finger to the tile's screen projection. It is later reduced
            // as the finger moves toward the tile.
            touchOffset = camera.WorldToScreenPoint(position.ToVector3()) - Input.mousePosition;
            offsetSign = new Vector3(Mathf.Sign(touchOffset.x), Mathf.Sign(touchOffset.y), Mathf.Sign(touchOffset.z));
        }

        /// <summary>
        /// Only the parts of a movement in the same direction as the offset use it up. For example,
        /// with an x offset of +40, a move of +15 leaves 25 and a move of -15 leaves 40. A
        /// component that overshoots zero, say 10 − 15, ends at 0 and does not change sign.
        /// </summary>
        private void ReduceTouchOffset(Vector3 delta)
        {
            if (Mathf.Sign(delta.x) != offsetSign.x)
                delta.x = 0;
            if (Mathf.Sign(delta.y) != offsetSign.y)
                delta.y = 0;
            if (Mathf.Sign(delta.z) != offsetSign.z)
                delta.z = 0;
            touchOffset -= delta;
            // A component that has been used up past zero is reset to 0.
            if (Mathf.Sign(touchOffset.x) != offsetSign.x)
                touchOffset.x = 0;
            if (Mathf.Sign(touchOffset.y) != offsetSign.y)
                touchOffset.y = 0;
            if (Mathf.Sign(touchOffset.z) != offsetSign.z)
                touchOffset.z = 0;
        }

        //
        // Get the nearest interactable object this point is over (or its adjacent tile give the direction of the line)
        //
        (Piece, Vector3i, Vector3i) FindPieceAlongTileLine(Vector3i start, Vector3i end)
        {
            // Walks grid tiles from start toward end at water level, stepping in x or z to follow
            // the line. It stops at the first tree, log or raft, returning the tile at the piece's
            // height and the last unit step. Equal start and end return nothing.
            start = start.AtWater();
            end = end.AtWater();

            Vector3i line = end - start;
            int sx = line.x > 0 ? 1 : -1;
            int sz = line.z > 0 ? 1 : -1;
            bool xMajor = line.x * line.x >= line.z * line.z;

            while (start != end)
            {
                int absx = (end.x - start.x) * sx;
                int absz = (end.z - start.z) * sz;
                // Each step goes along whichever axis has more distance left, with ties going to
                // the larger axis of the whole line. For example, (0,0) to (2,1) visits (1,0),
                // then (2,0) on the tie, then (2,1).
                bool xStep = absx > absz || ((absx == absz) && xMajor);

                if (xStep)
                    start.x += sx;
                else
                    start.z += sz;

                Piece piece = simulator.board.GetHighestPlatformAt(start);

                if (piece && TypeIsMovable(piece.type))
                {
                    return (piece, new Vector3i(start.x, piece.position.y, start.z), xStep ? new Vector3i(sx, 0, 0) : new Vector3i(0, 0, sz));
                }
            }

            return (null, Vector3i.zero, Vector3i.zero);
        }

        void PathToNearbyTile(Vector3 inputPosition)
        {
            // Collects the compass neighbours of the tile under the point (read on the height-2
            // plane) that hold any piece, sorted by distance from the point.
            Vector3 mousePos = GetWorldPositionOnPlane(inputPosition, 2);
            Vector3i origin = mousePos.ToVector3i();
            List<PositionAndDistance> options = new List<PositionAndDistance>();

            foreach (var d in Vector3i.compass)
            {
                if (simulator.board.GetPieceAtFlat<Piece>(origin + d))
                {
                    options.Add(new PositionAndDistance(origin + d, ((origin + d).ToVector3() - mousePos).magnitude));
                }
            }

            if (options.Count == 0)
            {
                return;
            }

            options.Sort(delegate (PositionAndDistance x, PositionAndDistance y)
            {
                return x.distance.CompareTo(y.distance);
            });

            // Tries each neighbour, nearest first, until one gives a non-empty, untrimmed path. If
            // none does, path keeps the result of the last attempt.
            for (int i = 0; i < options.Count; i++)
            {
                PathTo(options[i].position);

                if (path.Count != 0 && !pathTrimmed)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the footprint tile of target nearest to pos by squared flat distance, at the
        /// target's base height. On ties the first tile scanned wins, lowest x first, then lowest
        /// z. For example, a piece over x 2..4 and a pos at x 0 gives x 2.
        /// </summary>
        Vector3i GetNearestTileInObjectToPosition(Piece target, Vector3i pos)
        {
            float nearestDistance = float.MaxValue;
            Vector3i nearest = target.position;

			for (int x = target.bounds.min.x; x <= target.bounds.max.x; ++x)
			{
				for (int z = target.bounds.min.z; z <= target.bounds.max.z; ++z)
				{
                    float distSquared = (x - pos.x) * (x - pos.x) + (z - pos.z) * (z - pos.z);
                    if (distSquared < nearestDistance)
					{
                        nearestDistance = distSquared;
                        nearest = new Vector3i(x, target.position.y, z);
					}
				}
			}

            return nearest;
        }

        private static Vector3i GetTilePosition(Vector3 touchPosition)
        {
            return GetWorldPositionOnPlane(touchPosition, 2).ToVector3i();
        }

        private static Vector3i GetTilePositionOnPlane(Vector3 touchPosition, int y)
        {
            return GetWorldPositionOnPlane(touchPosition, y).ToVector3i();
        }

        private static Vector3 GetWorldPositionOnPlane(Vector3 touchPosition, int y)
        {
            // Grid heights are in quarter world units, so plane y = 2 is world height 0.5.
            return GameplayCamera.MainCamera.ScreenPointOnWorldPlane(touchPosition, y * 0.25f);
        }

        private bool OverTapThreshold(Vector3 point1, Vector3 point2)
        {
            point1 = GetWorldPositionOnPlane(point1, 2);
            point2 = GetWorldPositionOnPlane(point2, 2);

            // The threshold is 0.3 world units on the height-2 plane, not in pixels, so it follows
            // the camera zoom.
            return (point2 - point1).magnitude > 0.3f;
        }

        private void DrawTile(Vector3i position, Color C, float time = 2)
        {
            DrawTile(position.ToVector3(), C, time);
        }

        private void DrawTile(Vector3 position, Color C, float time = 2)
        {
            // Draws the outline of a one-unit square centred on position, using debug lines that
            // last time seconds.
            Debug.DrawLine(position + new Vector3(-.5f, 0, -.5f), position + new Vector3(-.5f, 0, .5f), C, time, false);
            Debug.DrawLine(position + new Vector3(-.5f, 0, -.5f), position + new Vector3(.5f, 0, -.5f), C, time, false);
            Debug.DrawLine(position + new Vector3(.5f, 0, -.5f), position + new Vector3(.5f, 0, .5f), C, time, false);
            Debug.DrawLine(position + new Vector3(-.5f, 0, .5f), position + new Vector3(.5f, 0, .5f), C, time, false);
        }

        private void DrawScreenLine(Vector2 pt1, Vector2 pt2, Color C, float time = 2)
        {
            Debug.DrawLine(GetWorldPositionOnPlane(pt1, 0), GetWorldPositionOnPlane(pt2, 0), C, time, false);
        }

        private void DrawWorldLine(Vector3 pt1, Vector3 pt2, Color C, float time = 2)
        {
            Debug.DrawLine(pt1, pt2, C, time, false);
        }

        private bool CCW(Vector2 A, Vector2 B, Vector2 C)
        {
            // Orientation test: true when A, B, C turn counter-clockwise, checked by comparing
            // cross-product terms.
            return (C.y - A.y) * (B.x - A.x) > (B.y - A.y) * (C.x - A.x);
        }

        private bool LinesIntersect(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
        {
            if ((A.x - B.x) * (C.y - D.y) - (A.y - B.y) * (C.x - D.x) != 0f)
                return false;
            return (CCW(A, C, D) != CCW(B, C, D)) && ((CCW(A, B, C) == CCW(A, B, D)) == false);
        }

        private Vector2 GetIntersectionPoint(Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2)
        {
            Vector2 A = A1 - A2;
            Vector2 B = B1 - B2;
            float denom = A.x * B.y - A.y * B.x;
            float a = A1.x * A2.y - A1.y * A2.x;
            float b = B1.x * B2.y - B1.y * B2.x;
            return new Vector2((a * B.x - b * A.x) / denom, (a * B.y - b * A.y) / denom);
        }

        private float PointToLineDistance(Vector2 pt, Vector2 A, Vector2 B)
        {
            Vector2 CminusA = B - A;
            // Distance from pt to segment AB. The projection parameter t is clamped to [0,1] so
            // the nearest point stays on the segment.
            float t = Mathf.Clamp01(((CminusA.x * (pt.x - A.x)) + (CminusA.y * (pt.y - A.y))) / ((CminusA.x * CminusA.x) + (CminusA.y * CminusA.y)));
            return ((new Vector2(A.x + (t * CminusA.x), A.y + (t * CminusA.y)) - pt).magnitude);
        }

        private float LineLineDistance(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
        {
            if (A != B && LinesIntersect(A, B, C, D))
                return 0.0f;
            // The minimum of the four endpoint-to-segment distances.
            return Mathf.Min(PointToLineDistance(A, C, D), PointToLineDistance(B, C, D), PointToLineDistance(C, A, B), PointToLineDistance(D, A, B));
        }

        /// <summary>
        /// Builds a list of physical pieces on screen from the current board and from every island
        /// whose bounds overlap the camera bounds grown by 2 tiles.
        /// </summary>
        private List<Piece> GetPiecesOnScreen()
        {
            Camera camera = GameplayCamera.MainCamera;
            List<Piece> onscreen = new List<Piece>();

			for (int i = 0; i < simulator.board.Pieces.Count; ++i)
			{
                AddIfOnScreen(simulator.board.Pieces[i], camera, onscreen);
			}

            Boundsi bounds = CameraExtensions.GetBounds(camera).GrowBy(Vector3i.one*2);
            foreach (var island in simulator.world.GetIslands())
            {
                if (bounds.IntersectsFlat(island.board.BoundsRef))
                {
                    for (int i = 0; i < island.board.Pieces.Count; ++i)
                    {
                        AddIfOnScreen(island.board.Pieces[i], camera, onscreen);
                    }
                }
            }

            return onscreen;
        }

        /// <summary>
        /// Tree stumps and non-physical pieces are skipped. A piece is appended once for each
        /// footprint tile that overlaps the viewport at its top height, or failing that at its base
        /// height, so a multi-tile piece can appear several times.
        /// </summary>
        private void AddIfOnScreen(Piece P, Camera mainCamera, List<Piece> onscreen)
		{
            if (P.type == PieceType.TreeStump)
            {
                return;
            }

            if (!P.IsPhysical())
			{
                return;
			}

            // Check for in bounds along multiple piece slices
            // Top
            int pTop = P.top.y;
            int pBot = P.position.y;

			for (int x = P.bounds.min.x; x <= P.bounds.max.x; ++x)
			{
				for (int z = P.bounds.min.z; z <= P.bounds.max.z; ++z)
				{
                    Vector2 pos = mainCamera.WorldToViewportPoint(new Vector3(x + 0.5f, pTop, z + 0.5f));
                    Vector2 neg = mainCamera.WorldToViewportPoint(new Vector3(x - 0.5f, pTop, z - 0.5f));
                    Vector3i position = new Vector3i(x, pTop, z);

                    // The tile's two corner projections must overlap the 0..1 viewport range on
                    // both axes.
                    bool inbounds = (pos.x >= 0 && neg.x <= 1 && pos.y >= 0 && neg.y <= 1);
                    if (inbounds)
                    {
                        onscreen.Add(P);
					}
					else
					{
                        pos = mainCamera.WorldToViewportPoint(new Vector3(x + 0.5f, pBot, z + 0.5f));
                        neg = mainCamera.WorldToViewportPoint(new Vector3(x - 0.5f, pBot, z - 0.5f));
                        if (pos.x >= 0 && neg.x <= 1 && pos.y >= 0 && neg.y <= 1)
                        {
                            onscreen.Add(P);
                        }
                    }
                }
			}
        }

        /// <summary>
        /// Finds the visible tile under the cursor, taking height into account. It first gathers
        /// the top tile of every visible footprint cell of the current board and of nearby islands,
        /// skipping ignoreType.
        /// </summary>
        private Vector3i SnapMouseToTile(Vector3 inputPosition, PieceType ignoreType = PieceType.TreeStump)
        {
            bool boundsInit = true;
            Boundsi bounds = new Boundsi();

            // A list of visible tiles, taking into account top height in tile-to-screen-space, and bottom heights if needed.
            List<Vector3i> tileList = new List<Vector3i>();

            Camera camera = GameplayCamera.MainCamera;

            for (int i = 0; i < simulator.board.Pieces.Count; ++i)
            {
                Piece P = simulator.board.Pieces[i];

                if (TypeMatch(P.type, ignoreType))
                    continue;
                if (!P.IsPhysical())
                    continue;

                // Check for in bounds along multiple piece slices
                // Top
                int pTop = P.top.y;
                // Bottom
                int pBot = P.position.y;

                for (int x = P.bounds.min.x; x <= P.bounds.max.x; ++x)
                {
                    for (int z = P.bounds.min.z; z <= P.bounds.max.z; ++z)
                    {
                        Vector2 pos = camera.WorldToViewportPoint(new Vector3(x + 0.5f, pTop, z + 0.5f));
                        Vector2 neg = camera.WorldToViewportPoint(new Vector3(x - 0.5f, pTop, z - 0.5f));
                        // Tiles are recorded at the piece's top height even when only the base
                        // slice was visible, because the top is what the cursor lands on.
                        Vector3i position = new Vector3i(x, pTop, z);

                        bool inbounds = (pos.x >= 0 && neg.x <= 1 && pos.y >= 0 && neg.y <= 1);
                        if (inbounds)
                        {
                            tileList.Add(position);
                            if (boundsInit)
                            {
                                boundsInit = false;
                                bounds = new Boundsi(position, position);
                            }
                            else
                            {
                                bounds.Encapsulate(position);
                            }
                        }
                        else
                        {
                            pos = camera.WorldToViewportPoint(new Vector3(x + 0.5f, pBot, z + 0.5f));
                            neg = camera.WorldToViewportPoint(new Vector3(x - 0.5f, pBot, z - 0.5f));
                            if (pos.x >= 0 && neg.x <= 1 && pos.y >= 0 && neg.y <= 1)
                            {
                                tileList.Add(position);
                                if (boundsInit)
                                {
                                    boundsInit = false;
                                    bounds = new Boundsi(position, position);
                                }
                                else
                                {
                                    bounds.Encapsulate(position);
                                }
                            }
                        }
                    }
                }
            }

            Boundsi boardBounds = CameraExtensions.GetBounds(camera).GrowBy(Vector3i.one * 2);
            foreach (var island in simulator.world.GetIslands())
            {
                if (boardBounds.IntersectsFlat(island.board.BoundsRef))
                {
                    for (int i = 0; i < island.board.Pieces.Count; ++i)
                    {
                        Piece P = island.board.Pieces[i];

                        if (TypeMatch(P.type, ignoreType))
                            continue;
                        if (!P.IsPhysical())
                            continue;

                        // Check for in bounds along multiple piece slices
                        // Top
                        int pTop = P.top.y;
                        // Bottom
                        int pBot = P.position.y;

                        for (int x = P.bounds.min.x; x <= P.bounds.max.x; ++x)
                        {
                            for (int z = P.bounds.min.z; z <= P.bounds.max.z; ++z)
                            {
                                Vector2 pos = camera.WorldToViewportPoint(new Vector3(x + 0.5f, pTop, z + 0.5f));
                                Vector2 neg = camera.WorldToViewportPoint(new Vector3(x - 0.5f, pTop, z - 0.5f));
                                Vector3i position = new Vector3i(x, pTop, z);

                                bool inbounds = (pos.x >= 0 && neg.x <= 1 && pos.y >= 0 && neg.y <= 1);
                                if (inbounds)
                                {
                                    tileList.Add(position);
                                    if (boundsInit)
                                    {
                                        boundsInit = false;
                                        bounds = new Boundsi(position, position);
                                    }
                                    else
                                    {
                                        bounds.Encapsulate(position);
                                    }
                                }
                                else
                                {
                                    pos = camera.WorldToViewportPoint(new Vector3(x + 0.5f, pBot, z + 0.5f));
                                    neg = camera.WorldToViewportPoint(new Vector3(x - 0.5f, pBot, z - 0.5f));
                                    if (pos.x >= 0 && neg.x <= 1 && pos.y >= 0 && neg.y <= 1)
                                    {
                                        tileList.Add(position);
                                        if (boundsInit)
                                        {
                                            boundsInit = false;
                                            bounds = new Boundsi(position, position);
                                        }
                                        else
                                        {
                                            bounds.Encapsulate(position);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Height map of the highest top seen in each (x, z) column within the gathered bounds.
            int[,] lookup = new int[bounds.size.x + 1, bounds.size.z + 1];

            foreach (var t in tileList)
            {
                Vector3i p = t - bounds.min;
                if (lookup[p.x, p.z] < t.y)
                    lookup[p.x, p.z] = t.y;
            }

			// Casts the cursor onto planes from the highest height down. The first plane whose
			// tile lies in a column at least that tall wins. For example, a column with top 6 that
			// the ray crosses on plane 6 returns that tile at height 6.
			for (int y = bounds.max.y; y >= bounds.min.y; y--)
			{
				Vector3i tileFromInput = GetTilePositionOnPlane(inputPosition, y);
				Vector3i p = tileFromInput - bounds.min;
				if (bounds.Contains(tileFromInput) && lookup[p.x, p.z] >= y)
				{
					var output = new Vector3i(tileFromInput.x, lookup[p.x, p.z], tileFromInput.z);
					return output;
				}
			}

			// With no column hit, the tile on the water-level plane is used.
			return GetTilePositionOnPlane(inputPosition, 0);
        }

        //
        // Get the object whose tiles are closest to A and B, but still within stated padding.
        //
        private Piece FindPieceAlongLine(Vector3 A, Vector3 B, float padding)
        {
            // Among island pieces above water level on islands containing the tile under A, picks
            // the interactable piece whose projected min-to-max diagonal lies closest to segment
            // AB, within padding.
            Camera camera = GameplayCamera.MainCamera;

            Vector3i position = GetTilePosition(A);
            Piece closest = new Piece();
            float closestDistance = padding;

            foreach (var island in simulator.world.GetIslands())
            {
                Boundsi islandBounds = island.board.Bounds;

                if (islandBounds.ContainsFlat(position))
                {
                    for (int i = 0; i < island.board.Count; i++)
                    {
                        Piece P = island.board[i];
                        if (P.position.y == 0)
                            continue;
                        if (!TypeMatch(P.type, PieceType.Interactable))
                            continue;

                        Vector2 pt1 = camera.WorldToScreenPoint(P.bounds.min.ToVector3());
                        Vector2 pt2 = camera.WorldToScreenPoint(P.bounds.max.ToVector3());

                        float distance = LineLineDistance(A, B, pt1, pt2);

                        if (distance < closestDistance)
                        {
                            closest = P;
                            closestDistance = distance;
                        }
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Picks the piece the finger most likely meant. A landmark whose screen rectangle contains
        /// the touch wins at once. Otherwise, among pieces whose projected diagonal passes within
        /// radius, the one with its diagonal midpoint nearest the touch wins.
        /// </summary>
        private (Piece, Vector3i) GetClosestInteractablePieceInRadius(Vector3 anchorPoint, float radius, PieceType targetTypes = PieceType.Unknown, bool snapToRaftAdjacentRocks = false)
        {
            // Unknown means the default set of interactable platforms.
            if (targetTypes == PieceType.Unknown) 
                targetTypes = PieceType.InteractablePlatforms;
            Vector3i position = GetTilePosition(anchorPoint);
            Vector2 mp = new Vector2(anchorPoint.x, anchorPoint.y);
            Piece closest = null;
            float closestDeltaSq = float.MaxValue;
            Camera camera = GameplayCamera.MainCamera;

            visiblePieces.Clear();
            simulator.board.GetPhysicalPiecesOnscreen(visiblePieces);
            
            bool foundClose = false;

            foreach (var P in visiblePieces)
            {
                // Trees and logs at water height, and hidden pieces, are never picked. Rafts at
                // water height are kept, because they start pushoffs.
                if (P.position.y == 0 && TypeIsMovable(P.type) && P.type != PieceType.Raft) {
                    continue;
                }

                if (P.hidden) {
                    continue;
                }

                if (TypeMatch(P.type, targetTypes) || ( snapToRaftAdjacentRocks && TypeMatch(P.type, PieceType.Rocks)
                                                        && AdjacentRaftInPieces(position, visiblePieces)))
                {
                    Vector2 min = camera.WorldToScreenPoint(P.bounds.min.ToVector3());
                    Vector2 max = camera.WorldToScreenPoint(P.bounds.max.ToVector3());
                    Vector2 cn = camera.WorldToScreenPoint(new Vector3i(P.bounds.max.x, P.bounds.min.y, P.bounds.min.z).ToVector3());

                    if (P.type == PieceType.Landmark)
					{
                        // The rectangle runs from the min corner to the projection of (max x, min
                        // y, min z), across and from the min corner to the max corner, up.
                        if (mp.x >= min.x && mp.x <= cn.x && mp.y >= min.y && mp.y <= max.y)
						{
                            foundClose = true;
                            closestDeltaSq = 0f;
                            closest = P;
                            break;
						}
					}

                    Vector2 AB = max - min;
                    // Clamped projection of the touch onto the diagonal, giving its distance to
                    // that segment.
                    float t = Mathf.Clamp01(((AB.x * (anchorPoint.x - min.x)) + (AB.y * (anchorPoint.y - min.y))) / ((AB.x * AB.x) + (AB.y * AB.y)));
                    Vector2 closestPointOnLine = new Vector2(min.x + (t * AB.x), min.y + (t * AB.y));
                    Vector2 delta = closestPointOnLine - mp;
                    float lineDist = delta.magnitude;
                    if (lineDist < radius) {
                        delta = mp - ((min + max) * 0.5f);
                        if (delta.magnitude < closestDeltaSq) {
                            foundClose = true;
                            closestDeltaSq = delta.magnitude;
                            closest = P;
                        }
                    }
                }
            }

            // Once a piece is chosen, every tile in its footprint at the piece's base height is
            // projected to screen, and the one nearest the touch becomes the anchor.
            if (foundClose) {
                // Get closest to BEST point along piece's line by brute force, this code was made more complicated to avoid this in BIG BOXES
                Vector3i el = default(Vector3i);
                float elDeltaSq = float.MaxValue;
                Vector3i v = new Vector3i(0, closest.position.y, 0);
                for (v.x = closest.bounds.min.x; v.x <= closest.bounds.max.x; ++v.x) {
                    for (v.z = closest.bounds.min.z; v.z <= closest.bounds.max.z; ++v.z) {
                        Vector2 bp = camera.WorldToScreenPoint(v.ToVector3());
                        float x = anchorPoint.x - bp.x;
                        float z = anchorPoint.y - bp.y;
                        if (x * x + z * z < elDeltaSq) {
                            elDeltaSq = x * x + z * z;
                            el = v;
                        }
                    }
                }

                return (closest, el);
            }
            else {
                return (null, default(Vector3i));
            }
        }

        /// <summary>
        /// Checks whether any visible raft's bounds are orthogonally flush with the touched tile.
        /// This allows rocks next to a raft to be picked.
        /// </summary>
        private bool AdjacentRaftInPieces(Vector3i position, List<Piece> visiblePieces)
        {
            foreach (var p in visiblePieces)
            {
                if (p.type == PieceType.Raft)
                {
                    if (p.bounds.IsOrthogonallyFlush(position))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first visible, unhidden piece of the given types whose footprint contains
        /// the tile, applying the same water-height filter as the radius search.
        /// </summary>
        private Piece GetPieceOfTypeAt(Vector3i position, PieceType targetTypes = PieceType.Unknown)
        {
            if (targetTypes == PieceType.Unknown)
                targetTypes = PieceType.InteractablePlatforms;

            visiblePieces.Clear();
            simulator.board.GetPhysicalPiecesOnscreen(visiblePieces);

            foreach (var P in visiblePieces)
            {
                if (P.position.y == 0 && TypeIsMovable(P.type) && P.type != PieceType.Raft)
                {
                    continue;
                }

                if (P.hidden)
                {
                    continue;
                }

                if (TypeMatch(P.type, targetTypes))
                {
                    if (P.bounds.ContainsFlat(position))
                    {
                        return P;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts how many tiles a log can roll in direction, stepping its single tile or both
        /// corner tiles together and climbing onto each surface. Water ends the roll one tile in
        /// and sets projectedToDropInWater. For example, ground, ground, water gives 3.
        /// </summary>
        private int GetProjectedRollDistance(Piece roller, Vector3i direction)
        {
            projectedToDropInWater = false;
            projectedToBump = false;

            if (roller.bounds.min.x == roller.bounds.max.x && roller.bounds.min.z == roller.bounds.max.z)
            {
                Vector3i position = roller.position;

                for (int distance = 0; distance < 100; distance++)
                {
                    position += direction;
                    Piece top = simulator.board.GetHighestPlatformAt(position);

                    if (top == null)
                    {
                        projectedToDropInWater = true;
                        return distance + 1;
                    }
                    else if (top.top.y > position.y)
                    {
                        // A surface higher than the log stops it before that tile. It counts as a
                        // bump if it is the very first tile or a log sits there.
                        projectedToBump = (distance == 0 || Bumpable(position));
                        return distance;
                    }
                    else if (top.type == PieceType.Log && top.height == 2 && top.direction.x * direction.x + top.direction.z * direction.z == 0)
                    {
                        return distance + 1;
                    }

                    // The log climbs to the height of the surface it rolled onto before the next
                    // tile is tested.
                    position.y = top.top.y;
                }
            }
            else
            {
                Vector3i leftStep = roller.bounds.min;
                Vector3i rightStep = roller.bounds.max;

                for (int distance = 0; distance < 100; distance++)
                {
                    leftStep += direction;
                    rightStep += direction;
                    Piece leftPiece = simulator.board.GetHighestPlatformAt(leftStep);
                    Piece rightPiece = simulator.board.GetHighestPlatformAt(rightStep);

                    if (leftPiece == null && rightPiece == null)
                    {
                        projectedToDropInWater = true;
                        return distance + 1;
                    }
                    else if (rightPiece == null)
                    {
                        if (leftPiece.top.y > leftStep.y)
                        {
                            projectedToBump = (distance == 0 || Bumpable(leftStep));
                            return distance;
                        }
                        else if (leftPiece.type == PieceType.Log && leftPiece.height == 2 && leftPiece.direction.x * direction.x + leftPiece.direction.z * direction.z == 0)
                        {
                            return distance + 1;
                        }

                        leftStep.y = rightStep.y = leftPiece.top.y;
                    }
                    else if (leftPiece == null)
                    {
                        if (rightPiece.top.y > rightStep.y)
                        {
                            projectedToBump = (distance == 0 || Bumpable(rightStep));
                            return distance;
                        }
                        else if (rightPiece.type == PieceType.Log && rightPiece.height == 2 && rightPiece.direction.x * direction.x + rightPiece.direction.z * direction.z == 0)
                        {
                            return distance + 1;
                        }

                        leftStep.y = rightStep.y = rightPiece.top.y;
                    }
                    else
                    {
                        // With both corners on land, either side being higher blocks the roll. The
                        // log then rests at the higher of the two tops.
                        if (leftPiece.top.y > leftStep.y || rightPiece.top.y > leftStep.y)
                        {
                            projectedToBump = (distance == 0 || Bumpable(leftStep) || Bumpable(rightStep));
                            return distance;
                        }
                        else if (leftPiece.type == PieceType.Log && leftPiece.height == 2 && leftPiece.direction.x * direction.x + leftPiece.direction.z * direction.z == 0 &&
                                 rightPiece.top.y <= leftPiece.top.y)
                        {
                            return distance + 1;
                        }
                        else if (rightPiece.type == PieceType.Log && rightPiece.height == 2 && rightPiece.direction.x * direction.x + rightPiece.direction.z * direction.z == 0 &&
                                 leftPiece.top.y <= rightPiece.top.y)
                        {
                            return distance + 1;
                        }

                        leftStep.y = rightStep.y = Mathf.Max(leftPiece.top.y, rightPiece.top.y);
                    }
                }
            }

            // 100 means no stop was found within range.
            return 100;
        }
        private bool Bumpable(Vector3i position)
        {
            Piece bump = simulator.board.GetPhysicalPieceAt(position);
            return bump != null && bump.type == PieceType.Log;
        }

        private int GetProjectedFlipDistance(Piece flipper, Vector3i direction)
        {
            Vector3i position = flipper.position;
            // Parity is 0 for a height-2 log and 1 otherwise. It picks which flip steps must not
            // drop by a single level.
            int parity = (flipper.height == 2 ? 0 : 1);

            projectedToDropInWater = false;
            projectedToBump = false;
            limitingRaft = null;

            Piece fromBelow = simulator.board.GetHighestPlatformAt(position - direction);

            // A log behind the flipper lying across the lift direction allows 0 or 1 flips,
            // depending on parity.
            if (fromBelow.type == PieceType.Log && fromBelow.direction.x * direction.x + fromBelow.direction.z * direction.z == 0)
            {
                //log direction parallel of lift
                if (parity != 1)
                {
                    //no need to check +1, flipping will always produce a offset difference of 1
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            // A flipper resting 2 or more levels above the surface behind it flips once.
            if (flipper.position.y - fromBelow.top.y >= 2)
            {
                return 1;
            }

            for (int distance = 0; distance < 100; distance++)
            {
                position += direction;
                Piece top = simulator.board.GetHighestPlatformAt(position);

                if (top == null)
                {
                    projectedToDropInWater = true;
                    return distance + 1;
                }
                else if (position.y + 1 < top.top.y) // Height difference here ensures a torque (y==-1 would rotate) and ensures target is one tile across
                {
                    projectedToBump = true;
                    return distance;
                }
                else if (top.type == PieceType.Log && !ObjectIsLong(top) && !ObjectIsAligned(top, direction))
                {
                    return distance + 1;
                }
				else if (top.type == PieceType.Log)
				{
                    // Can't roll against another log
                    if (top.height == 2 && top.direction.x * direction.x + top.direction.z * direction.z != 0)
                        return distance + 1;
				}
                else if (top.type == PieceType.Raft && top.position.y <= 0 && RaftUnblocked(top, direction))
				{
                    limitingRaft = top;
                    return distance + 1;
				}

				int prevHeight = position.y;

			    position.y = top.top.y;

				// Can't roll down a slope
				if (position.y + 2 <= prevHeight)
					return distance + 1;
                else if ((distance & 1 ^ parity) == 1 && position.y + 1 <= prevHeight)
				{
                    return distance + 1;
				}
            }

            return 100;
        }

        /// <summary>
        /// Projects a slide for a long piece along direction. It moves a two-tile frame forward:
        /// baseBelow holds the trailing support and baseAbove the leading one. frameCheck starts
        /// one tile ahead when sliding along the piece's own direction.
        /// </summary>
        private int GetProjectedSlideDistance(Piece slider, Vector3i direction)
        {
            projectedToDropInWater = false;
            projectedToBump = false;

            Vector3i frameCheck = slider.position; //initial frame blocking check tile

            if (direction == slider.direction)
            {
                frameCheck += direction;
            }

            Piece baseAbove = simulator.board.GetPhysicalPieceBelow(frameCheck);
            Piece baseBelow = simulator.board.GetPhysicalPieceBelow(frameCheck - direction);

            for (int distance = 0; distance < 100; distance++)
            {
                if (baseBelow == null)
                {
                    return distance;
                }

                int prevTop = baseBelow.top.y;

                frameCheck += direction;
                baseBelow = baseAbove;
                baseAbove = simulator.board.GetHighestPlatformAt(frameCheck);

                // A leading surface above the frame blocks the slide before it.
                if (baseAbove != null && baseAbove.top.y > frameCheck.y)
                {
                    projectedToBump = true;
                    return distance;
                }
                else if (baseAbove == null && baseBelow == null)
                {
                    projectedToDropInWater = true;
                    return distance + 1;
                }
                else if (prevTop <= frameCheck.y - 2)  // Can't slide down a slope.
                {
                    return distance + 1;
                }

                int topAbove = baseAbove != null ? baseAbove.top.y : 0;
                int topBelow = baseBelow != null ? baseBelow.top.y : 0;

                // Can't push an object further physically - it's on the ground already
                if (baseBelow == null && baseAbove != null && baseAbove.position.y == 0 && TypeIsMovable(baseAbove.type))
                {
                    return distance + 1;
                }
                else if (baseAbove == null && baseBelow != null && baseBelow.position.y == 0 && TypeIsMovable(baseBelow.type))
                {
                    return distance + 1;
                }
                else if (topAbove == topBelow)
                {
                    // Two height-2 logs aligned with the slide under both ends stop it one tile
                    // on. Only a single such log under the higher end does the same.
                    if (baseAbove.type == PieceType.Log && baseBelow.type == PieceType.Log &&
                        baseAbove.height == 2 && baseAbove.direction.x * direction.x + baseAbove.direction.z * direction.z != 0 &&
                        baseBelow.height == 2 && baseBelow.direction.x * direction.x + baseBelow.direction.z * direction.z != 0)
                    {
                        return distance + 1;
                    }
                }
                else if (topAbove > topBelow)
                {
                    //can never roll
                    if (baseAbove.type == PieceType.Log &&
                        baseAbove.height == 2 && baseAbove.direction.x * direction.x + baseAbove.direction.z * direction.z != 0)
                    {
                        return distance + 1;
                    }
                }
                else
                {
                    //also can never roll
                    if (baseBelow.type == PieceType.Log &&
                        baseBelow.height == 2 && baseBelow.direction.x * direction.x + baseBelow.direction.z * direction.z != 0)
                    {
                        return distance + 1;
                    }
                }

                // Can't rush a platform thats raised you up when you should be flush
                if (Mathf.Max(topAbove, topBelow) < frameCheck.y)
				{
                    return distance + 1;
				}

                if (baseBelow && baseBelow.type == PieceType.Log && baseBelow.direction.x * direction.x + baseBelow.direction.z * direction.z == 0) {
                    return distance + 1;
                }
            }

            return 100;
        }

        /// <summary>
        /// Steps the raft's min and max corners together from its base height. Water under both
        /// corners ends the push one tile in; a higher surface under either corner stops it before
        /// that tile and counts as a bump.
        /// </summary>
        private int GetProjectedPushDistance(Piece raft, Vector3i direction)
        {
            Vector3i left = raft.bounds.min;
            Vector3i right = raft.bounds.max;

            left.y = right.y = raft.position.y;

            projectedToDropInWater = false;
            projectedToBump = false;

            for (int distance = 0; distance < 100; distance++)
            {
                left += direction;
                right += direction;

                Piece leftPiece = simulator.board.GetHighestPlatformAt(left);
                Piece rightPiece = simulator.board.GetHighestPlatformAt(right);

                if (leftPiece == null && rightPiece == null)
                {
                    projectedToDropInWater = true;
                    return distance + 1;
                }
                else if (leftPiece != null && leftPiece.top.y > left.y)
                {
                    projectedToBump = true;
                    return distance;
                }
                else if (rightPiece != null && rightPiece.top.y > right.y)
                {
                    projectedToBump = true;
                    return distance;
                }
                else
                {
                    if (leftPiece != null && rightPiece != null)
                    {
                        left.y = right.y = Mathf.Max(left.y, right.y);
                    }
                    else if (leftPiece != null)
                    {
                        left.y = right.y = leftPiece.top.y;
                    }
                    else if (rightPiece != null)
                    {
                        left.y = right.y = rightPiece.top.y;
                    }
                }
            }

            return 100;
        }

        /// <summary>
        /// Tells whether a route exists without touching path, routing into a scratch list instead.
        /// The same flat tile always counts as reachable.
        /// </summary>
        private bool CanPath(Vector3i start, Vector3i end, bool strict = false)
        {
            if (start.AtWater() == end.AtWater())
            {
                return true;
            }

            List<Vector3i> uglyList = new List<Vector3i>();
            PathFinding.RouteWithLeftovers(start, end, uglyList, strict);

            if (uglyList.Count == 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks whether the player can walk from path[i] to path[i+1]. Indices outside 0 to
        /// Count-2 give false, so ValidPathStep(path.Count - 2) on a one-entry path is false.
        /// </summary>
        private bool ValidPathStep(int i)
        {
            if (i < 0 || i >= path.Count - 1)
                return false;

            Piece from = simulator.board.GetHighestPlatformAt(path[i]);
            Piece to = simulator.board.GetHighestPlatformAt(path[i + 1]);

            return (simulator.CanPlayerMoveBetweenPlatforms((path[i + 1] - path[i]).AtWater(), from, to));
        }

        private Vector3i DirectionFromVector(Vector3 swipe)
        {
            // Maps a screen swipe to a grid direction by its larger component. Ties and zero
            // vectors go vertical, and y of 0 or more means north. For example, (10, -30) gives
            // south.
            if (Mathf.Abs(swipe.x) > Mathf.Abs(swipe.y))
            {
                if (swipe.x < 0)
                {
                    return Vector3i.left;
                }
                else
                {
                    return Vector3i.right;
                }
            }

            if (swipe.y < 0)
            {
                return Vector3i.south;
            }
            else
            {
                return Vector3i.north;
            }
        }

        private bool TryInteractionStack(Vector3i tilePosition, Vector3i direction)
        {
            // Walks down the stack under the tile, jumping to each lower piece's base height. It
            // starts an interaction on the first piece that can be pushed from there and reports
            // whether one was found.
            while (tilePosition.y > 0)
            {
                Piece below = simulator.board.GetPhysicalPieceBelow(tilePosition);

                if (below != null && CanInteract(below, tilePosition, direction))
                {
                    StartInteraction(below, tilePosition, direction);
                    return true;
                }

                if (below != null)
                {
                    tilePosition.y = below.position.y;
                }
                else
                {
                    tilePosition.y--;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether the player can push target along direction from the tile behind
        /// tilePosition. Trees, logs and rafts at water height are handled as rafts.
        /// </summary>
        private bool CanInteract(Piece target, Vector3i tilePosition, Vector3i direction, int recursionLevel = 0)
        {
            if (!direction.IsCardinal())
            {
                return false;
            }

            if (target == null || !target.IsPhysical())
            {
                return false;
            }

            if (target.position.y == 0 && TypeIsMovable(target.type))
            {
                return CanRaft(target, tilePosition, direction);
            }

            // For a long piece aligned with the push, the anchor moves back to the rearmost
            // footprint tile, so the player stands behind the whole piece.
            if (ObjectIsLong(target) && ObjectIsAligned(target, direction))
            {
                // Used to think this code should only run if at recursion level 0, but big boy rocks need snapping fuck
                if (target.bounds.ContainsFlat(tilePosition - direction))
                {
                    tilePosition -= direction;
                }
            }

            Piece below = simulator.board.GetHighestPlatformAt(tilePosition - direction);
            Vector3i belowPosition = tilePosition - direction;

            // Block support
            if (!TypeIsMovable(target.type))
            {
                // If being inoperable not KO logs, these checks can be removed to make it solid all around
                if (below?.type != PieceType.Raft && simulator.board.GetRaftGroupUnder(new Boundsi(belowPosition, belowPosition)) == null)
                {
                    return false;
                }
            }

            if (below == null || !CanPath(gridMovement.position, belowPosition, true))
            {
                // If the standing tile is missing or unreachable, a long piece lying across the
                // push gets one retry from its other half.
                if (recursionLevel > 0 || !ObjectIsLong(target) || ObjectIsAligned(target, direction))
                {
                    return false;
                }

                // Failed, check a different target orientation
                Vector3i orientation = target.position.AtWater() == tilePosition.AtWater() ? target.direction : -target.direction;

                return CanInteract(target, tilePosition + orientation, direction, recursionLevel + 1);
            }
            else
            {
                // The standing surface must be lower than the target's top and less than 3 levels
                // below its base. Outside that range only a misaligned log whose base is not below
                // the standing piece's base passes.
                if (below.top.y >= target.top.y || below.top.y + 3 <= target.position.y)
                {
                    if (ObjectIsAligned(target, direction) || target.type != PieceType.Log || target.position.y < below.position.y)
                    {
                        return false;
                    }
                }

                // Straight tap into dock
                if (simulator.CanPlayerMoveBetweenPlatforms(direction, below, target))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A raft qualifies for pushoff when the piece on the tile opposite direction is higher
        /// than the raft top, its base is less than 3 levels above that top, the player cannot step
        /// onto it from the raft, and the raft tile can be reached on a strict path. A long raft
        /// also tries its other half, once.
        /// </summary>
        private bool CanRaft(Piece target, Vector3i tilePosition, Vector3i direction, int recursionLevel = 0)
        {
            if (target.type != PieceType.Raft)
            {
                return false;
            }

            Piece below = simulator.board.GetHighestPlatformAt(tilePosition - direction);

            if (below != null && target.top.y < below.top.y && target.top.y + 3 > below.position.y)
            {
                if (!simulator.CanPlayerMoveBetweenPlatforms(-direction, target, below) && CanPath(gridMovement.position, tilePosition, true))
                {
                    // Rafts set to sit default just below the terrain reduce tile connection leniency here.
                    return true;
                }
            }

            if (ObjectIsLong(target) && recursionLevel == 0)
            {
                //failed, check a different target orientation
                Vector3i orientation = target.position.AtWater() == tilePosition.AtWater() ? target.direction : -target.direction;

                return CanRaft(target, tilePosition + orientation, direction, recursionLevel + 1);
            }

            return false;
        }

        Vector3i raftPushTargetPosition;
        private bool inverseRaftInteraction;
        private bool invertMouse;
        /// <summary>
        /// Mirrors CanRaft's checks but returns the land piece to push against, storing the raft
        /// tile that passed in raftPushTargetPosition. It is meant to follow a CanRaft call with
        /// the same arguments.
        /// </summary>
        private Piece RaftPushTarget(Piece target, Vector3i tilePosition, Vector3i direction, int recursionLevel = 0) {
            if (target.type != PieceType.Raft) {
                return null;
            }

            raftPushTargetPosition = tilePosition;

            Piece below = simulator.board.GetHighestPlatformAt(tilePosition - direction);

            if (below != null && target.top.y < below.top.y && target.top.y + 3 > below.position.y) {
                if (!simulator.CanPlayerMoveBetweenPlatforms(-direction, target, below) && CanPath(gridMovement.position, tilePosition, true)) {
                    // Rafts set to sit default just below the terrain reduce tile connection leniency here.
                    return below;
                }
            }

            if (ObjectIsLong(target) && recursionLevel == 0) {
                //failed, check a different target orientation
                Vector3i orientation = target.position.AtWater() == tilePosition.AtWater() ? target.direction : -target.direction;

                return RaftPushTarget(target, tilePosition + orientation, direction, recursionLevel + 1);
            }

            return null;
        }

        /// <summary>
        /// A raft can move in direction only when every tile just outside its footprint on that
        /// side has no platform at all.
        /// </summary>
        private bool RaftUnblocked(Piece raft, Vector3i direction)
        {
            Boundsi bounds = raft.bounds;
            for (int px = bounds.min.x; px <= bounds.max.x; ++px)
            {
                for (int pz = bounds.min.z; pz <= bounds.max.z; ++pz)
                {
                    Vector3i position = new Vector3i(px, 0, pz) + direction;

                    if (!bounds.ContainsFlat(position))
                    {
                        Piece P = simulator.board.GetLowestPlatformAt(position);
                        if (P != null)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Anchor of the first StartInteraction in the current press. Step counting measures from
        /// it until FinishMouseUp clears initialAnchorSet.
        /// </summary>
        Vector3i initialAnchor;
        bool initialAnchorSet = false;

        /// <summary>
        /// Makes target, tile and direction the current interaction. It plans the walk to the tile
        /// behind the anchor, or onto the raft in pushoff, ending on the anchor as a trimmed step.
        /// It then sets the step limit from the projection that matches the piece's shape.
        /// </summary>
        private void StartInteraction(Piece target, Vector3i tilePosition, Vector3i direction)
        {
            interactionTarget = target;
            interactionAnchor = tilePosition;
            interactionAxis = direction;

            #region Path to target

            if (!initialAnchorSet)
            {
                initialAnchor = tilePosition;
                initialAnchorSet = true;
            }

            // A long piece aligned with the push moves the anchor forward when the next tile is
            // still part of it.
            if (ObjectIsLong(target) && ObjectIsAligned(target, direction) && !pushoffInteraction)
            {
                if (target.bounds.ContainsFlat(tilePosition + direction))
                {
                    //offset the anchor in case the player was positioned as an overlap to a log
                    interactionAnchor += direction;
                    tilePosition += direction;
                }
            }

            if (target.type == PieceType.Tree)
            {
                MMVibrationManager.Haptic(HapticTypes.MediumImpact, false);
            }

            // Stand next to the object we'd like to modify
            if (gridMovement.position.AtWater() != (tilePosition - (pushoffInteraction ? Vector3i.zero : direction)).AtWater())
            {
                if (!inverseRaftInteraction || !(gridMovement.position.AtWater() == tilePosition.AtWater()))
				{
                    if (ObjectIsLong(target) && ObjectIsAligned(target, direction))
                    {
                        if (target.bounds.ContainsFlat(tilePosition - direction))
                        {
                            tilePosition -= direction; // Snap in case a really wide rock was tapped close to the middle
                        }
                    }

                    PathTo(pushoffInteraction ? tilePosition : tilePosition - direction, true);

                    // When no clean path exists for a long piece, the player walks toward the
                    // other half's standing tile and the path is closed on the matching anchor
                    // tile.
                    if ((path.Count == 0 || pathTrimmed) && !pushoffInteraction)
                    {
                        // Find an alternative end step after drag start.
                        if (!ObjectIsLong(target))
                        {
                            Debug.LogError("Pathing Error: Cannot find path to a 1x1 object.");
                        }
                        else if (target.direction.x * direction.z + target.direction.z * direction.x == 0)
                        {
                            Debug.LogError("Pathing Error: Target and axis are aligned.");
                        }

                        Vector3i orientation = tilePosition.AtWater() == target.position.AtWater() ? target.direction : -target.direction;
                        PathTo(tilePosition - direction + orientation, true); //move towards the first step
                        path.Add(interactionAnchor + orientation);
                        pathTrimmed = true;
                        if (path.Count == 0)
                        {
                            Debug.LogError("Pathing Error: Unable to find any path to object.");
                        }
                    }
                    else if (pushoffInteraction)
					{
                        // In pushoff the trimmed end tile is one step past the anchor along the
                        // axis.
                        path.Add(interactionAnchor + direction); //adding last step to specified tile
                    }
					else
					{
                        path.Add(interactionAnchor);
                    }
                    
                    pathTrimmed = true;
                }
                else
                {
                    path.Clear();
                }
            }
            else
			{
                path.Clear();
			}

            #endregion Path to target

            if (leanTarget != null) {
                leanTarget.SetDirection(interactionAxis);
            }

            // Accepted steps start from 0, and the limit is reset before the type-specific
            // projection below.
            acceptedInteractionsAlongAxis = 0;
            interactionDistanceLimit = 100;

            rollingInteraction = false;

            if (target.type == PieceType.Tree)
            {
                interactionDistanceLimit = 1;
            }
            else if (target.type == PieceType.Log) {
                // A height-2 log pushed across its length rolls, a short log flips and a long log
                // slides. Aligned long rafts slide, other rafts are pushed, and any other piece
                // takes a single step.
                if (target.height == 2 && target.direction.x * direction.x + target.direction.z * direction.z == 0) {
                    rollingInteraction = true;
                    interactionDistanceLimit = GetProjectedRollDistance(target, direction);
                }
                else if (!ObjectIsLong(target)) {
                    interactionDistanceLimit = GetProjectedFlipDistance(target, direction);
                }
                else {
                    interactionDistanceLimit = GetProjectedSlideDistance(target, direction);
                }
            }
            else if (target.type == PieceType.Raft) {
                if (ObjectIsLong(target) && ObjectIsAligned(target, direction))
                {
                    interactionDistanceLimit = GetProjectedSlideDistance(interactionTarget, interactionAxis);
                }
                else
                {
                    interactionDistanceLimit = GetProjectedPushDistance(interactionTarget, interactionAxis);
                }
            }
            else {
                interactionDistanceLimit = 1;
            }

            gridMovement.walkingToInteraction = true;
        }
        /// <summary>
        /// Huts and benches, matched by name, are reached by walking to the tile south of the piece
        /// and then adding the piece's own tile as a trimmed final step. It returns false when no
        /// path to that south tile exists.
        /// </summary>
        private bool TryCoffeePath(Piece piece)
		{
            if (piece != null){
			    if (piece.name.Contains("CoffeeHut") || piece.name.Contains("PopcornHut") || piece.name.Contains("Bench")) 
                {
                    PathTo(piece.position + Vector3i.south);
                    if (path.Count > 0)
                    {
                        path.Add(piece.position);
                        pathTrimmed = true;
                        return true;
                    }
                }
            }
            return false;
		}

        /// <summary>
        /// A strict path is tried only when some cardinal neighbour could step onto the finish. A
        /// lenient path is used when the strict one is empty.
        /// </summary>
        private void TryStrictPathTo(Vector3i finish)
        {
            Piece finalLift = simulator.board.GetHighestPlatformAt(finish);
            bool passesStrict = false;

            foreach (var d in Vector3i.cardinals)
            {
                Piece stepping = simulator.board.GetHighestPlatformAt(finish + d);

                if (simulator.CanPlayerMoveBetweenPlatforms(-d, stepping, finalLift))
                {
                    passesStrict = true;
                    break;
                }
            }

            path.Clear();

            if (passesStrict)
			{
                PathTo(finish, true);
            }

            if (path.Count == 0)
			{
                PathTo(finish);
            }
        }

        private void PathTo(Vector3i finish, bool strict = false)
        {
            // Resets path progress and stamps the frame, so Update waits a frame before stepping.
            // The route is then computed into path itself.
            pathProgress = 0;
            pathFrame = Time.frameCount;
            PathFinding.RouteWithLeftovers(gridMovement.position, finish, path, strict);

            if (path.Count == 0)
            {
                return;
            }

            // The trimmed flag follows whether the last step can be walked. An empty result leaves
            // the previous flag as it was.
            pathTrimmed = !ValidPathStep(path.Count - 2);
        }

        private void UpdatePathPreview() {
            if (path.Count == 0) {
                pathPreview.ClearPath();
            }
            else {
                float progress = 0f;

                if (pathProgress > 0) {
                    Vector3 from = path[pathProgress - 1].ToVector3();
                    Vector3 to = path[pathProgress].ToVector3();
                    Vector3 normalAxis = to - from;
                    float mag = Vector3.Magnitude(normalAxis);
                    Vector3 normal = normalAxis / mag;

                    Vector3 min = from;
                    min.Scale(normal);
                    Vector3 max = to;
                    max.Scale(normal);

                    Vector3 pos = gridMovement.transform.position;
                    pos.Scale(normal);

                    progress = Mathf.InverseLerp(min.magnitude, max.magnitude, pos.magnitude) + pathProgress - 1f;
                }

                // The player's tile is added to the front of the list only for drawing and then
                // removed, so path keeps its entries unchanged.
                if (path[0].AtWater() != gridMovement.position.AtWater())
                {
                    path.Insert(0, gridMovement.position.AtWater());
                    pathPreview.SetPath(path, progress, pathTrimmed, Vector3.up * 0.01f);
                    path.RemoveAt(0);
                }
                else
                {
                    pathPreview.SetPath(path, progress, pathTrimmed, Vector3.up * 0.01f);
                }
            }
        }

        private void UpdateInteractionPreview()
        {
            if (interactionAxis.IsCardinal())
            {
                bool showedForwardGhostRaft = false;

                // In pushoff, lookBack shifts the checks one tile forward along the axis, because
                // the player stands on the raft itself.
                int lookBack = pushoffInteraction ? -1 : 0;
                Piece raft;

                // Finds a floating raft just behind the standing tile. It looks two tiles back
                // when the tile behind the anchor is still part of the target.
                if (interactionTarget.bounds.ContainsFlat(interactionAnchor - interactionAxis*(1 + lookBack)))
                {
                    raft = simulator.board.GetLowestPlatformAt(interactionAnchor - interactionAxis*(2 + lookBack));
                }
                else
                {
                    raft = simulator.board.GetLowestPlatformAt(interactionAnchor - interactionAxis*(1 + lookBack));
                }

                if (raft != null && raft.type == PieceType.Raft && RaftUnblocked(raft, -interactionAxis))
                {
                    // On one particular island the forward ghost raft is hidden until the title
                    // card has been seen.
                    if (simulator.progress.profile.hasSeenTitleCard || simulator.island.id.uid != 1361) {
                        showedForwardGhostRaft = true;
                        ghostLog.RenderRaft(-interactionAxis, raft.bounds, 1);
                    }
                }

				bool showedBehindGhostRaft = false;
                raft = simulator.board.GetLowestPlatformAt(interactionAnchor);

                if (!showedForwardGhostRaft)
				{
                    // Otherwise a raft under the anchor that can move along the axis, and lies
                    // entirely within one tile there, gets a ghost. Failing that, the flip
                    // projection's limiting raft is drawn, with its last argument set to 1 only
                    // once the accepted steps exceed the limit.
                    if (raft != null && raft.type == PieceType.Raft)
                    {
                        if (RaftUnblocked(raft, interactionAxis))
                        {
                            if (!raft.bounds.ContainsFlat(interactionAnchor - interactionAxis)) //check if the raft is purely in tile-space
                            {
                                showedBehindGhostRaft = true;
                                ghostLog.RenderRaft(interactionAxis, raft.bounds, 1);
                            }
                        }
                    }
                    else if (limitingRaft != null)
                    {
                        if (acceptedInteractionsAlongAxis > interactionDistanceLimit)
                        {
                            ghostLog.RenderRaft(interactionAxis, limitingRaft.bounds, 1);
                        }
                        else
                        {
                            ghostLog.RenderRaft(interactionAxis, limitingRaft.bounds, 0);
                        }
                    }
                }

                if (!showedBehindGhostRaft)
                {
                    if (rollingInteraction)
                    {
                        // Rolls always preview the full projected distance, because MouseUp
                        // accepts only one step for them.
                        ghostLog.Render(interactionTarget, interactionAxis, interactionDistanceLimit, projectedToDropInWater, projectedToBump, showedForwardGhostRaft);
                    }
                    else {
                        float offset = -0.1f;
                        
                        if (ObjectIsLong(interactionTarget)) {
                            offset -= 0.5f;
                        }
                        else {
                            if ((Mathf.Min(acceptedInteractionsAlongAxis, interactionDistanceLimit) & 1) == 0 ^ interactionTarget.height == 2) {
                                offset -= 0.25f;
                            }
                            else {
                                offset -= 0.5f;
                            }
                        }

                        // The ghost shows the accepted steps up to the limit. The water flag shows
                        // only once the drag reaches the limit, and the bump flag only for a zero
                        // limit that the drag has gone past.
                        ghostLog.Render(interactionTarget, interactionAxis, Mathf.Min(acceptedInteractionsAlongAxis, interactionDistanceLimit), 
                            projectedToDropInWater && !(acceptedInteractionsAlongAxis < interactionDistanceLimit),
                            projectedToBump && acceptedInteractionsAlongAxis > interactionDistanceLimit && interactionDistanceLimit == 0, showedForwardGhostRaft);
                    }
                }
            }
            else if (interactionTarget != null) // Mirror for when interactionAxis is not cardinal
            {
                // With no axis chosen, the target's ghost is drawn with 0 steps and no flags.
                ghostLog.Render(interactionTarget, interactionAxis, 0, false, false, false);
            }
        }

        public static bool TypeMatch(PieceType type1, PieceType type2)
        {
            // Flag overlap test. For example, Log against Tree | Log is true.
            return (type1 & type2) != 0;
        }

        private bool TypeIsMovable(PieceType type)
        {
            return (TypeMatch(type, PieceType.Tree | PieceType.Log | PieceType.Raft));
        }

        private bool ObjectIsLong(Piece piece)
        {
            // Bounds size is max minus min, so a one-tile footprint has size zero in both axes.
            return (piece.bounds.size.x != 0 || piece.bounds.size.z != 0);
        }

        private bool ObjectIsAligned(Piece piece, Vector3i direction)
        {
            // True when the piece's direction and the push direction lie on the same line, by a
            // non-zero flat dot product.
            return piece.direction.x * direction.x + piece.direction.z * direction.z != 0;
        }

        private bool InputAllowed()
        {
            return (GameState.Has(GameState.Capabilities.AllowsTouchMouseMovement) && !resetter.resetting);
        }

        /// <summary>
        /// Neighbour tile paired with its distance to the cursor point, sorted in PathToNearbyTile.
        /// </summary>
        private struct PositionAndDistance
        {
            public Vector3i position;
            public float distance;

            public PositionAndDistance(Vector3i _position, float _distance)
            {
                position = _position;
                distance = _distance;
            }
        }
    }
}
