/*
 * Owns an island's Board of pieces, remembers which pieces it started with, and converts between
 * the live board and a profile's saved diff. ImportOriginalPieces must run first, because it fills
 * originalPieces and originalBounds, which the reset, save and load methods depend on. GetChanges
 * writes states through InverseTransformPieceState, and ApplyChanges reads them back through
 * TransformPieceState and matches them to original pieces; a piece borrowed from another island
 * uses that island's transform instead. The class also computes camera and bridge bounds, bakes
 * the land mesh, and drives one MaterialPropertyBlock for biome colours and a radial "_Fade"
 * reveal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Board))]
public class Island : MonoBehaviour, IIsland
{
    /// <summary>
    /// Static cache from island to uid, shared by all instances. Entries are written on enable and
    /// on the first id lookup, and nothing in this class removes them.
    /// </summary>
    public static Dictionary<IIsland, int> IslandToID = new Dictionary<IIsland, int>();

    SerializedIsland IIsland.serializedIsland => serializedIsland;
    SerializedLevel IIsland.serializedLevel => level.serializedLevel;
    bool IIsland.isHiddenIsland => serializedIsland.isHiddenIsland;
    /// <summary>
    /// Reads the cache and, on a miss, stores the serialized identifier's uid so later lookups hit
    /// the cache.
    /// </summary>
    int IIsland.id
    {
        get
        {
            if (!IslandToID.TryGetValue(this, out int id))
            {
                id = this.id.uid;
                IslandToID[this] = id;
            }

            return id;
        }
    }

    public PiecePrefabs prefabs;
    public Board board;
    public ForeignPieceTracker foreignPieceTracker;
    [FormerlySerializedAs("landMeshBaker")] public MeshBaker meshBaker;

    public SerializedIsland serializedIsland;
    /// <summary>
    /// Uses Unity's object-to-bool test, so an island with no serialized data reports
    /// Identifier.none.
    /// </summary>
    public SerializedIsland.Identifier id => serializedIsland ? serializedIsland.id : SerializedIsland.Identifier.none;
    public SerializedIsland.CameraFocus cameraFocus => serializedIsland ? serializedIsland.cameraFocus : SerializedIsland.CameraFocus.Island;

    public Level level;
    public World world;
    public bool isHiddenIsland;
    public bool isIntroIsland;
    public string exhibitDescriptionId;
    
    public Biome biome => level.GetBiomeOrDefault();
    public GameplayCamera.PlayerPositionCameraZoom playerPositionCameraZoom => serializedIsland?.playerPositionCameraZoom;
    
    public TutorialPromptFailureBehaviour failureBehaviour;
    public int postboxPriority;
    public bool isVisible = false;
    public float timeInExistence = 0f;
    
    public Piece.PieceState lastEntranceState;
    public Piece.PieceState lastLandEntranceState;
    public IslandEntrancePriority entrancePriority;
    public List<Piece> originalPieces;
    public Boundsi originalBounds;

    private MaterialPropertyBlock propertyBlock;
    
    public float visitedTransitionEdgeRadius;
    public float visitedTransitionSpeed;
    /// <summary>
    /// Handle to the running reveal coroutine, kept so that a new transition or SetVisited can stop
    /// it first.
    /// </summary>
    private Coroutine visitedTransition;
    private bool visited;

    /// <summary>
    /// True only while Redraw is running.
    /// </summary>
    [System.NonSerialized] public bool baking = false;
    
    private void OnEnable()
    {
        // Pieces added later receive the current block, so they match the biome colours and fade
        // state already applied to the rest of the island.
        board.onAdded.AddListener(ApplyPropertyBlockToPiece);
        
        propertyBlock = new MaterialPropertyBlock();
        Events.biomeColorsChanged += SetBiomeSpecificColors;

        IslandToID[this] = id.uid;
    }

    private void OnDisable()
    {
        board.onAdded.RemoveListener(ApplyPropertyBlockToPiece);
        Events.biomeColorsChanged -= SetBiomeSpecificColors;
    }

    private void Update() {
        timeInExistence = timeInExistence + Time.deltaTime;
    }

    public void ImportOriginalPieces()
    {
        // The board is emptied and re-imported from this island before originals are collected.
        // The true argument makes inactive child pieces count too, and bounds are recalculated
        // last so originalBounds reflects the imported pieces.
        board.RemoveAllPieces();
        board.ImportFrom(this);

        originalPieces = new List<Piece>();
        foreach (Piece piece in GetComponentsInChildren<Piece>(true))
            if (piece.original)
                originalPieces.Add(piece);
        
        board.RecalculateBounds();
        originalBounds = board.Bounds;
    }

    /// <summary>
    /// Returns true at the first sign of change: a non-original piece on the board, an original
    /// piece with no board, or an original piece that has a reset change.
    /// </summary>
    public bool HasResetStateChanges()
    {
        for (var i = 0; i < board.Count; i++)
        {
            if (!board[i].original)
                return true;
        }
        
        foreach (Piece piece in originalPieces)
        {
            if (piece.board == null)
                return true;
            
            if (piece.GetResetStateChange() != null)
                return true;
        }
        
        return false;
    }
    
    public List<IStateChange> GetResetStateChanges()
    {
        var stateChanges = new List<IStateChange>();
        
        // To revert back to default, we must backtrack previously created pieces to be removed
        // Note: We must not delete these, as some of our stateChanges may reference these pieces
        for (var i = 0; i < board.Count; i++)
        {
            Piece piece = board[i];
            
            // Non-original rafts are left out of removal.
            if (!piece.original && piece.type != PieceType.Raft)
                stateChanges.Add(new Piece.PieceRemoved(board, piece));
        }
        
        foreach (Piece piece in originalPieces)
        {
            // An original piece with no board was removed during play, so a creation change is
            // queued to restore it.
            if (piece.board == null)
            {
                Piece.PieceCreated pieceCreated = new Piece.PieceCreated(board, piece, true);
                stateChanges.Add(pieceCreated);
            }

            // An original raft whose adoptive state already names this island is skipped
            // completely, including its own reset change, because of the continue. When this
            // island's id is none, the comparison is never made, so every original raft gets a
            // RaftAdopted change.
            if (piece.type == PieceType.Raft)
            {
                Raft raft = piece as Raft;
                if (id != SerializedIsland.Identifier.none && raft.adoptiveState.islandId == id)
                    continue;
                
                stateChanges.Add(new Raft.RaftAdopted(raft, raft.adoptiveState, default));
            }
            
            IStateChange stateChange = piece.GetResetStateChange();
            if (stateChange != null)
                stateChanges.Add(stateChange);
        }
        
        return stateChanges;
    }

    /// <summary>
    /// Level focus uses the whole level's bounds. Otherwise the island's own land bounds are used,
    /// falling back to the level's when no piece qualifies.
    /// </summary>
    public Bounds GetCameraBounds()
    {
        SerializedIsland.CameraFocus cameraFocusType = cameraFocus;
        if (cameraFocusType == SerializedIsland.CameraFocus.Level)
            return level.GetBounds();
        else
            return GetBounds() ?? level.GetBounds();
    }

    /// <summary>
    /// Merges 1×1 footprints in x and z of original Land, ShouldBeLand and Tree pieces; y adds no
    /// padding. Pieces at (0,0,0) and (2,1,3) give min (-0.5,0,-0.5) and max (2.5,1,3.5). Returns
    /// null when no piece qualifies.
    /// </summary>
    public Bounds? GetBounds()
    {
        Bounds bounds = new Bounds();
        bool isInitialized = false;

        for (int i = 0; i < board.Pieces.Length; i++)
        {
            Piece piece = board.Pieces[i];

            if (!piece.original)
                continue;
            if (piece.type != PieceType.Land && piece.type != PieceType.ShouldBeLand && piece.type != PieceType.Tree)
                continue;

            Vector3 min = piece.transform.position - new Vector3(0.5f, 0f, 0.5f);
            Vector3 max = piece.transform.position + new Vector3(0.5f, 0f, 0.5f);
            // A tree whose log prefab is longer than one cell pushes max z out by a further 0.4.
            if (piece.type == PieceType.Tree && ((TreeLog)piece).logPrefab.length > 1)
            {
                max.z += .4f;
            }

            // The first qualifying piece seeds the bounds; otherwise the default Bounds at the
            // origin would be merged in as well.
            if (!isInitialized)
            {
                isInitialized = true;
                bounds.min = min;
                bounds.max = max;
            }
            else
            {
                bounds.min = Vector3.Min(bounds.min, min);
                bounds.max = Vector3.Max(bounds.max, max);
            }
        }

        if (isInitialized)
            return bounds;
        return null;
    }

    public Bounds? GetGroupCameraBounds()
    {
        // Returns null when the level belongs to no group.
        SerializedLevelGroup serializedLevelGroup = level.serializedLevelGroup;
        if (serializedLevelGroup == null)
            return null;

        Bounds groupBounds = new Bounds();
        // Here isInitialized means no island has contributed bounds yet. It stays true, and the
        // method returns null, when every island in the group has no bounds.
        bool isInitialized = true;

        foreach (Island islandInGroup in world.GetIslandsForGroup(serializedLevelGroup))
        {
            Bounds? islandBounds = islandInGroup.GetBounds();
            if (!islandBounds.HasValue)
                continue;
            
            if (isInitialized)
            {
                groupBounds = islandBounds.Value;
                isInitialized = false;
            }
            else
            {
                groupBounds.min = Vector3.Min(groupBounds.min, islandBounds.Value.min);
                groupBounds.max = Vector3.Max(groupBounds.max, islandBounds.Value.max);
            }            
        }

        if (isInitialized)
            return null;
        return groupBounds;
    }

    public int GetSiblingIndex()
    {
        // Returns -1 when there is no level, and also, through IndexOf, when the island is missing
        // from the level's list.
        if (level == null)
            return -1;
        return level.islands.IndexOf(this);
    }

    /// <summary>
    /// Prefers an active spawn point this profile has activated; otherwise returns the passive
    /// spawn point, which may be null.
    /// </summary>
    public Piece GetActiveOrPassiveSpawnPoint(Profiles.Profile profile)
    {
        Piece activeSpawnPoint = GetActiveSpawnPoint(profile);
        if (activeSpawnPoint)
            return activeSpawnPoint;

        return GetPassiveSpawnPoint();
    }

    public Piece GetActiveSpawnPoint(Profiles.Profile profile)
    {
        ActiveSpawnPoint piece = board.GetPiece<ActiveSpawnPoint>();
        if (piece && profile.HasActivated(piece))
            return piece;
        return null;
    }

    public Piece GetPassiveSpawnPoint()
    {
        return board.GetPiece<PassiveSpawnPoint>();
    }

    /// <summary>
    /// Returns the state unchanged when there is no serialized island. InverseTransformPieceState
    /// below is its counterpart and is used when saving.
    /// </summary>
    public Piece.PieceState TransformPieceState(Piece.PieceState pieceState)
    {
        if (!serializedIsland)
            return pieceState;
        return serializedIsland.TransformPieceState(pieceState);
    }

    public Piece.PieceState InverseTransformPieceState(Piece.PieceState pieceState)
    {
        if (!serializedIsland)
            return pieceState;
        return serializedIsland.InverseTransformPieceState(pieceState);
    }

    /// <summary>
    /// Applies a saved diff in a fixed order: entrance fields, then changed pieces, logs and rafts,
    /// then created pieces, logs, rafts and stumps, then removals, then bounds. It returns false at
    /// the first change it cannot match or resolve, leaving earlier changes applied. A missing
    /// prefab for a plain created piece only logs a warning and skips that piece.
    /// </summary>
    public bool ApplyChanges(Profiles.Profile.ChangedIsland changes)
    {
        lastEntranceState = changes.lastEntranceState;
        lastLandEntranceState = changes.lastLandEntranceState;
        entrancePriority = changes.entrancePriority;

        // Apply changes to created pieces
        foreach (Profiles.Profile.ChangedPiece changedPiece in changes.piecesChanged)
        {
            // Matches against originals using the saved original state brought back into this
            // island's space, the reverse of GetChanges.
            Piece piece = originalPieces.MatchPieceFromOriginalState(TransformPieceState(changedPiece.originalPieceState));
            if (!piece)
                return false;
            piece.pieceState = TransformPieceState(changedPiece.updatedPieceState);
            piece.SetTransformFromState();
        }

        // Apply changes to copied Logs
        foreach (Profiles.Profile.ChangedLog changedLog in changes.logsChanged)
        {
            Log log = originalPieces.MatchLogFromOriginalState(TransformPieceState(changedLog.originalPieceState), changedLog.originalLogState);
            if (!log)
                return false;
            // A borrowed log is placed with the borrower island's transform.
            log.pieceState = TransformBorrowedPieceState(changedLog.updatedPieceState, changedLog.borrower);
            log.logState = changedLog.updatedLogState;
            log.borrowerId = changedLog.borrower;
            log.SetTransformFromState();
        }

        // Apply changes to copied Rafts
        foreach (Profiles.Profile.ChangedRaft changedRaft in changes.raftsChanged)
        {
            Raft raft = originalPieces.MatchPieceFromOriginalState(TransformPieceState(changedRaft.originalPieceState)) as Raft;
            if (!raft)
                return false;
            raft.pieceState = TransformBorrowedPieceState(changedRaft.updatedPieceState, changedRaft.borrower);
            raft.adoptiveState = changedRaft.adoptiveState;
            raft.borrowerId = changedRaft.borrower;
            raft.SetTransformFromState();
        }

        // Create new pieces according to changes
        foreach (Profiles.Profile.CreatedPiece createdPiece in changes.piecesCreated)
        {
            Piece piecePrefab = prefabs.GetPrefabForType(createdPiece.type);
            if (!piecePrefab)
            {
                Debug.LogWarning("Tried to create piece, but couldn't find prefab for type "+createdPiece.type);
                continue;
            }
            Piece piece = CreatePiece(piecePrefab);
            piece.pieceState = TransformPieceState(createdPiece.pieceState);
            piece.SetTransformFromState();
            board.AddPiece(piece);

            piece.Redraw();
        }

        // Create new Logs according to changes
        foreach (Profiles.Profile.CreatedLog createdLog in changes.logsCreated)
        {
            Log prefab = GetPrefabForCreatedLog(createdLog);
            if (!prefab)
                return false;

            Log log = CreatePiece(prefab);
            log.originalPieceState = TransformPieceState(createdLog.originalPieceState);
            log.pieceState = TransformBorrowedPieceState(createdLog.updatedPieceState, createdLog.borrower);
            log.originalLogState = createdLog.originalLogState;
            log.logState = createdLog.updatedLogState;
            log.borrowerId = createdLog.borrower;
            log.SetTransformFromState();
            board.AddPiece(log);

            log.Redraw();
        }

        foreach (Profiles.Profile.CreatedRaft createdRaft in changes.raftsCreated)
        {
            // Both logs may come from other islands and must resolve through serialized data;
            // otherwise the whole apply fails.
            Log firstLogPrefab = GetLogForCreatedRaft(createdRaft.raftState.firstLogIslandId, createdRaft.raftState.firstLogOriginalPieceState);
            Log secondLogPrefab = GetLogForCreatedRaft(createdRaft.raftState.secondLogIslandId, createdRaft.raftState.secondLogOriginalPieceState);
            if (firstLogPrefab == null || secondLogPrefab == null)
                return false;

            Raft raftPrefab = prefabs.raft;
            // A length of 2 selects the double-length prefab; any other length uses the single
            // one.
            if (createdRaft.length == 2)
                raftPrefab = prefabs.raftDoubleLength;

            Raft raft = CreatePiece(raftPrefab);
            raft.pieceState = TransformBorrowedPieceState(createdRaft.pieceState, createdRaft.borrower);
            raft.adoptiveState = createdRaft.adoptiveState;
            raft.raftState = createdRaft.raftState;
            raft.borrowerId = createdRaft.borrower;
            raft.SetTransformFromState();
            board.AddPiece(raft);
            raft.Redraw();
        }

        // Create new tree stumps according to changes
        foreach (Profiles.Profile.CreatedTreeStump createdTreeStump in changes.treeStumpsCreated)
        {
            // The tree is looked up with the saved, untransformed state. The stump's original
            // state is then set to its placed state.
            Piece.SerializedPiece serializedPiece = serializedIsland.serializedPieces.GetSerializedPieceWithState(createdTreeStump.pieceState);
            if (serializedPiece == null)
                return false;

            var logPrefab = serializedPiece.prefab.GetComponent<TreeLog>();

            var treeStump = CreatePiece(logPrefab.treeStumpPrefab);
            treeStump.pieceState = TransformPieceState(createdTreeStump.pieceState);
            treeStump.originalPieceState = treeStump.pieceState;
            treeStump.SetTransformFromState();
            board.AddPiece(treeStump);
            
            treeStump.Redraw();
        }

        // Delete pieces according to changes
        foreach (Profiles.Profile.RemovedPiece removedPiece in changes.piecesRemoved)
        {
            // Both logs of a one-cell raft share its cell, so a piece already removed is passed over.
            Piece piece = originalPieces.FindAll(p => p.board != null).MatchPieceFromState(TransformPieceState(removedPiece.pieceState));
            if (!piece)
                return false;
            // The piece is deactivated, not destroyed, so it stays in originalPieces.
            board.RemovePiece(piece);
            piece.gameObject.SetActive(false);
        }

        board.RecalculateBounds();
        return true;
    }

    /// <summary>
    /// For a split log, first looks for an original log with the same original state and uses its
    /// first split prefab. Otherwise it looks for an original TreeLog one cell below and uses that
    /// tree's log prefab, or the log prefab's first split prefab when split. Returns null when
    /// neither is found.
    /// </summary>
    private Log GetPrefabForCreatedLog(Profiles.Profile.CreatedLog createdLog)
    {
        // Attempt to match a regular Log's prefab first
        Piece.PieceState originalTransformedPieceState = TransformPieceState(createdLog.originalPieceState);
        
        if (createdLog.split)
        {
            Log log = originalPieces.MatchLogFromOriginalState(originalTransformedPieceState, createdLog.originalLogState);
            if (log)
                return log.splitLogPrefabs[0];
        }

        // Attempt to match a "original" TreeLog
        var originalFloatingTreeState = originalTransformedPieceState;
        originalFloatingTreeState.position += Vector3i.down;
        TreeLog treeLog = originalPieces.MatchPieceFromOriginalState<TreeLog>(originalFloatingTreeState);
        if (!treeLog)
            return null;
        
        if (!createdLog.split)
            return treeLog.logPrefab;
        
        return treeLog.logPrefab.splitLogPrefabs[0];
    }

    /// <summary>
    /// Searches the named island's serialized logs, then its serialized pieces one cell lower for a
    /// tree, and returns that tree's log prefab. States here are used without transforming.
    /// </summary>
    private Log GetLogForCreatedRaft(SerializedIsland.Identifier islandId, Piece.PieceState originalLogPieceState)
    {
        // Attempt to match it with an existing log
        SerializedIsland serializedIsland = this.serializedIsland.serializedLevel.serializedWorld.GetSerializedIsland(islandId);
        if (!serializedIsland)
            return null;

        Log.SerializedLog serializedLog = serializedIsland.serializedLogs.GetSerializedPieceWithState(originalLogPieceState);
        if (serializedLog != null)
            return serializedLog.prefab.GetComponent<Log>();

        // Attempt to match it with a tree log
        var originalPieceState = originalLogPieceState;
        originalPieceState.position += Vector3i.down;
        var serializedPiece = serializedIsland.serializedPieces.GetSerializedPieceWithState(originalPieceState);
        if (serializedPiece != null)
        {
            TreeLog treeLog = serializedPiece.prefab.GetComponent<TreeLog>();
            if (treeLog)
                return treeLog.logPrefab;
        }

        return null;
    }

    /// <summary>
    /// The inverse of ApplyChanges. Originals with no board become removals, changed originals
    /// become changed logs, rafts or pieces, and every non-original board piece becomes a created
    /// entry. The two tests on an original are independent, so a piece can appear in both the
    /// removed and changed lists.
    /// </summary>
    public Profiles.Profile.ChangedIsland GetChanges()
    {
        Profiles.Profile.ChangedIsland result = new Profiles.Profile.ChangedIsland(id);
        result.lastEntranceState = lastEntranceState;
        result.lastLandEntranceState = lastLandEntranceState;
        result.entrancePriority = entrancePriority;
        // Bounds are saved in the level's untransformed space.
        result.bounds = serializedIsland.serializedLevel.InverseTransformBounds(board.Bounds);

        foreach (Piece originalPiece in originalPieces)
        {
            if (originalPiece.board == null)
            {
                Profiles.Profile.RemovedPiece removedPiece = new Profiles.Profile.RemovedPiece(InverseTransformPieceState(originalPiece.pieceState));
                result.piecesRemoved.Add(removedPiece);
            }

            if (originalPiece.HasChanged())
            {
                // Log and Raft are tested before the generic case so their extra state and
                // borrower are saved. The moved state goes through the borrower's inverse
                // transform.
                if (originalPiece is Log)
                {
                    Log log = originalPiece as Log;
                    Profiles.Profile.ChangedLog changedLog = new Profiles.Profile.ChangedLog(
                        InverseTransformPieceState(log.originalPieceState),
                        InverseTransformBorrowedPieceState(originalPiece.pieceState, originalPiece.borrowerId),
                        log.originalLogState,
                        log.logState,
                        log.borrowerId);
                    result.logsChanged.Add(changedLog);
                }
                else if (originalPiece is Raft)
                {
                    Raft raft = originalPiece as Raft;
                    Profiles.Profile.ChangedRaft changedRaft = new Profiles.Profile.ChangedRaft(
                        InverseTransformPieceState(raft.originalPieceState),
                        InverseTransformBorrowedPieceState(originalPiece.pieceState, originalPiece.borrowerId),
                        raft.adoptiveState,
                        raft.borrowerId);
                    result.raftsChanged.Add(changedRaft);
                }
                else
                {
                    Profiles.Profile.ChangedPiece changedPiece = new Profiles.Profile.ChangedPiece(
                        InverseTransformPieceState(originalPiece.originalPieceState),
                        InverseTransformPieceState(originalPiece.pieceState));
                    result.piecesChanged.Add(changedPiece);
                }
            }
        }

        for (int i = 0; i < board.Count; i++)
        {
            Piece piece = board[i];
            if (piece.original)
                continue;

            if (piece is Log)
            {
                Log log = piece as Log;
                Profiles.Profile.CreatedLog createdLog = new Profiles.Profile.CreatedLog(
                    InverseTransformPieceState(log.originalPieceState),
                    InverseTransformBorrowedPieceState(piece.pieceState, piece.borrowerId),
                    log.originalLogState,
                    log.logState,
                    log.split,
                    log.borrowerId);
                result.logsCreated.Add(createdLog);
            }
            else if (piece is Raft)
            {
                Raft raft = piece as Raft;
                Profiles.Profile.CreatedRaft createdRaft = new Profiles.Profile.CreatedRaft(
                    InverseTransformBorrowedPieceState(piece.pieceState, piece.borrowerId),
                    raft.raftState,
                    raft.adoptiveState,
                    raft.length,
                    raft.borrowerId);
                result.raftsCreated.Add(createdRaft);
            }
            else if (piece is TreeStump)
            {
                // Sometimes we create a treeStump instead of a tree log when a log is chopped...
                result.treeStumpsCreated.Add(new Profiles.Profile.CreatedTreeStump(InverseTransformPieceState(piece.pieceState)));
            }
            else if (piece.type != PieceType.Unknown)
            {
                Profiles.Profile.CreatedPiece createdPiece = new Profiles.Profile.CreatedPiece(
                    piece.type,
                    InverseTransformPieceState(piece.pieceState));
                result.piecesCreated.Add(createdPiece);
            }
        }
        
        return result;
    }

    private Piece.PieceState TransformBorrowedPieceState(Piece.PieceState pieceState, int borrower)
    {
        // A borrower of 0 means the piece is not borrowed. An unknown borrower id logs an error
        // and falls back to this island's transform.
        if (borrower == 0)
            return TransformPieceState(pieceState);

        SerializedIsland borrowedIsland = Globals.simulator.levelLoader.serializedWorld.GetSerializedIsland(borrower);
        if (borrowedIsland == null)
        {
            Debug.LogError($"Invalid borrower id {borrower} when loading changes for piece");
            return TransformPieceState(pieceState);
        }

        return borrowedIsland.TransformPieceState(pieceState);
    }
    
    private Piece.PieceState InverseTransformBorrowedPieceState(Piece.PieceState pieceState, int borrower)
    {
        if (borrower == 0)
            return InverseTransformPieceState(pieceState);

        SerializedIsland borrowedIsland = Globals.simulator.levelLoader.serializedWorld.GetSerializedIsland(borrower);
        if (borrowedIsland == null)
        {
            Debug.LogError($"Invalid borrower id {borrower} when saving changes for piece");
            return InverseTransformPieceState(pieceState);
        }

        return borrowedIsland.InverseTransformPieceState(pieceState);
    }

    public void Redraw()
    {
        // Colours are set before the loop, so each redrawn piece gets the current block.
        // Decorations are spawned before the land mesh is baked.
        baking = true;
        
        SetBiomeSpecificColors();

        for (int i = 0; i < board.Count; i++)
        {
            Piece piece = board[i];
            piece.Redraw();
            ApplyPropertyBlockToPiece(piece);
        }
        
        Globals.decorator.SpawnAdditionalDecorationsOnIsland(this);

        meshBaker.Bake();
        meshBaker.meshRenderer.sharedMaterial = biome.landMaterial;

        baking = false;
    }

    public void AutoConfigureGradient()
    {
    }

    /// <summary>
    /// Gets the fraction of trees on the island that were cut down
    /// (i.e. stumps / (trees + stumps))
    /// </summary>
    public float GetPercentageOfTreesCut()
    {
        // Stumps count toward the total too, so the ratio is stumps / (trees + stumps). With 3
        // trees and 1 stump it gives 0.25, and it returns 0 when there are neither.
        float totalTreeCount = 0f;
        float totalStumpCount = 0f;
        
        for (int i = 0; i < board.Count; i++)
        {
            Piece piece = board[i];
            if (piece.type == PieceType.Tree)
                totalTreeCount++;
            else if (piece.type == PieceType.TreeStump)
            {
                totalTreeCount++;
                totalStumpCount++;
            }
        }

        if (totalTreeCount == 0)
            return 0;
        return totalStumpCount / totalTreeCount;
    }

    /// <summary>
    /// Gets the fraction of logs that lie at sea level
    /// (i.e. logs in water / all logs)
    /// </summary>
    public float GetPercentageOfLogsInWater()
    {
        float totalLogCount = 0f;
        float totalLogCountInWater = 0f;
        
        for (int i = 0; i < board.Count; i++)
        {
            Piece piece = board[i];
            if (piece.type == PieceType.Log)
            {
                totalLogCount++;
                // A log at y 0 counts as in water. With 4 logs and 1 of them at y 0 the result is
                // 0.25, and it returns 0 when there are no logs.
                if (piece.position.y == 0)
                    totalLogCountInWater++;
            }
        }

        if (totalLogCount == 0)
            return 0;
        return totalLogCountInWater / totalLogCount;
    }

    /// <summary>
    /// Creates a new piece
    /// </summary>
    public P CreatePiece<P>(P prefab) where P : Piece
    {
        // Unlike the positioned overload, this one does not redraw; ApplyChanges sets the state
        // and redraws afterwards.
        P piece = board.CreatePiece(prefab);
        piece.island = this;
        
        return piece;
    }

    /// <summary>
    /// Creates a new piece
    /// </summary>
    public P CreatePiece<P>(P prefab, Vector3i position, Vector3i direction) where P : Piece
    {
        P piece = board.CreatePiece(prefab, position, direction);
        piece.island = this;
        piece.Redraw();

        return piece;
    }
    
    /// <summary>
    /// Creates a new log
    /// </summary>
    public Log CreateLog(Log prefab, Vector3i position, Vector3i direction, bool standing)
    {
        Log log = board.CreateLog(prefab, position, direction, standing);
        log.island = this;
        log.Redraw();

        return log;
    }

    private void ApplyPropertyBlock()
    {
        // Sends the block to the baked land mesh and to every renderer of every piece.
        meshBaker.meshRenderer.SetPropertyBlock(propertyBlock);

        PiecesCollection pieces = board.Pieces;
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];
            int rendererCount = piece.renderers.Count;
            for (int j = 0; j < rendererCount; j++)
                piece.renderers[j].SetPropertyBlock(propertyBlock);
        }
    }

    private void ApplyPropertyBlockToPiece(Piece piece)
    {
        foreach (Renderer renderer in piece.renderers)
            renderer.SetPropertyBlock(propertyBlock);
    }

    private void SetBiomeSpecificColors()
    {
        Biomes.Properties.SyncPropertiesTo(propertyBlock);
        ApplyPropertyBlock();
    }

    private void StopVisitedTransition()
    {
        if (visitedTransition != null)
        {
            StopCoroutine(visitedTransition);
            visitedTransition = null;
        }
    }
    
    public void SetVisited(bool visited)
    {
        this.visited = visited;
        StopVisitedTransition();

        // Sets the fade radius in w to float.MaxValue when visited and 0 otherwise, with xyz at
        // zero. It also stops any reveal in progress.
        propertyBlock.SetVector("_Fade", new Vector4(0f, 0f, 0f, visited ? float.MaxValue : 0f));
        ApplyPropertyBlock();
    }
    
    public bool GetVisited()
    {
        return visited;
    }

    public void TransitionToVisited(Transform transformToFollow)
    {
        StopVisitedTransition();
        visitedTransition = StartCoroutine(VisitedTransition(transformToFollow));
    }

    private IEnumerator VisitedTransition(Transform transformToFollow)
    {
        // elapsed advances in distance units at visitedTransitionSpeed per second, so the reveal
        // lasts about maxRadius / speed seconds; with maxRadius 10 and speed 5 that is about 2
        // seconds. The radius is eased from 1 to maxRadius, and the centre follows the transform
        // each frame.
        float maxRadius = GetDistanceToFurthestCorner(transformToFollow.position) + visitedTransitionEdgeRadius;
        float minRadius = 1;
        float elapsed = 0;
        
        while (elapsed < maxRadius)
        {
            float timeProgress = Easing.Quadratic.InOut(elapsed / maxRadius);
            float radius = Mathf.LerpUnclamped(minRadius, maxRadius, timeProgress);
            Vector4 fade = transformToFollow.position;
            fade.w = radius;
            
            propertyBlock.SetVector("_Fade", fade);
            
            meshBaker.meshRenderer.SetPropertyBlock(propertyBlock);
            for (int i = 0; i < board.Count; i++)
                foreach (Renderer renderer in board[i].renderers)
                    renderer.SetPropertyBlock(propertyBlock);

            elapsed = elapsed + Time.deltaTime * visitedTransitionSpeed;

            yield return null;
        }

        // The handle is cleared first so that SetVisited does not try to stop this coroutine;
        // setting visited fixes the final radius at float.MaxValue.
        visitedTransition = null;
        SetVisited(true);
    }

    /// <summary>
    /// Largest distance from the position to the four corners offset ±0.25 around each Land piece's
    /// top. Returns 0 when there is no land.
    /// </summary>
    private float GetDistanceToFurthestCorner(Vector3 position)
    {
        float result = 0f;

        for (int i = 0; i < board.Count; i++)
        {
            Piece piece = board[i];
            if (piece.type != PieceType.Land)
                continue;

            Vector3 pieceTop = piece.top.ToVector3();
            result = Mathf.Max(result,
                Vector3.Distance(position, pieceTop + new Vector3(-0.25f, 0f, -0.25f)),
                Vector3.Distance(position, pieceTop + new Vector3(-0.25f, 0f, 0.25f)),
                Vector3.Distance(position, pieceTop + new Vector3(0.25f, 0f, -0.25f)),
                Vector3.Distance(position, pieceTop + new Vector3(0.25f, 0f, 0.25f))
            );
        }

        return result;
    }

    public bool IsMeshBaked()
    {
        return meshBaker.IsBaked();
    }

    public void BakeMesh()
    {
        meshBaker.Bake();
    }

    public void UnbakeMesh()
    {
        meshBaker.Unbake();
    }

    public bool IsReachableFrom(IIsland otherIsland)
    {
        // Reachability is directional: this island must be listed in the other island's reachable
        // set. Returns false when either island lacks serialized data.
        if (serializedIsland == null || otherIsland.serializedIsland == null)
            return false;
        return otherIsland.serializedIsland.serializedIslandsReachableFromHere.Contains(serializedIsland);
    }

    /// <summary>
    /// Per axis, uses gapMin when the bridge extends past the land's low side only, gapMax when it
    /// extends past the high side only, and otherwise 0; y is always 0. With land x 0..5 and bridge
    /// x -3..-1, gapMin is -3 and gapMax is -6, so offset.x is -3.
    /// </summary>
    public Vector3 GetBridgeOffset(Boundsi? connectedBridgeBounds)
    {
        if (!connectedBridgeBounds.HasValue)
            return Vector3.zero;

        var islandBounds = board.CalculateLandBounds();
        Vector3 offset = Vector3.zero;

        Vector3i gapMin = connectedBridgeBounds.Value.min - islandBounds.min;
        Vector3i gapMax = connectedBridgeBounds.Value.max - islandBounds.max;
        
        // On X-axis
        if (gapMax.x <= 0 && gapMin.x < 0)
            offset.x = gapMin.x;
        else if (gapMin.x >= 0 && gapMax.x > 0)
            offset.x = gapMax.x;

        // On Z-axis
        if (gapMax.z <= 0 && gapMin.z < 0)
            offset.z = gapMin.z;
        else if (gapMin.z >= 0 && gapMax.z > 0)
            offset.z = gapMax.z;


        return offset;
    }

    public bool ContainsWarpPoint()
    {
        return board.GetPiecesArray(PieceType.WarpPoint).Length > 0;
    }

    public override int GetHashCode()
    {
        // Uses the same uid that the IslandToID cache stores.
        return id.uid;
    }

    public void UpdateIsBakedToWorldmap()
    {
        ref UnsortedArray<Piece> pieces = ref board.GetPiecesArray<Piece>();
        for (int i = 0; i < pieces.Length; i++)
        {
            // Refreshes each piece's flag from the world map's baked image.
            pieces[i].isBakedToWorldmap = Worldmap.IsBakedToImage(pieces[i]);
        }
    }
}
