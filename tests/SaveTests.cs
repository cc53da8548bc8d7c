/*
 * Round-trips player progress through the persistence layer. Each saving test points
 * Application.persistentDataPath at a fresh temporary folder and creates a slot there. It then
 * fills the slot's profile, saves it, and reads the files back through PersistenceManager to
 * compare. MakeChangedIsland builds the same island record on every call, so AssertSameIsland can
 * check a loaded record against a newly built one. Dispose deletes the folder NewSaveFolder last
 * recorded, and AddIslandChanges is checked in memory only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Persistence;
using Profiles;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SaveTests : IDisposable
{
    /// <summary>
    /// Set by NewSaveFolder. It stays null in tests that make no folder, and Dispose then does
    /// nothing.
    /// </summary>
    string folder;

    public void Dispose()
    {
        // The recursive delete also removes the slot subfolders and the archived save files.
        if (folder != null && Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    static Piece.PieceState State(int x, int y, int z, Vector3i direction)
    {
        return new Piece.PieceState { position = new Vector3i(x, y, z), direction = direction };
    }

    static SerializedIsland.Identifier Id(int uid)
    {
        return new SerializedIsland.Identifier { uid = uid };
    }

    string NewSaveFolder()
    {
        // The "N" format gives the GUID as 32 hex digits without dashes, so each test object gets
        // its own folder.
        folder = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = folder;
        bool bound = false;
        // The test requires the callback to have run by the time BindMetaData returns; otherwise
        // the assert fails here, before any slot is made.
        PersistenceMapper.BindMetaData(() => bound = true);
        Assert.True(bound);
        return folder;
    }

    static ProfileSaveSlot CreateSlot(uint slotId)
    {
        ProfileSaveSlot slot = null;
        // The slot arrives through the callback, which must have run before the call returns. The
        // second test shows the call also writes the "save" file under folder/slotId.
        PersistenceMapper.CreateOrLoadProfile(slotId, s => slot = s);
        Assert.NotNull(slot);
        return slot;
    }

    static ProfileSaveSlot ReadSlotFromDisk(string folder, uint slotId)
    {
        ProfileSaveSlot loaded = null;
        // Reads folder/slotId/save again into a new object. Load passes a cloud and a local copy,
        // and only the local one is kept.
        PersistenceManager.CreateData<ProfileSaveSlot>(Path.Combine(folder, slotId.ToString()), "save").Load((cloud, local) => loaded = local);
        Assert.NotNull(loaded);
        return loaded;
    }

    static Profile.ChangedIsland MakeChangedIsland(int uid)
    {
        // Every list gets one entry, and the entries use different positions and directions, so a
        // field swapped on save or load shows up as a mismatch.
        var changes = new Profile.ChangedIsland(Id(uid));
        changes.lastEntranceState = State(1, 1, 2, Vector3i.north);
        changes.lastLandEntranceState = State(1, 1, 1, Vector3i.east);
        changes.entrancePriority = IslandEntrancePriority.ActiveSpawnPoint;
        changes.bounds = new Boundsi(new Vector3i(-2, 0, -3), new Vector3i(7, 3, 8));
        changes.piecesChanged.Add(new Profile.ChangedPiece(State(2, 1, 2, Vector3i.south), State(3, 1, 2, Vector3i.west)));
        // The trailing 77 is the log's borrower, which AssertSameIsland checks as a literal.
        changes.logsChanged.Add(new Profile.ChangedLog(State(4, 1, 4, Vector3i.east), State(4, 1, 6, Vector3i.north), Log.LogState.Lying, Log.LogState.Standing, 77));
        changes.raftsChanged.Add(new Profile.ChangedRaft(State(0, 0, 5, Vector3i.east), State(0, 0, 9, Vector3i.east),
            new Raft.AdoptiveState { islandId = Id(78), resetPieceState = State(0, 0, 4, Vector3i.east) }, 78));
        changes.piecesCreated.Add(new Profile.CreatedPiece(PieceType.TreeStump, State(5, 1, 5, Vector3i.south)));
        // The true is read back as the created log's split flag.
        changes.logsCreated.Add(new Profile.CreatedLog(State(6, 2, 6, Vector3i.north), State(6, 1, 3, Vector3i.east), Log.LogState.Standing, Log.LogState.Lying, true, 0));
        changes.raftsCreated.Add(new Profile.CreatedRaft(State(7, 0, 1, Vector3i.north),
            new Raft.RaftState { firstLogIslandId = Id(uid), secondLogIslandId = Id(79), firstLogOriginalPieceState = State(1, 2, 1, Vector3i.east), hasLastPieceStates = true },
            new Raft.AdoptiveState { islandId = Id(uid), resetPieceState = State(7, 0, 1, Vector3i.north) }, 2, 0));
        changes.treeStumpsCreated.Add(new Profile.CreatedTreeStump(State(3, 1, 5, Vector3i.south)));
        changes.piecesRemoved.Add(new Profile.RemovedPiece(State(2, 1, 7, Vector3i.west)));
        return changes;
    }

    static void AssertSameIsland(Profile.ChangedIsland expected, Profile.ChangedIsland actual)
    {
        Assert.NotNull(actual);
        Assert.Equal(expected.id, actual.id);
        Assert.Equal(expected.lastEntranceState, actual.lastEntranceState);
        Assert.Equal(expected.lastLandEntranceState, actual.lastLandEntranceState);
        Assert.Equal(expected.entrancePriority, actual.entrancePriority);
        Assert.Equal(expected.bounds.min, actual.bounds.min);
        Assert.Equal(expected.bounds.max, actual.bounds.max);

        // Only the first entry of each list is compared, because MakeChangedIsland puts exactly
        // one in each.
        Assert.Equal(expected.piecesChanged[0].originalPieceState, actual.piecesChanged[0].originalPieceState);
        Assert.Equal(expected.piecesChanged[0].updatedPieceState, actual.piecesChanged[0].updatedPieceState);

        Profile.ChangedLog log = actual.logsChanged[0];
        Assert.Equal(expected.logsChanged[0].updatedPieceState, log.updatedPieceState);
        Assert.Equal(expected.logsChanged[0].originalLogState, log.originalLogState);
        Assert.Equal(expected.logsChanged[0].updatedLogState, log.updatedLogState);
        Assert.Equal(77, log.borrower);

        Profile.ChangedRaft raft = actual.raftsChanged[0];
        Assert.Equal(expected.raftsChanged[0].updatedPieceState, raft.updatedPieceState);
        Assert.Equal(expected.raftsChanged[0].adoptiveState.islandId, raft.adoptiveState.islandId);
        Assert.Equal(expected.raftsChanged[0].adoptiveState.resetPieceState, raft.adoptiveState.resetPieceState);
        Assert.Equal(78, raft.borrower);

        Assert.Equal(PieceType.TreeStump, actual.piecesCreated[0].type);
        Assert.Equal(expected.piecesCreated[0].pieceState, actual.piecesCreated[0].pieceState);

        Profile.CreatedLog createdLog = actual.logsCreated[0];
        Assert.Equal(expected.logsCreated[0].originalPieceState, createdLog.originalPieceState);
        Assert.Equal(expected.logsCreated[0].updatedPieceState, createdLog.updatedPieceState);
        Assert.Equal(Log.LogState.Standing, createdLog.originalLogState);
        Assert.True(createdLog.split);

        Profile.CreatedRaft createdRaft = actual.raftsCreated[0];
        Assert.Equal(expected.raftsCreated[0].pieceState, createdRaft.pieceState);
        Assert.Equal(expected.raftsCreated[0].raftState.firstLogIslandId, createdRaft.raftState.firstLogIslandId);
        Assert.Equal(Id(79), createdRaft.raftState.secondLogIslandId);
        Assert.Equal(expected.raftsCreated[0].raftState.firstLogOriginalPieceState, createdRaft.raftState.firstLogOriginalPieceState);
        Assert.True(createdRaft.raftState.hasLastPieceStates);
        Assert.Equal(2, createdRaft.length);

        Assert.Equal(expected.treeStumpsCreated[0].pieceState, actual.treeStumpsCreated[0].pieceState);
        Assert.Equal(expected.piecesRemoved[0].pieceState, actual.piecesRemoved[0].pieceState);
    }

    [Fact]
    public void AddIslandChangesReplacesTheEntryOfTheSameIsland()
    {
        var profile = new Profile();
        // Adding a record with an id already present replaces that entry in place. So newer sits
        // at index 0, and after island 11 the count is 2, not 3.
        profile.AddIslandChanges(new Profile.ChangedIsland(Id(10)));
        var newer = MakeChangedIsland(10);
        profile.AddIslandChanges(newer);
        profile.AddIslandChanges(new Profile.ChangedIsland(Id(11)));
        Assert.Equal(2, profile.islandsChanged.Count);
        Assert.Same(newer, profile.islandsChanged[0]);
    }

    [Fact]
    public void SavedProfileWithChangedIslandsLoadsBackIntoANewSlot()
    {
        string folder = NewSaveFolder();
        const uint slotId = 90210;
        ProfileSaveSlot slot = CreateSlot(slotId);
        Assert.Equal(slotId, slot.profile.slotUniqueID);
        Assert.True(File.Exists(Path.Combine(folder, slotId.ToString(), "save")));

        Profile profile = slot.profile;
        profile.island = 1436;
        profile.islandId = Id(1436);
        profile.localPlayerPieceState = State(3, 1, 4, Vector3i.east);
        profile.treesToppled = 5;
        profile.logsPushed = 7;
        profile.raftsPushed = 2;
        profile.raftsRidden = 1;
        profile.undos = 11;
        profile.redos = 3;
        profile.resets = 4;
        profile.playtime = 123.5f;
        profile.currentTime = "240302140509";
        profile.hasSeenTitleCard = true;
        // The list keeps the duplicate 1436 (four entries after loading), while
        // RebuildIslandsVisitedUnique derives a set of three islands: 1, 1436 and 1931.
        profile.islandsVisited.AddRange(new[] { 1, 1436, 1931, 1436 });
        profile.RebuildIslandsVisitedUnique();
        profile.huggedFriends.Add(1984);
        profile.ExhibitViewed(12);
        profile.MarkIntroThemePlayed(Sounds.Set.Set03);
        profile.activatedSpawnPoints.Add(1931);
        profile.raftPathList.Add(new FogMeshGenerator.RaftPath { islandID = 1931, start = new Vector3i(1, 0, 2), end = new Vector3i(1, 0, 9), setState = 2 });
        profile.AddIslandChanges(MakeChangedIsland(1436));
        profile.AddIslandChanges(MakeChangedIsland(1931));

        // Progress hands its own undo list to the profile before each save.
        var progressHistory = new List<Vector3i> { Vector3i.east, Vector3i.north, Vector3i.west, Vector3i.south, new Vector3i(0, 0, 3) };
        profile.inputHistory = progressHistory;

        PersistenceMapper.SaveProfile(profile, slot.archive, true, null, false);
        // The two calls differ only in the last argument. After the second call, saveIndex is 1,
        // the earlier file is archived as save_0, and the archive lists one entry.
        PersistenceMapper.SaveProfile(profile, slot.archive, true, null, true);

        // After the save the profile keeps its own copy of the steps.
        Assert.NotSame(progressHistory, profile.inputHistory);
        // Clearing the caller's list leaves the profile's five steps in place, which shows the
        // save swapped in a copy.
        progressHistory.Clear();
        Assert.Equal(5, profile.inputHistory.Count);

        // The forced copy archives the earlier save as save_0.
        Assert.Equal(1, profile.saveIndex);
        Assert.True(File.Exists(Path.Combine(folder, slotId.ToString(), "save_0")));
        Assert.Single(slot.archive.profileList);

        // Loading into a new slot object shows the values come from the file and not from the
        // profile still in memory.
        ProfileSaveSlot loaded = ReadSlotFromDisk(folder, slotId);
        Assert.NotSame(slot, loaded);
        Profile p = loaded.profile;
        Assert.Equal(slotId, loaded.slotId);
        Assert.Equal(slotId, p.slotUniqueID);
        Assert.Equal(1, p.saveIndex);
        Assert.Equal(1436, p.island);
        Assert.Equal(Id(1436), p.islandId);
        Assert.Equal(State(3, 1, 4, Vector3i.east), p.localPlayerPieceState);
        // The seven counters are compared as one array, in the order they were set.
        Assert.Equal(new[] { 5, 7, 2, 1, 11, 3, 4 }, new[] { p.treesToppled, p.logsPushed, p.raftsPushed, p.raftsRidden, p.undos, p.redos, p.resets });
        Assert.Equal(123.5f, p.playtime);
        Assert.Equal("240302140509", p.currentTime);
        Assert.True(p.hasSeenTitleCard);
        Assert.False(p.hasSeenEnding);
        Assert.Equal(new List<int> { 1, 1436, 1931, 1436 }, p.islandsVisited);
        Assert.Equal(3, p.islandsVisitedUnique.Count);
        Assert.True(p.HasVisitedIsland(1931));
        Assert.False(p.HasVisitedIsland(1984));
        Assert.Equal(new List<int> { 1984 }, p.huggedFriends);
        Assert.Equal(new List<int> { 12 }, p.exhibitsViewed);
        Assert.True(p.HasPlayedIntroTheme(Sounds.Set.Set03));
        Assert.Equal(new List<int> { 1931 }, p.activatedSpawnPoints);
        Assert.Equal(1931, p.raftPathList[0].islandID);
        Assert.Equal(new Vector3i(1, 0, 9), p.raftPathList[0].end);
        Assert.Equal(new List<Vector3i> { Vector3i.east, Vector3i.north, Vector3i.west, Vector3i.south, new Vector3i(0, 0, 3) }, p.inputHistory);

        Assert.Equal(2, p.islandsChanged.Count);
        AssertSameIsland(MakeChangedIsland(1436), p.islandsChanged[0]);
        AssertSameIsland(MakeChangedIsland(1931), p.islandsChanged[1]);

        Assert.Single(loaded.archive.profileList);
        Assert.Equal(0, loaded.archive.profileList[0].index);
        // friendsMade reads 1, matching the one entry in huggedFriends.
        Assert.Equal(1, loaded.archive.profileList[0].friendsMade);
    }

    [Fact]
    public void MetadataListsTheSavedSlotWithItsSummary()
    {
        string folder = NewSaveFolder();
        const uint slotId = 31337;
        // Taken before the slot is created, so the summary's lastUpdatedTimestamp, compared in
        // UtcNow ticks, must be at or after it.
        long before = DateTime.UtcNow.Ticks;
        ProfileSaveSlot slot = CreateSlot(slotId);
        slot.profile.islandsVisited.AddRange(new[] { 4, 5, 4 });
        slot.profile.RebuildIslandsVisitedUnique();
        slot.profile.ExhibitViewed(9);
        slot.profile.currentTime = "240101000000";
        slot.profile.playtime = 60;
        PersistenceMapper.SaveProfile(slot.profile, slot.archive, true, null, false);

        Metadata metadata = null;
        PersistenceManager.CreateData<Metadata>(folder, "metadata").Load((cloud, local) => metadata = local);
        Assert.NotNull(metadata);
        ProfileData entry = metadata.dataList.Find(d => d.slotUniqueID == slotId);
        Assert.NotNull(entry);
        Assert.True(entry.lastUpdatedTimestamp >= before);
        // Visits to 4, 5 and 4 count as two islands, so the summary holds the unique count.
        Assert.Equal(2, entry.islandsVisited);
        Assert.Equal(1, entry.exhibitsSeen);
        Assert.Equal("240101000000", entry.date);
        Assert.Equal(60f, entry.playtime);

        // Deleting removes the slot's folder and its metadata entry; the metadata is read again
        // from disk to check the entry is gone.
        PersistenceMapper.DeleteProfile(slotId);
        Assert.False(Directory.Exists(Path.Combine(folder, slotId.ToString())));
        PersistenceManager.CreateData<Metadata>(folder, "metadata").Load((cloud, local) => metadata = local);
        Assert.DoesNotContain(metadata.dataList, d => d.slotUniqueID == slotId);
    }
}
