using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Profiles
{
    /// <summary>
    /// The player's progress in one save slot. Saved with JsonUtility, so only public fields are
    /// kept; every list exists from construction on. The undo steps are written in the compact
    /// inputHistorySmall (Minify) and expanded again into inputHistory (Maxify).
    /// </summary>
    [Serializable]
    public class Profile
    {
        public bool isDummySave;
        public uint slotUniqueID;
        /// <summary>
        /// Number of the next archive copy (save_N); 0 means the profile was never copied.
        /// </summary>
        public int saveIndex;

        // "island" is the uid of the island last travelled to, "islandId" the identifier of the
        // island last snapshot, and the player pose is local to that island.
        public int island;
        public SerializedIsland.Identifier islandId;
        public Piece.PieceState localPlayerPieceState;

        public List<Vector3i> inputHistory = new List<Vector3i>();
        public string inputHistorySmall = "";
        public float playtime;
        public string currentTime = "";

        public int treesToppled;
        public int logsPushed;
        public int raftsPushed;
        public int raftsRidden;
        public int undos;
        public int redos;
        public int resets;

        /// <summary>
        /// Every arrival in order, repeats included; islandsVisitedUnique is rebuilt from it.
        /// </summary>
        public List<int> islandsVisited = new List<int>();
        [NonSerialized]
        public HashSet<int> islandsVisitedUnique = new HashSet<int>();
        public List<int> huggedFriends = new List<int>();
        public List<int> exhibitsViewed = new List<int>();

        public bool hasSeenEnding;
        public bool hasJustSeenEnding;
        public bool hasSeenTitleCard;

        public List<FogMeshGenerator.RaftPath> raftPathList = new List<FogMeshGenerator.RaftPath>();
        /// <summary>
        /// Uids of the islands whose active spawn point the player has reached.
        /// </summary>
        public List<int> activatedSpawnPoints = new List<int>();
        public List<Sounds.Set> introThemesPlayed = new List<Sounds.Set>();
        public List<ChangedIsland> islandsChanged = new List<ChangedIsland>();

        public Profile()
        {
        }

        // Index (x+1)*9 + (y+1)*3 + (z+1) of a direction whose parts lie in -1..1.
        const string DirectionLetters = "abcdefghijklmnopqrstuvwxyzA";

        /// <summary>
        /// Writes inputHistory into inputHistorySmall and leaves an empty inputHistory, so the JSON
        /// holds only the compact form. A direction whose parts all lie in -1..1 takes one letter;
        /// any other is written as "(x,y,z)".
        /// </summary>
        public void Minify()
        {
            StringBuilder small = new StringBuilder(inputHistory.Count);
            foreach (Vector3i direction in inputHistory)
            {
                if (Math.Abs(direction.x) <= 1 && Math.Abs(direction.y) <= 1 && Math.Abs(direction.z) <= 1)
                    small.Append(DirectionLetters[(direction.x + 1) * 9 + (direction.y + 1) * 3 + direction.z + 1]);
                else
                    small.Append('(').Append(direction.x).Append(',').Append(direction.y).Append(',').Append(direction.z).Append(')');
            }
            inputHistorySmall = small.ToString();
            inputHistory = new List<Vector3i>();
        }

        /// <summary>
        /// Rebuilds inputHistory from inputHistorySmall as a new list, so it never shares the list
        /// that Progress handed over before the save.
        /// </summary>
        public void Maxify(bool afterLoad)
        {
            string small = inputHistorySmall;
            inputHistory = new List<Vector3i>(small.Length);
            for (int i = 0; i < small.Length; i++)
            {
                if (small[i] == '(')
                {
                    int end = small.IndexOf(')', i);
                    string[] parts = small.Substring(i + 1, end - i - 1).Split(',');
                    inputHistory.Add(new Vector3i(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2])));
                    i = end;
                    continue;
                }
                int index = DirectionLetters.IndexOf(small[i]);
                inputHistory.Add(new Vector3i(index / 9 - 1, index / 3 % 3 - 1, index % 3 - 1));
            }

            // The unique set is not saved, so a loaded profile fills it again from the visit list.
            if (afterLoad)
                RebuildIslandsVisitedUnique();
        }

        public void RebuildIslandsVisitedUnique()
        {
            islandsVisitedUnique = new HashSet<int>(islandsVisited);
        }

        /// <summary>
        /// The newest changes of an island replace any stored before for the same identifier.
        /// </summary>
        public void AddIslandChanges(ChangedIsland changes)
        {
            for (int i = 0; i < islandsChanged.Count; i++)
            {
                if (islandsChanged[i].id == changes.id)
                {
                    islandsChanged[i] = changes;
                    return;
                }
            }
            islandsChanged.Add(changes);
        }

        public ChangedIsland GetChangesForIsland(Island island)
        {
            return GetChanges(island.id);
        }

        public ChangedIsland GetChangesForSerializedIsland(SerializedIsland serializedIsland)
        {
            return GetChanges(serializedIsland.id);
        }

        ChangedIsland GetChanges(SerializedIsland.Identifier id)
        {
            foreach (ChangedIsland changedIsland in islandsChanged)
            {
                if (changedIsland.id == id)
                    return changedIsland;
            }
            return null;
        }

        public bool HasVisitedIsland(int uid)
        {
            return islandsVisitedUnique.Contains(uid);
        }

        public bool HasVisitedIsland(Island island)
        {
            return HasVisitedIsland(island.id.uid);
        }

        public bool HasVisitedIsland(SerializedIsland serializedIsland)
        {
            return HasVisitedIsland(serializedIsland.id.uid);
        }

        public void VisitedIsland(Island island)
        {
            islandsVisited.Add(island.id.uid);
            islandsVisitedUnique.Add(island.id.uid);
        }

        public void ExhibitViewed(int exhibitIntID)
        {
            if (!exhibitsViewed.Contains(exhibitIntID))
                exhibitsViewed.Add(exhibitIntID);
        }

        public bool HasActivated(Piece spawnPoint)
        {
            return activatedSpawnPoints.Contains(spawnPoint.island.id.uid);
        }

        public void Activate(Piece spawnPoint)
        {
            if (!HasActivated(spawnPoint))
                activatedSpawnPoints.Add(spawnPoint.island.id.uid);
        }

        /// <summary>
        /// The player reaches the starting island by ferry, never by stepping onto it, so it would
        /// have no entrance. Unless the profile already holds a valid one, the entrance is put on
        /// the island's passive spawn point, facing south, as if entered there.
        /// </summary>
        public void SetStartingSerializedIsland(SerializedIsland startingSerializedIsland)
        {
            // A new history begins on the starting island (Sounds.OnLoad counts the first island as visited).
            if (islandsVisited.Count == 0)
            {
                islandsVisited.Add(startingSerializedIsland.id.uid);
                islandsVisitedUnique.Add(startingSerializedIsland.id.uid);
            }

            ChangedIsland changes = GetChangesForSerializedIsland(startingSerializedIsland);
            if (changes != null && changes.lastEntranceState.IsValid())
                return;

            foreach (Piece.SerializedPiece serializedPiece in startingSerializedIsland.serializedPieces)
            {
                if (!serializedPiece.prefab.GetComponent<PassiveSpawnPoint>())
                    continue;

                if (changes == null)
                {
                    changes = new ChangedIsland(startingSerializedIsland.id);
                    islandsChanged.Add(changes);
                }
                changes.lastEntranceState = new Piece.PieceState
                {
                    position = serializedPiece.pieceState.position,
                    direction = Vector3i.south
                };
                changes.lastLandEntranceState = changes.lastEntranceState;
                changes.entrancePriority = IslandEntrancePriority.PassiveSpawnPoint;
                return;
            }
        }

        public bool HasPlayedIntroTheme(Sounds.Set soundSet)
        {
            return introThemesPlayed.Contains(soundSet);
        }

        public void MarkIntroThemePlayed(Sounds.Set soundSet)
        {
            if (!introThemesPlayed.Contains(soundSet))
                introThemesPlayed.Add(soundSet);
        }

        /// <summary>
        /// What an island holds beyond its original pieces, in serialized-island space. Island.GetChanges
        /// fills it and Island.ApplyChanges plays it back.
        /// </summary>
        [Serializable]
        public class ChangedIsland
        {
            public SerializedIsland.Identifier id;
            public Piece.PieceState lastEntranceState;
            public Piece.PieceState lastLandEntranceState;
            public IslandEntrancePriority entrancePriority;
            /// <summary>
            /// Board bounds, local to the level; zero size when the island never grew.
            /// </summary>
            public Boundsi bounds;

            public List<ChangedPiece> piecesChanged = new List<ChangedPiece>();
            public List<ChangedLog> logsChanged = new List<ChangedLog>();
            public List<ChangedRaft> raftsChanged = new List<ChangedRaft>();
            public List<CreatedPiece> piecesCreated = new List<CreatedPiece>();
            public List<CreatedLog> logsCreated = new List<CreatedLog>();
            public List<CreatedRaft> raftsCreated = new List<CreatedRaft>();
            public List<CreatedTreeStump> treeStumpsCreated = new List<CreatedTreeStump>();
            public List<RemovedPiece> piecesRemoved = new List<RemovedPiece>();

            public ChangedIsland()
            {
            }

            public ChangedIsland(SerializedIsland.Identifier id)
            {
                this.id = id;
            }
        }

        [Serializable]
        public class ChangedPiece
        {
            public Piece.PieceState originalPieceState;
            public Piece.PieceState updatedPieceState;

            public ChangedPiece()
            {
            }

            public ChangedPiece(Piece.PieceState originalPieceState, Piece.PieceState updatedPieceState)
            {
                this.originalPieceState = originalPieceState;
                this.updatedPieceState = updatedPieceState;
            }
        }

        /// <summary>
        /// borrower is the uid of the island whose space updatedPieceState is in, 0 when not borrowed.
        /// </summary>
        [Serializable]
        public class ChangedLog
        {
            public Piece.PieceState originalPieceState;
            public Piece.PieceState updatedPieceState;
            public Log.LogState originalLogState;
            public Log.LogState updatedLogState;
            public int borrower;

            public ChangedLog()
            {
            }

            public ChangedLog(Piece.PieceState originalPieceState, Piece.PieceState updatedPieceState, Log.LogState originalLogState, Log.LogState updatedLogState, int borrower)
            {
                this.originalPieceState = originalPieceState;
                this.updatedPieceState = updatedPieceState;
                this.originalLogState = originalLogState;
                this.updatedLogState = updatedLogState;
                this.borrower = borrower;
            }
        }

        [Serializable]
        public class ChangedRaft
        {
            public Piece.PieceState originalPieceState;
            public Piece.PieceState updatedPieceState;
            public Raft.AdoptiveState adoptiveState;
            public int borrower;

            public ChangedRaft()
            {
            }

            public ChangedRaft(Piece.PieceState originalPieceState, Piece.PieceState updatedPieceState, Raft.AdoptiveState adoptiveState, int borrower)
            {
                this.originalPieceState = originalPieceState;
                this.updatedPieceState = updatedPieceState;
                this.adoptiveState = adoptiveState;
                this.borrower = borrower;
            }
        }

        [Serializable]
        public class CreatedPiece
        {
            public PieceType type;
            public Piece.PieceState pieceState;

            public CreatedPiece()
            {
            }

            public CreatedPiece(PieceType type, Piece.PieceState pieceState)
            {
                this.type = type;
                this.pieceState = pieceState;
            }
        }

        [Serializable]
        public class CreatedLog
        {
            public Piece.PieceState originalPieceState;
            public Piece.PieceState updatedPieceState;
            public Log.LogState originalLogState;
            public Log.LogState updatedLogState;
            public bool split;
            public int borrower;

            public CreatedLog()
            {
            }

            public CreatedLog(Piece.PieceState originalPieceState, Piece.PieceState updatedPieceState, Log.LogState originalLogState, Log.LogState updatedLogState, bool split, int borrower)
            {
                this.originalPieceState = originalPieceState;
                this.updatedPieceState = updatedPieceState;
                this.originalLogState = originalLogState;
                this.updatedLogState = updatedLogState;
                this.split = split;
                this.borrower = borrower;
            }
        }

        [Serializable]
        public class CreatedRaft
        {
            public Piece.PieceState pieceState;
            public Raft.RaftState raftState;
            public Raft.AdoptiveState adoptiveState;
            public int length;
            public int borrower;

            public CreatedRaft()
            {
            }

            public CreatedRaft(Piece.PieceState pieceState, Raft.RaftState raftState, Raft.AdoptiveState adoptiveState, int length, int borrower)
            {
                this.pieceState = pieceState;
                this.raftState = raftState;
                this.adoptiveState = adoptiveState;
                this.length = length;
                this.borrower = borrower;
            }
        }

        [Serializable]
        public class CreatedTreeStump
        {
            public Piece.PieceState pieceState;

            public CreatedTreeStump()
            {
            }

            public CreatedTreeStump(Piece.PieceState pieceState)
            {
                this.pieceState = pieceState;
            }
        }

        [Serializable]
        public class RemovedPiece
        {
            public Piece.PieceState pieceState;

            public RemovedPiece()
            {
            }

            public RemovedPiece(Piece.PieceState pieceState)
            {
                this.pieceState = pieceState;
            }
        }
    }
}
