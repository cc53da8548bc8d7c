/*
 * Records reversible state changes in groups and plays them backward or forward. Callers add
 * IStateChange objects to an open group with PushStateChange and close it with
 * PushStateChangeGroup. stateChanges is one flat list, and each group's count says how many
 * consecutive entries belong to it, so a group starts at the sum of the counts before it.
 * currentStateChangeGroupIndex splits the groups that can be undone (below it) from those that can
 * be redone (at or above it), and any new push trims the redo side first. StartUndoing and
 * StartRedoing run a coroutine that repeats Undo or Redo at intervals taken from
 * repeatTimeStepCurve until StopUndoingOrRedoing is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class History: MonoBehaviour
{
    [Serializable]
    public enum UndoRedoState : byte
    {
        Neither,
        Undoing,
        Redoing
    }
    
    [Serializable]
    public class ListPieceEvent : UnityEvent<List<Piece>> { }
    
    /// <summary>
    /// A group holds no references to its changes, only how many consecutive entries of
    /// stateChanges it covers.
    /// </summary>
    [Serializable]
    public struct StateChangeGroup
    {
        public int count;//number of state IStateChanges in the group.
        public bool stop;//if set to true, the group will stop repeated undo/redoing
        public Vector3i inputDirection;
        public int id;//So two groups (move and split) happening at the "same" time can be identified, so they can be undone/redone together. Ew.
    }
    
    /// <summary>
    /// Every recorded change in push order, with the open group's changes at the end.
    /// </summary>
    private List<IStateChange> stateChanges;
    private List<StateChangeGroup> stateChangeGroups;
    private StateChangeGroup currentStateChangeGroup;
    private int currentStateChangeGroupIndex; // should always be equal to the *next* index to be undone/redone
    
    private int stateChangeGroupID;//So two groups (move and split) happening at the "same" time can be identified, so they can be undone/redone together. Ew.

    /// <summary>
    /// Maps seconds since repeating began to the seconds between two repeated undo or redo steps.
    /// </summary>
    public AnimationCurve repeatTimeStepCurve;
    
    [HideInInspector]
    public UnityEvent onGroupPushed;
    
    [HideInInspector]
    public UnityEvent onUndoRedoStop;
    
    [HideInInspector]
    public ListPieceEvent onUndo;
    
    [HideInInspector]
    public ListPieceEvent onRedo;

    /// <summary>
    /// Written by StartUndoing, StartRedoing and StopUndoingOrRedoing, and read each frame by
    /// RepeatUndoOrRedo.
    /// </summary>
    private UndoRedoState undoRedoState;
    
    /// <summary>
    /// Non-null while RepeatUndoOrRedo runs, and used as the guard against starting a second run.
    /// </summary>
    private Coroutine undoRedoCoroutine;

    /// <summary>
    /// All history is rebuilt empty on every enable, so disabling and re-enabling the component
    /// discards recorded changes.
    /// </summary>
    private void OnEnable()
    {
        stateChanges = new List<IStateChange>();
        stateChangeGroups = new List<StateChangeGroup>();
        currentStateChangeGroup = new StateChangeGroup();
        currentStateChangeGroupIndex = 0;
        undoRedoState = UndoRedoState.Neither;
    }

    private void OnDisable()
    {
        if (undoRedoCoroutine != null)
        {
            // Stopping the coroutine here skips its ending, so neither the stopped events nor
            // onUndoRedoStop are raised. Nulling the handle lets a later StartUndoing begin a new
            // run.
            StopCoroutine(undoRedoCoroutine);
            undoRedoCoroutine = null;
        }
    }

    /// <summary>
    /// Groups closed between two calls share an ID, and Undo chains through consecutive groups with
    /// equal IDs.
    /// </summary>
    public void IncrementStateChangeGroupID()
    {
        stateChangeGroupID++;
    }
    
    public void PushStateChange(IStateChange stateChange)
    {
        // Trimming runs before the null check, so even a null change discards the redo branch.
        TrimStateChangesAfterHead();

        // Null check to enable easier integration with DestroyPiece(), OccupySnappable(), etc. which don't work
        // exclusively with state changes
        if (stateChange == null)
        {
            return;
        }
        
        stateChanges.Add(stateChange);
        currentStateChangeGroup.count++;
    }
    
    /// <summary>
    /// Creates a new branch of state changes.
    /// </summary>
    public void TrimStateChangesAfterHead()
    {
        // For example, with 5 groups and the index at 3, the last 2 groups are dropped and their
        // counts summed to find how many trailing changes to remove.
        int trimCount = stateChangeGroups.Count - currentStateChangeGroupIndex;
        if (trimCount > 0)
        {
            int stateChangesToTrimCount = 0;
            for (int j = 0; j < trimCount; j++)
            {
                StateChangeGroup stateChangeGroup = stateChangeGroups[stateChangeGroups.Count - j - 1];
                stateChangesToTrimCount += stateChangeGroup.count;
            }

            stateChangeGroups.RemoveRange(stateChangeGroups.Count - trimCount, trimCount);
            
            if (stateChangesToTrimCount > 0)
            {
                // Non-original pieces whose GameObject is inactive and that were referenced by
                // discarded changes are collected once each for CullPiecesIfOrphaned.
                var candidates = new List<Piece>(stateChangesToTrimCount);
                
                var start = stateChanges.Count - stateChangesToTrimCount;
                var count = stateChanges.Count;
                for (int i = start; i < count; i++)
                {
                    var sc = stateChanges[i];
                    var piece = sc.GetPiece();
                    if (piece && !piece.original && !piece.gameObject.activeSelf && !candidates.Contains(piece))
                    {
                        candidates.Add(piece);
                    }
                }
                stateChanges.RemoveRange(stateChanges.Count - stateChangesToTrimCount, stateChangesToTrimCount);

                CullPiecesIfOrphaned(candidates);
            }
        }
    }

    private void CullPiecesIfOrphaned(List<Piece> potentiallyOrphanedPieces)
    {
    }

    // ReSharper disable once UnusedMethodReturnValue.Local
    private bool IsPieceReferencedByStateChanges(Piece piece)
    {
        // A linear scan that returns on the first change whose piece matches.
        foreach (var sc in stateChanges)
        {
            if (sc.GetPiece() == piece)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary> Checks whether a state change has been pushed to the current group since it was last closed. </summary>
    public bool HasUnpushedStateChanges()
    {
        return currentStateChangeGroup.count > 0;
    }
    
    /// <summary>Closes the current group of state changes, so the next undo will undo a different group.</summary>
    public void PushStateChangeGroup(Vector3i inputDirection)
    {
        //Make this a bit more robust, albeit still not perfect.
        if (currentStateChangeGroup.count == 0)
        {
            return;
        }
        // Direction and ID are stamped only when the group is closed, so an
        // IncrementStateChangeGroupID call made while changes are being pushed affects this group.
        currentStateChangeGroup.inputDirection = inputDirection;
        currentStateChangeGroup.id = stateChangeGroupID;
        stateChangeGroups.Add(currentStateChangeGroup);
        currentStateChangeGroup = new StateChangeGroup();
        // The trim done on each push leaves the group count equal to the index, so after this the
        // index again equals the count and the new group is next to undo.
        currentStateChangeGroupIndex++;
        onGroupPushed.Invoke();
    }

    public void Clear()
    {
        List<Piece> candidates = new List<Piece>();
            
        foreach (var sc in stateChanges)
        {
            Piece piece = sc.GetPiece();
            // Only non-original pieces that are on no board are handed to CullPiecesIfOrphaned.
            if (piece != null && !piece.original && piece.board == null && !candidates.Contains(piece))
            {
                candidates.Add(piece);
            }
        }

        stateChanges.Clear();
        stateChangeGroups.Clear();
        currentStateChangeGroup = new StateChangeGroup();
        currentStateChangeGroupIndex = 0;
        
        CullPiecesIfOrphaned(candidates);
    }
    
    public bool CanUndo()
    {
        // The index counts closed groups only, so an open group cannot be undone while no closed
        // group precedes it.
        return stateChanges.Count > 0 && currentStateChangeGroupIndex > 0;
    }
    
    public void Undo(bool suppressRecursiveUndo = false)
    {
        if (!(CanUndo()))
        {
            return;
        }

        Events.preUndo?.Invoke();

        // An open group with changes is undone first. It is appended as a closed group without
        // moving the index, which leaves it at the index as the next redo.
        var stateChangeGroup = currentStateChangeGroup;

        currentStateChangeGroup = new StateChangeGroup();

        int stateChangeGroupIDBefore = -1;
        if (stateChangeGroup.count == 0)
        {
            // Otherwise the index moves down onto the last closed group, and the ID of the group
            // beneath it is kept for chaining.
            stateChangeGroup = stateChangeGroups[currentStateChangeGroupIndex - 1];
            currentStateChangeGroupIndex--;
            if (currentStateChangeGroupIndex >= 1)
            {
                StateChangeGroup stateChangeGroupBefore = stateChangeGroups[currentStateChangeGroupIndex - 1];
                stateChangeGroupIDBefore = stateChangeGroupBefore.id;
            }
        }
        else
        {
            stateChangeGroups.Add(stateChangeGroup);
        }

        // For example, with counts 2, 3, 4 and the index at 2, start is 5 and end is 9.
        int start = 0;
        for (int i = 0; i < currentStateChangeGroupIndex; i++)
        {
            start += stateChangeGroups[i].count;
        }

        int end = start + stateChangeGroup.count;

        var pieces = new List<Piece>();
        for (int i = 0; i < stateChangeGroup.count; i++)
        {
            // Changes are undone from the group's last entry back to its first.
            var sc = stateChanges[end - i - 1];
            sc.Undo();
            var piece = sc.GetPiece();
            // Null or destroyed pieces are skipped, and each piece is reported once, in the order
            // it is first met.
            if (piece && !pieces.Contains(piece))
            {
                pieces.Add(piece);
            }
        }

        onUndo.Invoke(pieces);
        
        Events.undo?.Invoke();
        
        if (GameState.Is(GameState.RidingRaft))
            GameState.Set(GameState.Gameplay);
        
        // A repeat run raises onUndoRedoStop itself when it ends, so a single undo raises it here
        // only when no repeat is active.
        if (undoRedoState == UndoRedoState.Neither)
        {
            onUndoRedoStop.Invoke();
        }
        
        // Also undo the group before if it shares this group's ID
        if (!suppressRecursiveUndo && stateChangeGroup.id == stateChangeGroupIDBefore)
        {
            // The open-group path keeps -1 as the previous ID while its own ID is the default 0,
            // so it never chains. Closed groups keep chaining downward while IDs match.
            Undo();
        }
    }

    public bool CanRedo()
    {
        return currentStateChangeGroupIndex < stateChangeGroups.Count;
    }

    public void Redo()
    {
        if (!(CanRedo()))
        {
            return;
        }

        Events.preRedo?.Invoke();

        // Uses the same prefix sum as Undo, but the changes are replayed forward in push order.
        int start = 0;
        for (int i = 0; i < currentStateChangeGroupIndex; i++)
        {
            start += stateChangeGroups[i].count;
        }

        int count = stateChangeGroups[currentStateChangeGroupIndex].count;

        var pieces = new List<Piece>();
        for (int i = 0; i < count; i++)
        {
            var sc = stateChanges[start + i];
            sc.Redo();
            var piece = sc.GetPiece();
            if (piece && !pieces.Contains(piece))
            {
                pieces.Add(piece);
            }
        }

        // The index advances only after every change in the group has been replayed.
        currentStateChangeGroupIndex += 1;
        
        onRedo.Invoke(pieces);
        
        Events.redo?.Invoke();
        
        if (undoRedoState == UndoRedoState.Neither)
        {
            onUndoRedoStop.Invoke();
        }
    }

    /// <summary>Checks if the last group being undone or redone implied an important event, such as an "undo barrier" and should be thus stoped.</summary>
    private bool ShouldStopUndoRedo()
    {
        // After an Undo this reads the group beneath the one just undone. After a Redo it reads
        // the one just redone.
        if (currentStateChangeGroupIndex == 0)
        {
            return false;
        }
        var lastStateChangeGroupBeingUsed = stateChangeGroups[currentStateChangeGroupIndex - 1];
        return lastStateChangeGroupBeingUsed.stop;
    }

    public void StopAtCurrentStateChangeGroup()
    {
        // Marks the open group. The flag is stored only when PushStateChangeGroup closes it.
        currentStateChangeGroup.stop = true;
    }
    
    public List<Piece> GetAllReferencedPieces()
    {
        // Distinct pieces from every change in push order, including those of the open group.
        var candidates = new List<Piece>();
            
        foreach (var sc in stateChanges)
        {
            var piece = sc.GetPiece();
            if (piece != null && !candidates.Contains(piece))
            {
                candidates.Add(piece);
            }
        }

        return candidates;
    }

    public int GetCurrentStateChangeGroupIndex()
    {
        return currentStateChangeGroupIndex;
    }

    // ReSharper disable once InconsistentNaming
    public int GetCurrentStateChangeGroupCount()
    {
        return currentStateChangeGroup.count;
    }

    public StateChangeGroup GetStateChangeGroupAtIndex(int stateChangeGroupIndex)
    {
        return stateChangeGroups[stateChangeGroupIndex];
    }

    public List<IStateChange> GetStateChangesForGroupIndex(int forStateChangeGroupIndex)
    {
        var start = 0;
        for (int i = 0; i < forStateChangeGroupIndex; i++)
        {
            // Sums earlier counts to find the group's first entry. An out-of-range index throws
            // from the list indexer.
            start += stateChangeGroups[i].count;
        }

        var stateChangeGroup = stateChangeGroups[forStateChangeGroupIndex];
        return stateChanges.GetRange(start, stateChangeGroup.count);
    }
    
    public void StartUndoing()
    {
        // When the game state does not allow undo, the direction is left unchanged and no
        // coroutine starts.
        if (!GameState.Has(GameState.Capabilities.AllowsUndoReset))
        {
            return;
        }

        undoRedoState = UndoRedoState.Undoing;
        // If a run is already going, only the direction changes, and the loop picks it up on its
        // next step.
        StartUndoRedoCoroutineIfNotRunning();
    }
    
    public void StartRedoing()
    {
        if (!GameState.Has(GameState.Capabilities.AllowsUndoReset))
        {
            return;
        }

        undoRedoState = UndoRedoState.Redoing;
        StartUndoRedoCoroutineIfNotRunning();
    }

    private void StartUndoRedoCoroutineIfNotRunning()
    {
        if (undoRedoCoroutine != null)
        {
            return;
        }

        undoRedoCoroutine = StartCoroutine(RepeatUndoOrRedo());
    }
    
    public void StopUndoingOrRedoing()
    {
        undoRedoState = UndoRedoState.Neither;
    }
    
    /// <summary>The coroutine modifying the history and repeating undos and redos for a period of time depending on the repeat time step curve.</summary>
    private IEnumerator RepeatUndoOrRedo()
    {
        float startTime = Time.time;
        float lastRepeatTime = Time.time;//start the first repeat after RepeatTimeStepCurve.Evaluate(0)
        var previousUndoRedoState = undoRedoState;

        // The first step runs at once, before any waiting.
        switch (undoRedoState)
        {
            case UndoRedoState.Undoing:
                Events.startedUndoing?.Invoke();
                Undo();
                break;
            case UndoRedoState.Redoing:
                Events.startedRedoing?.Invoke();
                Redo();
                break;
        }

        while (undoRedoState != UndoRedoState.Neither)
        {
            float t = Time.time - startTime;

            // Consider the time between undo/redo calls, starting with time of 0.
            float repeatTimeStep = repeatTimeStepCurve.Evaluate(t);

            // Loop to repeat undos or redos as necessary if the fps is very low.
            while (Time.time - lastRepeatTime > repeatTimeStep)
            {
                // A direction change since the last step raises the stopped event for the old
                // direction.
                bool shouldStop = undoRedoState != previousUndoRedoState;
                
                // As the curve is assumed to always decascade, wait a bit longer once it they key is changed.
                
                var switched = shouldStop;
                
                if (undoRedoState == UndoRedoState.Redoing)
                {
                    if(shouldStop)
                        Events.stoppedUndoing?.Invoke();
                    if (CanRedo())
                    {
                        Redo();
                        switched = switched || ShouldStopUndoRedo();
                    }
                }
                else if (undoRedoState == UndoRedoState.Undoing)
                {
                    if(shouldStop)
                        Events.stoppedRedoing?.Invoke();
                    if (CanUndo())
                    {
                        Undo();
                        switched = switched || ShouldStopUndoRedo();
                    }
                }
                else
                {
                    // The state is Neither, so the step loop ends and the outer loop exits on its
                    // next check.
                    break;
                }

                if (switched)
                {
                    // After a switch or a stop group, the curve restarts from t = 0.5 and the next
                    // step waits at least a full step from now.
                    startTime = Time.time - 0.5f;
                    lastRepeatTime = Time.time;
                }

                previousUndoRedoState = undoRedoState;
                lastRepeatTime += repeatTimeStep;
            }

            yield return null;
        }

        // previousUndoRedoState holds the last direction that ran, so the matching stopped event
        // is raised.
        switch (previousUndoRedoState)
        {
            case UndoRedoState.Undoing:
                Events.stoppedUndoing?.Invoke();
                break;
            case UndoRedoState.Redoing:
                Events.stoppedRedoing?.Invoke();
                break;
        }

        // The handle is cleared before onUndoRedoStop, so listeners can start a new run.
        undoRedoCoroutine = null;

        onUndoRedoStop.Invoke();
    }

    public bool RecentlyTeleported()
    {
        if (stateChangeGroups.Count == 0)
        {
            return false;
        }

        // This reads the last stored group, which may lie above the index on the redo side.
        StateChangeGroup lastStateChangeGroup = stateChangeGroups[stateChangeGroups.Count - 1];
        return lastStateChangeGroup.inputDirection == Vector3i.zero;
    }
}
