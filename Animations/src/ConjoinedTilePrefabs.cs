/*
 * Maps an integer bit pattern to one of fifteen name-filtered prefab lists, and to a quarter-turn
 * rotation about the up axis. The public GetPool and GetInstance look up the list for a pattern,
 * turn a seed in 0..1 into an index, and resolve the chosen prefab to a MeshRendererPool. That
 * pool is created on first request and then cached per prefab. Instances are placed with the
 * prefab's own position and rotation, and a pattern with no case of its own falls back to
 * noAdjacent and identity.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class ConjoinedTilePrefabs : FolderWatchFilteredPrefabLists
{
    /// <summary>
    /// Patterns are unanchored, and the optional group also admits one letters-only segment after
    /// terrain, as in terrain_grass_0.
    /// </summary>
    public FilteredPrefabList noAdjacent = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_0"));
    public FilteredPrefabList oneAdjacent = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_1"));
    public FilteredPrefabList twoConsecetiveNoCorner = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_2_corner"));
    public FilteredPrefabList twoConsecetiveCorner = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_3_corner"));
    public FilteredPrefabList twoNonConsecetive = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_2_strip"));
    public FilteredPrefabList threeNoCorner = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_3_T"));
    public FilteredPrefabList threeFirstCorner = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_4_TcornerR"));
    public FilteredPrefabList threeSecondCorner = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_4_TcornerL"));
    public FilteredPrefabList threeBothCorners = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_5_edge"));
    public FilteredPrefabList fourNoCorners = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_4_intersection"));
    public FilteredPrefabList fourOneCorner = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_5_intersection"));
    public FilteredPrefabList fourTwoConsecutiveCorners = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_6_T"));
    public FilteredPrefabList fourTwoOppositeCorners = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_6_intersection"));
    public FilteredPrefabList fourThreeCorners = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_7"));
    /// <summary>
    /// The lookahead excludes names that continue with _8_special, while other _8 names still
    /// match.
    /// </summary>
    public FilteredPrefabList fourAllCorners = new FilteredPrefabList(new Regex(@"terrain(_[a-zA-Z]+)?_8(?!_special)"));

    private Dictionary<GameObject, MeshRendererPool> pools = new Dictionary<GameObject, MeshRendererPool>();

    /// <summary>
    /// A null prefab returns null without touching the cache; otherwise every request for a prefab
    /// gets the same pool.
    /// </summary>
    private MeshRendererPool GetPool(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        if (pools.TryGetValue(prefab, out var pool))
        {
            return pool;
        }

        pool = new MeshRendererPool(prefab);
        pools[prefab] = pool;

        return pool;
    }

    private GameObjectPool<MeshRenderer>.Instance GetInstance(GameObject prefab)
    {
        var pool = GetPool(prefab);
        if (pool == null)
        {
            return null;
        }

        var instance = pool.Auto();

        // Carry the prefab's authored position and rotation onto the pooled object.
        instance.value.transform.position = prefab.transform.position;
        instance.value.transform.rotation = prefab.transform.rotation;

        return instance;
    }

    public MeshRendererPool GetPool(int pattern, float seed)
    {
        var prefabs = GetPrefabsForPattern(pattern);
        if (prefabs.Count == 0)
        {
            return null;
        }

        // Lerp clamps seed to 0..1 and Min keeps seed 1 in range: with 3 prefabs, seed 0.5 gives
        // floor(1.5) = 1, seed 1 gives 3 clamped to index 2, and a negative seed gives 0.
        var index = Mathf.Min(prefabs.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, prefabs.Count, seed)));
        return GetPool(prefabs[index]);
    }

    /// <summary>
    /// Uses the same index rule as GetPool(pattern, seed), so equal arguments draw from the pool
    /// that overload returns.
    /// </summary>
    public GameObjectPool<MeshRenderer>.Instance GetInstance(int pattern, float seed)
    {
        var prefabs = GetPrefabsForPattern(pattern);
        if (prefabs.Count == 0)
        {
            return null;
        }

        var index = Mathf.Min(prefabs.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, prefabs.Count, seed)));
        return GetInstance(prefabs[index]);
    }

    public List<GameObject> GetPrefabsForPattern(int pattern)
    {
        // Bits 0, 2, 4 and 6 track the counts in the list names, and the odd bits between them
        // choose the corner variant: 0b0101 selects twoConsecetiveNoCorner, and adding bit 1
        // (0b0111) selects twoConsecetiveCorner.
        switch (pattern)
        {
            case 0b0001: return oneAdjacent.prefabs;
            case 0b0101: return twoConsecetiveNoCorner.prefabs;
            case 0b0111: return twoConsecetiveCorner.prefabs;
            case 0b10001: return twoNonConsecetive.prefabs;
            case 0b10101: return threeNoCorner.prefabs;
            case 0b10111: return threeFirstCorner.prefabs;
            case 0b11101: return threeSecondCorner.prefabs;
            case 0b11111: return threeBothCorners.prefabs;
            case 0b1010101: return fourNoCorners.prefabs;
            case 0b1010111: return fourOneCorner.prefabs;
            case 0b1011111: return fourTwoConsecutiveCorners.prefabs;
            case 0b1110111: return fourTwoOppositeCorners.prefabs;
            case 0b1111111: return fourThreeCorners.prefabs;
            case 0b11111111: return fourAllCorners.prefabs;
            // Unlisted patterns join case 0 and return noAdjacent's list, which can still be
            // empty.
            default:
            case 0: return noAdjacent.prefabs;
        }
    }
    
    private static Quaternion plus90 = Quaternion.AngleAxis(90.0f, Vector3.up);
    private static Quaternion minus90 = Quaternion.AngleAxis(-90.0f, Vector3.up);

    /// <summary>
    /// Rotates around the up axis //(0, 1, 0)
    /// </summary>
    public static Quaternion GetRotationForPattern(int pattern)
    {
        // Mirrors the cases of GetPrefabsForPattern, but 0b11111111 and any unlisted value fall to
        // identity.
        switch (pattern)
        {
            case 0b0001: return minus90;
            case 0b0101: return Quaternion.identity;
            case 0b0111: return Quaternion.identity;
            case 0b10001: return minus90;
            case 0b10101: return plus90;
            case 0b10111: return plus90;
            case 0b11101: return plus90;
            case 0b11111: return plus90;
            case 0b1010101: return Quaternion.identity;
            case 0b1010111: return minus90;
            case 0b1011111: return Quaternion.identity;
            case 0b1110111: return Quaternion.identity;
            case 0b1111111: return plus90;
            default:
            case 0: return Quaternion.identity;
        }
    }
}
