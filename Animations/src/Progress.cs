/*
 * Keeps the player's save profile in step with the running game. Start waits for the save
 * metadata, picks the slot with the newest timestamp and calls Load. Load either asks
 * PersistenceMapper for the slot, whose callback sets a flag that Update turns into LoadComplete,
 * or, for slot 0, goes straight to LoadComplete with the dummy profile. LoadComplete runs
 * LoadingCoroutine over several frames; it resets islands, applies saved changes, places the
 * player, replays saved input and restores the menu or gameplay state. Meanwhile simulator and
 * Events callbacks mark changes and visits, Save writes them back, and the loading flag blocks
 * Save until the coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Persistence;

public class Progress : MonoBehaviour
{

    /// <summary>
    /// The most recently awakened or enabled instance; Awake and OnEnable both assign it.
    /// </summary>
    public static Progress current;

    public float unvisitedSaturation = 0.5f;
    public float visitedSaturation = 1;

    public History history;
    public LoadLevels levelLoader;
    public Simulator simulator;
    public World world;
    /// <summary>
    /// Stays 0 when the metadata has no entries, and Load(0) then means "no slot, use the dummy
    /// profile".
    /// </summary>
    private uint ProfileSlotIdToLoadAtStart = 0;
    /// <summary>
    /// Slot id last passed to Load; read only to choose the log message when the profile turns out
    /// null during loading.
    /// </summary>
    private uint ProfileSlotIdLoaded = 0;


    /// <summary>
    /// False until the first LoadingCoroutine runs. It gates bounds recalculation in OnEnable, and
    /// its old value decides whether the player is put to sleep to skip the intro.
    /// </summary>
    private bool profileLoadedAtLeastOnce = false;

    /// <summary>
    /// Returned by the profile property when no slot is loaded; its isDummySave flag makes Save and
    /// TakeThumbnail return early.
    /// </summary>
    private Profiles.Profile dummyProfile;

    private ProfileSaveSlot _currentProfileSaveSlot;

    /// <summary>
    /// Ordered uids of islands stepped on. SteppedOn appends on every call, so an uid can repeat;
    /// steppedOnHashset mirrors it for fast lookups.
    /// </summary>
    public List<int> islandsSteppedOn = new List<int>();
    /// <summary>
    /// Directions entered since the last UpdateChanges snapshot; Save stores them as
    /// profile.inputHistory and LoadingCoroutine replays them on top of that snapshot.
    /// </summary>
    private List<Vector3i> inputDirectionHistory = new List<Vector3i>();
    /// <summary>
    /// Clearing the list starts replay from the island state captured at this point, so it must
    /// stay in step with the snapshot UpdateChanges takes.
    /// </summary>
    public void StartNewUndoHistoryLine()
    {
        inputDirectionHistory.Clear();
    }

    public void AddUndoStep(Vector3i direction)
    {
        inputDirectionHistory.Add(direction);
    }
    /// <summary>
    /// An undo with nothing recorded is ignored rather than indexing an empty list.
    /// </summary>
    public void RemoveUndoStep()
    {
        if(inputDirectionHistory.Count > 0)
            inputDirectionHistory.RemoveAt(inputDirectionHistory.Count - 1);
    }

    /// <summary>
    /// Set at the end of each load. The next load skips resetFog only when it comes from the dummy
    /// profile to a profile with no toppled trees.
    /// </summary>
    private bool previousProfileWasDummy;

    /// <summary>
    /// Handed to PersistenceMapper.SaveProfile as its last argument and cleared right after; set by
    /// forceCopySave or by the warp-point case in SteppedOn.
    /// </summary>
    private bool copyNextSave = false;
    private bool backupNextSave = false;
    /// <summary>
    /// Set by SteppedOn so the next Save takes a full UpdateChanges snapshot even when inputs are
    /// pending.
    /// </summary>
    public bool updateNextSave = false;

    /// <summary>
    /// Seconds of Time.time added up between saves. Example: a profile loaded with 100 at startTime
    /// 10 and saved at Time.time 130 stores 100 + 120 = 220, then startTime becomes 130.
    /// </summary>
    private float totalPlaytime;
    private float startTime;
    
    /// <summary>
    /// Falls back to dummyProfile when no slot is set, so callers get a non-null profile once Awake
    /// has run, unless the slot itself holds none.
    /// </summary>
    public Profiles.Profile profile
    {
        get
        {
            if (_currentProfileSaveSlot != null)
            {
                return _currentProfileSaveSlot.profile;
            }
            return dummyProfile;
        }
    }
    
    /// <summary>
    /// The setter rebuilds the profile's unique-visited set before storing the slot, so lookups on
    /// it match islandsVisited from the start.
    /// </summary>
    public ProfileSaveSlot profileSaveSlot
    {
        get
        {
            return _currentProfileSaveSlot;
        }
        private set
        {
            if(value != null)
            {
                value.profile.RebuildIslandsVisitedUnique();
            }
            _currentProfileSaveSlot = value;            
        }
        
    }

    /// <summary>
    /// True from Load until the last step of LoadingCoroutine; Save returns early for the whole
    /// span.
    /// </summary>
    public bool loading { get; private set; }

    /// <summary>
    /// Creates the lists and the dummy profile, then binds the save metadata; Start polls the
    /// metaLoaded flag that the MetaBound callback sets.
    /// </summary>
    void Awake ()
	{
		current = this;
        islandsSteppedOn = new List<int>();
        islandsRaftArrivedAt = new List<Island>(4);
        dummyProfile = new Profiles.Profile();
        dummyProfile.isDummySave = true;
        islandsWithUnsavedChanges = new List<Island>();

        // Start Binding the Meta Data
        Persistence.PersistenceMapper.BindMetaData(MetaBound);


    }

    public void MetaBound()
    {
       metaLoaded = true;
    }

    /// <summary>
    /// Rebuilt from islandsSteppedOn in OnEnable and LoadingCoroutine, and added to alongside the
    /// list in SteppedOn and UnlockAllWarpPoints.
    /// </summary>
    HashSet<int> steppedOnHashset;
    /// <summary>
    /// Islands a raft has reached. They are turned into SteppedOn calls only when the game state
    /// leaves RidingRaft or TitleScreen.
    /// </summary>
    List<Island> islandsRaftArrivedAt;

    /// <summary>
    /// Camera passed to SaveProfile and to Thumbnail.Capture.
    /// </summary>
    public Camera thumbCam;

    /// <summary>
    /// One-shot request: the next load of a real profile shows the menu and then closes it, and the
    /// flag is then cleared.
    /// </summary>
    [HideInInspector]
    public bool autoCloseMenuOnLoad = false;

    /// <summary>
    /// Every subscription here has a matching removal in OnDisable; add or remove them in pairs so
    /// a disabled instance gets no callbacks. The hash set is rebuilt from the list so HasSteppedOn
    /// holds after re-enabling.
    /// </summary>
    void OnEnable()
    {
        current = this;

        simulator.onIslandStateChange.AddListener(MarkIslandAsChanged);
        simulator.onStateChange.AddListener(MarkAsChanged);

        Events.playerMoved += MarkAsChanged;
        Events.islandVisited += StepOnIsland;
        Events.raftArrivedAtIsland += RaftArrivedAtIsland;
        Events.gameStateChanged += GameStateChanged;
        Events.undo += OnUndo;
        Events.redo += OnRedo;
        Events.islandReset += OnReset;
        Events.playerTravelledToIsland += TravelledToIsland;
        Events.raftJourneyStopped += RaftJourneyStopped;

        if (profileLoadedAtLeastOnce)
        {
            RecalculateSerializedLevelsBounds();
        }

        steppedOnHashset = new HashSet<int>();
        for (int i = 0; i < islandsSteppedOn.Count; i++)
        {
            steppedOnHashset.Add(islandsSteppedOn[i]);
        }
    }

    void OnDisable()
    {
        simulator.onIslandStateChange.RemoveListener(MarkIslandAsChanged);
        simulator.onStateChange.RemoveListener(MarkAsChanged);

        Events.playerMoved -= MarkAsChanged;
        Events.islandVisited -= StepOnIsland;
        Events.raftArrivedAtIsland -= RaftArrivedAtIsland;
        Events.gameStateChanged -= GameStateChanged;
        Events.undo -= OnUndo;
        Events.redo -= OnRedo;
        Events.islandReset -= OnReset;
        Events.playerTravelledToIsland -= TravelledToIsland;
        Events.raftJourneyStopped -= RaftJourneyStopped;
    }


    /// <summary>
    /// Polls every 0.01 s until MetaBound has run, then keeps the slot with the largest
    /// lastUpdatedTimestamp; ties keep the first. Example: timestamps 5, 9, 9 choose the second
    /// entry. With no entries the id stays 0 and Load(0) uses the dummy profile.
    /// </summary>
    IEnumerator Start()
    {

        while(!metaLoaded)
            yield return new WaitForSeconds(0.01f);

        // Look for most recently played profile, if there is one, try loading it
        Metadata md = Persistence.PersistenceMapper.GetMetadata();
        // Starting at the smallest long lets any real timestamp win the first comparison.
        long latestSaveTimeStamp = Int64.MinValue;
        if (md != null && md.dataList != null && md.dataList.Count > 0)
        {
            for (int i = 0; i < md.dataList.Count; i++)
            {
                if (md.dataList[i].lastUpdatedTimestamp > latestSaveTimeStamp)
                {
                    latestSaveTimeStamp = md.dataList[i].lastUpdatedTimestamp;
                    ProfileSlotIdToLoadAtStart = md.dataList[i].slotUniqueID;
                }
            }
           
        }

        Load(ProfileSlotIdToLoadAtStart);
    }

    /// <summary>
    /// Save always clears the unsaved flag but clears the unsynced flag only on a syncing save.
    /// </summary>
    void MarkAsChanged()
    {
        hasUnsavedChanges = true;
        hasUnsyncedChanges = true;
    }

    /// <summary>
    /// Queues the island so the next UpdateChanges writes its changes into the profile.
    /// </summary>
    private void MarkIslandAsChanged(Island island)
    {
        MarkAsChanged();
        islandsWithUnsavedChanges.AddOnce(island);
    }

    private bool hasUnsavedChanges;
    private bool hasUnsyncedChanges;
    private List<Island> islandsWithUnsavedChanges;

    private bool metaLoaded = false;

    public bool HasUnsavedChanges()
    {
        return hasUnsavedChanges;
    }

    public bool HasUnsyncedChanges()
    {
        return hasUnsyncedChanges;
    }
    /// <summary>
    /// Returns early while loading, with no current island, with the dummy profile or with no slot.
    /// A full snapshot is taken when updateNextSave is set or no input has been recorded since the
    /// last one. Otherwise the profile keeps its earlier snapshot and the pending inputs are saved
    /// for replay, so the two must always match.
    /// </summary>
    public void Save(bool sync, bool forceCopySave = false)
    {
        if (loading)
            return;

        if (simulator.island == null)
            return;

        if (profile.isDummySave)
            return;

        if(_currentProfileSaveSlot == null)
            return;

        if (forceCopySave)
            copyNextSave = true;

        if (updateNextSave || inputDirectionHistory.Count == 0)
        {
            UpdateChanges();
            updateNextSave = false;
        }

        // Caches this slot's archive and playtime so a later LoadComplete of the same slot can
        // reuse them.
        SetTempArchive(profileSaveSlot);

        //PLAYTIME
        profile.inputHistory = inputDirectionHistory;
        totalPlaytime += Time.time - startTime;
        profile.playtime = totalPlaytime;
        startTime = Time.time;

        // Twelve digits: two-digit year, then month, day, hour, minute and second, in UTC.
        profile.currentTime = System.DateTime.UtcNow.ToString("yyMMddHHmmss");
        PersistenceMapper.SaveProfile(_currentProfileSaveSlot.profile, _currentProfileSaveSlot.archive, sync, thumbCam, copyNextSave);
        copyNextSave = false;

        // Only mark as synched in cases it synchronis
        hasUnsavedChanges = false;
        if(sync)
        {
            hasUnsyncedChanges = false;
            simulator.ResetSyncTimer();
        }
    }

    /// <summary>
    /// Archive, slot id and playtime cached by the last Save or load; LoadComplete compares
    /// tempArchiveID with the loading slot to decide whether to reuse them.
    /// </summary>
    private float tempArchivePlaytime;
    private uint tempArchiveID;
    private Archive tempArchive;
    private void SetTempArchive(ProfileSaveSlot pss)
    {
        if(pss == null)
            return;

        tempArchiveID = pss.slotId;
        tempArchivePlaytime = pss.profile.playtime;
        tempArchive = pss.archive;
    }

    /// <summary>
    /// Records the current island uid and the player state in island-local coordinates (through
    /// InverseTransformPieceState), then starts a new undo line so later inputs replay from here.
    /// Queued islands with a null reference or the none id are skipped.
    /// </summary>
    private void UpdateChanges()
    {
        profile.island = simulator.island.id.uid;
        profile.localPlayerPieceState = simulator.island.InverseTransformPieceState(simulator.player.pieceState);

        StartNewUndoHistoryLine();

        // Stash last stepped on Id, used to check the "island" state object
        // "island" in Profile is most recently "travelled-to" "Island" (where a raft is arrive)
        // "islandId" in Profile is SerializedIsland.Idenitfier of the last teploped on Island
        profile.islandId = simulator.island.id;

        foreach (Island island in islandsWithUnsavedChanges)
        {
            if (island == null || island.id == SerializedIsland.Identifier.none)
                continue;
            profile.AddIslandChanges(island.GetChanges());
        }

        islandsWithUnsavedChanges.Clear();
        // Only the unsaved flag is cleared here; Save clears the unsynced one when it syncs.
        hasUnsavedChanges = false;
    }
    
    public void ResetCurrentSlot()
    {
        Debug.Log("TODO: ResetCurrentSlot");
    }

    /// <summary>
    /// Deleting the loaded slot goes through DeleteBySlotKey, which reloads with slot 0 and so
    /// falls back to the dummy profile.
    /// </summary>
    public void Delete()
    {
        if (_currentProfileSaveSlot != null)
            DeleteBySlotKey(_currentProfileSaveSlot.slotId);
    }

    public void DeleteBySlotKey(uint deleteProfileKey)
    {
        PersistenceMapper.DeleteProfile(deleteProfileKey);
        if (_currentProfileSaveSlot != null && deleteProfileKey == _currentProfileSaveSlot.slotId)
        {
            Load(0);
        }
    }

    /// <summary>
    /// A profile with zero toppled trees counts as a new game, whatever else it holds.
    /// </summary>
    public bool IsCurrentProfileANewGame()
    {
        if (profile == null)
            return true;

        return profile.treesToppled == 0;
    }

    public bool IsAnActiveProfileSet()
    {
        return this.profile != null && !this.profile.isDummySave;
    }

    /// <summary>
    /// True as soon as the metadata lists at least one slot.
    /// </summary>
    public bool HasProfilesAvailableForLoad()
    {
        Metadata md = Persistence.PersistenceMapper.GetMetadata();
        if (md == null || md.dataList == null || md.dataList.Count == 0)
            return false;

        return true;
    }

    /// <summary>
    /// Makes the next load skip the input replay; LoadingCoroutine clears the flag near its end.
    /// </summary>
    public void SuppressNextUndoGeneration()
    {
        suppressUndoGeneration = true;
    }

    /// <summary>
    /// Passes a finished profile load from the persistence callback to the next Update, which calls
    /// LoadComplete and resets the sync timer.
    /// </summary>
    private bool didComplete = false;

    public void LoadedProfile(ProfileSaveSlot pss)
    {
        profileSaveSlot = pss;
        didComplete = true;
    }

    // Update is called once per frame
    void Update () {

        if (didComplete)
        {
            LoadComplete();
            didComplete = false;
            simulator.ResetSyncTimer();
        }
    }
    
    private bool suppressUndoGeneration = false;


    /// <summary>
    /// Refuses while a loading coroutine is still running. When the same slot is loaded again, the
    /// cached archive is restored, saveIndex is set to the archive's profile count (for example 3
    /// saved profiles give saveIndex 3) and the cached playtime is restored; otherwise the new slot
    /// is cached.
    /// </summary>
    private void LoadComplete()
    {
        if (loader != null)
        {
            Debug.LogError("LoadComplete called while already loading");
            return;
        }

        if (profileSaveSlot != null)
        {
            if (tempArchive == null || tempArchiveID != profileSaveSlot.slotId)
            {
                SetTempArchive(profileSaveSlot);
            }
            else
            {
                profileSaveSlot.archive = tempArchive;
                profileSaveSlot.profile.saveIndex = tempArchive.profileList.Count;
                profileSaveSlot.profile.playtime = tempArchivePlaytime;
            }
        }

        // The coroutine gets about 1/30 s of work per frame.
        loader = StartCoroutine(Coroutines.RunForTimePerFrame(LoadingCoroutine(), 0.033333335f));
        // A load that fits in one frame's budget has already finished and cleared loader above.
        if (!loading) loader = null;
    }
    private Coroutine loader;
    
    /// <summary>
    /// Puts every spawned island back to its original pieces, applies the profile's saved changes,
    /// places the player and replays saved input, yielding between islands. The unsaved and
    /// unsynced flags are stored first and restored at the end, so loading does not count as a
    /// change.
    /// </summary>
    private IEnumerator LoadingCoroutine()
    {
        float startTime = Time.realtimeSinceStartup;


        // wait until the current landmarks are created in the world
        while (!levelLoader.spawnedLandmarks) yield return null;

        // The copy keeps iterating over the islands that existed before loading, even if the world
        // list changes later.
        List<Island> islands = world.GetIslands();
        // we hold onto the islands that since the list will change after we remove the duplicate pieces
        List<Island> previouslySpawnedIslands = new List<Island>(islands);

        // Pieces that are not original are removed, deactivated and destroyed; the index is
        // stepped back after each removal so the piece shifted into that slot is still checked.
        foreach (Island island in previouslySpawnedIslands)
        {
            // we need to do this because stateless pieces can be moved around from other islands
            // when the other island loads first and stomps on this one's lastTransferredToPiece value
            for (int i = 0; i < island.board.Count; i++)
            {
                Piece p = island.board[i];
                if (!p.original)
                {
                    island.board.RemovePiece(p);
                    p.gameObject.SetActive(false);
                    Destroy(p.gameObject);
                    i--;
                }
            }

            // ensures they are added to the the correct island
            foreach (Piece piece in island.originalPieces)
            {
                // Original pieces that have no board are put back on their own island, then their
                // reset state change is applied and they are redrawn if they have never been
                // drawn.
                if (piece.board == null)
                {
                    island.board.AddPiece(piece);
                    piece.gameObject.SetActive(true);
                }

                IStateChange stateChange = piece.GetResetStateChange();
                if (stateChange != null) stateChange.Redo();
                if (!piece.hasDrawn) piece.Redraw();
            }

            // Entrance states and priority are cleared so values from the previous profile do not
            // carry over.
            island.lastEntranceState = new Piece.PieceState();
            island.lastLandEntranceState = new Piece.PieceState();
            island.entrancePriority = IslandEntrancePriority.Default;

            yield return null;
        }

        bool storedHasUnSavedChanged = hasUnsavedChanges;
        bool storedHasUnsyncedChanged = hasUnsyncedChanges;

        StartNewUndoHistoryLine();
        bool firstLoad = profileLoadedAtLeastOnce == false;

        profileLoadedAtLeastOnce = true;

        this.islandsSteppedOn.Clear();
        this.islandsRaftArrivedAt.Clear();

        Globals.simulator.player.EnsureNotHidden();

        bool isNew = false;
        
        if (profile == null)
        {
            if(ProfileSlotIdLoaded == 0)
                Debug.Log("Progress LoadComplete on dummyProfile");
            else
                Debug.Log("TODO: Why is there no profile right here?");

            RecalculateSerializedLevelsBounds();
        }
        else
        {
            // After the ending, the profile is moved to the starting island with a fixed local
            // player state facing east. Its input history is emptied so nothing is replayed there.
            if(profile.hasJustSeenEnding)
            {
                profile.island = Globals.simulator.levelLoader.serializedWorld.startingSerializedIsland.id.uid;
                profile.islandId = Globals.simulator.levelLoader.serializedWorld.startingSerializedIsland.id;

                
                profile.localPlayerPieceState = new Piece.PieceState() 
                        { 
                            position = new Vector3i(5, 2, -12),
                            direction = Vector3i.east
                        };
                profile.inputHistory.Clear();
                profile.inputHistorySmall = "";
                profile.islandsVisited.Add(profile.island);
            }

            if (profile.saveIndex == 0)
                isNew = true;

            RecalculateSerializedLevelsBounds();

            // ensure the level containing the last island stepped on is spawned
            IEnumerator spawnLevelsContainingFlat = levelLoader.SpawnLevelContainingIslandCoroutine(profile.island);
            while (spawnLevelsContainingFlat != null && spawnLevelsContainingFlat.MoveNext())
            {
                yield return null;
            }

            // track the visited islands
            foreach (int uid in profile.islandsVisited)
            {
                islandsSteppedOn.Add(uid);
            }

            //the starting island will always be visited
            if (!islandsSteppedOn.Contains(levelLoader.serializedWorld.startingSerializedIsland.id.uid))
            {
                islandsSteppedOn.Insert(0, levelLoader.serializedWorld.startingSerializedIsland.id.uid);
            }
        }
        this.steppedOnHashset = new HashSet<int>();
        for (int i = 0; i < islandsSteppedOn.Count; i++)
        {
            steppedOnHashset.Add(islandsSteppedOn[i]);
        }

        // playtime
        this.totalPlaytime = profile.playtime;
        this.startTime = Time.time;

        // ensure the lastEntranceState and lastLandEntranceState values are set on the starting island ympe
        profile.SetStartingSerializedIsland(levelLoader.serializedWorld.startingSerializedIsland);

        // Saved per-island changes are applied to one island per frame.
        foreach (Island island in previouslySpawnedIslands)
        {
            LoadIntoIsland(island);
            yield return null;
        }

        // The count is read once; islands added to the list during the loop are not checked.
        var islandsCount = islands.Count;

        for (int i = 0; i < islandsCount; i++)
        {
            var island = islands[i];
            simulator.ResetIslandIfInInvalidState(island);
        }
        
        // load game state
        Island currentIsland = world.GetIsland(profile.island);
        if (currentIsland)
        {
            simulator.island = currentIsland;
            simulator.TeleportPlayerTo(currentIsland.TransformPieceState(profile.localPlayerPieceState));
            Events.playerTeleportedToIsland?.Invoke(simulator.island);

            // ensure the current level has spawned
            IEnumerator spawnLevelsContainingFlat = levelLoader.SpawnLevelsContainingFlatCoroutine(simulator.player.position);
            while (spawnLevelsContainingFlat != null && spawnLevelsContainingFlat.MoveNext())
            {
                yield return null;
            }

            if (simulator.IsPlayerInInvalidPosition())
            {
                MovePlayerToLastValidIslandVisited();
            }
        }
        else
        {
            MovePlayerToLastValidIslandVisited();
        }
        
        // For each Hug landmark, the serialized island under its bounds is looked up, and its
        // Huggable is set to hugged or unhugged from profile.huggedFriends; landmarks without
        // either are skipped.
        foreach (LandmarkGroup landmarkGroup in world.GetLandmarkGroups())
        {
            foreach (Landmark landmark in landmarkGroup.landmarks)
            {
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
                {
                    SerializedIsland serializedIsland =
                        simulator.levelLoader.serializedWorld.GetSerializedIslandIntersectingFlat(landmark.bounds);
                    if (serializedIsland == null) continue;

                    Huggable huggable = landmark.GetComponent<Huggable>();
                    if (huggable == null) continue;

                    if (profile.huggedFriends.Contains(serializedIsland.id.uid))
                    {
                        huggable.AlreadyHugged();
                    }
                    else
                    {
                        huggable.Unhugged();
                    }
                }
            }
        }

        // Sea fog is fully transparent once the ending has been seen.
        Globals.simulator.fog.seaFogOpacity = profile.hasSeenEnding ? 0 : 1;
        Globals.simulator.player.DisablePartyMode();

        Biomes.Current = simulator.island.biome;

        Events.load?.Invoke();


        // check if this is the intro
        isNew = (profile.treesToppled == 0) && (profile.inputHistory.Count == 0);

        if (profile.hasJustSeenEnding)
        {
            isNew = true;
            profile.hasJustSeenEnding = false;
        }

        if (isNew)
        {
            Events.setupForIntro?.Invoke();
        }

        if (!previousProfileWasDummy || profile.treesToppled != 0)
        {
            simulator.fog.resetFog();
        }

        // Inputs are replayed only when the island found from profile.island is the same island as
        // the snapshot identifier profile.islandId. Otherwise the saved inputs would run against
        // the wrong board.
        if (!suppressUndoGeneration && currentIsland != null && currentIsland.id != SerializedIsland.Identifier.none && profile.islandId == currentIsland.id)
        {
            GameState.Set(GameState.Loading);
            // there is a chance the save file was invalid, and went to the wrong island
            for (int i = 0; i < profile.inputHistory.Count; i++)
            {
                simulator.ImmediatelyInput(profile.inputHistory[i], false);
            }

            // instantly put the raft into position
            RaftGroup raftGroup = simulator.board.GetRaftGroupUnder(new Boundsi(simulator.player.position, simulator.player.position + Vector3i.up * (simulator.player.height - 1)));
            if (raftGroup != null)
            {
                Bounds? raftBounds = simulator.island.GetBounds();
                if (raftBounds != null)
                {
                    simulator.gameplayCamera.StartFollowingPlayer();
                    simulator.gameplayCamera.SetOriginalPlayerPosition(raftBounds.Value.center);
                    simulator.gameplayCamera.raftStopped = false;
                }
            }
        }

        // Animations are stopped and every piece is snapped to its state, so the replayed moves
        // show at once.
        simulator.pieceAnimator.StopAll();
        foreach (Piece piece in simulator.history.GetAllReferencedPieces())
            piece.SetTransformFromState();
        simulator.player.SetTransformFromState();

        // skip the intro since they loaded a game
        if (!isNew && !profile.isDummySave && firstLoad)
            simulator.player.Sleep();

        hasUnsavedChanges = storedHasUnSavedChanged;
        hasUnsyncedChanges = storedHasUnsyncedChanged;

        suppressUndoGeneration = false;

        // if the player was in the menu, but in game
        // and they clicked a save file which was empty
        // don't close the menu
        if (profile.isDummySave && GameState.Was(GameState.Menu))
        {
            GameState.Set(GameState.Menu);
        }
        else if (autoCloseMenuOnLoad && !profile.isDummySave)
        {
            // we make sure to show the menu so it can do its animations and set its GameState
            GameState.Set(GameState.Menu);
            simulator.hud.CloseMenu();
            autoCloseMenuOnLoad = false;
        }
        else if (!isNew && Application.isEditor && !GameState.Was(GameState.Menu))
        {
            GameState.Set(GameState.Gameplay);
        }
        else
        {
            simulator.hud.ShowMainMenu();
        }

        previousProfileWasDummy = profile.isDummySave;
        RemoveDuplicateHugs();

	    // One more frame passes before garbage collection frees the destroyed pieces.
	    yield return null;
        System.GC.Collect();

        Debug.Log("Loaded in " + (Time.realtimeSinceStartup - startTime) + "s");

        // Clearing both lets Save work again and lets a later LoadComplete start a new coroutine.
        loading = false;
        loader = null;
    }

    /// <summary>
    /// Puts the game into the Loading state, stops animations and detaches the player from any
    /// parent before the islands are reset. A non-zero slot loads asynchronously through
    /// LoadedProfile; slot 0 clears the slot, so the profile becomes the dummy, and goes straight
    /// to LoadComplete.
    /// </summary>
    public void Load(uint slotId)
    {
        Debug.Log("Progress.Load slotId=" + slotId);
        loading = true;
        GameState.Set(GameState.Loading);
        simulator.pieceAnimator.StopAll();
        simulator.player.transform.SetParent(null);

        this.ProfileSlotIdLoaded = slotId;

        if(slotId != 0)
        {
            PersistenceMapper.CreateOrLoadProfile(slotId, LoadedProfile);
        }
        else
        {
            _currentProfileSaveSlot = null;
            LoadComplete();
        }        
    }

    /// <summary>
    /// Returns the first FerryIntro component found on any landmark, or null.
    /// </summary>
    private FerryIntro FindFerryIntro()
    {
        foreach (LandmarkGroup landmarkGroup in world.GetLandmarkGroups())
        {
            foreach (Landmark landmark in landmarkGroup.landmarks)
            {
                FerryIntro ferryIntro = landmark.GetComponent<FerryIntro>();
                if (ferryIntro != null)
                {
                    return ferryIntro;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// An island with no saved changes only gets its visited look. If applying the saved changes
    /// fails, the island is reset instead of recalculating its board bounds.
    /// </summary>
    public void LoadIntoIsland(Island island)
    {
        if (profile == null)
        {
            Debug.LogWarning("Tried to load progress into island, but profile == null");
            return;
        }

        Profiles.Profile.ChangedIsland islandChanges = profile.GetChangesForIsland(island);
        if (islandChanges == null)
        {
            // No changes were found for this island
            AutoSetIslandVisitedState(island);
            return;
        }

        if (island.ApplyChanges(islandChanges))
        {
            island.board.RecalculateBounds();
        }
        else
        {
            simulator.ResetIsland(island);
        }
        AutoSetIslandVisitedState(island);
    }

    /// <summary>
    /// Walks the visited list from newest to oldest, spawning each level, and teleports the player
    /// facing south to the first island with a PassiveSpawnPoint. If none qualifies, the starting
    /// island is spawned and used.
    /// </summary>
    private void MovePlayerToLastValidIslandVisited()
    {
        for (int i = profile.islandsVisited.Count - 1; i >= 0; i--)
        {
            int islandUid = profile.islandsVisited[i];
            levelLoader.SpawnLevelContainingIsland(islandUid);

            Island island = world.GetIsland(islandUid);
            if (island)
            {
                PassiveSpawnPoint spawnPoint = island.board.GetPiece<PassiveSpawnPoint>();
                if (spawnPoint)
                {
                    simulator.island = island;
                    simulator.TeleportPlayerTo(spawnPoint.position, Vector3i.south);

                    Events.playerTeleportedToIsland?.Invoke(simulator.island);
                    return;
                }
            }
        }

        // no working island was in the player's history, move them to the statring island
        levelLoader.SpawnStartingIsland();
        AutoSetIslandVisitedState(world.startingIsland);
        PassiveSpawnPoint startSpawnPoint = world.startingIsland.board.GetPiece<PassiveSpawnPoint>();
        simulator.island = world.startingIsland;
        simulator.TeleportPlayerTo(startSpawnPoint.position, Vector3i.south);
        Events.playerTeleportedToIsland?.Invoke(simulator.island);
    }

    private void RecalculateSerializedLevelsBounds()
    {
        foreach (SerializedLevel serializedLevel in levelLoader.serializedWorld.serializedLevels)
        {
            serializedLevel.loadedBounds = CalculateSerializedLevelBounds(serializedLevel);
        }
    }

    /// <summary>
    /// Unions each island's serialized bounds with its saved change bounds (used only when size.x +
    /// size.y &gt; 0) and maps the result to level space. Example: islands spanning x 0..4 and 6..9
    /// give x 0..9.
    /// </summary>
    private Boundsi CalculateSerializedLevelBounds(SerializedLevel serializedLevel)
    {
        Boundsi bounds = new Boundsi();
        bool firstBounds = true;

        foreach (SerializedIsland serializedIsland in serializedLevel.serializedIslands)
        {
            Profiles.Profile.ChangedIsland islandChanges = profile.GetChangesForSerializedIsland(serializedIsland);

            Boundsi islandBounds = serializedIsland.bounds;
            if (islandChanges != null && islandChanges.bounds.size.x + islandChanges.bounds.size.y > 0)
            {
                // bounds stored in changed island are for the real world local coordinates, not the serialized island local coordinates
                islandBounds = Boundsi.Union(islandBounds, islandChanges.bounds);
            }

            if (firstBounds)
            {
                firstBounds = false;
                bounds = islandBounds;
            }
            else
            {
                bounds = Boundsi.Union(bounds, islandBounds);
            }
        }

        return serializedLevel.TransformBounds(bounds);
    }

    /// <summary>
    /// A non-zero "always_appear_visited" preference overrides everything: positive shows the
    /// island visited, negative unvisited. Otherwise the starting island is always visited and
    /// other islands follow the profile.
    /// </summary>
    private void AutoSetIslandVisitedState(Island island)
    {
        int islandsAlwaysAppearVisited = PlayerPrefs.GetInt("always_appear_visited", 0);
        if (islandsAlwaysAppearVisited != 0)
        {
            island.SetVisited(islandsAlwaysAppearVisited > 0);
            return;
        }

        if (island == world.startingIsland)
        {
            island.SetVisited(true);
            return;
        }

        island.SetVisited(profile.HasVisitedIsland(island));
    }

    /// <summary>
    /// Follows the same preference override; otherwise every island but the starting one animates
    /// to visited from the player's transform.
    /// </summary>
    private void TransitionToVisited(Island island)
    {
        int islandsAlwaysAppearVisited = PlayerPrefs.GetInt("always_appear_visited", 0);
        if (islandsAlwaysAppearVisited != 0)
        {
            island.SetVisited(islandsAlwaysAppearVisited > 0);
            return;
        }
        
        // initial island is already visited, no need to transition
        if (island == world.startingIsland)
        {
            return;
        }
        island.TransitionToVisited(simulator.player.transform);
    }

    /// <summary>
    /// Uses the profile's visited record, while IsIslandReachableFromSteppedOn uses the stepped-on
    /// set; an island without reachability data counts as unreachable.
    /// </summary>
    public bool IsIslandReachableFromVisited(Island island)
    {
        SerializedIsland serializedIsland = island.serializedIsland;
        if (serializedIsland == null || serializedIsland.serializedIslandsThisIsReachableFrom == null)
        {
            return false;
        }
        foreach (SerializedIsland previousSerializedIsland in serializedIsland.serializedIslandsThisIsReachableFrom)
        {
            if (profile.HasVisitedIsland(previousSerializedIsland))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasSteppedOn(int uid)
    {
        return steppedOnHashset.Contains(uid);
    }

    /// <summary>
    /// Set on a first visit to an island with a warp point and used up by the next SteppedOn call,
    /// which marks that save as a copy.
    /// </summary>
    private bool lastVisitWasWarpPointAndFirstVisit;

    public void SteppedOn(Island island)
    {
        // Computed before the uid is added, so a first visit is detected only once.
        bool isFirstVisit = !HasSteppedOn(island.id.uid);

        updateNextSave = true;
        islandsSteppedOn.Add(island.id.uid);
        steppedOnHashset.Add(island.id.uid);

        // There is an edge case where, if you reach a Warp Point from the raft in an island for the first time 
        // Progress:SteppedOn() can get called twice, one from the TravelLine Coroutine
        // and then again inside StepOntoTile of the warppoint, This creates a bad back up file to save at the end
        // This is a bit of a hack, but it works

        if(lastVisitWasWarpPointAndFirstVisit){
            lastVisitWasWarpPointAndFirstVisit = false;
            copyNextSave = true; 
        }
        // HACK Over

        if (isFirstVisit)
        {
            Events.islandVisuallyDiscovered?.Invoke(island);
            if (island.ContainsWarpPoint())
                lastVisitWasWarpPointAndFirstVisit = true;
        }
        else
        {
            Events.islandVisuallyRevisited?.Invoke(island);
        }
        Events.islandVisuallyVisited?.Invoke(island);
    }

    public bool IsIslandReachableFromSteppedOn(IIsland island)
    {
        if (island == null)
        {
            return false;
        }
        SerializedIsland serializedIsland = island.serializedIsland;
        if (serializedIsland == null)
        {
            return false;
        }
        if (serializedIsland.serializedIslandsThisIsReachableFrom == null)
        {
            return false;
        }
        int numIslands = serializedIsland.serializedIslandsThisIsReachableFrom.Count;
        for (int i = 0; i < numIslands; i++)
        {
            SerializedIsland previousSerializedIsland = serializedIsland.serializedIslandsThisIsReachableFrom[i];
            if (steppedOnHashset.Contains(previousSerializedIsland.id.uid))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ignored while the player rides a raft; raft arrivals are queued in islandsRaftArrivedAt
    /// instead.
    /// </summary>
    private void StepOnIsland(Island island)
    {
        if (!simulator.player.ridingRaftGroup)
        {
            SteppedOn(island);
        }
    }

    /// <summary>
    /// The profile records the visit at once, but the stepped-on bookkeeping waits until
    /// GameStateChanged.
    /// </summary>
    private void RaftArrivedAtIsland(Island island)
    {
        profile.VisitedIsland(island);
        islandsRaftArrivedAt.AddOnce(island);
    }

    public void ExhibitViewed(int exhibitIntID)
    {
        profile.ExhibitViewed(exhibitIntID);
    }

    public int CountHugged()
    {
        return profile.huggedFriends.Count;
    }

    /// <summary>
    /// Adds the island once; the friendHugged event fires only for a first hug during gameplay.
    /// </summary>
    public void Hugged(Landmark landmark)
    {
        SerializedIsland serializedIsland = simulator.levelLoader.serializedWorld.GetSerializedIslandIntersectingFlat(landmark.bounds);
        if (serializedIsland == null) return;

        bool alreadyHugged = profile.huggedFriends.Contains(serializedIsland.id.uid);
        if (!alreadyHugged)
        {
            profile.huggedFriends.Add(serializedIsland.id.uid);
        }
        if (GameState.Is(GameState.Gameplay) && !alreadyHugged)
        {
            Events.friendHugged?.Invoke();
        }
    }

    /// <summary>
    /// Keeps the first occurrence of each uid. Example: [3,5,3,3] becomes [3,5], with j stepped
    /// back and count shrunk after each removal.
    /// </summary>
    private void RemoveDuplicateHugs()
    {
        int count = profile.huggedFriends.Count;
        for (int i = 0; i < count; i++)
        {
            int uid = profile.huggedFriends[i];
            for (int j = i + 1; j < count; j++)
            {
                if (profile.huggedFriends[j] == uid)
                {
                    profile.huggedFriends.RemoveAt(j);
                    j--;
                    count--;
                }
            }
        }
    }

    /// <summary>
    /// Fires SteppedOn for queued raft arrivals when GameState.Was reports RidingRaft or
    /// TitleScreen, then empties the queue.
    /// </summary>
    private void GameStateChanged()
    {
        if (GameState.Was(GameState.RidingRaft) || GameState.Was(GameState.TitleScreen))
        {
            foreach (Island island in this.islandsRaftArrivedAt)
            {
                SteppedOn(island);
            }
            this.islandsRaftArrivedAt.Clear();
        }
    }

    private void OnUndo()
    {
        profile.undos++;
    }
    private void OnRedo()
    {
        profile.redos++;
    }
    private void OnReset(Island island)
    {
        profile.resets++;
    }

    /// <summary>
    /// For each unvisited serialized island with a WarpPoint prefab, inserts the uid at index 1 of
    /// both the profile's visited list and islandsSteppedOn, leaving the first entry in place; the
    /// break adds each island once.
    /// </summary>
    public void UnlockAllWarpPoints()
    {
        foreach (SerializedIsland serializedIsland in simulator.levelLoader.serializedWorld.serializedIslands)
        {
            if (!profile.HasVisitedIsland(serializedIsland))
            {
                foreach (Piece.SerializedPiece serializedPiece in serializedIsland.serializedPieces)
                {
                    if (serializedPiece.prefab.GetComponent<Piece>().type == PieceType.WarpPoint)
                    {
                        profile.islandsVisited.Insert(1, serializedIsland.id.uid);
                        profile.islandsVisitedUnique.Add(serializedIsland.id.uid);
                        islandsSteppedOn.Insert(1, serializedIsland.id.uid);
                        steppedOnHashset.Add(serializedIsland.id.uid);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both raft and travel events capture a thumbnail after 0.5 s of real time.
    /// </summary>
    private void TravelledToIsland(Island island)
    {
        StartCoroutine(DelayThumbnail(0.5f));
    }

    private void RaftJourneyStopped()
    {
        StartCoroutine(DelayThumbnail(0.5f));
    }

    private void OnApplicationQuit()
    {
        // We should probably also do a save, here, but sometimes the save
        // data gets all wiped out if we do. Perhaps we should do a save
        // in OnPause but not in OnQuit? I don't know.
        TakeThumbnail();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // On Mac, we don't get either of the desired events when force
        // quitting the application. We can recover from this in most cases,
        // except for the thumbnail not being updated. It's not a huge deal.
        // For matching the behaviour of iOS and Android, only react on the
        // next-to-last event which Unity gives us. Possibly in the future,
        // OnPause events are more reliable in general, but it seems to differ
        // per platform. On Android, OnPause is called before OnStop. On iOS,
        // it's exactly the other way around.
        // on mac hasFocus when initially opened
        // then goes not have focus until you click on the window
        // which sometimes makes it take the phone then snap thumbnail
        if (!hasFocus)
        {
            // This Save still returns early while loading or with the dummy profile.
            Save(true);
            TakeThumbnail();
        }
    }

    private IEnumerator DelayThumbnail(float delay)
    {
        float startTime = Time.realtimeSinceStartup;
        // Real time is used so the delay ignores Time.timeScale.
        while (Time.realtimeSinceStartup - startTime < delay)
        {
            yield return null;
        }
        TakeThumbnail();
        yield break;
    }

    /// <summary>
    /// Writes save.jpg in the slot's folder under the save directory; the dummy profile and slot id
    /// 0 are skipped.
    /// </summary>
    public void TakeThumbnail()
    {
        if (profile == null)
            return;

        if (profile.isDummySave || profile.slotUniqueID == 0)
            return;
           
        Thumbnail.Capture(thumbCam, PersistenceMapper.SaveDirectory() + profile.slotUniqueID + "/save.jpg");
    }

    public void LoadProfile(uint slotId)
    {
        this.Load(slotId);
    }
    
    /// <summary>
    /// Asks for a new unique slot id; Load then creates the profile through CreateOrLoadProfile.
    /// </summary>
    public void FindOrCreateProfileForNewGame()
    {
        uint slotId = Persistence.PersistenceMapper.GetNewUniqueIDForSlot();
        this.Load(slotId);
    }
    
    public List<string> GetFallbackProfileList()
    {
        List<string> ret = new List<string>();
        Debug.Log("TODO: Get Fallback  Profile List MEHAE");
        return ret;
    }

    public void LoadFallbackProfile(uint slotId, int archiveIndex, System.Action<bool> loadedCallback)
    {
        Persistence.PersistenceMapper.LoadFallbackProfile(slotId, archiveIndex, loadedCallback);
    }
    
}
