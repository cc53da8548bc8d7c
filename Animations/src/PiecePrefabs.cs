/*
 * Holds prefab references for pieces: named fields for special and single pieces, a list mapping
 * piece types to prefabs, and prefab swap sequences that step from one prefab to the next in its
 * list. Type lookups scan the mapping in order and return the first match or null. Tree lookups
 * filter the Tree entries by tree type.
 */
using System.Collections.Generic;
using UnityEngine;

public class PiecePrefabs : ScriptableObject
{
    // Special
    public Level level;
    public Island island;

    // Single Piece
    public Log log;
    public Raft raft;
    public Raft raftDoubleLength;
    public TreeStump treeStump;
    public Rock singleHeightRockPlaceholder;
    public Rock doubleHeightRockPlaceholder;

    // Landmark
    public GameObject landmarkGroupPlaceholder;

    // Prefab Swaps
    public List<PrefabSequence> prefabSwapSequences;

    // Fields
    [

        SerializeField] private List<PieceTypeToPrefab> prefabsByPieceType;



    // Structs

    [System.Serializable] 
    public struct PieceTypeToPrefab
    {
        // Constructors
        public PieceTypeToPrefab(PieceType pieceType, Piece prefab)
        {
            this.pieceType = pieceType;
            this.prefab = prefab;
        }
        
        // Fields
        public PieceType pieceType;
        public Piece prefab;
    }

    [System.Serializable] 
    public class PrefabSequence
    {
        // Fields
        public List<GameObject> prefabs;



        // Methods

        public GameObject GetNextPrefab(GameObject prefab)
        {
            if (prefabs.Count == 0)
            {
                // An empty sequence returns null, which also avoids a modulo by zero below.
                return null;
            }

            int prefabIndex = prefabs.IndexOf(prefab);

            if (prefabIndex == -1)
            {
                return null;
            }

            // Wraps around at the end: with prefabs [A, B, C], C at index 2 gives (2 + 1) % 3 = 0,
            // so A is returned.
            int nextPrefabIndex = (prefabIndex + 1) % prefabs.Count;

            return prefabs[nextPrefabIndex];
        }
    }



    // Piece

    public Piece GetPrefabForType(PieceType pieceType)
    {
        // Entries are checked in list order, so when several entries share a type, the first one
        // wins.
        foreach (PieceTypeToPrefab entry in prefabsByPieceType)
        {
            if (entry.pieceType != pieceType)
            {
                continue;
            }

            return entry.prefab;
        }
        
        return null;
    }

    public P GetPrefabForType<P>(PieceType pieceType)
        where P : Piece
    {
        // Only the first entry of the type is cast; if it is not a P, null is returned even when a
        // later entry of that type is a P.
        Piece prefab = GetPrefabForType(pieceType);

        if (prefab is P pieceTypeCastPrefab)
        {
            return pieceTypeCastPrefab;
        }

        return null;
    }

    public List<Piece> GetPrefabsForType(PieceType pieceType)
    {
        List<Piece> prefabs = new List<Piece>();

        foreach (PieceTypeToPrefab entry in prefabsByPieceType)
        {
            if (entry.pieceType != pieceType)
            {
                continue;
            }

            prefabs.Add(entry.prefab);
        }
        
        return prefabs;
    }

    public List<P> GetPrefabsForType<P>(PieceType pieceType)
        where P : Piece
    {
        List<P> prefabs = new List<P>();

        foreach (PieceTypeToPrefab entry in prefabsByPieceType)
        {
            if (entry.pieceType != pieceType)
            {
                continue;
            }

            // Entries whose prefab is not a P are skipped, so this may return fewer prefabs than
            // the untyped GetPrefabsForType.
            if (entry.prefab is not P pieceTypeCastPrefab)
            {
                continue;
            }

            prefabs.Add(pieceTypeCastPrefab);
        }
        
        return prefabs;
    }

    public TreeLog GetPrefabForTreeType(TreeType treeType)
    {
        List<TreeLog> prefabs = GetPrefabsForType<TreeLog>(PieceType.Tree);

        foreach (TreeLog prefab in prefabs)
        {
            if (prefab.treeType != treeType)
            {
                continue;
            }

            return prefab;
        }

        return null;
    }
    
    
    
    // Prefab swaps

    public GameObject GetNextPrefabInSequence(GameObject prefab)
    {
        // Sequences are tried in order and the first non-null result is returned; a prefab found
        // in no sequence gives null.
        foreach (PrefabSequence prefabSequence in prefabSwapSequences)
        {
            GameObject nextPrefab = prefabSequence.GetNextPrefab(prefab);

            if (nextPrefab != null)
            {
                return nextPrefab;
            }
        }

        return null;
    }
}
