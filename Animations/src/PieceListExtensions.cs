/*
 * Extension helpers for lists of pieces, logs and serialized pieces. They remove or add pieces in
 * place, check or filter by type and float, look up the first piece by current or original state,
 * and find serialized pieces by state, instance ID or top position. Others test, count or filter
 * logs by standing, direction and length. Every scan is linear and returns the first match in list
 * order. The Are and All checks return false on an empty list, while the counts, finders and
 * filters give 0, null or an empty list there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class PieceListExtensions
{
    // Without

    public static int RemoveAll<P>(this List<P> list, 
        P pieceToRemove) 
        where P : Piece
    {
        // Removes every occurrence equal by ==, not just the first, and returns how many were
        // removed.
        return list.RemoveAll((P piece) => piece == pieceToRemove);
    }

    public static int RemoveAll<P>(this List<P> list, 
        List<P> piecesToRemove) 
        where P : Piece
    {
        // Contains walks piecesToRemove for each element, so the cost grows with the product of
        // the two lengths.
        return list.RemoveAll((P piece) => piecesToRemove.Contains(piece));
    }



    // Checks

    public static bool AreAll<P>(this IList<Piece> list)
        where P : Piece
    {
        if (list.Count == 0)
        {
            return false;
        }

        // Tests with the is operator, so subclasses of P pass and null entries fail.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] is P)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike AreAll&lt;P&gt;, this compares each piece's stored type value rather than its runtime
    /// class.
    /// </summary>
    public static bool AreAll(this IList<Piece> list, 
        PieceType type)
    {
        if (list.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].type == type)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static bool AllFloat(this IList<Piece> list)
    {
        if (list.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].floats)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// There is no constraint on P, so any type, such as an interface, can be tested against the
    /// entries.
    /// </summary>
    public static bool ContainsType<P>(this IList<Piece> list)
    {
        if (list.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] is P)
            {
                return true;
            }
        }

        return false;
    }

    public static bool ContainsType(this IList<Piece> list,
        PieceType type)
    {
        if (list.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].type == type)
            {
                return true;
            }
        }

        return false;
    }



    // Where

    public static List<P> OfType<P>(this IList<Piece> list)
        where P : Piece
    {
        // Builds a new list of matches in their original order; the input is left unchanged.
        List<P> result = new List<P>();

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] is P pieceOfType)
            {
                result.Add(pieceOfType);
            }
        }

        return result;
    }



    // With

    public static List<P> With<P>(this List<P> list, 
        P pieceToAdd) 
        where P : Piece
    {
        // Adds through AddOnce and returns the same list object rather than a copy, so calls can
        // be chained.
        list.AddOnce(pieceToAdd);

        return list;
    }

    public static List<P> With<P>(this List<P> list, 
        IList<P> piecesToAdd) 
        where P : Piece
    {
        // Pieces are added one at a time in piecesToAdd order.
        for (int i = 0; i < piecesToAdd.Count; i++)
        {
            P pieceToAdd = piecesToAdd[i];

            list.AddOnce(pieceToAdd);
        }

        return list;
    }



    // Remove 

    public static List<P> Without<P>(this List<P> list, 
        P pieceToRemove) 
        where P : Piece
    {
        // Calls the RemoveAll extension above, so every occurrence goes and the caller's list is
        // changed in place.
        list.RemoveAll(pieceToRemove);

        return list;
    }

    public static List<P> Without<P>(this List<P> list, 
        IList<P> piecesToRemove) 
        where P : Piece
    {
        // Each piece is removed separately, and each removal scans the whole list.
        for (int i = 0; i < piecesToRemove.Count; i++)
        {
            P pieceToRemove = piecesToRemove[i];

            list.RemoveAll(pieceToRemove);
        }

        return list;
    }



    // Matching

    public static Piece MatchPieceFromState(this IList<Piece> pieces, 
        Piece.PieceState pieceState)
    {
        // Compares each piece's current pieceState; MatchPieceFromOriginalState compares
        // originalPieceState instead, so the two may return different pieces once a piece's state
        // has changed.
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];

            if (piece.pieceState != pieceState)
            {
                continue;
            }

            return piece;
        }

        return null;
    }

    public static Piece MatchPieceFromOriginalState(this IList<Piece> pieces,
        Piece.PieceState originalPieceState)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];

            if (piece.originalPieceState != originalPieceState)
            {
                continue;
            }

            return piece;
        }

        return null;
    }

    public static P MatchPieceFromState<P>(this IList<Piece> pieces,
        Piece.PieceState pieceState)
        where P : Piece
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];

            if (piece.pieceState != pieceState)
            {
                continue;
            }

            // A piece with the right state but another type is skipped and the search goes on, so
            // the result is the first piece matching both.
            if (piece is P matchingPiece)
            {
                return matchingPiece;
            }
        }

        return null;
    }

    public static P MatchPieceFromOriginalState<P>(
        this IList<Piece> pieces, 
        Piece.PieceState originalPieceState
    )
        where P : Piece
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];

            if (piece.originalPieceState != originalPieceState)
            {
                continue;
            }

            if (piece is P matchingPiece)
            {
                return matchingPiece;
            }
        }

        return null;
    }

    public static Log MatchLogFromState(this IList<Piece> pieces, 
        Piece.PieceState pieceState, 
        Log.LogState logState)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];

            // Pieces that are not logs are skipped, and a log must match both its piece state and
            // its log state.
            if (piece is not Log log)
            {
                continue;
            }

            if (log.pieceState != pieceState)
            {
                continue;
            }

            if (log.logState != logState)
            {
                continue;
            }

            return log;
        }

        return null;
    }

    public static Log MatchLogFromOriginalState(this IList<Piece> pieces, 
        Piece.PieceState originalPieceState, 
        Log.LogState originalLogState)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            Piece piece = pieces[i];

            if (piece is not Log log)
            {
                continue;
            }

            if (log.originalPieceState != originalPieceState)
            {
                continue;
            }

            if (log.originalLogState != originalLogState)
            {
                continue;
            }

            return log;
        }

        return null;
    }



    // Get Serialized

    public static SP GetSerializedPieceWithState<SP>(
        this IList<SP> serializedPieces, 
        Piece.PieceState pieceState
    ) where SP : Piece.SerializedPiece
    {
        // Returns the first serialized piece whose pieceState equals the given one, or null; later
        // entries with the same state are ignored.
        foreach (SP serializedPiece in serializedPieces)
        {
            if (serializedPiece.pieceState != pieceState)
            {
                continue;
            }

            return serializedPiece;
        }

        return null;
    }

    public static Log.SerializedLog GetSerializedLogWithState(
        this IList<Log.SerializedLog> serializedLogs, 
        Piece.PieceState pieceState,
        Log.LogState logState
    )
    {
        foreach (Log.SerializedLog serializedPiece in serializedLogs)
        {
            if (serializedPiece.pieceState != pieceState)
            {
                continue;
            }

            if (serializedPiece.logState != logState)
            {
                continue;
            }

            return serializedPiece;
        }

        return null;
    }

    public static SP GetSerializedPieceWithInstanceID<SP>(
        this IList<SP> serializedPieces, 
        int instanceID
    ) where SP : Piece.SerializedPiece
    {
        // Instance IDs are compared as plain ints, and the first match wins.
        foreach (SP serializedPiece in serializedPieces)
        {
            if (serializedPiece.instanceID != instanceID)
            {
                continue;
            }

            return serializedPiece;
        }

        return null;
    }

    public static Piece.SerializedPiece GetSerializedPieceWithTopAt(
        this IList<Piece.SerializedPiece> serializedPieces,
        Vector3i search
    )
    {
        foreach (Piece.SerializedPiece serializedPiece in serializedPieces)
        {
            // Height is read from the Piece component on the entry's prefab.
            Piece piece = serializedPiece.prefab.GetComponent<Piece>();

            // The top is the cell one height above the stored position; for example, a piece at
            // (2, 0, 3) with height 2 matches a search of (2, 2, 3).
            if (search != serializedPiece.pieceState.position + new Vector3i(0, piece.height, 0))
            {
                continue;
            }

            return serializedPiece;
        }

        return null;
    }
    
    public static Log.SerializedLog GetSerializedLogWithTopAt(
        this IList<Log.SerializedLog> serializedLogs, 
        Vector3i search
    )
    {
        foreach (Log.SerializedLog serializedPiece in serializedLogs)
        {
            Log log = serializedPiece.prefab.GetComponent<Log>();

            // Instead of a single top cell, bounds built from the prefab's length, the piece state
            // and the log state decide the match through IsDirectlyBelow.
            if (!Log.GetLogBounds(log.length, serializedPiece.pieceState, serializedPiece.logState).IsDirectlyBelow(search))
            {
                continue;
            }

            return serializedPiece;
        }

        return null;
    }



    // Remove Serialized

    public static int RemoveAllWithState<SP>(this List<SP> serializedPieces, 
        Piece.PieceState pieceState) 
        where SP : Piece.SerializedPiece
    {
        // Every entry with that state is removed, not just the first, and the count removed is
        // returned.
        return serializedPieces.RemoveAll(serializedPiece => serializedPiece.pieceState == pieceState);
    }

    public static int RemoveAllWithState(this List<Log.SerializedLog> serializedLogs, 
        Piece.PieceState pieceState, 
        Log.LogState logState)
    {
        // Both states must match for a log entry to be removed.
        return serializedLogs.RemoveAll(serializedLog =>
            serializedLog.pieceState == pieceState &&
            serializedLog.logState == logState
        );
    }
    
    public static int RemoveAllWithInstanceID<SP>(this List<SP> serializedPieces, 
        int instanceID) 
        where SP : Piece.SerializedPiece
    {
        return serializedPieces.RemoveAll(serializedPiece => serializedPiece.instanceID == instanceID);
    }




    // Logs

    public static bool AreStanding(this IList<Log> logs)
    {
        // An empty list gives false, so AreStanding and AreNotStanding are both false for it and
        // neither is the negation of the other.
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            if (log.standing)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static bool AreNotStanding(this IList<Log> logs)
    {
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            if (!log.standing)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static bool AreParallelTo(this IList<Log> logs, Vector3i direction)
    {
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            // A standing log fails this test whatever its direction, so any standing log makes the
            // result false.
            if (!log.standing && log.direction.IsParallelTo(direction))
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static bool AreNotParallelTo(this IList<Log> logs, Vector3i direction)
    {
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            // Standing logs are skipped here, so a list of only standing logs returns true, while
            // AreParallelTo returns false for the same list.
            if (log.standing)
            {
                continue;
            }

            if (log.direction.IsParallelTo(direction))
            {
                return false;
            }
        }

        return true;
    }

    public static bool ArePerpendicularTo(this IList<Log> logs, Vector3i direction)
    {
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            if (!log.standing && log.direction.IsPerpendicularTo(direction))
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public static bool AreNotPerpendicularTo(this IList<Log> logs, Vector3i direction)
    {
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            // As in AreNotParallelTo, standing logs are skipped rather than counted as failures.
            if (log.standing)
            {
                continue;
            }

            if (log.direction.IsPerpendicularTo(direction))
            {
                return false;
            }
        }

        return true;
    }

    public static bool AreOfLength(this IList<Log> logs, int length)
    {
        if (logs.Count == 0)
        {
            return false;
        }

        foreach (Log log in logs)
        {
            // Returns false at the first log of another length.
            if (log.length != length)
            {
                return false;
            }
        }

        return true;
    }



    // Count

    public static int CountStanding(this IList<Log> logs)
    {
        // There is no empty check here; an empty list simply counts 0.
        int count = 0;

        foreach (Log log in logs)
        {
            if (log.standing)
            {
                count++;
            }
        }

        return count;
    }

    public static int CountParallelTo(this IList<Log> logs, Vector3i direction)
    {
        int count = 0;

        foreach (Log log in logs)
        {
            // Uses Log.IsParallelTo rather than the direction test the Are checks apply, so how
            // standing logs count depends on that method.
            if (log.IsParallelTo(direction))
            {
                count++;
            }
        }

        return count;
    }

    public static int CountPerpendicularTo(this IList<Log> logs, Vector3i direction)
    {
        int count = 0;

        foreach (Log log in logs)
        {
            if (log.IsPerpendicularTo(direction))
            {
                count++;
            }
        }

        return count;
    }



    // Find

    public static Log ThatIsStanding(this IList<Log> logs)
    {
        // Returns the first standing log in list order, or null when none is standing.
        foreach (Log log in logs)
        {
            if (log.standing)
            {
                return log;
            }
        }

        return null;
    }

    public static Log ThatIsParallelTo(this IList<Log> logs, Vector3i direction)
    {
        foreach (Log log in logs)
        {
            if (log.IsParallelTo(direction))
            {
                return log;
            }
        }

        return null;
    }

    public static Log ThatIsPerpendicularTo(this IList<Log> logs, Vector3i direction)
    {
        foreach (Log log in logs)
        {
            if (log.IsPerpendicularTo(direction))
            {
                return log;
            }
        }

        return null;
    }



    // Where

    public static List<Log> ThatAreStanding(this IList<Log> logs)
    {
        // Each filter builds and returns a new list, which is empty when nothing matches; the
        // input list is not changed.
        List<Log> result = new List<Log>();

        foreach (Log log in logs)
        {
            if (log.standing)
            {
                result.Add(log);
            }
        }

        return result;
    }

    public static List<Log> ThatAreParallelTo(this IList<Log> logs, Vector3i direction)
    {
        List<Log> result = new List<Log>();

        foreach (Log log in logs)
        {
            if (log.IsParallelTo(direction))
            {
                result.Add(log);
            }
        }

        return result;
    }

    public static List<Log> ThatArePerpendicularTo(this IList<Log> logs, Vector3i direction)
    {
        List<Log> result = new List<Log>();

        foreach (Log log in logs)
        {
            if (log.IsPerpendicularTo(direction))
            {
                result.Add(log);
            }
        }

        return result;
    }
}
