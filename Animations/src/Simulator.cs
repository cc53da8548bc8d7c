/*
 * Runs the island puzzle simulation and the play session around it: pushing, rolling, toppling and
 * rafting pieces, plus saving, quitting, island resets and tracking which island the player is on.
 * A move starts in PreviewInteraction, which only picks a target and returns a callback. When that
 * callback runs, the movement helpers buffer each change in the pending lists and push a matching
 * history entry. ApplyInteraction then commits the changes through ApplyNextState and resolves
 * queued continuations one step at a time. Each step reads the live board, so ApplyNextState must
 * run between steps. Undo, redo, loading and player movement arrive through the listeners
 * registered in OnEnable, and animations are grouped on pieceAnimator with
 * PushUnassignedAnimationList and the Assign calls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using IO = System.IO;

/// <summary>
/// A single scene component that holds every scene reference the simulation needs. Its Unity
/// message methods (Awake, OnEnable, Update, LateUpdate, quit and pause) run the per-frame upkeep,
/// and the public methods are the entry points for interactions, resets, teleports and queries.
/// </summary>
public class Simulator : MonoBehaviour
{
    /// <summary>
    /// Static access point, assigned in both Awake and OnEnable. Whichever Simulator instance last
    /// woke or was enabled is the one this field refers to.
    /// </summary>
    public static Simulator current;
    /// <summary>
    /// The island the player currently counts as being on. UpdateIslandTo,
    /// OnPlayerHistoryWarpedToIsland and ApplyInteraction change it. Reset, CanReset, entrance
    /// tracking and the tree-chop branch read it to decide which island is affected.
    /// </summary>
    public Island island;
    public Player.GridMovement player;
    public Camera camera;
    public GameplayCamera gameplayCamera;
    /// <summary>
    /// The board used for every collision, support and neighbour query in the movement code. Pieces
    /// returned from it can belong to any island, as the many checks of piece.island against the
    /// current island show.
    /// </summary>
    public Board board;
    public History history;
    public Solver solver;
    public LoadLevels levelLoader;
    public PieceAnimations pieceAnimations;
    public PieceAnimator pieceAnimator;
    public Progress progress;
    public World world;
    public CaptionViewer captionViewer;
    public CoffeeHutManager coffeeHutManager;
    public PopcornHutManager popcornHutManager;
    public ConversationMode conversationMode;
    public TrophyCollector trophyCollector;
    public HUD hud;
    public WarpMode warpMode;
    public FogMeshGenerator fog;
    public Localization.Conversations conversations;
    public PiecePrefabs prefabs;
    public SoundLibrary sounds;
    /// <summary>
    /// Upper bound on the continuation steps that ApplyInteraction runs for one interaction. With
    /// 0, queued drifting rafts and rolling logs are never advanced inside the call.
    /// </summary>
    public int maximumStepIterations;
    /// <summary>
    /// Half-width, in cells on x and z, of the square that IsPieceOutOfBounds searches for other
    /// island boards around a piece.
    /// </summary>
    public int maximumRaftDistanceFromIsland;
    [HideInInspector]
    public Simulator.IslandEvent onIslandStateChange;
    [HideInInspector]
    public UnityEvent onStateChange;
    /// <summary>
    /// Continuation step counter. ApplyInteraction sets it while continuations run and puts it back
    /// to 0 when they finish.
    /// </summary>
    public int iteration { get; private set; }
    Vector3i lastAcceptedInputDirection;
    bool waitingForNewInputDirection;
    bool repeatedInput;
    bool lastMoveWasPushingLog;
    /// <summary>
    /// Animations that AnimationsToWaitForBeforeInputHaveFinished polls. The list is recreated in
    /// OnEnable and emptied by ClearAnimationsToWaitForBeforeInput.
    /// </summary>
    List<PieceAnimation> animationsToWaitForBeforeInput;
    /// <summary>
    /// Animations of raft groups that contain the player. PushRaftGroupInWater and
    /// MoveRaftGroupInWater add to it, and BlockingAnimationsHavingFinished polls it so callers can
    /// hold input until the ride ends.
    /// </summary>
    List<PieceAnimation> blockingAnimations;
    /// <summary>
    /// Pending piece states for the current step, filled by RecordNextPieceState and emptied by
    /// ApplyNextState.
    /// </summary>
    List<PieceAndState> piecesWithNextStates;
    /// <summary>
    /// Pending log states. An entry here also carries the log's piece state, and lookups prefer it
    /// over an entry in piecesWithNextStates.
    /// </summary>
    List<LogAndState> logsWithNextStates;
    /// <summary>
    /// Pieces created this step that are not yet on a board. AddPiece and RemovePiece keep this
    /// list and piecesToRemove from holding the same piece at once.
    /// </summary>
    List<Piece> piecesToAdd;
    List<Piece> piecesToRemove;
    /// <summary>
    /// Raft groups still drifting, consumed one step at a time by the loop in ApplyInteraction.
    /// Moves made during a step can append new entries for the next step.
    /// </summary>
    List<RaftGroupsAndDirectionAndAnimation> raftsContinuing;
    /// <summary>
    /// Logs still rolling or falling, consumed the same way as raftsContinuing.
    /// </summary>
    List<LogAndDirectionAndAnimation> logsContinuing;
    /// <summary>
    /// Boards whose bounds must be recomputed. MarkAsChanged fills it without duplicates and
    /// RecalculateBoardBounds empties it.
    /// </summary>
    List<Board> boardsToRecalculateBounds;
    /// <summary>
    /// The player's state the last time UpdateLastLandState saw land or an obstacle under them.
    /// SetLastEntrance uses it as the land entrance when the player enters an island from a log.
    /// </summary>
    Piece.PieceState lastLandState;
    /// <summary>
    /// Whether the current island was entered as foreign. UpdateIslandTo sets it, IslandChanged
    /// restores it on undo and redo, and Reset skips the player reposition while it is true.
    /// </summary>
    bool showingForeignIsland;

    /// <summary>
    /// True while the application is pausing or quitting, from the two flags set in
    /// OnApplicationPause, OnApplicationQuit and the quit routine.
    /// </summary>
    public bool isQuittingOrPausing { get {return _isPausing || _isQuitting;} }
    /// <summary>
    /// Countdown in seconds to the next save that shows its message. Update decrements it every
    /// frame and ResetSyncTimer refills it to timeBetweenSyncs.
    /// </summary>
    float timeSinceLastSync;
    const float timeBetweenSyncs = 60f;
    public bool _isQuitting;
    public bool _isPausing;
    /// <summary>
    /// Holds the fog error so it is logged only once per run of failures. Update clears it on any
    /// frame where the fog progress is back in line.
    /// </summary>
    bool encounteredFogError;

    /// <summary>
    /// Unity calls Awake before OnEnable on the same object, which is the order the existing note
    /// relies on.
    /// </summary>
    void Awake()
    {
        // Lists are made here so they exist before any enable-time calls.
        Simulator.current = this;
        piecesWithNextStates = new List<PieceAndState>();
        logsWithNextStates = new List<LogAndState>();
        piecesToAdd = new List<Piece>();
        piecesToRemove = new List<Piece>();
        raftsContinuing = new List<RaftGroupsAndDirectionAndAnimation>();
        logsContinuing = new List<LogAndDirectionAndAnimation>();
        boardsToRecalculateBounds = new List<Board>();
    }

    /// <summary>
    /// Subscribes every history and engine event this component handles. The two animation lists
    /// are recreated on every enable, so anything they tracked before a disable is dropped.
    /// </summary>
    void OnEnable()
    {
        Simulator.current = this;
        animationsToWaitForBeforeInput = new List<PieceAnimation>();
        blockingAnimations = new List<PieceAnimation>();
        history.onUndo.AddListener(OnUndo);
        history.onRedo.AddListener(OnRedo);
        // Forwards history's stop event straight into onStateChange. OnDisable removes a delegate
        // built from the same method and target, so the listener is matched and removed.
        history.onUndoRedoStop.AddListener(onStateChange.Invoke);
        Events.load += OnLoad;
        Events.playerTravelledToIsland += OnIslandChange;
        Events.playerTeleportedToIsland += OnIslandChange;
        Events.playerHistoryWarpedToIsland += OnPlayerHistoryWarpedToIsland;
        Events.islandDiscovered += ActivateWarpPoints;
        // playerMoved has three handlers, run in subscription order: record the last land state,
        // fire an EnterTile trigger, then reparent the player to any floating platform below.
        Events.playerMoved += UpdateLastLandState;
        Events.playerSteppedOntoIsland += UpdateLastEntranceStatesForIsland;
        Events.raftArrivedAtIsland += UpdateLastEntranceStatesForIsland;
        Events.islandSpawned += SetInitialWarpPointState;
        Events.playerMoved += InvokeEnterTileTrigger;
        Events.playerMoved += ParentPlayerToFloatingPlatform;
        Events.undo += ParentPlayerToFloatingPlatform;
        Events.redo += ParentPlayerToFloatingPlatform;
    }

    /// <summary>
    /// Must remove exactly what OnEnable added. A handler left subscribed would keep running on a
    /// disabled component through the static Events delegates.
    /// </summary>
    void OnDisable()
    {
        history.onUndo.RemoveListener(OnUndo);
        history.onRedo.RemoveListener(OnRedo);
        history.onUndoRedoStop.RemoveListener(onStateChange.Invoke);
        Events.load -= OnLoad;
        Events.playerTravelledToIsland -= OnIslandChange;
        Events.playerTeleportedToIsland -= OnIslandChange;
        Events.playerHistoryWarpedToIsland -= OnPlayerHistoryWarpedToIsland;
        Events.islandDiscovered -= ActivateWarpPoints;
        Events.playerMoved -= UpdateLastLandState;
        Events.playerSteppedOntoIsland -= UpdateLastEntranceStatesForIsland;
        Events.raftArrivedAtIsland -= UpdateLastEntranceStatesForIsland;
        Events.islandSpawned -= SetInitialWarpPointState;
        Events.playerMoved -= InvokeEnterTileTrigger;
        Events.playerMoved -= ParentPlayerToFloatingPlatform;
        Events.undo -= ParentPlayerToFloatingPlatform;
        Events.redo -= ParentPlayerToFloatingPlatform;
    }

    /// <summary>
    /// Runs once after every Awake and OnEnable, so floating pieces already in the scene follow
    /// their platforms from the first frame.
    /// </summary>
    void Start()
    {
        ParentAllPiecesToFloatingPlatforms();
    }

    void Update()
    {
        // Logs once per failure, until progress matches or is -1 again.
        if (fog.generateProgress != fog.expectedGenerateProgress && fog.generateProgress != -1f)
        {
            // When the fog's progress stops short of the expected value and is not the -1 marker,
            // the error goes both to the Unity log and to a file in the save directory.
            if (!encounteredFogError)
            {
                var saveDir = Persistence.PersistenceMapper.SaveDirectory();
                // The file path is made by plain string concatenation, with no separator added
                // here.
                var logPath = saveDir + "fogErrorLog";
                if (!IO.File.Exists(logPath))
                    IO.File.Create(logPath).Dispose();

                IO.File.AppendAllText(logPath, $"Fog mesh generation did not complete. generateProgress reached [{fog.generateProgress}].{Environment.NewLine}");
                Debug.LogError($"Fog mesh generation did not complete. generateProgress reached [{fog.generateProgress}] on frame [{Time.frameCount}].");
                encounteredFogError = true;
            }
        }
        else
        {
            encounteredFogError = false;
        }

        // Camera bounds are taken once at the start of the frame and reused both for spawning
        // levels and for choosing which island boards get the water-level animation.
        var worldBoundsBefore = camera.GetBounds();
        
        var forceSaveMessage = false;
        // The countdown keeps running while saving is held off, so it can go below zero and force
        // the message on the next allowed save.
        timeSinceLastSync -= Time.deltaTime;
        // Saving and level spawning wait while the camera transitions, the player is mid-move or
        // the app is quitting, so neither runs during motion.
        if (!gameplayCamera.Transitioning && !player.moving && !_isQuitting)
        {
            if (progress.HasUnsavedChanges())
            {
                // Every 60 s a save also shows its message.
                if (timeSinceLastSync <= 0)
                {
                    timeSinceLastSync = timeBetweenSyncs;
                    forceSaveMessage = true;
                }
                // Saving pauses level spawning for this frame.
                progress.Save(forceSaveMessage, false);
            }
            // only check for levels to load if save isn't happening
            else if (progress.profile != null && !GameState.Is(GameState.Loading) && !Worldmap.PreventLevelSpawning)
            {
                // The spawn area is the camera's view grown by 10 cells on x and z, so levels just
                // off screen are ready before the camera reaches them.
                levelLoader.SpawnLevelsIntersectingFlat(worldBoundsBefore.GrowBy(new Vector3i(10, 0, 10)), 1);
            }
        }

        // The main board is always processed. Island boards are processed only when their bounds
        // intersect this frame's camera bounds, so floating pieces off screen are not snapped.
        AnimatePiecesAtWaterLevel(board);
        foreach (var island in world.GetIslands())
        {
            if (island.board.Bounds.Intersects(worldBoundsBefore))
            {
                AnimatePiecesAtWaterLevel(island.board);
            }
        }
    }

    void LateUpdate()
    {
        AnimateTrees();
    }

    /// <summary>
    /// Time after which AnimateTrees next runs its update pass.
    /// </summary>
    float nextTreeAnimation;
    void AnimateTrees()
    {
        // The rate runs from 30 to 60 updates per second. maxUpdateRate reuses the 60 of
        // timeBetweenSyncs as a rate here.
        var minUpdateRate = 30f;
        var maxUpdateRate = timeBetweenSyncs;
        // update uvs less frequently when zoomed out
        var zoomLimitedUpdateRate = Mathf.Lerp(minUpdateRate, maxUpdateRate, 1f - Mathf.Clamp01(WarpMode.CameraDistanceT));
        // Worked rate: with CameraDistanceT at 0 the rate is 60, so the next pass is about 0.017 s
        // away; at 1 it is 30, about 0.033 s; at 0.5 it is 45. Values of CameraDistanceT outside 0
        // to 1 are clamped first.
        if (Time.time > nextTreeAnimation)
        {
            nextTreeAnimation = Time.time + (1f / zoomLimitedUpdateRate);
            // The count is read once, so entries added to AnimateTreeOnHit.All during this pass
            // wait for the next one.
            for (int i = 0, count = AnimateTreeOnHit.All.Count; i < count; i++)
            {
                AnimateTreeOnHit.All[i].UpdateProperties();
            }
        }
    }

    /// <summary>
    /// Skips entirely when quitting is already flagged, which is the case when
    /// ApplicationQuitRequestRoutine has already saved and then called Application.Quit.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (_isQuitting) return;
        _isQuitting = true;

        // Quit and pause save when HasUnsyncedChanges is true, while Update checks
        // HasUnsavedChanges. They are different checks on progress.
        if (progress.HasUnsyncedChanges())
        {
            // The first argument is the same flag Update passes as forceSaveMessage, so saves on
            // quit and pause always ask for the message.
            progress.Save(true, false);
        }
    }

    // using this allows for client to show a 'quitting' ui while we finish syncing
    public void ApplicationQuitRequest()
    {
        if (!_isQuitting)
        {
            // A repeated request while quitting is ignored, so only one quit routine can run.
            StartCoroutine(ApplicationQuitRequestRoutine());
        }
    }

    /// <summary>
    /// Shows the quit overlay, saves if needed, waits for the save and the overlay to settle, then
    /// finishes the overlay and quits. _isQuitting is set before saving so Update stops its own
    /// saves and spawning meanwhile.
    /// </summary>
    IEnumerator ApplicationQuitRequestRoutine()
    {
        Debug.Log("Application Quit request");

        hud.saveOnCloseOverlay.StartQuit();
        _isQuitting = true;

        if (progress.HasUnsyncedChanges())
        {
            progress.Save(true, false);
        }

        // Wait until saving has finished
        float timeSettled = 0;
        // Quits only after 0.5 s without saving or fading.
        while (timeSettled < 0.5f)
        {
            // Any busy or fading frame resets timeSettled to zero, so the quiet time must be
            // continuous. For example, 0.3 s of quiet followed by one busy frame starts the count
            // again from zero.
            while (Persistence.PersistenceMapper.IsSaveBusy() || hud.saveOnCloseOverlay.isFading)
            {
                timeSettled = 0;
                yield return null;
            }

            // At 60 frames per second the outer loop needs about 30 quiet frames before it exits.
            timeSettled += Time.deltaTime;
            yield return null;
        }

        // After FinishQuit the routine waits again, for both the overlay fade and any save still
        // in progress, before calling Application.Quit.
        hud.saveOnCloseOverlay.FinishQuit();
        while (hud.saveOnCloseOverlay.isFading || Persistence.PersistenceMapper.IsSaveBusy())
        {
            yield return null;
        }

        Debug.Log("Application Quit called");
        
        // Application.Quit then raises OnApplicationQuit, which returns at once because
        // _isQuitting is already true, so no second save starts.
        Application.Quit();
    }

    /// <summary>
    /// Pausing raises the flag read by isQuittingOrPausing and saves unsynced changes. Resuming
    /// only clears the flag.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            _isPausing = true;
            if (progress.HasUnsyncedChanges())
            {
                progress.Save(true, false);
            }
        }
        else
        {
            _isPausing = false;
        }
    }

    /// <summary>
    /// Only floating pieces whose base sits at water level (y == 0) are snapped. The pieces array
    /// is taken once per call.
    /// </summary>
    void AnimatePiecesAtWaterLevel(Board board)
    {
        var pieces = board.GetPiecesArray<Piece>();
        var count = pieces.Length;
        for (var i = 0; i < count; i++)
        {
            var piece = pieces[i];
            if (!piece.floats || piece.position.y != 0) continue;
            AnimatePieceAtWaterLevel(piece);
        }
    }

    /// <summary>
    /// A piece with any animation playing or queued is left alone, so the water position does not
    /// fight a running animation. Otherwise the transform is set every frame from the piece's state
    /// through Piece.GetPositionAtWater.
    /// </summary>
    void AnimatePieceAtWaterLevel(Piece piece)
    {
        foreach (var animation in piece.animations)
        {
            if (pieceAnimator.IsPlayingOrQueued(animation))
                return;
        }
        piece.transform.position = Piece.GetPositionAtWater(piece.GetTransformPositionFromState());
    }

    public void ClearAnimationsToWaitForBeforeInput()
    {
        animationsToWaitForBeforeInput.Clear();
    }

    /// <summary>
    /// True when none of the tracked animations is playing or queued. An empty list gives true.
    /// </summary>
    public bool AnimationsToWaitForBeforeInputHaveFinished()
    {
        foreach (var animation in animationsToWaitForBeforeInput)
        {
            if (pieceAnimator.IsPlayingOrQueued(animation))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Completes any move in progress, queues a move in direction, snaps the transform to the new
    /// state and completes it again, so the move takes effect within this call. Always returns
    /// true.
    /// </summary>
    public bool ImmediatelyInput(Vector3i direction, bool waitForBlockingAnimations)
    {
        player.FinishCurrentMove();
        player.SetQueuedMove(direction, true, false, true, false, false);
        player.SetTransformFromState();
        player.FinishCurrentMove();

        return true;
    }

    public void ClearBlockingAnimations()
    {
        blockingAnimations.Clear();
    }

    /// <summary>
    /// True when no raft-ride animation that involves the player is playing or queued. An empty
    /// list gives true.
    /// </summary>
    public bool BlockingAnimationsHavingFinished()
    {
        foreach (var animation in blockingAnimations)
        {
            if (pieceAnimator.IsPlayingOrQueued(animation))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Changes are buffered rather than applied, so every query during a step sees the board as it
    /// was when the step started. A change equal to the current state is dropped and never reaches
    /// history.
    /// </summary>
    void RecordNextPieceState(Piece piece, Piece.PieceState nextPieceState)
    {
        // The comparison is with the live state, not with a pending one. A second different change
        // to the same piece in one step is therefore recorded as another entry and another history
        // item.
        if (piece.pieceState == nextPieceState)
            return;
        piecesWithNextStates.Add(new PieceAndState {piece = piece, pieceState = nextPieceState});
        // The history entry takes the live state as its old value, so undo returns the piece to
        // where it was when the step began.
        history.PushStateChange(new Piece.PieceStateChanged(piece, piece.pieceState, nextPieceState));
    }

    /// <summary>
    /// Same as RecordNextPieceState, but a log counts as changed when either its piece state or its
    /// log state differs.
    /// </summary>
    void RecordNextLogState(Log log, Piece.PieceState nextPieceState, Log.LogState nextLogState)
    {
        if (log.pieceState == nextPieceState && log.logState == nextLogState)
            return;
        logsWithNextStates.Add(new LogAndState {log = log, pieceState = nextPieceState, logState = nextLogState});
        history.PushStateChange(new Log.LogStateChanged(log, log.pieceState, nextPieceState, log.logState, nextLogState));
    }

    /// <summary>
    /// Looks through the pending lists first and falls back to the live state. For a log, the log
    /// list takes precedence over the generic piece list.
    /// </summary>
    void GetNextPieceState(Piece piece, out Piece.PieceState pieceState)
    {
        pieceState = piece.pieceState;
        // For a log the log list is checked first. For example, a log rolled by RollLog has its
        // entry in logsWithNextStates, and that entry is returned even if piecesWithNextStates
        // also lists it.
        if (piece.type == PieceType.Log)
        {
            var log = piece as Log;
            foreach (var logAndState in logsWithNextStates)
            {
                if (logAndState.log == log)
                {
                    pieceState = logAndState.pieceState;
                    return;
                }
            }
        }
        foreach (var pieceAndState in piecesWithNextStates)
        {
            if (pieceAndState.piece == piece)
            {
                pieceState = pieceAndState.pieceState;
                return;
            }
        }
    }

    /// <summary>
    /// Log entries supply both states. A match only in the generic piece list supplies pieceState
    /// and leaves logState at the live value. With no pending entry, both live values are returned.
    /// </summary>
    void GetNextLogState(Log log, out Piece.PieceState pieceState, out Log.LogState logState)
    {
        pieceState = log.pieceState;
        logState = log.logState;
        foreach (var logAndState in logsWithNextStates)
        {
            if (logAndState.log == log)
            {
                pieceState = logAndState.pieceState;
                logState = logAndState.logState;
                return;
            }
        }
        foreach (var pieceAndState in piecesWithNextStates)
        {
            if (pieceAndState.piece == log)
            {
                pieceState = pieceAndState.pieceState;
                return;
            }
        }
    }

    /// <summary>
    /// True only while a change is pending for this step. The lists are cleared in ApplyNextState.
    /// </summary>
    bool HasChangedState(Piece piece)
    {
        // Only piecesWithNextStates is searched. The overload used depends on the argument's
        // declared type: RollLog passes rafts typed as Piece here and logs typed as Log to the
        // other overload.
        foreach (var pieceAndState in piecesWithNextStates)
        {
            if (pieceAndState.piece == piece)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks both pending lists, because a log can be buffered through either RecordNextLogState
    /// or RecordNextPieceState.
    /// </summary>
    bool HasChangedState(Log log)
    {
        foreach (var logAndState in logsWithNextStates)
        {
            if (logAndState.log == log)
                return true;
        }
        foreach (var pieceAndState in piecesWithNextStates)
        {
            if (pieceAndState.piece == log)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Bounds the piece will have once pending changes apply. Logs go through the log overload so
    /// that standing or lying is taken into account.
    /// </summary>
    Boundsi GetNextBounds(Piece piece)
    {
        if (piece.type == PieceType.Log)
        {
            return GetNextBounds(piece as Log);
        }
        else
        {
            Piece.PieceState pieceState;
            GetNextPieceState(piece, out pieceState);
            return piece.GetPieceBounds(pieceState);
        }
    }

    Boundsi GetNextBounds(Log log)
    {
        Piece.PieceState pieceState;
        Log.LogState logState;
        GetNextLogState(log, out pieceState, out logState);
        return log.GetLogBounds(pieceState, logState);
    }

    /// <summary>
    /// Unlike AddPiece and RemovePiece, these changes go straight onto the boards rather than into
    /// the pending lists. Each tree gets a stump at its position and direction, and the tree's
    /// object is deactivated.
    /// </summary>
    public void ReplaceWithStump(List<TreeLog> trees)
    {
        foreach (var tree in trees)
        {
            var treeStump = tree.island.CreatePiece<TreeStump>(tree.treeStumpPrefab, tree.position, tree.direction);
            history.PushStateChange(new Piece.PieceRemoved(tree.island.board, tree));
            tree.island.board.RemovePiece(tree);
            history.PushStateChange(new Piece.PieceCreated(treeStump.island.board, treeStump));
            treeStump.island.board.AddPiece(treeStump);
            tree.gameObject.SetActive(false);
        }
        // Every tree's removal and stump creation is pushed first, and a single group push follows
        // after the loop.
        history.PushStateChangeGroup(Vector3i.zero);
    }

    public void ReplaceWithStump(TreeLog tree)
    {
        // Same steps as the list overload, for one tree, with its own group push at the end.
        var treeStump = tree.island.CreatePiece<TreeStump>(tree.treeStumpPrefab, tree.position, tree.direction);
        history.PushStateChange(new Piece.PieceRemoved(tree.island.board, tree));
        tree.island.board.RemovePiece(tree);
        history.PushStateChange(new Piece.PieceCreated(treeStump.island.board, treeStump));
        treeStump.island.board.AddPiece(treeStump);
        tree.gameObject.SetActive(false);
        history.PushStateChangeGroup(Vector3i.zero);
    }

    /// <summary>
    /// The creation is always pushed to history. If the piece was queued for removal in this same
    /// step, that removal is cancelled instead of adding it twice.
    /// </summary>
    void AddPiece(Piece piece)
    {
        history.PushStateChange(new Piece.PieceCreated(piece.island.board, piece));
        // Example: a split log that was queued and then removed in the same step leaves both lists
        // unchanged, while history still holds both the creation and the removal.
        if (piecesToRemove.Contains(piece))
        {
            piecesToRemove.Remove(piece);
            return;
        }
        piecesToAdd.Add(piece);
    }

    /// <summary>
    /// Mirror of AddPiece: removing a piece created in this step cancels its pending add.
    /// </summary>
    void RemovePiece(Piece piece)
    {
        // History records the removal even when the piece was only pending, so undo and redo
        // replay the create and remove pair.
        history.PushStateChange(new Piece.PieceRemoved(piece.island.board, piece));
        if (piecesToAdd.Contains(piece))
        {
            piecesToAdd.Remove(piece);
            return;
        }
        piecesToRemove.Add(piece);
    }

    /// <summary>
    /// An island id of 0 means there is no borrower, and nothing is recorded. An unchanged borrower
    /// is skipped so no empty history entry is made.
    /// </summary>
    void BorrowPiece(Piece piece, int islandId)
    {
        if (islandId == 0)
            return;
        if (piece.borrowerId == islandId)
            return;
        history.PushStateChange(new Piece.PieceBorrowed(piece, piece.borrowerId, islandId));
        // The borrower is written at once rather than buffered, so later queries in the same step
        // already see the new borrowerId.
        piece.borrowerId = islandId;
    }

    /// <summary>
    /// Null islands are ignored. Boards are added once for bounds recalculation, but the event
    /// fires on every call.
    /// </summary>
    public void MarkAsChanged(Island island)
    {
        if (island == null) return;
        boardsToRecalculateBounds.AddOnce(island.board);
        onIslandStateChange.Invoke(island);
    }

    /// <summary>
    /// Order matters. Added pieces join the board first so their state updates land on board
    /// members, and removals run last so a piece can change state and leave in the same step.
    /// </summary>
    void ApplyNextState()
    {
        foreach (var piece in piecesToAdd)
        {
            // Each piece joins its own island's board, which can differ from the simulator's board
            // field.
            piece.island.board.AddPiece(piece);
            MarkAsChanged(piece.island);
            // Parenting runs only after the piece is on the board, so the floating-platform lookup
            // can find it.
            ParentPieceToFloatingPlatform(piece);
        }
        piecesToAdd.Clear();
        // Generic piece entries are applied before log entries. When a log appears in both lists,
        // its log entry is written last, which matches the precedence in GetNextPieceState.
        foreach (var pieceAndState in piecesWithNextStates)
        {
            var piece = pieceAndState.piece;
            var pieceState = pieceAndState.pieceState;
            piece.pieceState = pieceState;
            MarkAsChanged(piece.island);
        }
        piecesWithNextStates.Clear();
        foreach (var logAndState in logsWithNextStates)
        {
            var log = logAndState.log;
            var pieceState = logAndState.pieceState;
            var logState = logAndState.logState;
            log.pieceState = pieceState;
            log.logState = logState;
            MarkAsChanged(log.island);
        }
        logsWithNextStates.Clear();
        foreach (var piece in piecesToRemove)
        {
            // Removal uses the piece's island board, so a piece that moved this step leaves the
            // board it belongs to.
            piece.island.board.RemovePiece(piece);
            MarkAsChanged(piece.island);
        }
        piecesToRemove.Clear();
    }

    /// <summary>
    /// Queued for the next step of the loop in ApplyInteraction, which passes the same animation
    /// back in so the drift extends one animation.
    /// </summary>
    void ContinueNextStep(RaftGroup raftGroup, Vector3i direction, Animations.MoveRaftGroupInWater animation)
    {
        raftsContinuing.Add(new RaftGroupsAndDirectionAndAnimation {raftGroup = raftGroup, direction = direction, animation = animation});
    }

    /// <summary>
    /// Queued for the next step, where MoveLog is called again with isContinuing set.
    /// </summary>
    void ContinueNextStep(Log log, Vector3i direction, PieceAnimation animation)
    {
        logsContinuing.Add(new LogAndDirectionAndAnimation {log = log, direction = direction, animation = animation});
    }

    /// <summary>
    /// Runs after every ApplyNextState in ApplyInteraction, and also in Reset and OnUndoOrRedo, so
    /// bounds queries in the next step see the moved pieces.
    /// </summary>
    void RecalculateBoardBounds()
    {
        foreach (var board in boardsToRecalculateBounds)
        {
            board.RecalculateBounds();
        }
        boardsToRecalculateBounds.Clear();
    }

    /// <summary>
    /// What the input layer receives before it commits to a move: the kind of interaction, its
    /// target, and the callback that performs it. The callback is null for None.
    /// </summary>
    public struct InteractionPreviewResult
    {
        public readonly InteractionType type;
        public readonly Piece piece;
        public readonly InteractionCallback callback;

        /// <summary>
        /// Used only for None results, leaving the piece and callback null.
        /// </summary>
        public InteractionPreviewResult(InteractionType type) : this(type, null, null) {}
        public InteractionPreviewResult(InteractionType type, Piece piece, InteractionCallback callback)
        {
            this.type = type;
            this.piece = piece;
            this.callback = callback;
        }
    }

    public enum InteractionType
    {
        None,
        Chop,
        Push,
        Balance,
    }

    /// <summary>
    /// Returned by an interaction callback. The animator callback controls when the queued
    /// animations play, the extra behaviour tells the caller how to move the player afterwards, and
    /// the hint names the effect.
    /// </summary>
    public struct InteractionResult
    {
        public readonly PieceAnimator.Callback animatorCallback;
        public readonly InteractionExtraBehaviour extraBehaviour;
        public readonly InteractionResultHint hint;
        /// <summary>
        /// Set only for the ride behaviours, to the group the player pushed off from.
        /// </summary>
        public readonly RaftGroup raftGroup;

        public InteractionResult(PieceAnimator.Callback animatorCallback, InteractionExtraBehaviour extraBehaviour, InteractionResultHint hint,
        RaftGroup raftGroup = null)
        {
            this.animatorCallback = animatorCallback;
            this.extraBehaviour = extraBehaviour;
            this.hint = hint;
            this.raftGroup = raftGroup;
        }
    }


    /// <summary>
    /// Runs the interaction: it buffers changes, commits them through ApplyInteraction and returns
    /// its result.
    /// </summary>
    public delegate InteractionResult InteractionCallback();

    /// <summary>
    /// How the player follows an interaction. MoveForwards steps onto the cleared cell,
    /// RideRaftGroup rides a group that stopped, and RideRaftGroupForever rides one that drifted
    /// off as Lost.
    /// </summary>
    public enum InteractionExtraBehaviour
    {
        None,
        MoveForwards,
        RideRaftGroup,
        RideRaftGroupForever,
    }

    /// <summary>
    /// Describes the outcome of an interaction. Chopped, Lifted, Pushed and Rolled match the
    /// branches in PreviewInteraction, and None means the target did not move.
    /// </summary>
    public enum InteractionResultHint
    {
        None,
        Chopped,
        Lifted,
        Pushed,
        Rolled,
    }

    public int minimumLongRaftJourneyDistance = 20;
    /// <summary>
    /// Static, so the three buffers are shared by every Simulator. Each query copies its hits out
    /// at once, so the next query may overwrite the buffer.
    /// </summary>
    static TreeLog[] treeLogsBuffer = new TreeLog[8192];
    static Raft[] raftsBuffer = new Raft[8192];
    static Log[] logsBuffer = new Log[8192];

    /// <summary>
    /// These are bit flags and can be combined: a bounce returns Blocked | Bounced, and an endless
    /// drift returns Moved | Lost. Test them with bitwise &amp;.
    /// </summary>
    enum RaftGroupInWaterPushResult
    {
        /// <summary>
        /// No member has the value 0. MoveRaftGroupUnderPiece returns a plain 0 to mean no raft
        /// group was pushed.
        /// </summary>
        Blocked = 1,
        Bounced = 2,
        Moved = 4,
        Lost = 8,
    }

    /// <summary>
    /// Only decides what an interaction would be. All board changes happen inside the returned
    /// callback, so previewing never mutates state. Checks run in priority order: raft under the
    /// player, tree, raft, then log.
    /// </summary>
    public InteractionPreviewResult PreviewInteraction(Vector3i position, Vector3i direction)
    {
        // No support under the player means no interaction of any kind is offered.
        var platformUnderPlayer = board.GetPhysicalPieceBelow(position);
        if (!platformUnderPlayer)
            return new InteractionPreviewResult(InteractionType.None);
        // Column the player occupies, from the feet up through player.height cells.
        var boundsAtPlayer = new Boundsi(position, position + Vector3i.up * (player.height - 1));

        // check for raft group interaction
        var raftGroupUnderPlayer = board.GetRaftGroupUnder(boundsAtPlayer);
        if (raftGroupUnderPlayer != null)
        {
            // Flags the group as carrying the player. The collision checks read this flag to
            // include the player's staged bounds in the group's path.
            raftGroupUnderPlayer.includesPlayer = true;
            var boundsInDirection = boundsAtPlayer.OffsetBy(direction);
            // Ignore the layer the player stands on, so the raft group itself does not count as an
            // obstacle ahead.
            boundsInDirection.min.y += 1;

            var bobbingPieces = board.GetPhysicalPiecesIntersecting(boundsInDirection);
            // Topmost piece first; only that piece is considered for pushing off.
            Piece.SortByFurthestInDirection(bobbingPieces, Vector3i.up);
            // An empty result, or a topmost piece that belongs to the group itself, skips the
            // push-off branch.
            if (bobbingPieces.Count != 0 && !raftGroupUnderPlayer.stack.Contains(bobbingPieces[0]))
            {
                var pieceToPushOff = bobbingPieces[0];
                // A tree ahead can only be chopped from a raft when the raft cannot recoil
                // backwards. Otherwise the push-off branch below is used.
                if (pieceToPushOff.type == PieceType.Tree && IsAPieceBlockingRaftGroupInWater(raftGroupUnderPlayer, -direction))
                {
                    var tree = pieceToPushOff as TreeLog;
                    // The chop callback stops the tree's animations and starts a fresh unassigned
                    // animation list. It then queues the removal of the tree and the addition of a
                    // log and a stump, plays the topple, and knocks the log over toward direction.
                    // Last, it pushes the raft backward into the blocker that was found behind it.
                    return new InteractionPreviewResult(InteractionType.Chop, tree, () =>
                    {
                        pieceAnimator.Stop(tree.animations);

                        pieceAnimator.PushUnassignedAnimationList();

                        // The log is created one cell above the tree's base and the stump at the
                        // base, both with the tree's direction.
                        var log = tree.island.CreatePiece<Log>(tree.logPrefab, tree.position + Vector3i.up, tree.direction);
                        var treeStump = tree.island.CreatePiece<TreeStump>(tree.treeStumpPrefab, tree.position, tree.direction);
                        RemovePiece(tree);
                        AddPiece(log);
                        AddPiece(treeStump);
                        // Hidden until the TreeToLog animation reveals it.
                        log.gameObject.SetActive(false);

                        pieceAnimator.PlayOnUnknown(new Animations.TreeToLog(tree, log));
                        KnockOverLog(log, direction);
                        // shouldBounce is true, so the group plays a bounce against the blocker
                        // behind it instead of only reporting Blocked.
                        MoveRaftGroupInWater(raftGroupUnderPlayer, -direction, true);

                        progress.profile.treesToppled++;

                        return ApplyInteraction(pieceInteractedWith: tree, hint: InteractionResultHint.Chopped);
                    });
                }
                else
                {
                    return new InteractionPreviewResult(InteractionType.Push, pieceToPushOff, () =>
                    {
                        // Every raft in the group stops its animations, so the push result
                        // replaces them.
                        foreach (var raft in raftGroupUnderPlayer.rafts)
                        {
                            pieceAnimator.Stop(raft.animations);
                        }

                        pieceAnimator.PushUnassignedAnimationList();

                        // Pushing off sends the raft group the opposite way. Only when it is
                        // Blocked does the push transfer to the piece in front.
                        var result = PushRaftGroupInWater(raftGroupUnderPlayer, -direction, true);
                        if (pieceToPushOff.type == PieceType.Log)
                        {
                            var log = pieceToPushOff as Log;
                            // The cell ahead of the player at the log's height; the player would
                            // land on whatever supports it.
                            var platformUnderTarget = board.GetPhysicalPieceBelow(new Vector3i(position.x, log.position.y, position.z) + direction);
                            pieceAnimator.Stop(log.animations);
                            // Standing logs are pushed and perpendicular lying logs are rolled
                            // before the raft result is looked at, but they report only when the
                            // raft was Blocked. A lying parallel log is moved only when the raft
                            // was Blocked.
                            if (log.standing)
                            {
                                var moved = MoveLogOrRaftGroup(log, direction, null);
                                if ((result & RaftGroupInWaterPushResult.Blocked) != 0)
                                {
                                    progress.profile.logsPushed++;
                                    if (!moved)
                                    {
                                        // When the log stays put, the player may be switched to
                                        // the island under it. The flag marks that island as
                                        // foreign when it differs from the island under the
                                        // player.
                                        UpdateToIslandUnder(log, log.island != platformUnderPlayer.island);
                                    }
                                    // MoveForwards is chosen only when the log moved and
                                    // CanPlayerMoveBetweenPlatforms allows the step. Otherwise the
                                    // player stays on the raft.
                                    return ApplyInteraction(moved && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTarget) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, pieceToPushOff, moved ? InteractionResultHint.Pushed : InteractionResultHint.None);
                                }
                            }
                            else if (log.direction.IsPerpendicularTo(direction))
                            {
                                var moved = MoveLogOrRaftGroup(log, direction, null);
                                if ((result & RaftGroupInWaterPushResult.Blocked) != 0)
                                {
                                    progress.profile.logsPushed++;
                                    if (!moved)
                                    {
                                        UpdateToIslandUnder(log, log.island != platformUnderPlayer.island);
                                    }
                                    return ApplyInteraction(moved && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTarget) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, pieceToPushOff, moved ? InteractionResultHint.Rolled : InteractionResultHint.None);
                                }
                            }
                            else
                            {
                                if ((result & RaftGroupInWaterPushResult.Blocked) != 0)
                                {
                                    var moved = MoveLogOrRaftGroup(log, direction, null);
                                    progress.profile.logsPushed++;
                                    if (!moved)
                                    {
                                        UpdateToIslandUnder(log, log.island != platformUnderPlayer.island);
                                    }
                                    return ApplyInteraction(moved && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTarget) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, pieceToPushOff, moved ? InteractionResultHint.Lifted : InteractionResultHint.None);
                                }
                            }
                        }
                        // A raft in front takes the push only when the player's own group was
                        // Blocked. Otherwise the raft group has already moved away from it.
                        if ((result & RaftGroupInWaterPushResult.Blocked) != 0 && pieceToPushOff.type == PieceType.Raft)
                        {
                            var raft = pieceToPushOff as Raft;
                            pieceAnimator.Stop(raft.animations);
                            pieceAnimator.PushUnassignedAnimationList();
                            var moved = MoveRaftOrRaftGroup(raft, direction);
                            var platformUnderTarget = board.GetPhysicalPieceBelow(new Vector3i(position.x, raft.position.y, position.z) + direction);
                            progress.profile.raftsPushed++;
                            return ApplyInteraction(moved && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTarget) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, pieceToPushOff, moved ? InteractionResultHint.Pushed : InteractionResultHint.None);
                        }
                        // Counted on every path that reaches here, including a bounce against a
                        // piece that was neither a log nor a raft.
                        progress.profile.raftsRidden++;
                        // The raft actually moved: the player rides it, and forever when the group
                        // drifted off as Lost.
                        switch (result)
                        {
                        // The switch needs an exact match. Blocked | Bounced matches neither case
                        // and falls through to the plain result below.
                        case RaftGroupInWaterPushResult.Moved:
                            
                            return ApplyInteraction(InteractionExtraBehaviour.RideRaftGroup, pieceToPushOff, null, raftGroupUnderPlayer);
                        case RaftGroupInWaterPushResult.Moved | RaftGroupInWaterPushResult.Lost:
                            
                            return ApplyInteraction(InteractionExtraBehaviour.RideRaftGroupForever, pieceToPushOff, null, raftGroupUnderPlayer);
                        }
                        
                        return ApplyInteraction(InteractionExtraBehaviour.None, pieceToPushOff);
                    });
                }
            }
        }

        // check for tree interaction
        var boundsInFacingDir = boundsAtPlayer.OffsetBy(direction);
        // The shared static buffer avoids an allocation per query. The hits are copied out before
        // sorting so the buffer can be reused by later queries.
        var numTreesInDir = board.GetPiecesIntersectingNonAlloc(boundsInFacingDir, treeLogsBuffer);
        if (numTreesInDir != 0)
        {
            var trees = new TreeLog[numTreesInDir];
            Array.Copy(treeLogsBuffer, trees, numTreesInDir);
            // The topmost tree is the one chopped.
            Piece.SortByFurthestInDirection(trees, Vector3i.up);
            var tree = trees[0];
            return new InteractionPreviewResult(InteractionType.Chop, tree, () =>
            {
                pieceAnimator.Stop(tree.animations);

                pieceAnimator.PushUnassignedAnimationList();
                var log = tree.island.CreatePiece<Log>(tree.logPrefab, tree.position + Vector3i.up, tree.direction);
                var treeStump = tree.island.CreatePiece<TreeStump>(tree.treeStumpPrefab, tree.position, tree.direction);
                RemovePiece(tree);
                AddPiece(log);
                AddPiece(treeStump);
                log.gameObject.SetActive(false);

                pieceAnimator.PlayOnUnknown(new Animations.TreeToLog(tree, log));
                KnockOverLog(log, direction);

                progress.profile.treesToppled++;

                // A tree on another island updates that island's entrance states, so a later reset
                // there knows where the player came from.
                if (tree.island != island)
                {
                    UpdateLastEntranceStatesForIsland(tree.island);
                }

                return ApplyInteraction(pieceInteractedWith: tree, hint: InteractionResultHint.Chopped);
            });
        }

        // check for raft interaction
        var boundsForRaft = boundsInFacingDir;
        // Rafts are looked for from one cell above the player's feet.
        boundsForRaft.min.y += 1;
        var numRaftsInDir = board.GetPiecesIntersectingNonAlloc(boundsForRaft, raftsBuffer);
        if (numRaftsInDir != 0)
        {
            var rafts = new Raft[numRaftsInDir];
            Array.Copy(raftsBuffer, rafts, numRaftsInDir);
            // Rafts use the lowest hit, while trees and logs use the topmost.
            Piece.SortByClosestInDirection(rafts, Vector3i.up);
            var raft = rafts[0];
            // Only rafts resting on something above water level can be pushed from here.
            if (raft.position.y > 0)
            {
                return new InteractionPreviewResult(InteractionType.Push, raft, () =>
                {
                    pieceAnimator.Stop(raft.animations);
                    // Support under the cell ahead at the raft's height, captured when the
                    // callback runs.
                    var platformUnderTargetPosition = board.GetPhysicalPieceBelow(new Vector3i(position.x, raft.position.y, position.z) + direction);
                    pieceAnimator.PushUnassignedAnimationList();
                    var result = false;
                    // Nothing to land on in that direction, so the raft slides back.
                    if (platformUnderTargetPosition == null)
                    {
                        FailToMoveRaftOnLand(raft, direction);
                    }
                    else
                    {
                        result = MoveRaftOrRaftGroup(raft, direction);
                    }
                    if (!result)
                    {
                        // A raft that stayed put may still move the player's island to the island
                        // beneath it.
                        UpdateToIslandUnder(raft, raft.island != platformUnderPlayer.island);
                    }
                    progress.profile.raftsPushed++;
                    
                    return ApplyInteraction(result && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTargetPosition) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, raft, result ? InteractionResultHint.Pushed : InteractionResultHint.None);
                });
            }
        }

        // check for log interaction
        var boundsForLog = boundsInFacingDir;
        // The log window runs from one cell below the feet to two above; max is min + 3, for
        // example feet at y = 4 scan y = 3 to 6.
        boundsForLog.min.y -= 1;
        boundsForLog.max.y = boundsForLog.min.y + 3;
        var numLogsInDir = board.GetPiecesIntersectingNonAlloc(boundsForLog, logsBuffer);
        if (numLogsInDir != 0)
        {
            var logs = new Log[numLogsInDir];
            Array.Copy(logsBuffer, logs, numLogsInDir);
            // The topmost log in the window is the one pushed.
            Piece.SortByFurthestInDirection(logs, Vector3i.up);
            var log = logs[0];
            // Logs at water level are not pushed from land.
            if (log.position.y > 0)
            {
                // Looked up at preview time and captured by all three log callbacks, so it
                // reflects the board as it was when the preview ran.
                var platformUnderTargetPosition = board.GetPhysicalPieceBelow(new Vector3i(position.x, log.position.y, position.z) + direction);
                if (log.standing)
                {
                    return new InteractionPreviewResult(InteractionType.Push, log, () =>
                    {
                        // Switch the current island first when the player will follow the log onto
                        // that island's platform, so history records the island change before the
                        // push.
                        if (board.GetRaftGroupUnder(log.bounds) == null &&
                            log.island == platformUnderTargetPosition?.island && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTargetPosition))
                        {
                            if (UpdateIslandTo(log.island))
                            {
                                Events.playerTravelledToIsland?.Invoke(island);
                            }
                        }

                        pieceAnimator.Stop(log.animations);
                        pieceAnimator.PushUnassignedAnimationList();
                        var result = MoveLogOrRaftGroup(log, direction, null);
                        if (!result)
                        {
                            UpdateToIslandUnder(log, log.island != platformUnderPlayer.island);
                        }
                        progress.profile.logsPushed++;
                        
                        return ApplyInteraction(result && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTargetPosition) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, log, result ? InteractionResultHint.Pushed : InteractionResultHint.None);
                    });
                }
                else if (direction.IsPerpendicularTo(log.direction))
                {
                    return new InteractionPreviewResult(InteractionType.Push, log, () =>
                    {
                        pieceAnimator.Stop(log.animations);
                        pieceAnimator.PushUnassignedAnimationList();
                        var result = MoveLogOrRaftGroup(log, direction, null);
                        if (!result)
                        {
                            UpdateToIslandUnder(log, log.island != platformUnderPlayer.island);
                        }
                        progress.profile.logsPushed++;
                        
                        return ApplyInteraction(result && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTargetPosition) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, log, result ? InteractionResultHint.Rolled : InteractionResultHint.None);
                    });
                }
                else if (direction.IsParallelTo(log.direction) && log.position.y >= position.y)
                {
                    return new InteractionPreviewResult(InteractionType.Push, log, () =>
                    {
                        pieceAnimator.Stop(log.animations);
                        pieceAnimator.PushUnassignedAnimationList();
                        var result = false;
                        var platformsUnderLog = board.GetPhysicalPiecesBelow(log.bounds);
                        var logsUnderLog = platformsUnderLog.OfType<Log>();
                        // Only a single perpendicular log carrying this one counts as its
                        // platform. Any other support gives null.
                        var platformUnderLog = platformsUnderLog.Count != 0 && logsUnderLog.Count == platformsUnderLog.Count && logsUnderLog.CountPerpendicularTo(log.direction) == 1 ? logsUnderLog.ThatIsPerpendicularTo(log.direction) : null;
                        // If the raft group under the log moved, the log travels with it and is
                        // not moved on its own.
                        if ((MoveRaftGroupUnderPiece(log, direction, null) & RaftGroupInWaterPushResult.Moved) == 0)
                        {
                            // here we need to check whether the other platform next to us is a standing log,  and if so if we should also roll in there
                            if ((platformUnderLog && log.length == 1 && (platformUnderLog.position.AtWater() - position.AtWater()).IsCardinal()) ||
                            CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTargetPosition))
                                result = MoveLog(log, direction);
                            else
                                result = FailToStandUpLog(log, direction);
                        }
                        if (!result)
                        {
                            UpdateToIslandUnder(log, log.island != platformUnderPlayer.island);
                        }
                        progress.profile.logsPushed++;
                        
                        return ApplyInteraction(result && CanPlayerMoveBetweenPlatforms(direction, platformUnderPlayer, platformUnderTargetPosition) ? InteractionExtraBehaviour.MoveForwards : InteractionExtraBehaviour.None, log, result ? InteractionResultHint.Lifted : InteractionResultHint.None);
                    });
                }
            }
        }

        // Reached when nothing qualified, including when the only raft or log ahead sits at water
        // level.
        return new InteractionPreviewResult(InteractionType.None);
    }

    /// <summary>
    /// Every interaction ends here. Interactions on another island may refocus the camera, a
    /// ride-from-tile trigger fires before anything is committed, and animations created in this
    /// call are flagged as coming from the player.
    /// </summary>
    InteractionResult ApplyInteraction(InteractionExtraBehaviour? extraBehaviour = null, Piece pieceInteractedWith = null, InteractionResultHint? hint = null, RaftGroup raftGroup = null)
    {
        // The current island changes only when the camera agrees to refocus.
        if (pieceInteractedWith != null && gameplayCamera.TryToFocusOnIslandFromInteraction(pieceInteractedWith.island))
        {
            // The island is assigned directly, without UpdateIslandTo, so this change makes no
            // history entry and raises no island events.
            island = pieceInteractedWith.island;
        }
        if (extraBehaviour == InteractionExtraBehaviour.RideRaftGroup ||
        extraBehaviour == InteractionExtraBehaviour.RideRaftGroupForever)
        {
            // Only a trigger at the player's own flat cell is checked.
            var trigger = board.GetPieceAtFlat<Trigger>(player.position);
            if (trigger != null && trigger.condition == Trigger.Condition.RideRaftFromTile)
            {
                trigger.Invoke();
            }
        }
        // Commit the interaction's own buffered changes before running continuations, because each
        // continuation reads the live board.
        ApplyNextState();
        // Bounds are recalculated right after the commit, so continuation queries that depend on
        // board bounds see the new extent.
        RecalculateBoardBounds();
        // Continuing movement is resolved one step per iteration, with the board committed after
        // each step. maximumStepIterations caps the chain, so anything still queued after the last
        // iteration is not moved here.
        for (var i = 0; i < maximumStepIterations; i++)
        {
            var rafts = raftsContinuing.Count;
            var logs = logsContinuing.Count;
            if (rafts == 0 && logs == 0)
                break;
            // iteration is 1-based while continuations are running and 0 otherwise.
            iteration = i + 1;
            // Sort so the raft group furthest along its own direction moves first. The key is the
            // sum of position × direction: moving east, groups at x = 5 and x = 3 give keys 5 and
            // 3, so the x = 5 group steps first and clears the cell the trailing group will check.
            raftsContinuing.Sort((x, y) => Vector3i.Sum(y.raftGroup.rafts[0].position * y.direction) - Vector3i.Sum(x.raftGroup.rafts[0].position * x.direction));
            for (var j = 0; j < rafts; j++)
            {
                var raft = raftsContinuing[j];
                // Each continuing group gets its own unassigned list. The list is then tied to the
                // finish of the group's drift animation, so anything the step set off plays after
                // the drift.
                pieceAnimator.PushUnassignedAnimationList();
                // shouldBounce is true for continuations, so a drifting group that meets an
                // obstacle plays a bounce.
                MoveRaftGroupInWater(raft.raftGroup, raft.direction, true, null, raft.animation);
                pieceAnimator.AssignAnimationsOnFinish(raft.animation);
            }
            // Only the entries that existed when this iteration began are removed. Continuations
            // queued by the moves above stay in the list for the next iteration.
            raftsContinuing.RemoveRange(0, rafts);
            // Logs use the same front-most-first order as rafts, so a leading log vacates its cell
            // before the one behind it tests for collisions.
            logsContinuing.Sort((x, y) => Vector3i.Sum(y.log.position * y.direction) - Vector3i.Sum(x.log.position * x.direction));
            for (var j = 0; j < logs; j++)
            {
                var log = logsContinuing[j];
                pieceAnimator.PushUnassignedAnimationList();
                // isContinuing is only read by PushLogFromEnd, where it changes the landing height
                // for lifted logs.
                MoveLog(log.log, log.direction, true);
                pieceAnimator.AssignAnimationsOnFinish(log.animation);
            }
            logsContinuing.RemoveRange(0, logs);
            // Each step is committed before the next begins, so the following step's collision
            // checks see the pieces where they now are.
            ApplyNextState();
            RecalculateBoardBounds();
        }

        iteration = 0;
        // The event fires after all continuations, once the board has settled.
        if (pieceInteractedWith != null)
            Events.pieceInteractedWith?.Invoke(pieceInteractedWith);

        onStateChange.Invoke();
        // Animations still unassigned at this point are marked as started by the player.
        foreach (var animation in pieceAnimator.PeekUnassignedAnimationList())
        {
            animation.fromPlayer = true;
        }

        // Animations still unassigned are bound to the returned callback, so the caller decides
        // when they play.
        return new InteractionResult(pieceAnimator.AssignAnimationsOnCallback(),
            extraBehaviour ?? InteractionExtraBehaviour.None,
            hint ?? InteractionResultHint.None,
            raftGroup);
    }

    /// <summary>
    /// The island under the piece comes from GetIslandToUpdateToUnder, which ignores the current
    /// island. The switch happens only when that island is the piece's own. For example, a log from
    /// island B resting on B's land while the player is on A moves the player to B.
    /// </summary>
    void UpdateToIslandUnder(Piece piece, bool foreignIsland = true)
    {
        var islandToUpdateTo = GetIslandToUpdateToUnder(piece);
        if (islandToUpdateTo == null || islandToUpdateTo != piece.island)
            return;

        // UpdateIslandTo can still refuse, for instance when more than one island lies under the
        // player, and then no event fires.
        if (UpdateIslandTo(islandToUpdateTo, foreignIsland))
        {
            Events.playerTravelledToIsland?.Invoke(islandToUpdateTo);
        }

    }

    /// <summary>
    /// Returns the first land under the piece that belongs to a different island than the current
    /// one, or null when all land under it is the current island's.
    /// </summary>
    Island GetIslandToUpdateToUnder(Piece piece)
    {
        // Land under the piece is searched on the simulator's board, so land of any island counts.
        foreach (var platform in board.GetPiecesBelow<Land>(piece.bounds))
        {
            if (platform.island != island)
                return platform.island;
        }
        return null;
    }

    /// <summary>
    /// Decides whether the player can follow a push. The same platform always passes, and a rise of
    /// more than 1 always fails. Falls check the falling edges, equal heights check walking, and
    /// rises check climbing; the target is asked about -direction because the player arrives from
    /// that side.
    /// </summary>
    public bool CanPlayerMoveBetweenPlatforms(Vector3i direction, Piece platformUnderPlayer, Piece platformUnderTarget)
    {
        if (!platformUnderPlayer)
            return false;
        if (!platformUnderTarget)
            return false;
        if (platformUnderPlayer == platformUnderTarget)
            return true;
        // For example, tops at 2 and 3 allow a climb, while 2 and 4 do not.
        if (platformUnderTarget.top.y - platformUnderPlayer.top.y > 1)
            return false;
        if (!platformUnderTarget.IsStandable())
            return false;

        var isClimbing = platformUnderTarget.top.y > platformUnderPlayer.top.y;
        var isFalling = platformUnderTarget.top.y < platformUnderPlayer.top.y;
        var isWalking = platformUnderTarget.top.y == platformUnderPlayer.top.y;
        // Example: player top 3 and target top 2 is a fall, checked with direction on both
        // platforms. Tops 2 and 2 is a walk, checked with CanWalkOffTo and
        // CanWalkOntoFrom(-direction). Tops 2 and 3 is a climb, checked with CanWalkOffTo and
        // CanClimbFrom(-direction).
        if (isFalling)
        {
            if (!platformUnderPlayer.CanFallOffTo(direction) || !platformUnderTarget.CanFallOntoFrom(direction))
                return false;
        }
        else
        {
            if (!platformUnderPlayer.CanWalkOffTo(direction))
                return false;
        }
        if (isClimbing)
        {
            if (!platformUnderTarget.CanClimbFrom(-direction))
                return false;
        }
        if (isWalking)
        {
            if (!platformUnderTarget.CanWalkOntoFrom(-direction))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Uses the player's current position, not the staged one, so it answers where the player is
    /// before pending moves apply.
    /// </summary>
    bool IsRaftGroupUnderPlayer(RaftGroup raftGroup)
    {
        foreach (var piece in raftGroup.stack)
        {
            if (piece.bounds.IsDirectlyBelow(player.position))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when the piece is not attached to a raft group. It also returns 0 when the group
    /// holds the piece that started the movement, so a chain cannot loop back into itself. With no
    /// initiator, a group carrying the player is left alone.
    /// </summary>
    RaftGroupInWaterPushResult MoveRaftGroupUnderPiece(Piece piece, Vector3i direction, Piece pieceInitiatingMovement)
    {
        var raftGroupAttachedTo = board.GetRaftGroupAttachedTo(piece);
        if (raftGroupAttachedTo == null)
            return 0;
        if (pieceInitiatingMovement && raftGroupAttachedTo.stack.Contains(pieceInitiatingMovement))
            return 0;
        if (pieceInitiatingMovement == null && IsRaftGroupUnderPlayer(raftGroupAttachedTo))
            return 0;
        // shouldBounce is false, so a group blocked by its own pieces only reports Blocked. The
        // pushed piece's own path is still tested, and a blocker there bounces the group.
        return PushRaftGroupInWater(raftGroupAttachedTo, direction, false, piece);
    }

    /// <summary>
    /// A raft whose group moved or bounced has been handled by the group, so it does not also slide
    /// on land.
    /// </summary>
    bool MoveRaftOrRaftGroup(Raft raft, Vector3i direction, Piece pieceInitiatingMovement = null)
    {
        // Bounced counts as handled too: the group's bounce animation carries the raft, so it must
        // not also slide on land.
        var result = MoveRaftGroupUnderPiece(raft, direction, pieceInitiatingMovement);
        if ((result & (RaftGroupInWaterPushResult.Moved | RaftGroupInWaterPushResult.Bounced)) != 0)
            return false;
        return MoveRaftOnLand(raft, direction);
    }

    /// <summary>
    /// Moves a raft and everything stacked on it one cell onto the platform ahead, or into open
    /// water. If anything blocks the new cells, the raft bounces back instead. Returns true only
    /// when the move is recorded.
    /// </summary>
    bool MoveRaftOnLand(Raft raft, Vector3i direction)
    {
        // Load levels ahead so pieces about to be touched exist on the board.
        levelLoader.SpawnLevelsIntersectingFlat(raft.bounds.OffsetBy(direction), 0);

        var deltaPosition = direction;
        var currentBounds = raft.bounds;
        var platformsUnderTarget = board.GetPhysicalPiecesBelow(currentBounds.OffsetBy(direction));
        if (platformsUnderTarget.Count != 0)
        {
            // The move may step up or down: the vertical change lands the raft on the top of the
            // first platform ahead, or at y = 0 over open water. Example: a raft at y = 2 moving
            // onto a platform topped at 1 gets deltaPosition.y = -1.
            deltaPosition.y = platformsUnderTarget[0].top.y - raft.position.y;
        }
        else
        {
            // Over open water the raft drops to y = 0. For example, a raft at y = 2 gets
            // deltaPosition.y = -2.
            deltaPosition.y = -raft.position.y;
        }
        // Everything stacked on the raft moves with it, the raft itself included.
        var stackedPieces = board.GetPhysicalPiecesStackedOn(currentBounds);
        stackedPieces.Add(raft);
        var piecesIntersectingTarget = new List<Piece>();
        foreach (var stackedPiece in stackedPieces)
        {
            var stackedPieceBounds = stackedPiece.bounds;
            var stackedPieceTargetBounds = stackedPieceBounds.OffsetBy(direction);
            // Only min.y shifts, so the checked box stretches down when the raft steps down and
            // shrinks when it steps up. With delta -1 the box reaches one cell lower than a plain
            // offset.
            stackedPieceTargetBounds.min.y += deltaPosition.y;
            // Hits from every stacked piece are gathered into one list, so the same blocker can
            // appear more than once.
            board.GetPhysicalPiecesIntersecting(stackedPieceTargetBounds, piecesIntersectingTarget);
            
        }
        // Pieces from the moving stack do not block themselves.
        piecesIntersectingTarget.RemoveAll(stackedPieces);
        if (piecesIntersectingTarget.Count != 0)
        {
            foreach (var piece in stackedPieces)
            {
                if (piece != raft)
                {
                    // Reparent the stack to the raft so it follows the bounce animation.
                    piece.transform.SetParent(raft.container, true);
                }
            }
            pieceAnimator.PushUnassignedAnimationList();
            foreach (var pieceIntersectingTarget in piecesIntersectingTarget)
            {
                // For each blocker that is not carried by a raft group and is a log above water, a
                // standing log is knocked over and a lying perpendicular log is rolled. A blocker
                // on a raft group has the group pushed instead.
                if (MoveRaftGroupUnderPiece(pieceIntersectingTarget, direction, null) == 0 && pieceIntersectingTarget.type == PieceType.Log && pieceIntersectingTarget.position.y > 0)
                {
                    var log = pieceIntersectingTarget as Log;
                    if (log.standing)
                    {
                        KnockOverLog(log, direction);
                    }
                    else if (direction.IsPerpendicularTo(log.direction))
                    {
                        RollLog(log, direction);
                    }
                }
            }
            var collisionAnimation = new Animations.MoveRaftFromLandAndBounce(raft, direction, stackedPieces, piecesIntersectingTarget);
            // The animations created by those pushes are bound to the bounce's trigger, so they
            // play when the bounce hits.
            pieceAnimator.AssignAnimationsOnTrigger(collisionAnimation, null);
            pieceAnimator.PlayOnUnknown(collisionAnimation);
            return false;
        }
        else
        {
            // The raft and its stack take the borrower of the first platform under the target.
            var borrowerId = GetIslandIdToBorrow(platformsUnderTarget);
            foreach (var stackedPiece in stackedPieces)
            {
                var pieceState = stackedPiece.pieceState;
                pieceState.position += deltaPosition;
                RecordNextPieceState(stackedPiece, pieceState);
                BorrowPiece(stackedPiece, borrowerId);
                // The stack is reparented under the raft's container, so it follows the raft's
                // move animation.
                if (stackedPiece != raft)
                {
                    stackedPiece.transform.SetParent(raft.container, true);
                }
            }
            var raftNextState = raft.pieceState;
            raftNextState.position += deltaPosition;
            // The raft sinks into the water only when it lands on a floating platform at water
            // level.
            var floats = false;
            foreach (var platformUnderRaft in platformsUnderTarget)
            {
                if (platformUnderRaft.position.y == 0 && platformUnderRaft.floats)
                {
                    floats = true;
                }
            }
            var animation = new Animations.MoveRaftFromLand(raft, raft.pieceState, raftNextState, floats);
            // The parent change is queued before the move, so the raft ends under the floating
            // platform it lands on, if any.
            pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(raft, raftNextState));
            pieceAnimator.PlayOnUnknown(animation);
            // Each floating platform under the new spot dips toward the side the raft lands on. A
            // length-1 platform dips without a direction.
            var platformsBoundsInDirection = raft.GetRaftBounds(raftNextState);
            foreach (var platformUnderRaft in platformsUnderTarget)
            {
                if (platformUnderRaft.position.y == 0 && platformUnderRaft.floats)
                {
                    if (platformUnderRaft.type == PieceType.Log)
                    {
                        var log = platformUnderRaft as Log;
                        if (log.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderNonDirectional(log), animation, raft);
                        }
                        else
                        {
                            // The dip side is chosen from a cell. A platform parallel to the push
                            // uses the leading edge of the raft's new bounds. Any other platform
                            // uses the raft's new position when that lies on the platform, and the
                            // cell beyond otherwise. The platform dips along its own direction
                            // when that cell is its base cell, and the opposite way otherwise.
                            var position = (log.direction.IsParallelTo(direction)) ? platformsBoundsInDirection.GetEdge(direction) : (log.bounds.ContainsFlat(raftNextState.position) ? raftNextState.position : raftNextState.position + direction);
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log, position.AtWater() == log.position.AtWater() ? log.direction : -log.direction), animation, raft);
                        }
                    }
                    else if (platformUnderRaft.type == PieceType.Raft)
                    {
                        var platformRaft = platformUnderRaft as Raft;
                        if (platformRaft.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderNonDirectional(platformRaft), animation, raft);
                        }
                        else
                        {
                            var position = (platformRaft.direction.IsParallelTo(direction)) ? platformsBoundsInDirection.GetEdge(direction) : (platformRaft.bounds.ContainsFlat(raftNextState.position) ? raftNextState.position : raftNextState.position + direction);
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, position.AtWater() == platformRaft.position.AtWater() ? platformRaft.direction : -platformRaft.direction), animation, raft);
                        }
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Animation only: no state is recorded, so the raft stays where it was.
    /// </summary>
    void FailToMoveRaftOnLand(Raft raft, Vector3i direction)
    {
        var animation = new Animations.MoveRaftFromLandAndFallBack(raft, direction);
        pieceAnimator.PlayOnUnknown(animation);
    }

    /// <summary>
    /// Looks one cell ahead of every raft in the group, loading levels there first, and then ahead
    /// of a riding player. Every hit is gathered into one list.
    /// </summary>
    bool IsAPieceBlockingRaftGroupInWater(RaftGroup raftGroup, Vector3i direction,
    List<Piece> piecesBlockingRaftStack = null)
    {
        if (piecesBlockingRaftStack == null)
            piecesBlockingRaftStack = new List<Piece>();
        var stackSize = raftGroup.stack.Count;

        // check for pieces directly next to piece in direction
        foreach (var raft in raftGroup.stack)
        {
            var raftBounds = raft.bounds.OffsetBy(direction);
            levelLoader.SpawnLevelsIntersectingFlat(raftBounds, 0);
            board.GetPhysicalPiecesIntersecting(raftBounds, piecesBlockingRaftStack);
            // The list grows across rafts. Anything beyond the stack's own pieces means a blocker
            // was found in front of at least one raft.
            if (piecesBlockingRaftStack.Count > stackSize)
                return true;
        }

        // check if player is on top of a raft and is blocked
        if (raftGroup.includesPlayer)
        {
            // The staged bounds are where the player will be once pending moves apply.
            var playerBounds = player.stagedBounds;
            var playerTargetBounds = playerBounds.OffsetBy(direction);
            board.GetPhysicalPiecesIntersecting(playerTargetBounds, piecesBlockingRaftStack);

            if (piecesBlockingRaftStack.Count > stackSize)
                return true;
        }
        // remove found raft stack
        piecesBlockingRaftStack.RemoveAll(raftGroup.stack);
        return piecesBlockingRaftStack.Count != 0;
    }

    bool RaftGroupWillCollideInWater(RaftGroup raftGroup, Vector3i direction)
    {
        // check around the entire raft stack, extended all the way in the direction of movement, loading levels along the way
        var serializedLevels = new List<SerializedLevel>();
        var piecesBlockingRaftStack = new List<Piece>();
        var stackSize = raftGroup.stack.Count;
        // Sum of a cardinal vector: +1 for north or east, -1 for south or west. It flips the level
        // sort below so the nearest level comes first either way.
        var directionSign = Vector3i.Sum(direction);
        foreach (var raft in raftGroup.stack)
        {
            var raftBounds = raft.bounds;
            // A riding player raises the raft's column to the player's top, so overhead obstacles
            // in the lane count too.
            if (raftGroup.includesPlayer && raftBounds.ContainsFlat(player.position))
                raftBounds.max.y = Mathf.Max(raftBounds.max.y, player.bounds.max.y);
            // Stretch the bounds without limit along the travel direction only. Any piece anywhere
            // ahead in that lane then counts as a future collision.
            if (direction == Vector3i.north)
                raftBounds.max.z = int.MaxValue;
            else if (direction == Vector3i.south)
                raftBounds.min.z = int.MinValue;
            else if (direction == Vector3i.east)
                raftBounds.max.x = int.MaxValue;
            else if (direction == Vector3i.west)
                raftBounds.min.x = int.MinValue;
            // The main board is checked first. Only when it shows nothing are the serialized
            // levels along the lane loaded and their islands checked.
            board.GetPhysicalPiecesIntersecting(raftBounds, piecesBlockingRaftStack);
            // The query also returns the group's own stack pieces. A count above the stack size
            // means something else is in the way.
            if (piecesBlockingRaftStack.Count > stackSize)
                return true;
            piecesBlockingRaftStack.RemoveAll(raftGroup.stack);
            if (piecesBlockingRaftStack.Count != 0)
                return true;

            // Example for the sort below: moving west gives directionSign -1. Levels whose east
            // edges sit at x = 10 and x = 4, other components equal, compare as (10 - 4) × -1 =
            // -6, so the x = 10 level, the first one a raft coming from the east meets, comes
            // first.
            serializedLevels.Clear();
            levelLoader.serializedWorld.GetSerializedLevelsIntersectingFlat(raftBounds, serializedLevels);
            serializedLevels.Sort((a, b) =>
            {
                // Order levels by their edge facing back toward the raft, nearest first, so levels
                // are spawned and tested in the order the raft would reach them.
                return (Vector3i.Sum(a.loadedBounds.GetEdge(-direction)) - Vector3i.Sum(b.loadedBounds.GetEdge(-direction))) * directionSign;
            });
            foreach (var serializedLevel in serializedLevels)
            {
                // Levels are spawned in lane order and the check returns at the first blocker, so
                // levels farther along the lane are not spawned once something is found.
                levelLoader.SpawnSerializedLevel(serializedLevel);
                foreach (var serializedIsland in serializedLevel.serializedIslands)
                {
                    // Islands that did not spawn are skipped.
                    var island = world.GetIsland(serializedIsland.id);
                    if (island == null) continue;
                    // Only islands whose bounds reach the lane are queried.
                    if (!island.board.Bounds.Intersects(raftBounds)) continue;
                    island.board.GetPhysicalPiecesIntersecting(raftBounds, piecesBlockingRaftStack);
                    if (piecesBlockingRaftStack.Count > stackSize)
                        return true;
                    piecesBlockingRaftStack.RemoveAll(raftGroup.stack);
                    if (piecesBlockingRaftStack.Count != 0)
                        return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Stops the group's running animations before deciding, because the outcome replaces them.
    /// </summary>
    RaftGroupInWaterPushResult PushRaftGroupInWater(RaftGroup raftGroup, Vector3i direction, bool shouldBounce, Piece pieceBeingPushed = null)
    {
        foreach (var raft in raftGroup.stack)
        {
            pieceAnimator.Stop(raft.animations);
        }

        if (!RaftGroupWillCollideInWater(raftGroup, direction))
        {
            // The path ahead is clear to infinity, so the group is recorded as moved a fixed
            // 100000 cells away instead of stepping cell by cell. A player riding it is moved by
            // the same amount, and the result carries both Moved and Lost.
            var targetTeleportDistance = 100000;
            foreach (var raft in raftGroup.stack)
            {
                var pieceState = raft.pieceState;
                pieceState.position += direction * targetTeleportDistance;
                RecordNextPieceState(raft, pieceState);
            }
            if (raftGroup.includesPlayer)
            {
                // The player is staged the same distance away, so the player's later position
                // stays on the raft.
                player.stagedPosition += direction * targetTeleportDistance;
            }
            var animation = new Animations.MoveRaftGroupForeverInWater(raftGroup, direction);
            pieceAnimator.PlayOnUnknown(animation);
            // A group that carries the player registers its drift as blocking, so input can wait
            // for it.
            if (raftGroup.stack.ContainsType(PieceType.Player))
                blockingAnimations.Add(animation);
            return RaftGroupInWaterPushResult.Moved | RaftGroupInWaterPushResult.Lost;
        }
        else
        {
            return MoveRaftGroupInWater(raftGroup, direction, shouldBounce, pieceBeingPushed);
        }
    }
    /// <summary>
    /// Checks every raft and a riding player one cell ahead. A pushed piece's own path is tested
    /// separately, but it does not count toward hasBlockingRafts.
    /// </summary>
    RaftGroupInWaterPushResult MoveRaftGroupInWater(RaftGroup raftGroup, Vector3i direction,
    bool shouldBounce, Piece pieceBeingPushed = null, Animations.MoveRaftGroupInWater continuingAnimation = null)
    {
        var platformsBlockingRaftStack = new List<Piece>();
        var blockedByLand = false;
        foreach (var raft in raftGroup.stack)
        {
            // The piece being pushed is left out here and tested on its own below.
            if (raft == pieceBeingPushed)
                continue;
            var numPlatformsBefore = platformsBlockingRaftStack.Count;
            var raftBounds = raft.bounds;
            var raftTargetBounds = raftBounds.OffsetBy(direction);
            levelLoader.SpawnLevelsIntersectingFlat(raftTargetBounds, 0);
            board.GetPhysicalPiecesIntersecting(raftTargetBounds, platformsBlockingRaftStack);
            // The group's own pieces are removed after each query, so the count only grows with
            // outside blockers.
            platformsBlockingRaftStack.RemoveAll(raftGroup.stack);
            if (!blockedByLand)
                blockedByLand = platformsBlockingRaftStack.Count > numPlatformsBefore && (raft.type != PieceType.Log || !(raft as Log).standing);
        }
        if (raftGroup.includesPlayer)
        {
            var numPlatformsBefore = platformsBlockingRaftStack.Count;
            var playerBounds = player.stagedBounds;
            var playerTargetBounds = playerBounds.OffsetBy(direction);
            board.GetPhysicalPiecesIntersecting(playerTargetBounds, platformsBlockingRaftStack);
            platformsBlockingRaftStack.RemoveAll(raftGroup.stack);
            if (!blockedByLand)
                blockedByLand = platformsBlockingRaftStack.Count > numPlatformsBefore;
        }
        // Taken before the pushed piece's path is added, so only blockers of the stack or the
        // player count here.
        var hasBlockingRafts = platformsBlockingRaftStack.Count != 0;
        if (pieceBeingPushed != null)
        {
            var pieceBounds = pieceBeingPushed.bounds;
            var pieceTargetBounds = pieceBounds.OffsetBy(direction);
            levelLoader.SpawnLevelsIntersectingFlat(pieceTargetBounds, 0);
            board.GetPhysicalPiecesIntersecting(pieceTargetBounds, platformsBlockingRaftStack);
            platformsBlockingRaftStack.RemoveAll(raftGroup.stack);
        }

        // Without shouldBounce, a group blocked by its own pieces just reports Blocked and does
        // not animate.
        if (!shouldBounce && hasBlockingRafts)
        {
            return RaftGroupInWaterPushResult.Blocked;
        }
        else if (platformsBlockingRaftStack.Count != 0)
        {
            pieceAnimator.PushUnassignedAnimationList();
            if (blockedByLand)
            {
                // Logs in the group that the player is not standing on react to the collision:
                // standing ones topple and lying perpendicular ones roll.
                foreach (var raft in raftGroup.stack)
                {
                    if (raft.type == PieceType.Log)
                    {
                        var raftBounds = raft.bounds;
                        // A log the player is standing on is not knocked over or rolled.
                        if (!raftBounds.IsDirectlyBelow(player.stagedPosition))
                        {
                            var log = raft as Log;
                            if (log.standing)
                            {
                                KnockOverLog(log, direction);
                            }
                            else
                            {
                                var logDirection = log.direction;
                                if (logDirection.IsPerpendicularTo(direction))
                                {
                                    RollLog(log, direction);
                                }
                            }
                        }
                    }
                }
            }
            // Lying logs in the way get rolled along only when no land is involved.
            if (!platformsBlockingRaftStack.ContainsType(PieceType.Land))
            {
                foreach (var platform in platformsBlockingRaftStack)
                {
                    if (platform.type == PieceType.Log && platform.position.y != 0)
                    {
                        var log = platform as Log;
                        var logDirection = log.direction;
                        if (logDirection.IsPerpendicularTo(direction))
                        {
                            RollLog(log, direction);
                        }
                    }
                }
            }
            // The group takes the borrower of the first blocker that has one or has a non-zero
            // island uid.
            var borrowerId = GetIslandIdToBorrow(platformsBlockingRaftStack);
            foreach (var piece in raftGroup.stack)
            {
                BorrowPiece(piece, borrowerId);
            }
            var animation = new Animations.MoveRaftGroupAndBounceInWater(raftGroup, direction, platformsBlockingRaftStack);
            // Animations from the logs knocked over or rolled above play when the bounce hits.
            pieceAnimator.AssignAnimationsOnTrigger(animation, null);
            pieceAnimator.PlayOnUnknown(animation);
            return RaftGroupInWaterPushResult.Blocked | RaftGroupInWaterPushResult.Bounced;
        }
        else
        {
            // The group keeps drifting until something appears under or on top of a target cell.
            // That test stops after the first raft that finds contact, but every raft still steps.
            var shouldContinue = true;
            foreach (var raft in raftGroup.stack)
            {
                var pieceState = raft.pieceState;
                pieceState.position += direction;
                RecordNextPieceState(raft, pieceState);
                if (shouldContinue)
                {
                    // Contact means an outside piece directly beneath or on top of a raft's next
                    // cell. Example: a raft drifting over a submerged piece finds it beneath the
                    // next cell, and the group stops after this step.
                    foreach (var platform in board.GetPhysicalPiecesDirectlyBeneath(raft.bounds.OffsetBy(direction)))
                    {
                        if (raftGroup.stack.Contains(platform)) continue;
                        shouldContinue = false;
                        break;
                    }
                    foreach (var platform in board.GetPhysicalPiecesOnTopOf(raft.bounds.OffsetBy(direction)))
                    {
                        if (raftGroup.stack.Contains(platform)) continue;
                        shouldContinue = false;
                        break;
                    }
                }
            }
            // A riding player is staged one cell along too, so the player keeps their place on the
            // group.
            if (raftGroup.includesPlayer)
            {
                player.stagedPosition += direction;
            }
            if (shouldContinue)
            {
                // A continuing drift reuses one animation and lengthens it by one cell per step,
                // so the whole drift plays as a single motion.
                var animationToContinue = continuingAnimation;
                if (animationToContinue == null)
                {
                    // Created with shouldContinue, which is always true on this branch.
                    animationToContinue = new Animations.MoveRaftGroupInWater(raftGroup, shouldContinue, direction);
                    pieceAnimator.PlayOnUnknown(animationToContinue);
                    if (raftGroup.stack.ContainsType(PieceType.Player))
                        blockingAnimations.Add(animationToContinue);
                }
                // Trace: the first push creates the animation at distance 1. Step 1 extends it to
                // 2. If step 2 then finds contact, a separate MoveRaftGroupInWaterAndStop plays,
                // and the drift animation stays at 2.
                animationToContinue.distance++;
                ContinueNextStep(raftGroup, direction, animationToContinue);
            }
            else
            {
                var animation = new Animations.MoveRaftGroupInWaterAndStop(raftGroup, direction);
                pieceAnimator.PlayOnUnknown(animation);
                if (raftGroup.stack.ContainsType(PieceType.Player))
                    blockingAnimations.Add(animation);
            }
            // Moved is returned whether the group keeps drifting or stops after this step.
            return RaftGroupInWaterPushResult.Moved;
        }
    }

    /// <summary>
    /// A log carried by a raft group moves with the group and reports false. Otherwise it moves on
    /// its own through MoveLog.
    /// </summary>
    bool MoveLogOrRaftGroup(Log log, Vector3i direction, Piece pieceInitiatingMovement)
    {
        var result = MoveRaftGroupUnderPiece(log, direction, pieceInitiatingMovement);
        if ((result & (RaftGroupInWaterPushResult.Moved | RaftGroupInWaterPushResult.Bounced)) != 0)
            return false;
        return MoveLog(log, direction);
    }

    /// <summary>
    /// Dispatches on orientation: standing logs topple, lying logs roll sideways, and lying logs
    /// pushed along their length are lifted end-on. A diagonal direction falls through and returns
    /// false.
    /// </summary>
    bool MoveLog(Log log, Vector3i direction, bool isContinuing = false)
    {
        if (log.standing)
        {
            return KnockOverLog(log, direction);
        }
        else if (direction.IsPerpendicularTo(log.direction))
        {
            return RollLog(log, direction);
        }
        else if (direction.IsParallelTo(log.direction))
        {
            return PushLogFromEnd(log, direction, isContinuing);
        }

        return false;
    }

    /// <summary>
    /// Rolls a lying log one cell across its length. It may instead move a log resting on it, drop
    /// beside parallel logs into a raft, bounce off something, or keep rolling in later steps.
    /// Returns true when this log's move is recorded.
    /// </summary>
    bool RollLog(Log log, Vector3i direction)
    {
        levelLoader.SpawnLevelsIntersectingFlat(log.bounds.OffsetBy(direction), 0);

        // A single log on top gets moved instead, and this log stays where it is.
        var piecesOnTop = board.GetPhysicalPiecesIntersecting(log.bounds.OffsetBy(new Vector3i(0, log.height, 0)));
        // When exactly one piece sits on top and it is a log, that log is moved and this one
        // reports false.
        if (piecesOnTop.Count == 1 && piecesOnTop.AreAll(PieceType.Log))
        {
            var logOnTop = piecesOnTop[0] as Log;
            MoveLog(logOnTop, direction, false);
            return false;
        }

        var pieceState = log.pieceState;
        pieceState.position += direction;
        // The candidate starts one cell up. The platforms below then fix the real height.
        pieceState.position += Vector3i.up;
        // A rolled log always ends lying.
        var logState = new Log.LogState(false);

        var platformsUnderTarget = board.GetPhysicalPiecesBelow(log.GetLogBounds(pieceState, logState));
        var hasFoundPlatformUnderLog = platformsUnderTarget.Count != 0;
        var platformUnderLogIsOnSea = hasFoundPlatformUnderLog && platformsUnderTarget[0].position.y == 0;
        var logsUnderTarget = platformsUnderTarget.OfType<Log>();
        var onlyLogsUnderTarget = hasFoundPlatformUnderLog && platformsUnderTarget.Count == logsUnderTarget.Count;
        if (hasFoundPlatformUnderLog)
        {
            // Example: a log at y = 2 rolling onto a platform topped at 1 lands at 1. If the
            // platform's top is at 3, above the log's base, the log takes the platform's base
            // height instead.
            var platformIsAboveLog = platformsUnderTarget[0].top.y > log.position.y;
            var onlyParallelLogsUnderTarget = onlyLogsUnderTarget && logsUnderTarget.AreParallelTo(log.direction);
            var landsOnTop = !platformIsAboveLog;
            // When the only supports are parallel logs above water, the log settles to the
            // platform's base height rather than on its top.
            if (onlyParallelLogsUnderTarget && platformsUnderTarget[0].position.y > 0)
            {
                landsOnTop = false;
            }
            pieceState.position.y = landsOnTop ?
            platformsUnderTarget[0].top.y :
            platformsUnderTarget[0].position.y;
        }
        else
        {
            // With no support the log drops to water level.
            pieceState.position.y = 0;
        }

        // check for pieces the log rolls into
        var targetBounds = log.bounds.OffsetBy(direction);
        // The blocker column runs from the landing height up to the log's current top, so a lower
        // landing spot is checked too.
        targetBounds.min.y = pieceState.position.y;
        var platformsInDirection = board.GetPhysicalPiecesIntersecting(targetBounds).Without(log);
        // Supports under the current position, used below for raft forming and to avoid dipping
        // platforms again.
        var platformsUnderLog = board.GetPhysicalPiecesBelow(log.bounds);
        var logsUnderLog = platformsUnderLog.OfType<Log>();
        var onlyLogsUnderLog = platformsUnderLog.Count != 0 && logsUnderLog.Count == platformsUnderLog.Count;
        if (platformsInDirection.Count != 0)
        {
            pieceAnimator.PushUnassignedAnimationList();
            var logsInDirection = platformsInDirection.OfType<Log>();
            var raftsInDirection = platformsInDirection.OfType<Raft>();
            var movedRaftGroups = false;
            // Raft groups ahead are pushed only when every blocker is a log or a raft.
            if (logsInDirection.Count + raftsInDirection.Count == platformsInDirection.Count)
            {
                // only push when every raft and perpendicular log is part of a raft group
                var allAttachedToRaftGroups = true;
                foreach (Piece raftInDirection in raftsInDirection)
                {
                    if (board.GetRaftGroupAttachedTo(raftInDirection) == null)
                    {
                        allAttachedToRaftGroups = false;
                        break;
                    }
                }
                if (allAttachedToRaftGroups)
                {
                    foreach (var logInDirection in logsInDirection)
                    {
                        if (logInDirection.IsPerpendicularTo(log.direction) && board.GetRaftGroupAttachedTo(logInDirection) == null)
                        {
                            allAttachedToRaftGroups = false;
                            break;
                        }
                    }
                }
                if (allAttachedToRaftGroups)
                {
                    foreach (Piece raftInDirection in raftsInDirection)
                    {
                        // A piece already moved in this step is not moved again.
                        if (!HasChangedState(raftInDirection))
                        {
                            pieceAnimator.Stop(raftInDirection.animations);
                            // This log is passed as the initiator, so a group that contains it is
                            // not pushed back into itself.
                            MoveRaftGroupUnderPiece(raftInDirection, direction, log);
                            movedRaftGroups = true;
                        }
                    }
                    foreach (var logInDirection in logsInDirection)
                    {
                        if (!HasChangedState(logInDirection) && logInDirection.IsPerpendicularTo(log.direction))
                        {
                            pieceAnimator.Stop(logInDirection.animations);
                            MoveRaftGroupUnderPiece(logInDirection, direction, log);
                            movedRaftGroups = true;
                        }
                    }
                }
            }
            var onlyLogsInDirection = logsInDirection.Count == platformsInDirection.Count;
            var noPerpendicularLogsInDirection = logsInDirection.AreNotPerpendicularTo(log.direction);
            var logsStayingInPlace = new List<Log>();
            // When no group moved and every blocker is a log, none of them perpendicular, each is
            // pushed along. Those that fail stay in logsStayingInPlace.
            if (!movedRaftGroups && onlyLogsInDirection && noPerpendicularLogsInDirection)
            {
                foreach (var logInDirection in logsInDirection)
                {
                    pieceAnimator.Stop(logInDirection.animations);
                    if (!MoveLogOrRaftGroup(logInDirection, direction, log))
                    {
                        logsStayingInPlace.Add(logInDirection);
                    }
                }
            }
            // The log drops down beside parallel logs that did not move and joins them into a
            // raft.
            if (log.position.y > pieceState.position.y && onlyLogsInDirection && logsStayingInPlace.AreParallelTo(log.direction) && logsStayingInPlace[0].position.y < log.position.y)
            {
                // roll down into parallel logs and form a raft
                var piecesBehindLogs = new List<List<Piece>>(logsStayingInPlace.Count);
                foreach (var logStayingInPlace in logsStayingInPlace)
                {
                    // For each staying log, the pieces behind it are passed to the roll animation.
                    piecesBehindLogs.Add(board.GetPhysicalPiecesIntersecting(logStayingInPlace.bounds.OffsetBy(direction)));
                }
                RecordNextLogState(log, pieceState, logState);
                var animation = new Animations.RollLogIntoParallelLogsOnPlatform(log, log.pieceState, pieceState, direction, logsStayingInPlace, piecesBehindLogs, board.GetPhysicalPiecesIntersectingFlat(log.bounds).Without(log));
                var unassignedAnimations = pieceAnimator.PeekUnassignedAnimationList();
                var count = unassignedAnimations.Count;
                // Entries are removed in place, so i and count step back by one to avoid skipping
                // the next entry.
                for (var i = 0; i < count; i++)
                {
                    var unassignedAnimation = unassignedAnimations[i];
                    if (unassignedAnimation.mode != 0 || unassignedAnimation.piece.type == PieceType.Log)
                    {
                        var animatedLog = unassignedAnimation.piece as Log;
                        if (logsStayingInPlace.Contains(animatedLog))
                        {
                            // Animations of the logs joining the raft are retimed to this roll's
                            // trigger and taken out of the unassigned list.
                            pieceAnimator.SwapTriggers(unassignedAnimation, animation);
                            unassignedAnimations.RemoveAt(i);
                            i--;
                            count--;
                        }
                    }
                }
                // Animations still unassigned here are bound to this roll's trigger.
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PushUnassignedAnimationList();
                // The raft's orientation is direction rotated by Vector3i.right.
                FormRaft(log, Vector3i.Rotate(direction, Vector3i.right), pieceState, logState, logsStayingInPlace);
                pieceAnimator.AssignAnimationsOnFinish(animation);
                pieceAnimator.PlayOnUnknown(animation);
                return true;
            }
            var shouldContinueSideways = false;
            var sidewaysDirection = Vector3i.zero;
            // Rolling into something while lying across one perpendicular log at water level
            // either forms a raft or, for long logs, sends the supporting log sliding sideways.
            if (onlyLogsUnderLog && logsUnderLog[0].position.y == 0 && logsUnderLog.CountPerpendicularTo(log.direction) == 1)
            {
                var otherLog = logsUnderLog.ThatIsPerpendicularTo(log.direction);
                if (log.length == 1)
                {
                    pieceState.position = log.pieceState.position;
                    // Two cells down puts the log at water level with the log it joins, as in the
                    // other raft-forming branches.
                    pieceState.position.y -= 2;
                    RecordNextLogState(log, pieceState, logState);
                    var animation = new Animations.RollLogAndBounceOnPerpendicularLogInWaterRotateLogOnTop(log, log.pieceState, direction, otherLog, platformsInDirection);
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PushUnassignedAnimationList();
                    FormRaft(log, direction, pieceState, logState, logsUnderLog);
                    pieceAnimator.AssignAnimationsOnFinish(animation);
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                // A log of length 2 or more decides which way it slides off a perpendicular
                // support.
                sidewaysDirection = GetTallLogPerpendicularMovementDirection(log, otherLog, direction);
                if (otherLog.length == 1)
                {
                    pieceState = log.pieceState;
                    pieceState.position.y = 0;
                    RecordNextLogState(log, pieceState, logState);
                    var animation = new Animations.RollLogAndBounceOnPerpendicularLogInWaterRotateLogUnderneath(log, log.pieceState, direction, sidewaysDirection, otherLog, platformsInDirection);
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PushUnassignedAnimationList();
                    FormRaft(log, Vector3i.Rotate(direction, Vector3i.left), pieceState, logState, logsUnderLog);
                    pieceAnimator.AssignAnimationsOnFinish(animation);
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                // A long log on a long perpendicular log bounces now and slides sideways in the
                // next step.
                shouldContinueSideways = true;
            }
            // The bounce plays when something blocks and no raft formed. The log keeps its state
            // and reports false.
            var collisionAnimation = new Animations.RollLogAndBounce(log, log.pieceState, direction, platformsInDirection);
            pieceAnimator.AssignAnimationsOnTrigger(collisionAnimation, log);
            pieceAnimator.PlayOnUnknown(collisionAnimation);
            if (shouldContinueSideways)
            {
                ContinueNextStep(log, sidewaysDirection, collisionAnimation);
            }
            return false;
        }
        else if (onlyLogsUnderTarget && logsUnderTarget[0].position.y == 0 &&
            logsUnderTarget.AreParallelTo(log.direction))
        {
            // continue falling into a raft
            pieceState.position.y -= 2;
            RecordNextLogState(log, pieceState, logState);
            var animation = new Animations.RollLogIntoParallelLogsInWater(log, log.pieceState, pieceState, direction, logsUnderTarget);
            pieceAnimator.PushUnassignedAnimationList();
            FormRaft(log, Vector3i.Rotate(direction, Vector3i.right), pieceState, logState, logsUnderTarget);
            pieceAnimator.AssignAnimationsOnFinish(animation);
            pieceAnimator.PlayOnUnknown(animation);
            return true;
        }
        else
        {
            // The roll keeps going next step unless the log has already reached water level.
            var shouldContinue = pieceState.position.y != 0;
            var animation = new Animations.RollLog(log, shouldContinue, log.pieceState, pieceState);
            // The parent change is queued before the roll, so the log ends under any floating
            // platform it lands on.
            pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
            pieceAnimator.PlayOnUnknown(animation);
            // Platforms dip only when the first support is at water level and every support
            // floats.
            if (platformUnderLogIsOnSea && platformsUnderTarget.AllFloat())
            {
                // go through the platforms the log rolls onto and work out which way they dip
                var target = log.GetLogBounds(pieceState, logState);
                foreach (var platformUnderTarget in platformsUnderTarget)
                {
                    // Platforms the log was already resting on are not dipped again.
                    if (platformsUnderLog.Contains(platformUnderTarget))
                        continue;
                    if (platformUnderTarget.type == PieceType.Log)
                    {
                        var log1 = platformUnderTarget as Log;
                        // A length-1 platform or one perpendicular to the log dips along the push.
                        // A parallel platform under a length-1 log dips along or against its own
                        // direction, depending on which cell the log lands on.
                        if (log1.length == 1 || log1.direction.IsPerpendicularTo(log.direction))
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, direction), animation, log);
                        }
                        else if (log.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, pieceState.position.AtWater() == log1.position.AtWater() ? log1.direction : -log1.direction), animation, log);
                        }
                        else
                        {
                            // For a two-cell platform, the dip tilts toward the half the log
                            // covers, and goes along the push when it covers both.
                            var containsFirstSubtile = target.ContainsFlat(log1.position);
                            var containsSecondSubtile = target.ContainsFlat(log1.position + log1.direction);
                            if (containsFirstSubtile && containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, direction), animation, log);
                            }
                            else if (containsFirstSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, log1.direction), animation, log);
                            }
                            else if (containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, -log1.direction), animation, log);
                            }
                        }
                    }
                    else if (platformUnderTarget.type == PieceType.Raft)
                    {
                        var platformRaft = platformUnderTarget as Raft;
                        if (platformRaft.length == 1 || platformRaft.direction.IsPerpendicularTo(log.direction))
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, direction), animation, log);
                        }
                        else if (log.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, pieceState.position.AtWater() == platformRaft.position.AtWater() ? platformRaft.direction : -platformRaft.direction), animation, log);
                        }
                        else
                        {
                            var containsFirstSubtile = target.ContainsFlat(platformRaft.position);
                            var containsSecondSubtile = target.ContainsFlat(platformRaft.position + platformRaft.direction);
                            if (containsFirstSubtile && containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, direction), animation, log);
                            }
                            else if (containsFirstSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, platformRaft.direction), animation, log);
                            }
                            else if (containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, -platformRaft.direction), animation, log);
                            }
                        }
                    }
                }
            }
            // The log takes the borrower of its new supports.
            BorrowPiece(log, GetIslandIdToBorrow(platformsUnderTarget));
            RecordNextLogState(log, pieceState, logState);
            if (shouldContinue)
            {
                // The roll continues next step while the log is still above water level.
                ContinueNextStep(log, direction, animation);
            }
            return true;
        }
    }

    /// <summary>
    /// Lifts a lying log end over end by one cell in direction. Whether it ends standing depends on
    /// CanBeStoodUp.
    /// </summary>
    bool PushLogFromEnd(Log log, Vector3i direction, bool isContinuing)
    {
        levelLoader.SpawnLevelsIntersectingFlat(log.bounds.OffsetBy(direction), 0);

        // Anything on top of the log stops it from standing up.
        if (board.GetPhysicalPiecesIntersecting(log.bounds.OffsetBy(new Vector3i(0, log.height, 0))).Count != 0)
        {
            return FailToStandUpLog(log, direction);
        }
        // CanBeStoodUp decides both the one-cell rise and the standing flag below, so a log that
        // cannot stand slides flat instead.
        var logUp = log.CanBeStoodUp() ? Vector3i.up : Vector3i.zero;
        var pieceState = log.pieceState;
            pieceState.position += direction;
            pieceState.position += logUp;
        var logState = new Log.LogState(log.CanBeStoodUp());
        var logBounds = Log.GetLogBounds(log.length, pieceState, logState);
        var platformsUnderTarget = board.GetPhysicalPiecesBelow(logBounds);
        var hasFoundPlatformUnderLog = platformsUnderTarget.Count != 0;
        var platformUnderLogIsOnSea = hasFoundPlatformUnderLog && platformsUnderTarget[0].position.y == 0;
        
        var logsUnderTarget = platformsUnderTarget.OfType<Log>();
        var onlyLogsUnderTarget = hasFoundPlatformUnderLog && platformsUnderTarget.Count == logsUnderTarget.Count;
        // True when every support is a log and the first one sits at water level.
        var onlyOneLogUnderTarget = onlyLogsUnderTarget && platformsUnderTarget[0].position.y == 0;
        var onlyParallelLogsUnderTarget = onlyLogsUnderTarget && logsUnderTarget.AreParallelTo(log.direction);

        var platformsUnderLog = board.GetPhysicalPiecesBelow(log.bounds);
        var logsUnderLog = platformsUnderLog.OfType<Log>();
        // True when all current supports are logs perpendicular to this one, and also when there
        // are no supports at all, since both counts are then zero.
        var onlyLogsUnderLog = platformsUnderLog.Count == logsUnderLog.Count && logsUnderLog.ArePerpendicularTo(log.direction);
        
        if (hasFoundPlatformUnderLog)
        {
            // Compares the target platform's top with the log's current base to decide whether the
            // log ends on that top or at that platform's base height.
            var floatsAfter = platformsUnderTarget[0].top.y < log.position.y;
            var targetAndLogAreSameHeight = platformsUnderTarget[0].top.y == log.position.y;
            var floatsBefore = platformsUnderTarget[0].top.y > log.position.y;
            var positionY = false;
            // Example: a log at y = 2 with a target platform topped at 2 is not floatsAfter. If
            // that platform sits above water and the log rests only on perpendicular logs, the log
            // keeps the platform's base height.
            if (!floatsAfter && platformsUnderTarget[0].position.y > 0 && onlyLogsUnderLog)
            {
                positionY = false;
            }
            else
            {
                // Any one of these clauses lands the log on the platform's top: water-level
                // support, a lower target, non-log support, a length-1 log meeting parallel logs
                // at equal height, or a long log resting on several supports.
                positionY = 
                platformsUnderTarget[0].position.y == 0 || floatsAfter || !onlyLogsUnderTarget ||
                (log.length == 1 && onlyParallelLogsUnderTarget && targetAndLogAreSameHeight) ||
                (log.length > 1 && platformsUnderLog.Count > 1);
            }
            // A support that rises above the log's base forces the base height, unless every
            // support is a tree stump.
            if (floatsBefore && !platformsUnderTarget.AreAll(PieceType.TreeStump))
            {
                positionY = false;
            }
            // During a continuation, a log on something that is not lower keeps the base height,
            // unless all its supports are logs with the first at water level.
            if (isContinuing && !floatsAfter && !onlyOneLogUnderTarget)
            {
                positionY = false;
            }
            // Moving along the same single platform always lands on its top.
            if (platformsUnderTarget.Count == 1 && platformsUnderLog.Count == 1 && platformsUnderTarget[0] == platformsUnderLog[0])
            {
                positionY = true;
            }
            pieceState.position.y = positionY ?
            platformsUnderTarget[0].top.y : 
            platformsUnderTarget[0].position.y;
        }
        else
        {
            // With nothing under the target the log lands in the water lying down.
            pieceState.position.y = 0;
            logState.standing = false;
        }

        var logBoundsBefore = log.bounds;
        var logBounds2 = log.GetLogBounds(pieceState, logState);
        // The collision column is as tall as the taller of the before and after shapes, so nothing
        // overhead is missed.
        logBounds2.max.y = Mathf.Max(logBounds2.max.y, logBoundsBefore.max.y);
        // The probe starts at the column's top edge on the pushed side.
        var logFace = logBounds2.GetEdge(direction + Vector3i.up);
        // Searches up to 1 cell ahead and as far down as the column is tall.
        var platformInDirection = board.GetPhysicalPieceCloseTo(logFace, direction, maximumDistance: 1, maximumDrop: logBounds2.size.y);
        // Walk down a tall obstacle to the piece just above the log's level, so the hit is taken
        // at the right height.
        while (platformInDirection != null && platformInDirection.position.y > log.position.y + 1)
        {
            var platformInDirectionBelow = board.GetPhysicalPieceDirectlyBeneath(new Vector3i(logFace.x, platformInDirection.position.y, logFace.z));
            if (platformInDirectionBelow == null) break;
            platformInDirection = platformInDirectionBelow;
        }
        pieceAnimator.PushUnassignedAnimationList();
        if (platformInDirection)
        {
            var hasChangedState = false;
            var logInDirection = platformInDirection as Log;
            if (logInDirection != null)
            {
                // Only a standing log, or a lying log perpendicular to the push, is pushed ahead.
                // This log is passed as the initiator.
                if (logInDirection.standing || logInDirection.direction.IsPerpendicularTo(direction))
                {
                    hasChangedState = MoveLogOrRaftGroup(logInDirection, direction, log);
                }
            }
            // A log lying on one long log at water level can push that log out from under itself
            // and drop upright into the water.
            if (onlyLogsUnderLog && logsUnderLog.Count == 1 && logsUnderLog[0].position.y == 0)
            {
                var logUnderLog = logsUnderLog[0];
                if (logUnderLog.length > 1 &&
                !logBounds2.IntersectsFlat(logUnderLog.bounds) && RollLogInWater(logUnderLog, -direction))
                {
                    pieceState = log.pieceState;
                    pieceState.position = log.pieceState.position.AtWater();
                    RecordNextLogState(log, pieceState, logState);
                    var animation = new Animations.StandUpLogIntoWater(log, log.pieceState, pieceState, board.GetPhysicalPiecesIntersecting(logBounds2).Without(log).With(logUnderLog));
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                else if (logUnderLog.length > 1 && SlideLogInWater(logUnderLog, GetTallLogPerpendicularMovementDirection(logUnderLog, log, direction), -direction))
                {
                    pieceState = log.pieceState;
                    pieceState.position = log.pieceState.position.AtWater();
                    RecordNextLogState(log, pieceState, logState);
                    var animation = new Animations.StandUpLogIntoWater(log, log.pieceState, pieceState, board.GetPhysicalPiecesIntersecting(logBounds2).Without(log).With(logUnderLog));
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
            }
            if (!hasChangedState)
            {
                // Blocked: the fall-back pose is the log's full length ahead.
                pieceState.position = log.pieceState.position + direction * log.length;
                // A log resting only on perpendicular logs tips two cells lower.
                if (onlyLogsUnderLog)
                {
                    pieceState.position.y -= 2;
                }
                else if (log.length == 2)
                {
                    var logFaceBounds = log.bounds;
                    var logFace1 = logFaceBounds.GetEdge(-direction);
                    var logFace2 = logFaceBounds.GetEdge(direction);
                    logFace1.y = logFace2.y = log.position.y;
                    // A two-cell log with support only at the back tips forward by two cells.
                    if (board.GetPhysicalPieceDirectlyBeneath(logFace1) != null && board.GetPhysicalPieceDirectlyBeneath(logFace2) == null)
                    {
                        pieceState.position.y -= 2;
                    }
                }
                // The bounce lists what blocks the column, leaving out the log's current supports
                // and the log itself.
                var collisionAnimation = new Animations.StandUpLogAndBounce(log, log.pieceState, pieceState, direction, board.GetPhysicalPiecesIntersecting(logBounds2).Without(platformsUnderLog).Without(log));
                pieceAnimator.AssignAnimationsOnTrigger(collisionAnimation, log);
                pieceAnimator.PlayOnUnknown(collisionAnimation);
                return false;
            }
            else
            {
                // When the piece ahead moved, the landing height is recomputed from the supports
                // under the new shape.
                if (hasChangedState)
                {
                    var platforms = board.GetPhysicalPiecesBelow(log.GetLogBounds(pieceState, logState));
                    if (platforms.Count != 0)
                    {
                        pieceState.position.y = platforms[0].top.y;
                    }
                    else
                    {
                        pieceState.position.y = 0;
                    }
                }
            }
        }
        if (log.length > 1)
        {
            if (onlyParallelLogsUnderTarget && logsUnderTarget.AreParallelTo(log.direction))
            {
                // parallel roll
                pieceState.position.y -= 2;
                RecordNextLogState(log, pieceState, logState);

                var animation = new Animations.SlideLogOntoParallelLogs(log, log.pieceState, pieceState, direction, logsUnderTarget);
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PushUnassignedAnimationList();
                FormRaft(log, direction, pieceState, logState, logsUnderTarget);
                pieceAnimator.AssignAnimationsOnFinish(animation);
                pieceAnimator.PlayOnUnknown(animation);
                return true;
            }
            else
            {
                // Picks the single perpendicular support when every support is a log and the first
                // one is at water level.
                var perpendicularLog = onlyLogsUnderTarget && logsUnderTarget.CountPerpendicularTo(log.direction) == 1 && logsUnderTarget[0].position.y == 0 ? logsUnderTarget.ThatIsPerpendicularTo(log.direction) : null;
                if (perpendicularLog)
                {
                    // check for animation needing raft formation
                    // but first,  we check where we actually land
                    var intersectsPerpendicularLog = log.bounds.IntersectsFlat(perpendicularLog.bounds);
                    // Overlapping a length-1 perpendicular log forms a raft with it.
                    if (intersectsPerpendicularLog && perpendicularLog.length == 1)
                    {
                        pieceState.position.y -= 2;
                        RecordNextLogState(log, pieceState, logState);
                        var animation = new Animations.SlideLogOntoPerpendicularLogsInWater(log, log.pieceState, pieceState, direction, logsUnderTarget.ThatArePerpendicularTo(log.direction));
                        pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                        pieceAnimator.PushUnassignedAnimationList();
                        FormRaft(log, direction, pieceState, logState, logsUnderTarget);
                        pieceAnimator.AssignAnimationsOnFinish(animation);
                        pieceAnimator.PlayOnUnknown(animation);
                        return true;
                    }
                    else if (!intersectsPerpendicularLog)
                    {
                        if (perpendicularLog.length == 1)
                        {
                            pieceState.position.y -= 2;
                            RecordNextLogState(log, pieceState, logState);
                            var animation = new Animations.SlideLogOntoPerpendicularLogsInWater(log, log.pieceState, pieceState, direction, logsUnderTarget.ThatArePerpendicularTo(log.direction));
                            pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                            pieceAnimator.PushUnassignedAnimationList();
                            FormRaft(log, direction, pieceState, logState, logsUnderTarget);
                            pieceAnimator.AssignAnimationsOnFinish(animation);
                            pieceAnimator.PlayOnUnknown(animation);
                            return true;
                        }
                        else
                        {
                            // The other supports, used to choose between a raft and a plain
                            // stand-up once the perpendicular log has rolled away.
                            var newLogsUnderTarget = new List<Log>(logsUnderTarget).Without(perpendicularLog);
                            // Animations from a failed displacement attempt are discarded below so
                            // they do not play.
                            pieceAnimator.PushUnassignedAnimationList();
                            if (RollLogInWater(perpendicularLog, direction))
                            {
                                pieceState.position.y -= 2;
                                RecordNextLogState(log, pieceState, logState);
                                // If logs remain under the target they join into a raft; otherwise
                                // the log stands in the water.
                                if (newLogsUnderTarget.Count != 0)
                                {
                                    var animation = new Animations.SlideLogOntoParallelLogs(log, log.pieceState, pieceState, direction, logsUnderTarget);
                                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                                    pieceAnimator.PushUnassignedAnimationList();
                                    FormRaft(log, direction, pieceState, logState, logsUnderTarget);
                                    pieceAnimator.AssignAnimationsOnFinish(animation);
                                    pieceAnimator.PlayOnUnknown(animation);
                                    return true;
                                }
                                else
                                {
                                    var animation = new Animations.StandUpLogIntoWater(log, log.pieceState, pieceState, platformsUnderTarget);
                                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                                    pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
                                    pieceAnimator.PlayOnUnknown(animation);
                                    return true;
                                }
                            }
                            else if (perpendicularLog.length > 1 && SlideLogInWater(perpendicularLog, GetTallLogPerpendicularMovementDirection(perpendicularLog, log, direction), direction))
                            {
                                pieceState.position.y -= 2;
                                RecordNextLogState(log, pieceState, logState);
                                var animation = new Animations.StandUpLogIntoWater(log, log.pieceState, pieceState, platformsUnderTarget);
                                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                                pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
                                pieceAnimator.PlayOnUnknown(animation);
                                return true;
                            }
                            else
                            {
                                pieceAnimator.DiscardUnassignedAnimations();
                            }
                        }
                    }
                }

                {
                // Falling continues only across a single perpendicular log it has not yet reached.
                var shouldContinue = ShouldFallingLogContinue(log, pieceState, logState, direction, board.GetPhysicalPiecesBelow(Log.GetLogBounds(log.length, pieceState, logState)));
                PieceAnimation animation;
                // A landing above water slides the log; a landing at water level stands it up in
                // the water.
                if (pieceState.position.y > 0)
                {
                    animation = new Animations.SlideLog(log, false, log.pieceState, pieceState, new List<Piece> { platformInDirection });
                }
                else
                {
                    animation = new Animations.StandUpLogIntoWater(log, log.pieceState, pieceState, platformsUnderTarget);
                }
                foreach (var platformUnderTarget in platformsUnderTarget)
                {
                    if (platformUnderTarget.position.y == 0 && platformUnderTarget.floats)
                    {
                        if (platformUnderTarget.type == PieceType.Log)
                        {
                            var log1 = platformUnderTarget as Log;
                            if (log1.length == 1)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderNonDirectional(log1), animation, log);
                            }
                            else
                            {
                                // Same dip-side rule as MoveRaftOnLand, using the log's new
                                // leading edge and position.
                                var position = (log1.direction.IsParallelTo(log.direction)) ? logBounds.GetEdge(direction) : (log1.bounds.ContainsFlat(pieceState.position) ? pieceState.position : pieceState.position + direction);
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, position.AtWater() == log1.position.AtWater() ? log1.direction : -log1.direction), animation, log);
                            }
                        }
                        else if (platformUnderTarget.type == PieceType.Raft)
                        {
                            var platformRaft = platformUnderTarget as Raft;
                            if (platformRaft.length == 1)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderNonDirectional(platformRaft), animation, log);
                            }
                            else
                            {
                                var position = (platformRaft.direction.IsParallelTo(log.direction)) ? logBounds.GetEdge(direction) : (platformRaft.bounds.ContainsFlat(pieceState.position) ? pieceState.position : pieceState.position + direction);
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, position.AtWater() == platformRaft.position.AtWater() ? platformRaft.direction : -platformRaft.direction), animation, log);
                            }
                        }
                    }
                }
                // Animations set off by pushes during this call are bound to the log's trigger.
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
                pieceAnimator.PlayOnUnknown(animation);
                RecordNextLogState(log, pieceState, logState);
                // The borrower comes from the supports at the target.
                BorrowPiece(log, GetIslandIdToBorrow(platformsUnderTarget));
                if (shouldContinue)
                {
                    ContinueNextStep(log, direction, animation);
                }
                return true;
                }
            }
        }
        else if (onlyLogsUnderTarget && logsUnderTarget.AreParallelTo(direction) && logsUnderTarget[0].position.y == 0)
        {
            // stand up onto parallel log
            pieceState.position.y -= 2;
            RecordNextLogState(log, pieceState, logState);
            var animation = new Animations.StandUpLogOntoParallelLogInWater(log, log.pieceState, pieceState, direction, logsUnderTarget[0],
            board.GetPhysicalPiecesIntersecting(logBounds2).Without(platformsUnderLog).Without(logsUnderTarget[0]).Without(log));
            pieceAnimator.AssignAnimationsOnTrigger(animation, null);
            pieceAnimator.PushUnassignedAnimationList();
            FormRaft(log, direction, pieceState, logState, logsUnderTarget);
            pieceAnimator.AssignAnimationsOnFinish(animation);
            pieceAnimator.PlayOnUnknown(animation);
            return true;
        }
        else if (onlyLogsUnderTarget && logsUnderTarget.ArePerpendicularTo(direction) && logsUnderTarget[0].position.y == 0)
        {
            pieceState.position.y -= 2;
            RecordNextLogState(log, pieceState, logState);
            var animation = new Animations.StandUpLogOntoPerpendicularLogInWater(log, log.pieceState, pieceState, direction, logsUnderTarget[0],
            board.GetPhysicalPiecesIntersecting(logBounds2).Without(platformsUnderLog).Without(logsUnderTarget[0]).Without(log));
            pieceAnimator.AssignAnimationsOnTrigger(animation, null);
            pieceAnimator.PushUnassignedAnimationList();
            FormRaft(log, Vector3i.Rotate(direction, Vector3i.left), pieceState, logState, logsUnderTarget);
            pieceAnimator.AssignAnimationsOnFinish(animation);
            pieceAnimator.PlayOnUnknown(animation);
            return true;
        }
        else
        {
            var shouldContinue = ShouldFallingLogContinue(log, pieceState, logState, direction, board.GetPhysicalPiecesBelow(Log.GetLogBounds(log.length, pieceState, logState)));
            // Supports dip when the first is at water level and all float.
            var undersKnockOver = hasFoundPlatformUnderLog && platformUnderLogIsOnSea && platformsUnderTarget.AllFloat();
            PieceAnimation animation;
            if (pieceState.position.y > 0)
            {
                // The animation is flagged to continue when the log keeps falling or when its
                // supports dip.
                animation = new Animations.StandUpLog(log, shouldContinue || undersKnockOver, log.pieceState, pieceState, board.GetPhysicalPiecesIntersecting(logBounds2).Without(platformsUnderLog).Without(log));
                // Only the above-water landing takes a borrower.
                BorrowPiece(log, GetIslandIdToBorrow(platformsUnderTarget));
            }
            else
            {
                animation = new Animations.StandUpLogIntoWater(log, log.pieceState, pieceState, board.GetPhysicalPiecesIntersecting(logBounds2).Without(platformsUnderLog).Without(log));
            }
            if (undersKnockOver)
            {
                foreach (var platformUnderTarget in platformsUnderTarget)
                {
                    if (platformUnderTarget.type == PieceType.Log)
                    {
                        var log1 = platformUnderTarget as Log;
                        if (log1.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderNonDirectional(log1), animation, log);
                        }
                        else
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(log1, pieceState.position.AtWater() == log1.position.AtWater() ? log1.direction : -log1.direction), animation, log);
                        }
                    }
                    else if (platformUnderTarget.type == PieceType.Raft)
                    {
                        var platformRaft = platformUnderTarget as Raft;
                        if (platformRaft.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderNonDirectional(platformRaft), animation, log);
                        }
                        else
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, pieceState.position.AtWater() == platformRaft.position.AtWater() ? platformRaft.direction : -platformRaft.direction), animation, log);
                        }
                    }
                }
            }
            pieceAnimator.AssignAnimationsOnTrigger(animation, null);
            pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, pieceState, logState));
            pieceAnimator.PlayOnUnknown(animation);
            RecordNextLogState(log, pieceState, logState);
            if (shouldContinue)
            {
                ContinueNextStep(log, direction, animation);
            }
            return true;
        }
    }

    /// <summary>
    /// Always returns false. The log only wobbles, though a log lying on top may first be knocked
    /// over or rolled.
    /// </summary>
    bool FailToStandUpLog(Log log, Vector3i direction)
    {
        var targetPieceState = log.pieceState;
        targetPieceState.position += direction;
        // Looks at what rests on top of the log, not at the cell ahead.
        var platformsInDirection = board.GetPhysicalPiecesIntersecting(log.bounds.OffsetBy(new Vector3i(0, log.height, 0)));
        // check if we're being blocked by a log and try to roll it backwards under the current log
        if (platformsInDirection.Count == 1 && platformsInDirection.AreAll(PieceType.Log))
        {
            var blockingLog = platformsInDirection[0] as Log;
            if (blockingLog.standing)
            {
                KnockOverLog(blockingLog, direction);
            }
            else if (blockingLog.IsPerpendicularTo(log.direction))
            {
                RollLog(blockingLog, direction);
            }
        }
        var canPartiallyKnockOver = false;
        if (log.length == 2)
        {
            var logBack = log.bounds.GetEdge(-direction);
            var logFront = log.bounds.GetEdge(direction);
            logBack.y = logFront.y = log.position.y;
            // A two-cell log supported only at the back can partly topple.
            canPartiallyKnockOver = board.GetPhysicalPieceDirectlyBeneath(logBack) != null && board.GetPhysicalPieceDirectlyBeneath(logFront) == null;
        }
        // canPartiallyKnockOver is always false for logs that are not two cells long.
        var animation = new Animations.StandUpLogAndFallBack(log, log.pieceState, direction, canPartiallyKnockOver);
        pieceAnimator.PlayOnUnknown(animation);
        return false;
    }

    /// <summary>
    /// Topples a standing log one cell toward direction and lays it flat. It may form a raft, push
    /// what is ahead, or bounce back.
    /// </summary>
    bool KnockOverLog(Log log, Vector3i direction)
    {
        levelLoader.SpawnLevelsIntersectingFlat(log.bounds.OffsetBy(direction), 0);
        var targetPieceState = log.pieceState;
        // The log turns to face the push, one cell ahead and one up, before its real landing
        // height is found.
        targetPieceState.direction = direction;
        targetPieceState.position += direction;
        targetPieceState.position += Vector3i.up;
        var targetLogState = new Log.LogState(false);
        var targetBounds = Log.GetLogBounds(log.length, targetPieceState, targetLogState);
        var platformsUnderTarget = board.GetPhysicalPiecesBelow(targetBounds);
        var hasFoundPlatformUnderLog = platformsUnderTarget.Count != 0;
        var platformUnderLogIsOnSea = hasFoundPlatformUnderLog && platformsUnderTarget[0].position.y == 0;
        if (hasFoundPlatformUnderLog)
        {
            // Lands on the top of the first support, or at water level when there is none.
            targetPieceState.position.y = platformsUnderTarget[0].top.y;
        }
        else
        {
            targetPieceState.position.y = 0;
        }
        var targetLogBounds = log.GetLogBounds(targetPieceState, targetLogState);
        // The collision height is the average of the standing and lying heights. For example,
        // heights 4 and 2 check 3 cells.
        targetLogBounds.max.y = targetLogBounds.min.y + (log.GetHeight(log.logState) + log.GetHeight(targetLogState)) / 2;
        // Searches ahead of the top of the shortened column, up to the log's length in cells and
        // down through the column's height.
        var pieceInDirection = board.GetPhysicalPieceCloseTo(targetPieceState.position + new Vector3i(0, targetLogBounds.size.y, 0), direction, log.length, targetLogBounds.size.y);
        pieceAnimator.PushUnassignedAnimationList();
        if (pieceInDirection)
        {
            // Whether the piece found sits in the first cell ahead; a farther piece does not block
            // the fall itself.
            var intersectsPieceInDirection = log.bounds.OffsetBy(direction).IntersectsFlat(pieceInDirection.bounds);
            var hasChangedState = false;
            var logInDirection = pieceInDirection as Log;
            if (logInDirection != null)
            {
                // Only a standing log, or a lying log across the push, is pushed, with this log as
                // the initiator.
                if (logInDirection.standing || logInDirection.direction.IsPerpendicularTo(direction))
                {
                    hasChangedState = MoveLogOrRaftGroup(logInDirection, direction, log);
                }
            }
            // The piece ahead is not in the fall path and did not move, so the log topples in
            // place.
            if (!intersectsPieceInDirection && !hasChangedState)
            {
                // The log keeps its position and only changes to lying, facing direction. It
                // reports false.
                targetPieceState.position = log.position;
                RecordNextLogState(log, targetPieceState, targetLogState);
                var animation = new Animations.KnockOverLogInPlace(log, log.pieceState, targetPieceState, direction, new List<Piece> { pieceInDirection });
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, targetPieceState, targetLogState));
                pieceAnimator.PlayOnUnknown(animation);
                return false;
            }
            // Bounces when nothing moved, or when pieces other than the pushed log still fill the
            // shortened column.
            if (!hasChangedState || board.GetPhysicalPiecesIntersecting(targetLogBounds).Without(logInDirection).Count != 0)
            {
                var collisionAnimation = new Animations.KnockOverLogAndBounce(log, log.pieceState, targetPieceState, board.GetPhysicalPiecesIntersecting(targetLogBounds));
                pieceAnimator.AssignAnimationsOnTrigger(collisionAnimation, log);
                pieceAnimator.PlayOnUnknown(collisionAnimation);
                return false;
            }
            // A two-cell log falling onto a standing log that it pushed.
            if (log.length == 2 && intersectsPieceInDirection && hasChangedState && logInDirection != null && logInDirection.standing)
            {
                Piece.PieceState logInDirectionPieceState;
                GetNextPieceState(logInDirection, out logInDirectionPieceState);
                // Drop supports that will not be under the log once pending moves apply.
                for (var i = 0; i < platformsUnderTarget.Count; i++)
                {
                    var platform = platformsUnderTarget[i];
                    var platformBounds = GetNextBounds(platform);
                    if (!platformBounds.IntersectsFlat(targetLogBounds))
                    {
                        platformsUnderTarget.RemoveAt(i);
                        i--;
                    }
                }
                // With no support left and the log above water, one cell lower is tried, then the
                // log is re-seated on whatever lies there, or at water level.
                if (targetPieceState.position.y > 0 && platformsUnderTarget.Count == 0)
                {
                    targetPieceState.position.y -= 1;
                    var platformUnderLogBounds = log.GetLogBounds(targetPieceState, targetLogState);
                    platformsUnderTarget = board.GetPhysicalPiecesBelow(platformUnderLogBounds);
                    hasFoundPlatformUnderLog = platformsUnderTarget.Count != 0;
                    if (hasFoundPlatformUnderLog)
                    {
                        targetPieceState.position.y = platformsUnderTarget[0].top.y;
                    }
                    else
                    {
                        targetPieceState.position.y = 0;
                    }
                }
                var platformsUnderTargetLogs = platformsUnderTarget.OfType<Log>();
                var platformsUnderTargetAreOnlyLogs = hasFoundPlatformUnderLog && platformsUnderTargetLogs.Count == platformsUnderTarget.Count;
                // Forms a raft when the pushed log's next base is at or above the landing height,
                // or when the only support is one parallel log at the same height as that base.
                if (logInDirectionPieceState.position.y >= targetPieceState.position.y ||
                    (platformsUnderTargetAreOnlyLogs && platformsUnderTargetLogs.Count == 1 && platformsUnderTargetLogs[0].IsParallelTo(direction)
                    && platformsUnderTargetLogs[0].position.y == logInDirectionPieceState.position.y))
                {
                    targetPieceState.position.y = logInDirectionPieceState.position.y;
                    RecordNextLogState(log, targetPieceState, targetLogState);
                    var logsBelowInDirection = new List<Log>(platformsUnderTargetLogs).With(logInDirection);
                    var animation = new Animations.KnockOverLogOntoParallelLogs(log, log.pieceState, targetPieceState, direction, logsBelowInDirection, new List<Piece> { pieceInDirection });
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PushUnassignedAnimationList();
                    FormRaft(log, direction, targetPieceState, targetLogState, logsBelowInDirection);
                    pieceAnimator.AssignAnimationsOnFinish(animation);
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                else
                {
                    // Otherwise the log lands on top of the moved log, two cells above its base.
                    targetPieceState.position.y = Mathf.Max(targetPieceState.position.y, logInDirectionPieceState.position.y + 2);
                }
            }
            // The live position is compared, so a pushed log that still sits lower leads to the
            // supports being recomputed.
            if (hasChangedState && logInDirection.position.y < targetPieceState.position.y)
            {
                var platforms = board.GetPhysicalPiecesBelow(log.GetLogBounds(targetPieceState, targetLogState));
                if (platforms.Count != 0)
                {
                    targetPieceState.position.y = platforms[0].top.y;
                }
                else
                {
                    targetPieceState.position.y = 0;
                }
            }
        }

        // Supports are re-sorted here because the branches above may have replaced or reduced the
        // list.
        var platformsUnderTargetLogsNew = platformsUnderTarget.OfType<Log>();
        var onlyLogsAreUnderTargetLogNew = hasFoundPlatformUnderLog && platformsUnderTargetLogsNew.Count == platformsUnderTarget.Count;
        if (onlyLogsAreUnderTargetLogNew && platformsUnderTargetLogsNew.AreParallelTo(direction))
        {
            var bottomBounds = log.GetLogBounds(targetPieceState, targetLogState);
            var floatingBounds = bottomBounds.OffsetBy(Vector3i.down * 2);
            // Falls into the parallel logs only if exactly those logs fill the space two cells
            // lower.
            if (board.GetPhysicalPiecesIntersecting(floatingBounds).Count == platformsUnderTargetLogsNew.Count)
            {
                // Example: two parallel water logs under the target must be the only 2 pieces in
                // the space two cells lower for the log to drop in.
                targetPieceState.position.y -= 2;
                RecordNextLogState(log, targetPieceState, targetLogState);
                var animation = new Animations.KnockOverLogOntoParallelLogs(log, log.pieceState, targetPieceState, direction, platformsUnderTargetLogsNew, new List<Piece> { pieceInDirection });
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PushUnassignedAnimationList();
                FormRaft(log, direction, targetPieceState, targetLogState, platformsUnderTargetLogsNew);
                pieceAnimator.AssignAnimationsOnFinish(animation);
                pieceAnimator.PlayOnUnknown(animation);
                return true;
            }
        }
        else if (onlyLogsAreUnderTargetLogNew && platformsUnderTargetLogsNew.ArePerpendicularTo(direction) &&
            platformsUnderTargetLogsNew[0].position.y == 0 && platformsUnderTargetLogsNew.Count == 1)
        {
            var perpendicularLog = platformsUnderTargetLogsNew[0];
            // A length-1 support forms a raft by displacing it from below.
            if (perpendicularLog.length == 1)
            {
                targetPieceState.position.y -= 2;
                RecordNextLogState(log, targetPieceState, targetLogState);
                var animation = new Animations.KnockOverLogOntoPerpendicularLogsInWaterDisplacingBottom(log, log.pieceState,
                     targetPieceState, direction, platformsUnderTargetLogsNew, new List<Piece> { pieceInDirection });
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PushUnassignedAnimationList();
                FormRaft(log, direction, targetPieceState, targetLogState, platformsUnderTargetLogsNew);
                pieceAnimator.AssignAnimationsOnFinish(animation);
                pieceAnimator.PlayOnUnknown(animation);
                return true;
            }
            else if (log.length == 1)
            {
                targetPieceState.position.y -= 2;
                RecordNextLogState(log, targetPieceState, targetLogState);
                var animation = new Animations.KnockOverLogOntoPerpendicularLogInWaterDisplacingTop(log, log.pieceState,
                    targetPieceState, direction, perpendicularLog, new List<Piece> { pieceInDirection });
                pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                pieceAnimator.PushUnassignedAnimationList();
                FormRaft(log, Vector3i.RotateCounterClockwise(direction), targetPieceState, targetLogState, platformsUnderTargetLogsNew);
                pieceAnimator.AssignAnimationsOnFinish(animation);
                pieceAnimator.PlayOnUnknown(animation);
                return true;
            }
            else if (!log.bounds.OffsetBy(direction).IntersectsFlat(perpendicularLog.bounds))
            {
                // do rolling
                if (RollLogInWater(perpendicularLog, direction))
                {
                    targetPieceState.position.y -= 2;
                    RecordNextLogState(log, targetPieceState, targetLogState);
                    var animation = new Animations.KnockOverLog(log, false, log.pieceState, targetPieceState, platformsUnderTarget);
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, targetPieceState, targetLogState));
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                else if (perpendicularLog.length > 1 && SlideLogInWater(perpendicularLog, GetTallLogPerpendicularMovementDirection(perpendicularLog, log, direction), direction))
                {
                    targetPieceState.position.y -= 2;
                    RecordNextLogState(log, targetPieceState, targetLogState);
                    var animation = new Animations.KnockOverLog(log, false, log.pieceState, targetPieceState, platformsUnderTarget);
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, targetPieceState, targetLogState));
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                else if (perpendicularLog.length == 1)
                {
                    targetPieceState.position.y -= 2;
                    // Animations from the failed roll and slide attempts are discarded before the
                    // raft forms.
                    pieceAnimator.DiscardUnassignedAnimations();
                    RecordNextLogState(log, targetPieceState, targetLogState);
                    var animation = new Animations.KnockOverLogOntoPerpendicularLogsInWaterDisplacingBottom(log, log.pieceState,
                        targetPieceState, direction, platformsUnderTargetLogsNew, new List<Piece> { pieceInDirection });
                    pieceAnimator.PushUnassignedAnimationList();
                    FormRaft(log, direction, targetPieceState, targetLogState, platformsUnderTargetLogsNew);
                    pieceAnimator.AssignAnimationsOnFinish(animation);
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
            }
        }
        else if (onlyLogsAreUnderTargetLogNew &&
            platformsUnderTargetLogsNew[0].position.y != 0 && platformsUnderTargetLogsNew.ArePerpendicularTo(direction) && platformsUnderTargetLogsNew.Count == 1)
        {
            if (!log.bounds.OffsetBy(direction).IntersectsFlat(platformsUnderTargetLogsNew[0].bounds))
            {
                var logUnderTarget = platformsUnderTargetLogsNew[0];
                // Pushing the support ahead with this log as the initiator; if it moves, the log
                // drops two cells and re-seats.
                if (MoveLogOrRaftGroup(logUnderTarget, direction, log))
                {
                    targetPieceState.position.y -= 2;
                    platformsUnderTarget = board.GetPhysicalPiecesBelow(log.GetLogBounds(targetPieceState, targetLogState));
                    if (platformsUnderTarget.Count != 0)
                    {
                        targetPieceState.position.y = platformsUnderTarget[0].top.y;
                    }
                    else
                    {
                        targetPieceState.position.y = 0;
                    }
                    RecordNextLogState(log, targetPieceState, targetLogState);
                    var animation = new Animations.KnockOverLog(log, false, log.pieceState, targetPieceState, platformsUnderTarget);
                    pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                    pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, targetPieceState, targetLogState));
                    pieceAnimator.PlayOnUnknown(animation);
                    return true;
                }
                else
                {
                    // The log under the target stays put and reaches the log's base, so the log
                    // topples in place instead of falling.
                    if (logUnderTarget.position.y + logUnderTarget.height >= log.position.y)
                    {
                        targetPieceState.position = log.position;
                        RecordNextLogState(log, targetPieceState, targetLogState);
                        var animation = new Animations.KnockOverLogInPlace(log, log.pieceState, targetPieceState, direction, platformsUnderTarget);
                        pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                        pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, targetPieceState, targetLogState));
                        pieceAnimator.PlayOnUnknown(animation);
                        return false;
                    }
                    else
                    {
                        RecordNextLogState(log, targetPieceState, targetLogState);
                        var animation = new Animations.KnockOverLog(log, false, log.pieceState, targetPieceState, platformsUnderTarget);
                        pieceAnimator.AssignAnimationsOnTrigger(animation, log);
                        pieceAnimator.PlayOnUnknown(animation);
                        return true;
                    }
                }
            }
        }

        // The default topple: it may continue through later steps and may dip floating supports.
        var shouldContinue = ShouldFallingLogContinue(log, targetPieceState, targetLogState, direction, platformsUnderTarget);
        // The supports dip when the first is at water level and all float.
        var underKnocksOver = platformUnderLogIsOnSea && platformsUnderTarget.AllFloat();
        var animation1 = new Animations.KnockOverLog(log, shouldContinue || underKnocksOver, log.pieceState, targetPieceState, new List<Piece> { pieceInDirection });
        pieceAnimator.AssignAnimationsOnTrigger(animation1, log);
        pieceAnimator.PlayOnUnknown(CreateSetParentAnimation(log, targetPieceState, targetLogState));
        pieceAnimator.PlayOnUnknown(animation1);
        if (underKnocksOver)
        {
            var target = log.GetLogBounds(targetPieceState, targetLogState);
            foreach (var platformUnderTarget in platformsUnderTarget)
            {
                if (platformUnderTarget.type == PieceType.Log)
                {
                    var logUnderTarget = platformUnderTarget as Log;
                    // For toppling, a length-1 or parallel support dips without a direction.
                    // RollLog treats the perpendicular case that way instead.
                    if (logUnderTarget.length == 1 || logUnderTarget.direction.IsParallelTo(log.direction))
                    {
                        pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderNonDirectional(logUnderTarget), animation1, log);
                    }
                    else
                    {
                        if (log.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(logUnderTarget, targetPieceState.position.AtWater() == logUnderTarget.position.AtWater() ? logUnderTarget.direction : -logUnderTarget.direction), animation1, log);
                        }
                        else
                        {
                            var containsFirstSubtile = target.ContainsFlat(logUnderTarget.position);
                            var containsSecondSubtile = target.ContainsFlat(logUnderTarget.position + logUnderTarget.direction);
                            if (containsFirstSubtile && containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(logUnderTarget, direction), animation1, log);
                            }
                            else if (containsFirstSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(logUnderTarget, logUnderTarget.direction), animation1, log);
                            }
                            else if (containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipLogUnderDirectional(logUnderTarget, -logUnderTarget.direction), animation1, log);
                            }
                        }
                    }
                }
                else if (platformUnderTarget.type == PieceType.Raft)
                {
                    var platformRaft = platformUnderTarget as Raft;
                    if (platformRaft.length == 1 || platformRaft.direction.IsParallelTo(log.direction))
                    {
                        pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderNonDirectional(platformRaft), animation1, log);
                    }
                    else
                    {
                        if (log.length == 1)
                        {
                            pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, targetPieceState.position.AtWater() == platformRaft.position.AtWater() ? platformRaft.direction : -platformRaft.direction), animation1, log);
                        }
                        else
                        {
                            var containsFirstSubtile = target.ContainsFlat(platformRaft.position);
                            var containsSecondSubtile = target.ContainsFlat(platformRaft.position + platformRaft.direction);
                            if (containsFirstSubtile && containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, direction), animation1, log);
                            }
                            else if (containsFirstSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, platformRaft.direction), animation1, log);
                            }
                            else if (containsSecondSubtile)
                            {
                                pieceAnimator.PlayOnTrigger(new Animations.DipRaftUnderDirectional(platformRaft, -platformRaft.direction), animation1, log);
                            }
                        }
                    }
                }
            }
        }
        // The state is recorded after the animations, but the step still sees it only after
        // ApplyNextState.
        RecordNextLogState(log, targetPieceState, targetLogState);
        BorrowPiece(log, GetIslandIdToBorrow(platformsUnderTarget));
        // The fall continues next step across a single perpendicular log it has not yet reached.
        if (shouldContinue)
        {
            ContinueNextStep(log, direction, animation1);
        }
        return true;
    }

    /// <summary>
    /// True only when every support is a log, exactly one is perpendicular to direction, and the
    /// log's next cell does not yet overlap it. Empty support returns false.
    /// </summary>
    bool ShouldFallingLogContinue(Log log, Piece.PieceState pieceState, Log.LogState logState, Vector3i direction,
    List<Piece> platformsUnderTarget)
    {
        if (platformsUnderTarget.Count == 0) return false;

        var platformUnderTargetLogs = platformsUnderTarget.OfType<Log>();
        if (!(platformUnderTargetLogs.Count == platformsUnderTarget.Count && platformUnderTargetLogs.CountPerpendicularTo(direction) == 1)) return false;

        var perpendicularLog = platformUnderTargetLogs.ThatIsPerpendicularTo(direction);
        var logCurrentBounds = log.GetLogBounds(pieceState, logState);
        var logCurrentBoundsMoved = logCurrentBounds.OffsetBy(direction);
        // Example: a log covering x 3 to 4 moving east with a perpendicular log at x 6 moves to 4
        // to 5, which does not reach 6, so it continues. The next step's 5 to 6 overlaps, so it
        // stops.
        var shouldContinue = !logCurrentBoundsMoved.IntersectsFlat(perpendicularLog.bounds);
        return shouldContinue;
    }

    /// <summary>
    /// Decides which way a long log is pushed sideways. It projects displacingLog onto the log's
    /// line; when that lands on the log's own position it goes along log.direction, otherwise the
    /// opposite way.
    /// </summary>
    Vector3i GetTallLogPerpendicularMovementDirection(Log log, Log displacingLog, Vector3i direction)
    {
        // Example: log at (5,0,2) facing north, displacingLog at (3,2,2), pushed east. The
        // distance is 5 - 3 = 2 and the projection is (5,2,2) at water, matching x and z, so the
        // result is north. A displacingLog at (3,2,3) gives (5,_,3), so the result is south.
        var distanceInDirection = Vector3i.Sum(log.position * direction) - Vector3i.Sum(displacingLog.position * direction);
        var positionInDirection = (displacingLog.position + direction * distanceInDirection).AtWater();
        if (log.position.x == positionInDirection.x && log.position.z == positionInDirection.z)
            return log.direction;
        return -log.direction;
    }

    /// <summary>
    /// Moves one cell only when nothing else occupies the target; it never pushes.
    /// </summary>
    bool RollLogInWater(Log log, Vector3i direction)
    {
        levelLoader.SpawnLevelsIntersectingFlat(log.bounds.OffsetBy(direction), 0);
        var pieceState = log.pieceState;
        pieceState.position += direction;
        var bounds = log.GetLogBounds(pieceState, log.logState);
        // The log itself is excluded, so only other pieces block it.
        var platforms = board.GetPhysicalPiecesIntersecting(bounds).Without(log);
        if (platforms.Count != 0)
        {
            return false;
        }
        RecordNextLogState(log, pieceState, log.logState);
        pieceAnimator.PlayOnUnknown(new Animations.RollLogThroughWater(log, log.pieceState, pieceState));
        return true;
    }
    /// <summary>
    /// Can displace at most one perpendicular log ahead by rolling it. Anything else discards this
    /// call's animations and fails.
    /// </summary>
    bool SlideLogInWater(Log log, Vector3i direction, Vector3i perpendicularDirection)
    {
        levelLoader.SpawnLevelsIntersectingFlat(log.bounds.OffsetBy(direction), 0);
        var pieceState = log.pieceState;
        pieceState.position += direction;
        var bounds = log.GetLogBounds(pieceState, log.logState);
        // A fresh list, so a discard below drops only the animations this call started, such as
        // the perpendicular log's roll.
        pieceAnimator.PushUnassignedAnimationList();
        var platformsInDirection = board.GetPhysicalPiecesIntersecting(bounds).Without(log);
        if (platformsInDirection.Count != 0)
        {
            var logsInDirection = platformsInDirection.OfType<Log>();
            if (platformsInDirection.Count != logsInDirection.Count || logsInDirection.Count > 1)
            {
                pieceAnimator.DiscardUnassignedAnimations();
                return false;
            }
            var perpendicularLog = logsInDirection[0];
            if (!perpendicularLog.IsPerpendicularTo(direction))
            {
                pieceAnimator.DiscardUnassignedAnimations();
                return false;
            }
            if (!RollLogInWater(perpendicularLog, direction))
            {
                pieceAnimator.DiscardUnassignedAnimations();
                return false;
            }
        }
        RecordNextLogState(log, pieceState, log.logState);
        var animation = new LegacyPieceAnimation(log, pieceAnimations.SlideLogInWater(log, pieceState, perpendicularDirection,
            board.GetPhysicalPiecesIntersecting(log.bounds.OffsetBy(perpendicularDirection)),
            platformsInDirection));
        pieceAnimator.AssignAnimationsOnTrigger(animation, log);
        pieceAnimator.PlayOnUnknown(animation);
        return true;
    }
    /// <summary>
    /// Joins a log with the logs at its target into rafts. An exact one-to-one overlap makes a
    /// single raft. Otherwise each cell is handled on its own: cells over a log become a one-cell
    /// raft, and the remaining cells become split logs.
    /// </summary>
    void FormRaft(Log log, Vector3i orientation, Piece.PieceState nextPieceState, Log.LogState nextLogState, List<Log> logsAtTarget)
    {
        var logTargetBounds = log.GetLogBounds(nextPieceState, nextLogState);
        // An exact one-to-one overlap takes this path. Bounds are compared with ==.
        if (logsAtTarget.Count == 1 && logsAtTarget[0].bounds == logTargetBounds)
        {
            var logWhereRaftWillForm = logsAtTarget[0];
            var initialRaftPosition = nextPieceState.position;
            if (orientation.IsOppositeOf(nextPieceState.direction))
            {
                // When orientation runs against the log, the raft starts at the far end. For
                // example, length 2 shifts it back by one cell.
                initialRaftPosition = initialRaftPosition - orientation * (log.length - 1);
            }
            var finalRaftPosition = initialRaftPosition;
            // The raft piece is created at initialRaftPosition, at the incoming log's height, and
            // the FormRaft animation receives finalRaftPosition, at the target log's height.
            finalRaftPosition.y = logWhereRaftWillForm.position.y;
            // A two-cell log makes a double-length raft.
            FormRaftFromLogs(log, logWhereRaftWillForm, log.length == 2 ? prefabs.raftDoubleLength : prefabs.raft, finalRaftPosition, initialRaftPosition, orientation);
            RemovePiece(log);
            RemovePiece(logWhereRaftWillForm);
        }
        else
        {
            var originalLogsAtTarget = new List<Log>(logsAtTarget.Count);
            var previousLogsToSplit = new List<Log>(logsAtTarget.Count + 1);
            // The incoming log is recorded for the split animation when it is longer than one
            // cell.
            if (log.length > 1)
            {
                previousLogsToSplit.Add(log);
            }

            // Each cell the incoming log covers is handled separately. Example: a length-2 log
            // landing with only its first cell on a length-1 log makes a one-cell raft there and a
            // split log from splitLogPrefabs[1] in the second cell.
            for (var i = 0; i < log.length; i++)
            {
                var position = nextPieceState.position + nextPieceState.direction * i;
                // The raft position starts at water level and is raised to the top of any support.
                var raftPosition = new Vector3i(position.x, 0, position.z);
                var platformUnderTarget = board.GetPhysicalPieceBelow(position);
                if (platformUnderTarget)
                {
                    raftPosition.y = platformUnderTarget.top.y;
                }
                Log logWhereRaftWillForm = null;
                Piece.PieceState logWhereRaftWillFormNextState = default(Piece.PieceState);
                foreach (var logAtTarget in logsAtTarget)
                {
                    Piece.PieceState logAtTargetPieceState;
                    Log.LogState logAtTargetLogState;
                    // Target logs are matched by their pending bounds, so logs already moved this
                    // step are found where they will be.
                    GetNextLogState(logAtTarget, out logAtTargetPieceState, out logAtTargetLogState);
                    var logAtTargetBounds = Log.GetLogBounds(logAtTarget.length, logAtTargetPieceState, logAtTargetLogState);
                    if (!logAtTargetBounds.IsDirectlyAbove(position))
                        continue;
                    logWhereRaftWillForm = logAtTarget;
                    logWhereRaftWillFormNextState = logAtTargetPieceState;
                    break;
                }
                // The target log may already have been consumed this step. Its replacement split
                // log in piecesToAdd is then used instead.
                if (piecesToRemove.Contains(logWhereRaftWillForm))
                {
                    foreach (var p in piecesToAdd)
                    {
                        if (p.type != PieceType.Log) continue;
                        var logAtTarget = p as Log;
                        Piece.PieceState logAtTargetPieceState;
                        Log.LogState logAtTargetLogState;
                        GetNextLogState(logAtTarget, out logAtTargetPieceState, out logAtTargetLogState);
                        var logAtTargetBounds = Log.GetLogBounds(logAtTarget.length, logAtTargetPieceState, logAtTargetLogState);
                        if (!logAtTargetBounds.IsDirectlyAbove(position))
                            continue;
                        logWhereRaftWillForm = logAtTarget;
                        logWhereRaftWillFormNextState = logAtTargetPieceState;
                        break;
                    }
                }
                if (!logWhereRaftWillForm)
                {
                    // A cell with no log under it becomes a split log from the matching prefab
                    // index.
                    CreateSplitLog(log, nextPieceState, nextLogState, position, log.splitLogPrefabs[i]);
                }
                else
                {
                    var finalRaftPosition = raftPosition;
                    finalRaftPosition.y = logWhereRaftWillFormNextState.position.y;
                    FormRaftFromLogs(log, logWhereRaftWillForm, prefabs.raft, finalRaftPosition, raftPosition, orientation);
                    // AddOnce keeps a target log that covers two cells from being removed twice.
                    originalLogsAtTarget.AddOnce(logWhereRaftWillForm);
                    if (logWhereRaftWillForm.length > 1)
                    {
                        previousLogsToSplit.AddOnce(logWhereRaftWillForm);
                    }
                    // The target log's cells that the incoming log does not cover become split
                    // logs of their own.
                    for (var j = 0; j < logWhereRaftWillForm.length; j++)
                    {
                        var position1 = logWhereRaftWillFormNextState.position + logWhereRaftWillFormNextState.direction * j;
                        // check if the subtile from the second log is above the form log target position
                        if (Log.GetLogBounds(log.length, nextPieceState, nextLogState).IsDirectlyAbove(position1))
                            continue;
                        CreateSplitLog(logWhereRaftWillForm, logWhereRaftWillForm.pieceState, logWhereRaftWillForm.logState, position1, logWhereRaftWillForm.splitLogPrefabs[j]);
                    }
                }
            }

            foreach (var previousLogToSplit in previousLogsToSplit)
            {
                pieceAnimator.PlayOnUnknown(new Animations.LogSplit(previousLogToSplit));
            }
            // The incoming log and every consumed target log are removed after the rafts and
            // splits are queued.
            RemovePiece(log);
            foreach (var originalLogAtTarget in originalLogsAtTarget)
            {
                RemovePiece(originalLogAtTarget);
            }
        }
    }

    /// <summary>
    /// The raft inherits the target log's borrower. One-cell rafts place both logs at the raft's
    /// position.
    /// </summary>
    void FormRaftFromLogs(Log log, Log logWhereRaftWillForm, Raft raftPrefab, Vector3i initialPosition, Vector3i finalPosition, Vector3i orientation)
    {
        var raft = logWhereRaftWillForm.island.CreatePiece<Raft>(raftPrefab, finalPosition, orientation);
        raft.borrowerId = logWhereRaftWillForm.borrowerId;

        Piece.PieceState nextPieceStateForLog;
        // The incoming log's pending state is used, since it has usually just been recorded.
        GetNextPieceState(log, out nextPieceStateForLog);

        Piece.PieceState nextPieceStateForLogWhereRaftFormed;
        nextPieceStateForLogWhereRaftFormed = logWhereRaftWillForm.pieceState;

        // single length rafts: both logs take the raft's position
        if (raft.length == 1)
        {
            nextPieceStateForLog.position = raft.position;
            nextPieceStateForLogWhereRaftFormed.position = raft.position;
        }

        // special case for double length rafts when a perpendicular log strikes it
        if (raft.direction.IsPerpendicularTo(nextPieceStateForLog.direction))
        {
            nextPieceStateForLog.direction = raft.direction;
        }

        // sets raft log references
        raft.SetLogs(log, nextPieceStateForLog, logWhereRaftWillForm, nextPieceStateForLogWhereRaftFormed);

        pieceAnimator.PlayOnUnknown(new Animations.FormRaft(log, logWhereRaftWillForm, raft, initialPosition));
        // The raft is queued like any other created piece and joins its board in ApplyNextState.
        AddPiece(raft);
    }
    /// <summary>
    /// Split logs keep the parent's original state so a reset can rebuild the parent. One landing
    /// on a parallel log drops two cells and forms a raft with it.
    /// </summary>
    void CreateSplitLog(Log log, Piece.PieceState pieceState, Log.LogState logState, Vector3i position, Log splitLogPrefab)
    {
        var positionWithGround = new Vector3i(position.x, 0, position.z);
        // The split log starts at water level and is raised onto any support.
        var platformUnderPosition = board.GetPhysicalPieceBelow(position);
        var platformUnderIsLog = platformUnderPosition != null && platformUnderPosition.type == PieceType.Log;
        var platformUnderPositionLog = platformUnderPosition as Log;
        if (platformUnderPosition)
        {
            positionWithGround.y = platformUnderPosition.top.y;
        }
        // Created on the parent log's island with the parent's direction and standing flag.
        var splitLog = log.island.CreateLog(splitLogPrefab, positionWithGround, pieceState.direction, logState.standing);
        splitLog.originalPieceState = log.originalPieceState;
        splitLog.originalLogState = log.originalLogState;
        splitLog.parentLog = log;
        // A split log over a parallel log drops two cells and forms a raft with it, with that log
        // as the only target.
        if (platformUnderIsLog && platformUnderPositionLog.IsParallelTo(pieceState.direction))
        {
            splitLog.position += Vector3i.down * 2;
            var targetPieceState = new Piece.PieceState { position = position, direction = pieceState.direction };
            var animation = new Animations.DropLogOntoParallelLog(splitLog, targetPieceState, splitLog.pieceState, platformUnderPositionLog);
            pieceAnimator.PushUnassignedAnimationList();
            FormRaft(splitLog, pieceState.direction, platformUnderPositionLog.pieceState, Log.LogState.Lying, new List<Log> { platformUnderPositionLog });
            pieceAnimator.AssignAnimationsOnFinish(animation);
            pieceAnimator.PlayOnUnknown(animation);
        }
        else
        {
            // Otherwise the split log rolls back to its cell's centre and is queued as a new
            // piece.
            pieceAnimator.PlayOnUnknown(new Animations.RollSplitLogBackToCenter(splitLog, log));
            AddPiece(splitLog);
        }
    }

    /// <summary>
    /// Returns null at water level, and whenever any platform below does not float.
    /// </summary>
    Piece GetFloatingPlaftformUnder(Boundsi bounds)
    {
        if (bounds.min.y == 0)
            return null;
        var platformsUnderPiece = board.GetPhysicalPiecesBelow(bounds);
        Piece floatingPlatformUnderPiece = null;
        // A non-floating support returns null at once. When every support floats, the last one in
        // the list is returned.
        foreach (var platformUnderPiece in platformsUnderPiece)
        {
            if (!platformUnderPiece.floats)
                return null;
            floatingPlatformUnderPiece = platformUnderPiece;
        }
        return floatingPlatformUnderPiece;
    }

    PieceAnimation CreateSetParentAnimation(Piece piece, Piece.PieceState pieceState)
    {
        var floatingPlatformUnderTarget = GetFloatingPlaftformUnder(piece.GetPieceBounds(pieceState));
        // The animation reparents to the floating platform's container, or passes null when there
        // is none.
        return new Animations.SetTransformParent(piece, floatingPlatformUnderTarget != null ? floatingPlatformUnderTarget.container : null);
    }

    PieceAnimation CreateSetParentAnimation(Log log, Piece.PieceState pieceState, Log.LogState logState)
    {
        var floatingPlatformUnderTarget = GetFloatingPlaftformUnder(log.GetLogBounds(pieceState, logState));
        return new Animations.SetTransformParent(log, floatingPlatformUnderTarget != null ? floatingPlatformUnderTarget.container : null);
    }

    /// <summary>
    /// Returns the first physical piece, other than the piece itself, in its bounds moved by
    /// deltaPosition, or null.
    /// </summary>
    Piece GetPieceIntersectingTarget(Piece piece, Vector3i deltaPosition)
    {
        foreach (var pieceTargetIntersectees in board.GetPhysicalPiecesIntersecting(piece.bounds.OffsetBy(deltaPosition)))
        {
            if (pieceTargetIntersectees != piece)
                return pieceTargetIntersectees;
        }
        return null;
    }

    /// <summary>
    /// True when no other island's board lies within maximumRaftDistanceFromIsland cells on x and
    /// z.
    /// </summary>
    bool IsPieceOutOfBounds(Piece piece)
    {
        // Example: with a distance of 10, a piece at (20,_,5) checks a square spanning x 10 to 30
        // and z -5 to 15.
        var boundingBox = new Boundsi(new Vector3i(piece.position.x - maximumRaftDistanceFromIsland, 0, piece.position.z - maximumRaftDistanceFromIsland),
            new Vector3i(piece.position.x + maximumRaftDistanceFromIsland, 0, piece.position.z + maximumRaftDistanceFromIsland));
        foreach (var island in world.GetIslands())
        {
            if (island.board == piece.board)
                continue;
            if (boundingBox.IntersectsFlat(island.board.Bounds))
                return false;
        }
        return true;
    }
    public void PlayPlayerIdleAnimation()
    {
    }

    /// <summary>
    /// Same check as GetFloatingPlaftformUnder. The parenting helpers below call this one.
    /// </summary>
    Piece GetFloatingPlatformUnder(Boundsi bounds)
    {
        if (bounds.min.y == 0)
            return null;
        var platformsUnderPiece = board.GetPhysicalPiecesBelow(bounds);
        Piece floatingPlatformUnderPiece = null;
        foreach (var platformUnderPiece in platformsUnderPiece)
        {
            if (!platformUnderPiece.floats)
                return null;
            floatingPlatformUnderPiece = platformUnderPiece;
        }
        return floatingPlatformUnderPiece;
    }

    Piece GetFloatingPlaftformUnderPiece(Piece piece)
    {
        return GetFloatingPlatformUnder(piece.bounds);
    }

    /// <summary>
    /// Only floating platforms at water level carry riders. Their occupants are reparented under
    /// the platform's container.
    /// </summary>
    public void ParentPiecesOnFloatingPlatforms(List<Piece> platforms)
    {
        foreach (var platform in platforms)
        {
            // Pieces no longer on a board, and floating platforms above water, are skipped.
            if (!platform.board || !platform.floats || platform.position.y > 0)
                continue;
            foreach (var pieceOnPlatform in board.GetPhysicalPiecesOnTopOf(platform.bounds))
            {
                if (pieceOnPlatform.transform.parent != platform.container)
                {
                    pieceOnPlatform.transform.SetParent(platform.container, true);
                }
            }
        }
    }

    public void ParentAllPiecesToFloatingPlatforms()
    {
        // The main board's pieces are handled, and then each island board's.
        ParentPiecesToFloatingPlatforms(board.Pieces);
        foreach (var island1 in world.GetIslands())
        {
            ParentPiecesToFloatingPlatforms(island1.board.Pieces);
        }
    }

    public void ParentPiecesToFloatingPlatforms(IList<Piece> pieces)
    {
        for (var i = 0; i < pieces.Count; i++)
        {
            var piece = pieces[i];
            // Pieces removed from their board are skipped.
            if (!piece.board)
                continue;
            ParentPieceToFloatingPlatform(piece);
        }
    }

    /// <summary>
    /// A floating piece is parented to the platform under it, or back to its board. localScale is
    /// reset after reparenting.
    /// </summary>
    public void ParentPieceToFloatingPlatform(Piece piece)
    {
        if (!piece.floats)
            return;
        var platformUnderTarget = GetFloatingPlaftformUnderPiece(piece);
        // A floating piece with no floating platform under it goes back under its board's
        // transform.
        var parent = platformUnderTarget ? platformUnderTarget.container : piece.board.transform;
        if (piece.transform.parent != parent)
        {
            piece.transform.SetParent(parent, true);
            piece.transform.localScale = Vector3.one;
        }
    }

    public void ParentPlayerToFloatingPlatform()
    {
        // Uses the player's cell as a one-cell bounds, so at water level there is never a floating
        // platform.
        var platformUnderPlayer = GetFloatingPlatformUnder(new Boundsi(player.position, player.position));
        // An inactive split log stands in for its parent log, so the player is parented to the
        // visible parent.
        if (platformUnderPlayer != null && platformUnderPlayer.type == PieceType.Log && !platformUnderPlayer.gameObject.activeSelf)
        {
            var log = platformUnderPlayer as Log;
            if (log.split && log.parentLog != null)
            {
                platformUnderPlayer = log.parentLog;
            }
        }

        // The player is parented to the platform's transform, not its container, or to the scene
        // root when there is none.
        var parent = platformUnderPlayer ? platformUnderPlayer.transform : null;
        if (player.transform.parent != parent)
        {
            player.transform.SetParent(parent, true);
            // Input state is reset whenever the player's parent changes.
            InputMode.HardReset();
            // When the player joins a platform that is animating, its animations stop. Splash
            // events are kept for logs and rafts whose animations could splash.
            if (platformUnderPlayer != null && platformUnderPlayer.animations.Count != 0)
            {
                var canSplash = false;
                foreach (var animation in platformUnderPlayer.animations)
                {
                    if (animation.shouldSplash)
                    {
                        canSplash = true;
                        break;
                    }
                }
                pieceAnimator.Stop(platformUnderPlayer.animations);
                if (canSplash && platformUnderPlayer.type == PieceType.Log)
                {
                    var log = platformUnderPlayer as Log;
                    var platformTransformTween = PieceTweener.GetTween(log);
                    // The splash event waits until the platform's tween finishes.
                    if (platformTransformTween != null)
                        platformTransformTween.onFinish += () =>
                        {
                            Events.logSplashed?.Invoke(log);
                        };
                }
                else if (canSplash && platformUnderPlayer.type == PieceType.Raft)
                {
                    var raft = platformUnderPlayer as Raft;
                    var platformTransformTween = PieceTweener.GetTween(raft);
                    if (platformTransformTween != null)
                        platformTransformTween.onFinish += () =>
                        {
                            Events.raftSplashed?.Invoke(raft);
                        };
                }
            }
        }
    }

    void OnUndo(List<Piece> changedPieces)
    {
        OnUndoOrRedo(changedPieces);
    }

    void OnRedo(List<Piece> changedPieces)
    {
        OnUndoOrRedo(changedPieces);
    }

    void OnUndoOrRedo(List<Piece> changedPieces)
    {
        foreach (var piece in changedPieces)
        {
            // Animations are stopped before states are applied, so they cannot move pieces away
            // from the restored states.
            pieceAnimator.Stop(piece.animations);
        }
        // reset active state for pieces have undone create or remove,  so they aren't picked up in foreach(piece in board.pieces)
        foreach (var piece in changedPieces)
        {
            // Visibility follows board membership, so undoing a creation hides the piece and
            // undoing a removal shows it again.
            piece.gameObject.SetActive(piece.board);
            // The transform snaps to the restored state at once, with no animation.
            piece.SetTransformFromState();
            MarkAsChanged(piece.island);
        }

        // Bounds come first, then floating platforms claim their riders, then floating pieces and
        // the player are reparented.
        RecalculateBoardBounds();
        ParentPiecesOnFloatingPlatforms(changedPieces);
        ParentPiecesToFloatingPlatforms(changedPieces);
        ParentPlayerToFloatingPlatform();
    }

    /// <summary>
    /// Resetting is allowed when another island's log overlaps this island's land or shallow water,
    /// or when the island has reset changes. Just after a teleport it is refused.
    /// </summary>
    public bool CanReset()
    {
        if (!GameState.Has(GameState.Capabilities.AllowsUndoReset)) return false;
        if (island == null)
            return false;

        // Logs from any island whose flat bounds touch the current island are examined.
        var logsIntersectingIsland = board.GetPiecesIntersectingFlat<Log>(island.board.Bounds);
        foreach (var log in logsIntersectingIsland)
        {
            if (log.island == island)
                continue;

            var pieceUnderTarget2 = island.board.GetPhysicalPiecesIntersectingFlat(log.bounds);
            foreach (var pieceInDirection2 in pieceUnderTarget2)
            {
                if (pieceInDirection2 == log)
                    continue;
                if (pieceInDirection2.type == PieceType.Land || pieceInDirection2.type == PieceType.ShallowWater)
                {
                    return true;
                }
            }
        }

        if (island.HasResetStateChanges())
            return true;

        // The teleport check comes after the change checks, so pending reset changes or stranded
        // logs still allow a reset.
        if (history.RecentlyTeleported())
            return false;

        return true;
    }

    /// <summary>
    /// Clears redo history, resets the island, then re-seats every raised piece over the island in
    /// two passes. The first pass drops pieces whose support is gone; the second raises pieces onto
    /// the highest support, using pending heights.
    /// </summary>
    public void Reset()
    {
        player.FinishCurrentMove();
        // Marks the next save as needed.
        progress.updateNextSave = true;
        // Redo entries past the head are dropped, so the reset cannot be redone over.
        history.TrimStateChangesAfterHead();

        ResetIsland(island);

        // First pass: every raised piece over the island's flat bounds is re-seated on the top of
        // the first support under it, or dropped to water level. Unchanged pieces are skipped.
        foreach (var island1 in world.GetIslandsIntersectingFlat(island.board.Bounds))
        {
            for (var i = 0; i < island1.board.Count; i++)
                {
                    var piece = island1.board[i];
                    if (!piece.IsPhysical()) continue;
                    if (piece.position.y == 0)
                        continue;
                    if (!piece.bounds.IntersectsFlat(island.board.Bounds)) continue;
                    var nextPieceState = piece.pieceState;
                    var pieceBounds = piece.bounds;
                    // Supports are found on the simulator's board, so they can belong to any
                    // island.
                    var platforms = board.GetPhysicalPiecesBelow(pieceBounds);
                    if (platforms.Count != 0)
                    {
                        var platform = platforms[0];
                        nextPieceState.position.y = platform.top.y;
                        if (nextPieceState == piece.pieceState)
                            continue;
                        // Unchanged pieces are skipped before reparenting.
                        piece.transform.SetParent(platform.floats ? platform.container : piece.board.transform, true);
                    }
                    else
                    {
                        nextPieceState.position.y = 0;
                        piece.transform.SetParent(piece.board.transform, true);
                    }

                    // The transform is set from the piece's current state; the drop animation then
                    // plays toward the recorded state.
                    piece.SetTransformFromState();
                    if (piece.type == PieceType.Log)
                    {
                        var log = piece as Log;
                        var nextLogState = log.logState;
                        if (nextPieceState.position.y == 0)
                        {
                            // A log that drops to water level ends lying.
                            nextLogState = Log.LogState.Lying;
                        }
                        RecordNextLogState(log, nextPieceState, nextLogState);
                        pieceAnimator.Play(new Animations.DropLogIntoPlace(log, log.pieceState, log.logState, nextPieceState, nextLogState), 0);
                        continue;
                    }
                    else if (piece.type == PieceType.Raft)
                    {
                        RecordNextPieceState(piece, nextPieceState);

                        pieceAnimator.Play(new Animations.DropRaftIntoPlace(piece as Raft, piece.pieceState, nextPieceState), 0);
                        continue;
                    }
                }
        }

        // Second pass: pieces are raised onto the highest support, using each support's pending
        // height.
        foreach (var island1 in world.GetIslandsIntersectingFlat(island.board.Bounds))
        {
            for (var i = 0; i < island1.board.Count; i++)
                {
                    var piece = island1.board[i];
                    if (!piece.IsPhysical()) continue;
                    if (piece.position.y == 0)
                        continue;
                    if (!piece.bounds.IntersectsFlat(island.board.Bounds))
                        continue;
                    var platforms = board.GetPhysicalPiecesBelow(piece.bounds);
                    if (platforms.Count != 0)
                    {
                        var maxHeight = 0;
                        var maxPlatform = null as Piece;
                        foreach (var platform in platforms)
                        {
                            Piece.PieceState platformNextPieceState;
                            GetNextPieceState(platform, out platformNextPieceState);
                            var platformDelta = platformNextPieceState.position - platform.position;
                            // Uses the platform's pending height, so pieces resting on something
                            // that just dropped are placed correctly.
                            var height = platform.top.y + platformDelta.y;
                            if (maxPlatform == null)
                            {
                                maxHeight = height;
                                maxPlatform = platform;
                                continue;
                            }
                            if (height > maxHeight)
                            {
                                maxHeight = height;
                                maxPlatform = platform;
                            }
                        }
                        if (maxPlatform == null)
                            continue;
                        var nextPieceState = piece.pieceState;
                        nextPieceState.position.y = maxHeight;
                        if (nextPieceState == piece.pieceState)
                            continue;
                        RecordNextPieceState(piece, nextPieceState);
                        // The piece is reparented to the highest support's container whether or
                        // not that support floats.
                        piece.transform.SetParent(maxPlatform.container, true);
                    }
                }
        }
        // Both passes' buffered changes are committed at once.
        ApplyNextState();
        RecalculateBoardBounds();
        // The player is repositioned and the camera's bridge offset cleared only when the island
        // was not entered as foreign.
        if (!showingForeignIsland)
        {
            MovePlayerToValidResetPosition();
            gameplayCamera.SetBridgeOffset(Vector3.zero);
        }
        // Riding forever keeps the same history group id.
        if (!GameState.Was(GameState.RidingRaftForever))
        {
            history.IncrementStateChangeGroupID();
        }
        // Everything pushed during the reset is followed by one group push.
        history.PushStateChangeGroup(Vector3i.zero);
        ParentAllPiecesToFloatingPlatforms();
        ParentPlayerToFloatingPlatform();
        onStateChange.Invoke();
        Events.islandReset?.Invoke(island);
    }

    // only work within one board, the previous reset would reset the entire board
    public void ResetIsland(Island island)
    {
        // Tweens finish and animations stop first, so every piece state is final before the reset
        // reads it.
        PieceTweener.FinishAll();
        pieceAnimator.StopAll();

        // if there is a changed island that has refrences to rafts, we need to change those rafts.
        foreach (var changedIsland in progress.profile.islandsChanged)
        {
            if (ChangedIslandContainsRaftsReferencingId(changedIsland, island.id))
            {
                // Levels holding rafts tied to this island are spawned so those rafts can be
                // changed too.
                levelLoader.SpawnLevelContainingIsland(changedIsland.id.uid);
            }
        }

        // special raft and log logic
        foreach (var raft in board.GetPieces<Raft>())
        {
            // Rafts built from this island's logs are broken up. Logs from other islands are
            // rebuilt there before the raft is removed.
            if (raft.original) continue;
            // Only non-original rafts built from at least one log of this island are broken up.
            if (raft.raftState.firstLogIslandId != island.id && raft.raftState.secondLogIslandId != island.id) continue;

            if (raft.raftState.firstLogIslandId != island.id)
            {
                RecreateRaftLog(raft, raft.raftState.firstLogIslandId, raft.raftState.firstLogOriginalPieceState, raft.raftState.firstLogLastPieceState, raft.raftState.hasLastPieceStates);
            }

            if (raft.raftState.secondLogIslandId != island.id)
            {
                RecreateRaftLog(raft, raft.raftState.secondLogIslandId, raft.raftState.secondLogOriginalPieceState, raft.raftState.secondLogLastPieceState, raft.raftState.hasLastPieceStates);
            }

            // The raft's removal is applied and recorded in history through DoResetStateChange.
            DoResetStateChange(new Piece.PieceRemoved(raft.board, raft));
        }
        foreach (var raft in board.GetPieces<Raft>())
        {
            // Rafts adopted by this island go back to their reset piece state.
            if (raft.adoptiveState.islandId == island.id)
            {
                DoResetStateChange(new Piece.PieceStateChanged(raft, raft.pieceState, island.TransformPieceState(raft.adoptiveState.resetPieceState)));
                MarkAsChanged(raft.island);
            }
        }

        // any created pieces
        // any borrowed pieces
        // any piece state changes
        foreach (var stateChange in island.GetResetStateChanges())
        {
            // Each island reset change is applied now and pushed to history.
            DoResetStateChange(stateChange);
        }
        // Original trees, logs and rafts that overlap other islands' pieces are removed; a tree
        // leaves a stump.
        for (var i = 0; i < island.board.Count; i++)
        {
            var piece = island.board[i];
            if (!piece.original)
                continue;

            if (!piece.IsPhysical())
                continue;

            if (piece.type != PieceType.Tree && piece.type != PieceType.Log && piece.type != PieceType.Raft)
                continue;

            var intersectsOtherIslands = false;
            foreach (var pieceIntersectingTarget in board.GetPhysicalPiecesIntersecting(piece.bounds))
            {
                // Pieces of the same island do not count as overlapping.
                if (pieceIntersectingTarget.island == piece.island)
                    continue;
                intersectsOtherIslands = true;
                break;
            }
            if (!intersectsOtherIslands)
                continue;
            if (piece.type == PieceType.Tree)
            {
                var tree = piece as TreeLog;
                var treeStump = tree.island.CreatePiece<TreeStump>(tree.treeStumpPrefab, tree.position, tree.direction);
                // An original tree that overlaps another island's piece leaves a stump in its
                // place.
                AddPiece(treeStump);
            }
            RemovePiece(piece);
            piece.gameObject.SetActive(false);
        }

        // Commits the stumps and removals queued in the loop above.
        ApplyNextState();


        MarkAsChanged(island);
    }

    /// <summary>
    /// True when a raft created on the changed island uses a log from id or is adopted by it, or
    /// when a changed raft there is adopted by it.
    /// </summary>
    static bool ChangedIslandContainsRaftsReferencingId(Profiles.Profile.ChangedIsland changedIsland, SerializedIsland.Identifier id)
    {
        foreach (var createdRaft in changedIsland.raftsCreated)
        {
            if (createdRaft.raftState.firstLogIslandId == id || createdRaft.raftState.secondLogIslandId == id || createdRaft.adoptiveState.islandId == id)
            {
                return true;
            }
        }

        foreach (var changedRaft in changedIsland.raftsChanged)
        {
            if (changedRaft.adoptiveState.islandId == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds, on its home island, a log that a raft took from another island. It is placed at
    /// the raft's state, or at the log's last state when one was stored.
    /// </summary>
    void RecreateRaftLog(Raft raft, SerializedIsland.Identifier logIslandId, Piece.PieceState logOriginalPieceState, Piece.PieceState logLastPieceState, bool useLogLastPieceState)
    {
        // It's possible that the log island was not actually spawned, so in that case we lazily grab a log prefab to use
        levelLoader.SpawnLevelContainingIsland(logIslandId.uid);
        var logIsland = world.GetIsland(logIslandId);
        // Returns without doing anything when the log's island still does not exist after
        // spawning.
        if (logIsland == null)
        {
            return;
        }

        // The default log prefab is used unless an original log matches the original state, or an
        // original tree sits one cell below it.
        var prefab = prefabs.log;
        var logState = new Log.LogState(true);
        var convertedOriginalState = logIsland.TransformPieceState(logOriginalPieceState);
        var matchingLogPrefab = logIsland.originalPieces.MatchPieceFromOriginalState<Log>(convertedOriginalState);
        if (matchingLogPrefab != null)
        {
            logState = matchingLogPrefab.originalLogState;
            prefab = matchingLogPrefab;
        }
        else
        {
            var belowLogState = convertedOriginalState;
            belowLogState.position = belowLogState.position + Vector3i.down;
            var matchingTree = logIsland.originalPieces.MatchPieceFromOriginalState<TreeLog>(belowLogState);
            if (matchingTree != null)
            {
                prefab = matchingTree.logPrefab;
            }
        }

        // The raft's state is used unless the raft stored the log's last state.
        var convertedTargetState = raft.pieceState;
        if (useLogLastPieceState)
        {
            convertedTargetState = logIsland.TransformPieceState(logLastPieceState);
        }
        // "log" here is the actual log the raft should have
        var log = logIsland.CreatePiece<Log>(raft.GetRaftLogPrefab(prefab), convertedTargetState.position, convertedTargetState.direction);
        // The rebuilt log lies, is not original, and keeps the original state so a later reset can
        // rebuild it again.
        log.standing = false;
        log.original = false;
        log.originalPieceState = convertedOriginalState;
        log.originalLogState = logState;
        log.Redraw();

        DoResetStateChange(new Piece.PieceCreated(logIsland.board, log));

        MarkAsChanged(logIsland);
    }

    // redoes the state change and records it in the history
    void DoResetStateChange(IStateChange stateChange)
    {
        // A null change is skipped.
        if (stateChange == null)
            return;
        stateChange.Redo();
        history.PushStateChange(stateChange);
        var piece = stateChange.GetPiece();
        // Pieces still on a board are put back under the board's transform, leaving any floating
        // parent.
        if (piece)
        {
            pieceAnimator.Stop(piece.animations);
            if (piece.board)
            {
                piece.transform.SetParent(piece.board.transform, true);
            }
        }
    }


    /// <summary>
    /// Levels around invalid pieces are loaded first so the invalid-state check sees their
    /// neighbours.
    /// </summary>
    public void ResetIslandIfInInvalidState(Island island)
    {
        // Levels around each invalid piece are spawned before the invalid-state check runs.
        foreach (var pieceInInvalidState in GetPiecesInInvalidState(island))
        {
            levelLoader.SpawnLevelsContainingFlat(pieceInInvalidState.position);
        }
        // The island is reset only when it is still invalid after those levels are loaded.
        if (IsIslandInInvalidState(island))
        {
            ResetIsland(island);
            return;
        }
    }

    /// <summary>
    /// The first island that has an invalid log or raft, or null.
    /// </summary>
    Island GetIslandContainingPieceInInvalidState()
    {
        foreach (var island in world.GetIslands())
        {
            if (IsIslandInInvalidState(island))
                return island;
        }
        return null;
    }

    bool IsIslandInInvalidState(Island island)
    {
        for (var i = 0; i < island.board.Count; i++)
        {
            var piece = island.board[i];
            // Only logs and rafts are checked.
            if (!(piece is Log || piece is Raft))
                continue;
            if (IsPieceInInvalidState(piece))
                return true;
        }
        return false;
    }

    List<Piece> GetPiecesInInvalidState(Island island)
    {
        var result = new List<Piece>();
        for (var i = 0; i < island.board.Count; i++)
        {
            var piece = island.board[i];
            if (!(piece is Log || piece is Raft))
                continue;
            if (IsPieceInInvalidState(piece))
                result.AddOnce(piece);
        }
        return result;
    }

    /// <summary>
    /// A physical piece is invalid when it floats above y = 0 with nothing below, or when it
    /// overlaps another physical piece.
    /// </summary>
    public bool IsPieceInInvalidState(Piece piece)
    {
        if (!piece.IsPhysical())
            return false;
        if (piece.position.y > 0)
        {
            var platforms = board.GetPhysicalPiecesBelow(piece.bounds);
            if (platforms.Count == 0)
                return true;
        }
        var pieceFlatCoord = piece.position.AtWater();
        // Every island whose bounds contain the piece's flat cell is searched, and any other
        // physical piece whose bounds intersect counts.
        foreach (var island1 in world.GetIslands())
        {
            if (island1.board.Bounds.ContainsFlat(pieceFlatCoord))
            {
                for (var i = 0; i < island1.board.Count; i++)
                {
                    var otherPiece = island1.board[i];
                    if (otherPiece == piece)
                        continue;
                    if (!otherPiece.IsPhysical())
                        continue;
                    if (!otherPiece.bounds.Intersects(piece.bounds))
                        continue;
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsPlayerInInvalidPosition()
    {
        return IsInvalidPositionForPlayer(player.position);
    }

    /// <summary>
    /// Same check for the player, over a column five cells tall.
    /// </summary>
    public bool IsInvalidPositionForPlayer(Vector3i position)
    {
        // A raised position with nothing under it is invalid.
        if (position.y > 0 && !board.GetPhysicalPieceBelow(position))
            return true;

        var positionFlat = position.AtWater();
        // The checked column starts at the position and reaches 5 cells up.
        var boundsAroundPosition = new Boundsi(position, position + Vector3i.up * 5);
        foreach (var island1 in world.GetIslands())
        {
            if (island1.board.Bounds.ContainsFlat(positionFlat))
            {
                for (var i = 0; i < island1.board.Count; i++)
                {
                    var piece1 = island1.board[i];
                    if (!piece1.IsPhysical())
                        continue;
                    if (!piece1.bounds.Intersects(boundsAroundPosition))
                        continue;
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsSubmergedRockBelow(Vector3i position)
    {
        var piece = board.GetPieceBelow<Piece>(position);
        if (piece == null)
            return false;
        // Only an obstacle at water level with a top at most 2 counts as submerged.
        if (piece.type == PieceType.Obstacle && piece.top.y <= 2 && piece.position.y == 0)
        {
            return true;
        }
        return false;
    }

    Island raftLaunchIsland;

    /// <summary>
    /// Records the current island so HasResetContextChangedSinceRaftLaunch can compare against it
    /// later.
    /// </summary>
    public void setRaftLaunchIsland()
    {
        raftLaunchIsland = island;

    }

    public bool HasResetContextChangedSinceRaftLaunch()
    {
        return (island != raftLaunchIsland);
    }

    void MovePlayerToValidResetPosition()
    {
        Piece.PieceState validResetPieceState;
        validResetPieceState = new Piece.PieceState();

        // The reset position falls back from last entrance, to last land entrance (when there is
        // no platform or the log can't reach land), to spawn point facing south.
        if (island.lastEntranceState.IsValid())
        {
            validResetPieceState = island.TransformPieceState(island.lastEntranceState);
            var platformBelowTarget = board.GetPhysicalPieceBelow(validResetPieceState.position);
            if (platformBelowTarget == null)
            {
                validResetPieceState = island.TransformPieceState(island.lastLandEntranceState);
            }
            else if (platformBelowTarget.type == PieceType.Log && !PathFinding.PathFinding.CanReachLandFrom(island, validResetPieceState.position, PieceType.Tree))
            {
                validResetPieceState = island.TransformPieceState(island.lastLandEntranceState);
            }
        }

        if (!validResetPieceState.IsValid())
        {
            // Falls back to the spawn point when neither entrance state is valid.
            var spawnPoint = island.GetActiveOrPassiveSpawnPoint(progress.profile);
            if (spawnPoint)
            {
                validResetPieceState.position = spawnPoint.position;
                validResetPieceState.direction = Vector3i.south;
            }
        }

        if (!validResetPieceState.IsValid())
        {
            // Logs and returns without moving the player when no valid state exists.
            Debug.LogError("Could not find a valid reset state for player on " + island.name);
            return;
        }

        player.TeleportTo(validResetPieceState.position, validResetPieceState.direction);
    }

    void InvokeEnterTileTrigger()
    {
        // Only a trigger at the player's flat cell with the EnterTile condition is fired.
        var platformBelowPlayer = board.GetPieceAtFlat<Trigger>(player.position);
        if (platformBelowPlayer != null && platformBelowPlayer.condition == Trigger.Condition.EnterTile)
        {
            platformBelowPlayer.Invoke();
        }
    }

    Island GetIslandBeneathPlayer()
    {
        if (!player)
            return null;
        return GetIslandBeneathPosition(player.position);
    }

    public Island GetIslandBeneathPosition(Vector3i position)
    {
        var platformUnderPlayer = board.GetPhysicalPieceBelow(position);
        // Logs and rafts do not place the player on an island.
        if (!platformUnderPlayer || platformUnderPlayer is Log || platformUnderPlayer is Raft)
            return null;
        return platformUnderPlayer.island;
    }

    /// <summary>
    /// Counts each island once when solid non-log, non-raft ground is under the position. Stops
    /// when the buffer is full.
    /// </summary>
    public int GetIslandsBelowNonAlloc(Vector3i position, Island[] buffer)
    {
        var islands = world.GetIslands();
        var length = 0;
        for (var i = 0; i < islands.Count; i++)
        {
            var island = islands[i];
            if (!island.board.Bounds.ContainsFlat(position)) continue;
            var pieces = island.board.Pieces;
            for (var j = 0; j < pieces.Count; j++)
            {
                var piece = pieces[j];
                if (!piece.IsPhysical()) continue;
                if (piece.type == PieceType.Log || piece.type == PieceType.Raft) continue;
                if (!piece.bounds.ContainsFlat(position)) continue;
                // Example: with a buffer of 2 and three islands under the position, the first two
                // are written and 2 is returned when the third is found.
                if (buffer.Length > length)
                {
                    buffer[length] = island;
                    length++;
                    break;
                }
                else
                {
                    return length;
                }
            }
        }
        return length;
    }

    public int GetIslandsBelowCount(Vector3i position)
    {
        var islands = world.GetIslands();
        var length = 0;
        for (var i = 0; i < islands.Count; i++)
        {
            var island = islands[i];
            if (!island.board.Bounds.ContainsFlat(position)) continue;
            var pieces = island.board.Pieces;
            for (var j = 0; j < pieces.Count; j++)
            {
                var piece = pieces[j];
                if (!piece.IsPhysical())
                    continue;
                if (piece.type == PieceType.Log || piece.type == PieceType.Raft)
                    continue;
                if (!piece.bounds.ContainsFlat(position))
                    continue;
                // Each island counts at most once, because the inner loop breaks at its first
                // qualifying piece.
                length++;
                break;
            }
        }
        return length;
    }

    public List<Island> GetIslandsBelow(Vector3i position)
    {
        var islands = new List<Island>();
        foreach (var island in world.GetIslands())
        {
            if (!island.board.Bounds.ContainsFlat(position))
                continue;
            for (var i = 0; i < island.board.Count; i++)
            {
                var piece = island.board[i];
                if (!piece.IsPhysical())
                    continue;
                if (piece.type == PieceType.Log || piece.type == PieceType.Raft)
                    continue;
                if (!piece.bounds.ContainsFlat(position))
                    continue;
                islands.Add(island);
                break;
            }
        }
        return islands;
    }

    /// <summary>
    /// False for null, or when only logs, rafts or non-physical pieces are under the position.
    /// </summary>
    public bool IsIslandBelow(Island island, Vector3i position)
    {
        if (island == null)
            return false;
        if (!island.board.Bounds.ContainsFlat(position))
            return false;
        for (var j = 0; j < island.board.Count; j++)
        {
            var piece = island.board[j];
            if (!piece.IsPhysical())
                continue;
            if (piece.type == PieceType.Log || piece.type == PieceType.Raft)
                continue;
            if (!piece.bounds.ContainsFlat(position))
                continue;
            return true;
        }
        return false;
    }

    void ActivateSpawnPointsIfReachable()
    {
        // Only the island's first ActiveSpawnPoint is considered, and only until it has been
        // activated.
        var spawnPoint = island.board.GetPiece<ActiveSpawnPoint>();
        if (spawnPoint == null)
            return;
        if (progress.profile.HasActivated(spawnPoint))
            return;
        // Reachability is tested from the player's position over the platform beneath them.
        if (island.board.IsReachable(player.position, spawnPoint.position, board.GetPhysicalPieceBelow(player.position)))
        {
            progress.profile.Activate(spawnPoint);
        }
    }

    /// <summary>
    /// Raised when an island is first discovered; it activates every warp point on that island.
    /// </summary>
    void ActivateWarpPoints(Island island)
    {
        var warpPoints = island.board.GetPieces<WarpPoint>();
        foreach (var warpPoint in warpPoints)
        {
            warpPoint.Activate();
        }
    }

    void OnLoad()
    {
        // History is cleared on load, so undo cannot reach back before it.
        history.Clear();
        PlayPlayerIdleAnimation();
        ParentAllPiecesToFloatingPlatforms();
        ParentPlayerToFloatingPlatform();

        var bounds = camera.GetBounds();
        // Levels around the camera are spawned right away.
        levelLoader.SpawnLevelsIntersectingFlat(bounds.GrowBy(new Vector3i(10, 0, 10)), 0);
    }

    /// <summary>
    /// Moves to the island under the player without the foreign flag. Logs and rafts give null,
    /// which is refused.
    /// </summary>
    bool UpdateIslandFromPlayerPosition()
    {
        return UpdateIslandTo(GetIslandBeneathPlayer(), false);
    }

    /// <summary>
    /// Refused for null or the current island, and when more than one island lies under the player.
    /// Otherwise it records an undoable change and stops undo at this group.
    /// </summary>
    public bool UpdateIslandTo(Island islandToUpdateTo, bool islandToUpdateToIsForeign = false)
    {
        if (!islandToUpdateTo || islandToUpdateTo == island)
            return false;
        // Refused while the player stands over land of two or more islands.
        if (GetIslandsBelowCount(player.position) > 1)
            return false;

        history.PushStateChange(new IslandChanged(island, islandToUpdateTo, showingForeignIsland, islandToUpdateToIsForeign));
        // Undo stops at this group.
        history.StopAtCurrentStateChangeGroup();
        // Discovery and revisit events fire before the profile records the visit, so handlers can
        // tell a first visit from a later one.
        if (!progress.profile.HasVisitedIsland(islandToUpdateTo))
            Events.islandDiscovered?.Invoke(islandToUpdateTo);
        else
            Events.islandRevisited?.Invoke(islandToUpdateTo);
        Events.islandVisited?.Invoke(islandToUpdateTo);

        // The biome is set only when it differs.
        if (islandToUpdateTo.biome != island.biome)
        {
            Biomes.Current = islandToUpdateTo.biome;
        }

        // The visit is recorded before the current island changes.
        progress.profile.VisitedIsland(islandToUpdateTo);
        island = islandToUpdateTo;
        showingForeignIsland = islandToUpdateToIsForeign;
        return true;
    }

    void OnPlayerHistoryWarpedToIsland(Island updatedIsland)
    {
        // Runs when history replays an IslandChanged entry. It changes island and biome without
        // pushing any history.
        if (!updatedIsland || updatedIsland == island)
            return;
        if (updatedIsland.biome != island.biome)
        {
            Biomes.Current = updatedIsland.biome;
        }
        island = updatedIsland;
        Events.playerTravelledToIsland?.Invoke(updatedIsland);
    }

    void UpdateLastLandState()
    {
        var platformUnderPlayer = board.GetPhysicalPieceBelow(player.position);
        if (!platformUnderPlayer)
            return;
        // Only land and obstacles update the stored state; logs and rafts leave it as it was.
        if (platformUnderPlayer.type == PieceType.Land || platformUnderPlayer.type == PieceType.Obstacle)
        {
            lastLandState = player.pieceState;
        }
    }

    /// <summary>
    /// Entrance priority is sticky. A reachable active spawn point outranks a passive one, which
    /// outranks default, so a lower kind never overwrites a higher one. Stumps and empty ground are
    /// ignored.
    /// </summary>
    void UpdateLastEntranceStatesForIsland(Island island)
    {
        if (island == null) return;

        var platformBelowPlayer = board.GetPhysicalPieceBelow(player.position);

        // A stump or empty ground under the player leaves the entrance unchanged.
        if (platformBelowPlayer == null || platformBelowPlayer.type == PieceType.TreeStump)
            return;

        var activeSpawnPoints = island.board.GetPieces<ActiveSpawnPoint>();
        foreach (var activeSpawnPoint in activeSpawnPoints)
        {
            // A reachable active spawn point always sets the entrance, even over a higher earlier
            // one.
            if (island.board.IsReachable(player.position, activeSpawnPoint.position, platformBelowPlayer))
            {
                SetLastEntrance(island, platformBelowPlayer, IslandEntrancePriority.ActiveSpawnPoint);
                return;
            }
        }

        if (island.entrancePriority == IslandEntrancePriority.ActiveSpawnPoint)
            return;

        var passiveSpawnPoints = island.board.GetPieces<PassiveSpawnPoint>();
        foreach (var passiveSpawnPoint in passiveSpawnPoints)
        {
            if (island.board.IsReachable(player.position, passiveSpawnPoint.position, platformBelowPlayer))
            {
                SetLastEntrance(island, platformBelowPlayer, IslandEntrancePriority.PassiveSpawnPoint);
                return;
            }
        }

        if (island.entrancePriority == IslandEntrancePriority.PassiveSpawnPoint)
            return;

        // Example: an island whose last entrance was set by a passive point keeps it when the
        // player later arrives where neither spawn point is reachable.
        SetLastEntrance(island, platformBelowPlayer, IslandEntrancePriority.Default);
    }

    void SetLastEntrance(Island island, Piece platformBelowPlayer, IslandEntrancePriority entrancePriority)
    {
        // The island is marked changed first, so the entrance fields are saved with it.
        MarkAsChanged(island);
        island.entrancePriority = entrancePriority;
        // The entrance is stored in the island's local space, so TransformPieceState converts it
        // back when it is read.
        island.lastEntranceState = island.InverseTransformPieceState(player.pieceState);
        // Standing on land or an obstacle makes this entrance the land entrance as well.
        if (platformBelowPlayer.type == PieceType.Land || platformBelowPlayer.type == PieceType.Obstacle)
        {
            island.lastLandEntranceState = island.lastEntranceState;
        }
        else if (platformBelowPlayer.type == PieceType.Raft)
        {
            // From a raft, the land entrance is the first free land next to the player. For a
            // two-cell raft, the other half's neighbours are tried too.
            if (SetLastLandEntranceAdjacentTo(island, player.position))
                return;
            var raft = platformBelowPlayer as Raft;
            if (raft.length == 2)
            {
                // The other half lies along the raft's direction from its base cell, or against it
                // when the player is on the second cell.
                SetLastLandEntranceAdjacentTo(island, player.position.AtWater() == raft.position.AtWater() ? player.position + raft.direction : player.position - raft.direction);
            }
        }
        else if (platformBelowPlayer.type == PieceType.Log)
        {
            // From a log, an existing land entrance is kept.
            if (island.lastLandEntranceState.IsValid())
                return;
            // From a log, lastLandState from UpdateLastLandState is converted into the island's
            // space.
            island.lastLandEntranceState = island.InverseTransformPieceState(lastLandState);
        }
    }

    bool SetLastLandEntranceAdjacentTo(Island island, Vector3i position)
    {
        // Cardinals are tried in the order of Vector3i.cardinals. The first cell with land below
        // and no physical piece in it wins, and the entrance faces that way.
        foreach (var cardinal in Vector3i.cardinals)
        {
            var position1 = position + cardinal;
            if (island.board.GetPieceBelow<Land>(position1) && island.board.GetPhysicalPieceAt(position1) == null)
            {
                island.lastLandEntranceState = island.InverseTransformPieceState(new Piece.PieceState
                {
                    position = position1,
                    direction = cardinal
                });
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// On travel or teleport to an island, reachable spawn points are activated and unsaved
    /// progress is saved with its message.
    /// </summary>
    void OnIslandChange(Island updatedIsland)
    {
        ActivateSpawnPointsIfReachable();
        if (progress.HasUnsavedChanges())
        {
            progress.Save(true, false);
        }
    }

    void SetInitialWarpPointState(Island spawnedIsland)
    {
        // Warp points on visited islands are flagged as already active when the island spawns.
        if (progress.profile.HasVisitedIsland(spawnedIsland))
        {
            foreach (var warpPoint in spawnedIsland.board.GetPieces<WarpPoint>())
            {
                warpPoint.AlreadyActivated();
            }
        }
    }

    public void TeleportPlayerTo(Vector3i position)
    {
        TeleportPlayerTo(position, player.direction);
    }

    public void TeleportPlayerTo(Vector3i position, Vector3i direction)
    {
        // Teleporting to the same position and direction does nothing.
        if (player.position == position && player.direction == direction)
            return;
        player.TeleportTo(position, direction);
        // An empty group seals the teleport off from earlier pending changes.
        if (history.HasUnpushedStateChanges())
        {
            // create group with empty state change, so it's not covered by some earlier history pushes
            history.PushStateChangeGroup(Vector3i.zero);
        }
    }

    public void TeleportPlayerTo(Piece.PieceState pieceState)
    {
        TeleportPlayerTo(pieceState.position, pieceState.direction);
    }

    public Piece GetInteractableInDirection(Vector3i position, Vector3i direction)
    {
        // Searches five cells down from three above the cell ahead.
        var pieceFacing = board.GetPhysicalPieceIntersecting(position + Vector3i.up * 3 + direction, 5);
        // Null, or a piece that is not interactable, gives null.
        if (pieceFacing == null || !pieceFacing.IsInteractable())
            return null;
        if (pieceFacing.type == PieceType.Obstacle)
        {
            // Obstacles are offered only when standable, and the next check refuses them while the
            // player stands on a log.
            if (!pieceFacing.IsStandable()) return null;
        }
        if (pieceFacing.type == PieceType.Obstacle)
        {
            var platformBelow = board.GetPhysicalPieceBelow(player.position);
            if (platformBelow && platformBelow.type == PieceType.Log)
                return null;
        }
        return pieceFacing;
    }

    public Piece GetInteractableInDirection(Vector3i direction)
    {
        return GetInteractableInDirection(player.position, direction);
    }

    public Piece GetFacingInteractable()
    {
        return GetInteractableInDirection(player.direction);
    }

    public void Interact()
    {
        Interact(GetFacingInteractable());
    }

    public void Interact(Piece interactable)
    {
        // The type checks below are separate if statements, not an else chain, and each acts only
        // for its own type.
        if (interactable == null)
            return;
        if (interactable.type == PieceType.Landmark)
        {
            var landmark = interactable as Landmark;
            // A caption is shown, and the player inspects only when the game state became
            // ViewingCaption.
            if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption)
            {
                captionViewer.Show(landmark.group);
                if (GameState.Is(GameState.ViewingCaption))
                {
                    player.Inspect();
                }
            }
            else if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.TrophyCollectible)
            {
                trophyCollector.Collect(landmark.GetComponent<TrophyCollectible>());
            }
            else if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
            {
                landmark.GetComponent<Huggable>().Hugged();
                player.Hug();
                progress.Hugged(landmark);
            }
            else if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.CoffeeHut)
            {
                // Huts only respond when facing north.
                if (player.direction == Vector3i.north)
                {
                    var coffeeHut = landmark.GetComponent<CoffeeHut>();
                    coffeeHutManager.Pour(coffeeHut);
                    gameplayCamera.CoffeeTransition();
                }
            }
            else if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.FerryOutro)
            {
                var ferryOutro = landmark.GetComponent<FerryOutro>();
                // The outro starts only from the exact entry cell.
                if (player.position == landmark.position + ferryOutro.playerEntryOffset)
                {
                    ferryOutro.StartOutro();
                }
            }
            else if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.PopcornHut)
            {
                if (player.direction == Vector3i.north)
                {
                    var popcornHut = landmark.GetComponent<PopcornHut>();
                    popcornHutManager.Grab(popcornHut);
                    gameplayCamera.CoffeeTransition();
                }
            }
            else if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.Bench)
            {
                // The bench works only when the player faces the bench's own direction.
                if (player.direction == landmark.direction)
                {
                    player.SitOnBench();
                }
            }
        }
        if (interactable.type == PieceType.Villager)
        {
            var villager = interactable as Villager;
            // Conversation index 0 for the villager's place and character is shown, and the game
            // state switches to Conversing.
            conversationMode.ShowConversation(villager, conversations.GetConversation(villager.place, villager.character, 0));
            GameState.Set(GameState.Conversing);
        }
        if (interactable.type == PieceType.WarpPoint)
        {
            var warpPoint = interactable as WarpPoint;
            // Only warp points with the Entrance capability open warp mode.
            if (warpPoint.capabilities.HasFlag(WarpPoint.Capabilities.Entrance))
            {
                warpMode.Enter(warpPoint);
            }
        }
        if (interactable.type == PieceType.Obstacle)
        {
            player.Kick(interactable as Obstacle);
        }
    }

    /// <summary>
    /// Pushes the next forced save message a full 60 seconds away.
    /// </summary>
    public void ResetSyncTimer()
    {
        timeSinceLastSync = timeBetweenSyncs;
    }

    /// <summary>
    /// Falls back to the island uid, and to 0 when the piece has no island.
    /// </summary>
    int GetIslandIdToBorrow(Piece piece)
    {
        if (piece.borrowerId != 0)
            return piece.borrowerId;
        if (piece.island != null)
            return piece.island.id.uid;
        return 0;
    }

    /// <summary>
    /// Returns the first piece's borrower, else its island uid when that is non-zero, else 0. List
    /// order decides which island wins.
    /// </summary>
    int GetIslandIdToBorrow(List<Piece> pieces)
    {
        // The first piece with a borrower wins, or the first with a non-zero island uid. Example:
        // a first support with no borrower on island uid 7 returns 7, even if later pieces have
        // borrowers.
        foreach (var piece in pieces)
        {
            if (piece.borrowerId != 0)
                return piece.borrowerId;
            if (piece.island != null && piece.island.id.uid != 0)
                return piece.island.id.uid;
        }
        return 0;
    }

    /// <summary>
    /// Serializable so Unity can show and serialize the event.
    /// </summary>
    [Serializable]
    public class IslandEvent : UnityEvent<Island> {}

    /// <summary>
    /// Serializable so the event can appear in the inspector.
    /// </summary>
    [Serializable]
    public class PieceEvent : UnityEvent<Piece> {}

    #region IStateChange implementations

    /// <summary>
    /// History entry for a change of current island. Undo and redo raise
    /// playerHistoryWarpedToIsland, which OnPlayerHistoryWarpedToIsland handles without pushing new
    /// history, and they restore the foreign flag through Globals.simulator.
    /// </summary>
    public class IslandChanged : IStateChange
    {
        Simulator simulator;
        Island originalIsland;
        Island updatedIsland;
        bool originalShowingForeignIsland;
        bool updatedShowingForeignIsland;

        public IslandChanged(Island originalIsland, Island updatedIsland, bool originalShowingForeignIsland, bool updatedShowingForeignIsland)
        {
            this.originalIsland = originalIsland;
            this.updatedIsland = updatedIsland;
            this.originalShowingForeignIsland = originalShowingForeignIsland;
            this.updatedShowingForeignIsland = updatedShowingForeignIsland;
        }

        public void Redo()
        {
            // The event switches island and biome and then raises playerTravelledToIsland.
            Events.playerHistoryWarpedToIsland?.Invoke(updatedIsland);
            Globals.simulator.showingForeignIsland = updatedShowingForeignIsland;
        }

        public void Undo()
        {
            Events.playerHistoryWarpedToIsland?.Invoke(originalIsland);
            Globals.simulator.showingForeignIsland = originalShowingForeignIsland;
        }

        /// <summary>
        /// There is no piece, so DoResetStateChange would skip the stop-and-reparent step for this
        /// entry.
        /// </summary>
        public Piece GetPiece()
        {
            return null;
        }
    }
    #endregion

    /// <summary>
    /// Pending piece state for one step, stored in piecesWithNextStates.
    /// </summary>
    [Serializable]
    struct PieceAndState
    {
        public Piece piece;
        public Piece.PieceState pieceState;
    }

    /// <summary>
    /// Pending log and piece state for one step, stored in logsWithNextStates.
    /// </summary>
    [Serializable]
    struct LogAndState
    {
        public Log log;
        public Piece.PieceState pieceState;
        public Log.LogState logState;
    }
    
    /// <summary>
    /// A drifting raft group queued for the next step, with the animation that each step extends.
    /// </summary>
    [Serializable]
    struct RaftGroupsAndDirectionAndAnimation
    {
        public RaftGroup raftGroup;
        public Vector3i direction;
        public Animations.MoveRaftGroupInWater animation;
    }

    /// <summary>
    /// A rolling or falling log queued for the next step, with the animation that later steps
    /// attach to on finish.
    /// </summary>
    [Serializable]
    struct LogAndDirectionAndAnimation
    {
        public Log log;
        public Vector3i direction;
        public PieceAnimation animation;
    }
}
