/*
 * Keeps an undo log for changes made to pieces and logs owned by other islands, so that one call
 * can roll them all back. Each Record method appends an entry to one of seven lists and stamps it
 * with the next value of a shared counter. ResetForeignPieces replays those stamps from newest to
 * oldest and undoes each change only while the object still holds the recorded state. Every undo
 * is pushed to the given History, and then the lists and the counter are emptied. Record calls
 * must therefore come after the change they describe, and before the reset.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records changes made to pieces owned by other islands so that one reset can undo them in reverse
/// order.
/// </summary>
public class ForeignPieceTracker : MonoBehaviour {
    /// <summary>
    /// Each list holds one kind of change in the order it was recorded. The counter only grows
    /// between resets, so the indexes in every list are ascending, and this is what lets the reset
    /// use a single backward cursor per list.
    /// </summary>
    private List < ForeignPieceCreated > foreignPiecesCreated = new List < ForeignPieceCreated >();
    private List < ForeignPieceRemoved > foreignPiecesRemoved = new List < ForeignPieceRemoved >();
    private List < ForeignLogCreated > foreignLogsCreated = new List < ForeignLogCreated >();
    private List < ForeignLogRemoved > foreignLogsRemoved = new List < ForeignLogRemoved >();
    private List < ForeignPieceMoved > foreignPiecesMoved = new List < ForeignPieceMoved >();
    private List < ForeignLogMoved > foreignLogsMoved = new List < ForeignLogMoved >();
    private List < RaftFormedFromForeignLog > raftsFormedFromForeignLogs = new List < RaftFormedFromForeignLog >();


    // Foreign Pieces --------------------------------------------------------

    private int foreignPieceChangeCount = 0;

    /// <summary>
    /// Every Record method takes the next value of foreignPieceChangeCount, so indexes are unique
    /// and increase across all seven lists.
    /// </summary>
    public void RecordCreatedForeignPiece(Piece piece) {
        // The piece's current state is copied when this is called. The reset removes the piece
        // again only if its state still equals this copy.
        foreignPiecesCreated.Add(new ForeignPieceCreated() {
            index = foreignPieceChangeCount++,
            pieceReference = new PieceReference(piece),
            pieceState = piece.pieceState
        });
    }

    /// <summary>
    /// The state is read at record time. The reset re-adds the piece to the island cached in its
    /// PieceReference, and only while the piece still has this state.
    /// </summary>
    public void RecordRemovedForeignPiece(Piece piece) {
        foreignPiecesRemoved.Add(new ForeignPieceRemoved() {
            index = foreignPieceChangeCount++,
            pieceReference = new PieceReference(piece),
            pieceState = piece.pieceState
        });
    }

    /// <summary>
    /// Logs store both a piece state and a log state. The reset undoes the creation only when both
    /// still match.
    /// </summary>
    public void RecordCreatedForeignLog(Log log) {
        foreignLogsCreated.Add(new ForeignLogCreated() {
            index = foreignPieceChangeCount++,
            logReference = new LogReference(log),
            pieceState = log.pieceState,
            logState = log.logState
        });
    }

    public void RecordRemovedForeignLog(Log log) {
        foreignLogsRemoved.Add(new ForeignLogRemoved() {
            index = foreignPieceChangeCount++,
            logReference = new LogReference(log),
            pieceState = log.pieceState,
            logState = log.logState
        });
    }

    /// <summary>
    /// The piece's own state is not read here, so the caller supplies both sides. The reset
    /// requires the piece to still be in updatedPieceState before it restores previousPieceState.
    /// </summary>
    public void RecordMovedForeignPiece(
            Piece piece,
            Piece.PieceState previousPieceState,
            Piece.PieceState updatedPieceState) {

        foreignPiecesMoved.Add(new ForeignPieceMoved() {
            index = foreignPieceChangeCount++,
            pieceReference = new PieceReference(piece),
            previousPieceState = previousPieceState,
            updatedPieceState = updatedPieceState
        });
    }

    /// <summary>
    /// This is the log form of RecordMovedForeignPiece. On reset, both the updated piece state and
    /// the updated log state must match before both previous states are written back.
    /// </summary>
    public void RecordMovedForeignLog(
            Log log,
            Piece.PieceState previousPieceState,
            Piece.PieceState updatedPieceState,
            Log.LogState previousLogState,
            Log.LogState updatedLogState) {

        foreignLogsMoved.Add(new ForeignLogMoved() {
            index = foreignPieceChangeCount++,
            logReference = new LogReference(log),
            previousPieceState = previousPieceState,
            updatedPieceState = updatedPieceState,
            previousLogState = previousLogState,
            updatedLogState = updatedLogState
        });
    }

    /// <summary>
    /// The raft and the log are each wrapped in a reference, so both must already belong to an
    /// island when this is called.
    /// </summary>
    public void RecordRaftFormedFromForeignLog(
            Raft raft,
            Piece.PieceState raftPieceState,
            Log log,
            Piece.PieceState logPieceState,
            Log.LogState logState) {

        raftsFormedFromForeignLogs.Add(new RaftFormedFromForeignLog() {
            index = foreignPieceChangeCount++,
            raftReference = new PieceReference(raft),
            logReference = new LogReference(log),
            raftPieceState = raftPieceState,
            logPieceState = logPieceState,
            logState = logState
        });
    }


    /// <summary>
    /// Walks the shared index from newest to oldest. Each list stays sorted by index, so each
    /// cursor starts at its last entry and steps back only when its entry matches i.
    /// </summary>
    public void ResetForeignPieces(History history) {
        int cvIndex = foreignPiecesCreated.Count - 1;
        int prIndex = foreignPiecesRemoved.Count - 1;
        int clIndex = foreignLogsCreated.Count - 1;
        int plIndex = foreignLogsRemoved.Count - 1;
        int pmIndex = foreignPiecesMoved.Count - 1;
        int lmIndex = foreignLogsMoved.Count - 1;
        int rcIndex = raftsFormedFromForeignLogs.Count - 1;

        // Exactly one list holds each index i, so at most one branch runs per step. Nothing is
        // skipped when the count is zero.
        for (int i = foreignPieceChangeCount - 1; i >= 0; --i) {
            // Worked example: a piece created (index 0), then moved (1), then a log removed (2)
            // gives a count of 3. At i = 2 only plIndex matches, so the log is re-added. At i = 1
            // pmIndex matches and the move is reverted. At i = 0 cvIndex matches and the piece is
            // removed.
            if (cvIndex >= 0 && i == foreignPiecesCreated[cvIndex].index) {
                ForeignPieceCreated change = foreignPiecesCreated[cvIndex];
                // A change is undone only if the piece still has the state that was recorded. If
                // something else changed it since, the undo is skipped.
                if (change.pieceReference.piece.pieceState == change.pieceState) {
                    // The piece is taken off its current board and hidden rather than destroyed,
                    // so a later PieceRemoved undo can bring back the same object.
                    change.pieceReference.piece.board.RemovePiece(change.pieceReference.piece);
                    change.pieceReference.piece.gameObject.SetActive(false);
                    // Every undo is pushed to history as a state change, so the reset can itself
                    // be undone.
                    history.PushStateChange(new Piece.PieceRemoved(
                        change.pieceReference.piece.board,
                        change.pieceReference.piece));
                }

                // The cursor moves back even when the state check fails, so a skipped undo never
                // blocks older entries.
                --cvIndex;
            } else if (prIndex >= 0 && i == foreignPiecesRemoved[prIndex].index) {
                ForeignPieceRemoved change = foreignPiecesRemoved[prIndex];
                if (change.pieceReference.piece.pieceState == change.pieceState) {
                    // This uses the island captured when the removal was recorded, because the
                    // piece itself is no longer on a board to look up.
                    change.pieceReference.island.board.AddPiece(change.pieceReference.piece);
                    change.pieceReference.piece.gameObject.SetActive(true);
                    history.PushStateChange(new Piece.PieceCreated(
                        change.pieceReference.island.board,
                        change.pieceReference.piece, false));
                }

                --prIndex;
            } else if (clIndex >= 0 && i == foreignLogsCreated[clIndex].index) {
                ForeignLogCreated change = foreignLogsCreated[clIndex];
                // Both states must match. If either was changed by something else, the log is left
                // as it is.
                if (change.logReference.log.pieceState == change.pieceState
                        && change.logReference.log.logState == change.logState) {
                    change.logReference.log.board.RemovePiece(change.logReference.log);
                    change.logReference.log.gameObject.SetActive(false);
                    history.PushStateChange(new Piece.PieceRemoved(
                        change.logReference.log.board,
                        change.logReference.log));
                }

                --clIndex;
            } else if (plIndex >= 0 && i == foreignLogsRemoved[plIndex].index) {
                ForeignLogRemoved change = foreignLogsRemoved[plIndex];
                if (change.logReference.log.pieceState == change.pieceState
                        && change.logReference.log.logState == change.logState) {
                    // This adds the log back to the island board held in the reference, not to
                    // the log's current board.
                    change.logReference.island.board.AddPiece(change.logReference.log);
                    change.logReference.log.gameObject.SetActive(true);
                    history.PushStateChange(new Piece.PieceCreated(
                        change.logReference.island.board,
                        change.logReference.log, false));
                }

                --plIndex;
            } else if (pmIndex >= 0 && i == foreignPiecesMoved[pmIndex].index) {
                ForeignPieceMoved change = foreignPiecesMoved[pmIndex];
                // A move is reverted only when the piece is still in the state the move produced.
                if (change.pieceReference.piece.pieceState == change.updatedPieceState) {
                    change.pieceReference.piece.pieceState = change.previousPieceState;
                    // The arguments are given as updated then previous, which is the direction
                    // this undo goes, so History records the reset step itself.
                    history.PushStateChange(new Piece.PieceStateChanged(
                        change.pieceReference.piece,
                        change.updatedPieceState,
                        change.previousPieceState));
                }

                --pmIndex;
            } else if (lmIndex >= 0 && i == foreignLogsMoved[lmIndex].index) {
                ForeignLogMoved change = foreignLogsMoved[lmIndex];
                // As with pieces, both halves of the log's state must equal the move's result
                // before anything is written back.
                if (change.logReference.log.pieceState == change.updatedPieceState
                        && change.logReference.log.logState == change.updatedLogState) {
                    change.logReference.log.pieceState = change.previousPieceState;
                    change.logReference.log.logState = change.previousLogState;
                    history.PushStateChange(new Log.LogStateChanged(
                        change.logReference.log,
                        change.updatedPieceState,
                        change.previousPieceState,
                        change.updatedLogState,
                        change.previousLogState));
                }

                --lmIndex;
            } else if (rcIndex >= 0 && i == raftsFormedFromForeignLogs[rcIndex].index) {
                RaftFormedFromForeignLog change = raftsFormedFromForeignLogs[rcIndex];
                // This branch checks only the raft's state against the recorded value. The log is
                // re-added to its board and the PieceCreated change uses island.board.
                if (change.raftReference.piece.pieceState == change.raftPieceState) {
                    // No SetActive call is made here, unlike the other restore branches.
                    change.logReference.log.board.AddPiece(change.logReference.log);
                    history.PushStateChange(new Piece.PieceCreated(
                        change.logReference.log.island.board,
                        change.logReference.log, false));
                }

                --rcIndex;
            }
        }

        // All lists are cleared and the counter is reset, so new numbers start again from zero.
        foreignPiecesCreated.Clear();
        // Clearing after the loop, not during it, keeps every cursor valid while the lists are
        // walked.
        foreignPiecesRemoved.Clear();
        foreignLogsCreated.Clear();
        foreignLogsRemoved.Clear();
        foreignPiecesMoved.Clear();
        foreignLogsMoved.Clear();
        raftsFormedFromForeignLogs.Clear();
        foreignPieceChangeCount = 0;
    }


    // Classes -------------------------------------------------------------

    [System.Serializable]
    public struct PieceReference {
        /// <summary>
        /// The piece is what the reset reads and changes. The cached island is used to restore
        /// removed pieces. The original states and the id are captured at record time.
        /// </summary>
        public Piece piece;
        public Piece.PieceState originalPieceState;
        public Island island;
        public SerializedIsland.Identifier id;

        /// <summary>
        /// Caches the original state, island and island id when the change is recorded. The piece
        /// must already belong to an island, or island.id throws.
        /// </summary>
        public PieceReference(Piece piece) {
            // All four fields are filled from the piece at this moment, so later changes to the
            // piece's island are not reflected here.
            this.piece = piece;
            originalPieceState = piece.originalPieceState;
            island = piece.island;
            id = island.id;
        }
    }

    /// <summary>
    /// LogReference is the log counterpart of PieceReference. It also caches the log's original log
    /// state.
    /// </summary>
    [System.Serializable]
    public struct LogReference {
        public Log log;
        public Piece.PieceState originalPieceState;
        public Log.LogState originalLogState;
        public Island island;
        public SerializedIsland.Identifier id;

        /// <summary>
        /// The log must belong to an island, because island.id is read right away.
        /// </summary>
        public LogReference(Log log) {
            this.log = log;
            originalPieceState = log.originalPieceState;
            originalLogState = log.originalLogState;
            island = log.island;
            id = island.id;
        }
    }

    [System.Serializable]
    public struct ForeignLogCreated {
        /// <summary>
        /// The recorded states describe the log just after it was created on the foreign island.
        /// </summary>
        public int index;
        public LogReference logReference;
        public Piece.PieceState pieceState;
        public Log.LogState logState;
    }

    [System.Serializable]
    public struct ForeignLogMoved {
        /// <summary>
        /// The previous pair is what the reset restores, and the updated pair is what it checks
        /// first.
        /// </summary>
        public int index;
        public LogReference logReference;
        public Piece.PieceState previousPieceState;
        public Piece.PieceState updatedPieceState;
        public Log.LogState previousLogState;
        public Log.LogState updatedLogState;
    }

    [System.Serializable]
    public struct ForeignLogRemoved {
        /// <summary>
        /// These states are the ones the log had when removal was recorded. A match is required
        /// before the log is re-added.
        /// </summary>
        public int index;
        public LogReference logReference;
        public Piece.PieceState pieceState;
        public Log.LogState logState;
    }

    [System.Serializable]
    public struct ForeignPieceCreated {
        /// <summary>
        /// The pieceState is the snapshot compared against the live piece before the reset removes
        /// it.
        /// </summary>
        public int index;
        public PieceReference pieceReference;
        public Piece.PieceState pieceState;
    }

    [System.Serializable]
    public struct ForeignPieceMoved {
        /// <summary>
        /// The updated state is the precondition for reverting, and the previous state is the value
        /// restored.
        /// </summary>
        public int index;
        public PieceReference pieceReference;
        public Piece.PieceState previousPieceState;
        public Piece.PieceState updatedPieceState;
    }

    [System.Serializable]
    public struct ForeignPieceRemoved {
        /// <summary>
        /// The snapshot taken at removal is checked against the live piece before the reset re-adds
        /// it.
        /// </summary>
        public int index;
        public PieceReference pieceReference;
        public Piece.PieceState pieceState;
    }

    [System.Serializable]
    public struct RaftFormedFromForeignLog {
        /// <summary>
        /// The raft and the log each get their own reference, so one entry can refer to two objects
        /// on possibly different boards.
        /// </summary>
        public int index;
        public PieceReference raftReference;
        public LogReference logReference;
        public Piece.PieceState logPieceState;
        public Piece.PieceState raftPieceState;
        public Log.LogState logState;
    }
}
