/*
 * Decorates a shallow-water tile with edge, corner and prop models chosen from its four
 * neighbours. RecalculateEdges first marks each cardinal neighbour that holds Land or ShallowWater
 * as filled. It then groups consecutive open sides into runs and spawns one edge prefab per run,
 * sized by the run's length, followed by a corner piece wherever two adjacent sides are both
 * filled. Every spawned object is parented to the tile and tracked in edges, and ClearEdges
 * destroys them before each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShallowWater : Piece
{
    public override PieceType type { get { return PieceType.ShallowWater; } }

    /// <summary>
    /// Edge prefab lists picked by run length: a run of N open sides uses the N-edge list.
    /// </summary>
    [SerializeField] private List<GameObject> oneEdgePrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> twoEdgePrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> threeEdgePrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> fourEdgePrefabs = new List<GameObject>();

    /// <summary>
    /// Inner corners are used when the diagonal tile is empty; filled corners are used when it
    /// holds Land or ShallowWater.
    /// </summary>
    [SerializeField] private List<GameObject> innerCornerPrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> filledCornerPrefabs = new List<GameObject>();

    [SerializeField] private List<GameObject> propPrefabs = new List<GameObject>();

    /// <summary>
    /// Every object spawned by RecalculateEdges, kept so that ClearEdges can destroy them.
    /// </summary>
    [SerializeField] private List<GameObject> edges = new List<GameObject>();

    static readonly Vector3i[] landEdgeDirections = { Vector3i.north, Vector3i.west, Vector3i.south, Vector3i.east };
    /// <summary>
    /// The corner loop looks up each corner's x part and z part in edgeDic, so those parts must
    /// equal entries of landEdgeDirections or the lookup throws.
    /// </summary>
    static readonly Vector3i[] landCornerDirections = { Vector3i.northeast, Vector3i.northwest, Vector3i.southwest, Vector3i.southeast };

    /// <summary>
    /// Returns null for counts outside 1 to 4; SpawnEdge treats that as nothing to spawn.
    /// </summary>
    private List<GameObject> GetPrefabListByEdgeCount(int edgeCount)
    {
        switch (edgeCount)
        {
            case 1:  return oneEdgePrefabs;
            case 2:  return twoEdgePrefabs;
            case 3:  return threeEdgePrefabs;
            case 4:  return fourEdgePrefabs;
            default: return null;
        }
    }

    public void RecalculateEdges()
    {
        // Logs an error and leaves the current edges in place.
        if (board == null)
        {
            Debug.LogError("Tried to recalculate edges, but board == null", this);
            return;
        }

        ClearEdges();
        
        var edgeDic = new Dictionary<Vector3i, bool>();

        // find index of first true direction so we can use it to loop around the direction list
        // if we don't do this, depending on the direction we look first, our edge pieces may be split into multiple 
        // pieces instead of one big one
        // if it doesn't find a true direction, the tile is surrounded by shallow water and we spawn a 4-edge piece
        int firstTrueIndex = -1;
        for (int i = 0; i < landEdgeDirections.Length; ++i)
        {
            Vector3i direction = landEdgeDirections[i];
            // Shallow water counts as filled too, so neighbouring water tiles join up instead of
            // each drawing a shoreline between them.
            bool isLand = board.GetPieceAt<Land>(position + direction) != null
                || board.GetPieceAt<ShallowWater>(position + direction) != null;
            edgeDic[direction] = isLand;

            if (isLand && firstTrueIndex == -1)
            {
                firstTrueIndex = i;
            }
        }
        
        if (firstTrueIndex == -1)
        {
            // Picks a prefab from noise. With 3 prefabs, noise 0.5 gives floor(1.5) = 1, and noise
            // 1 gives 3, which Min caps at 2; Mathf.Lerp clamps t to the range 0 to 1.
            int prefabIndex = Mathf.Min(fourEdgePrefabs.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, fourEdgePrefabs.Count, GetNoise(0))));
            GameObject edge = Instantiate(fourEdgePrefabs[prefabIndex]);
            edge.transform.SetParent(transform, true);
            edge.transform.position += transform.position;
            // Adds a quarter-turn chosen by noise: noise 0.6 gives floor(2.4) = 2, a turn of
            // -180°, and Clamp keeps noise 1 at 3.
            edge.transform.rotation = edge.transform.rotation * Quaternion.Euler(0f,
                -90f * Mathf.Clamp(Mathf.Floor(GetNoise(7) * 4f), 0f, 3f), 0f);
            // Rotates the prefab's own offset so it turns with the model around the tile.
            edge.transform.localPosition = edge.transform.rotation * edge.transform.localPosition;
            
            edges.Add(edge);
            return;
        }

        // now that we found the first land tile, and have the index, we can group based on it
        int lastLandIndex = 0;
        for (int i = 0; i < landEdgeDirections.Length; ++i)
        {
            // Starting the walk at a filled side means each run of open sides is bounded by filled
            // sides and comes out whole.
            int dirIndex = (i + firstTrueIndex + landEdgeDirections.Length) % landEdgeDirections.Length;
            Vector3i direction = landEdgeDirections[dirIndex];

            if (edgeDic[direction])
            {
                if (lastLandIndex != i - 1)
                {
                    // At i = 0 the side is always filled and lastLandIndex is 0, so edgeCount is
                    // -1 and SpawnEdge ignores it. Example: with north and east filled and west
                    // and south open, at i = 3 edgeCount = 3 - 0 - 1 = 2 and newDirIndex = (3 - 2
                    // + 4) % 4 = 1, so one two-edge piece faces west.
                    int edgeCount = i - lastLandIndex - 1;
                    
                    int newDirIndex = (dirIndex - edgeCount + landEdgeDirections.Length) % landEdgeDirections.Length;
                    Vector3i newDirection = landEdgeDirections[newDirIndex];
                    SpawnEdge(newDirection, newDirIndex, edgeCount);
                }
                lastLandIndex = i; // update pointer
            }
        }
        // Open sides after the last filled one wrap back to the start. Example: with only south
        // filled (firstTrueIndex 2), lastLandIndex stays 0, finalEdgeCount is 3 and the index is
        // (4 - 3 + 2) % 4 = 3, so a three-edge piece starts at east.
        int finalEdgeCount = landEdgeDirections.Length - lastLandIndex - 1;
        
        int finalDirectionIndex = (landEdgeDirections.Length - finalEdgeCount + firstTrueIndex) % landEdgeDirections.Length;
        Vector3i finalDirection = landEdgeDirections[finalDirectionIndex];
        SpawnEdge(finalDirection, finalDirectionIndex, finalEdgeCount);

        for (int i = 0; i < landCornerDirections.Length; ++i)
        {
            Vector3i direction = landCornerDirections[i];
            // A corner is drawn only when both cardinal sides next to it are filled.
            if (edgeDic[new Vector3i(direction.x, 0, 0)] && edgeDic[new Vector3i(0, 0, direction.z)])
            {
                bool isOccupied = board.GetPieceAt<Land>(position + direction) != null || board.GetPieceAt<ShallowWater>(position + direction) != null;
                List<GameObject> prefabList = isOccupied ? filledCornerPrefabs : innerCornerPrefabs;

                if (prefabList == null || prefabList.Count == 0)
                {
                    continue;
                }

                int index = Mathf.Min(prefabList.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, prefabList.Count, GetNoise(i))));

                GameObject edge = Instantiate(prefabList[index]);
                edge.transform.SetParent(transform, true);
                edge.transform.position += transform.position;
                // Corner index i turns by -90 × (i - 1): +90° for i = 0, 0° for 1, -90° for 2 and
                // -180° for 3.
                edge.transform.rotation = edge.transform.rotation * Quaternion.Euler(0f, -90 * (i - 1), 0f);
                edge.transform.localPosition = edge.transform.rotation * edge.transform.localPosition;

                foreach (var renderer in edge.GetComponentsInChildren<Renderer>())
                {
                    // A property block per renderer changes only that renderer's texture offset
                    // and leaves the shared material unchanged.
                    MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                    renderer.GetPropertyBlock(materialPropertyBlock);
                    // The x offset is 0.5 for even i and 0 for odd i, alternating between the two
                    // halves of the texture.
                    materialPropertyBlock.SetVector("_MainTex_ST", new Vector4(1, 1, 0.5f * ((i + 1) % 2), 0));
                    renderer.SetPropertyBlock(materialPropertyBlock);
                }

                edges.Add(edge);
            }
        }

        // A prop is spawned only when the noise for seed 3 exceeds 0.75.
        if (GetNoise(3) > 0.75f)
        {
            SpawnProp();
        }
    }

    private void ClearEdges()
    {
        foreach (GameObject edge in edges)
        {
            // Deactivated first so the object leaves the scene at once, since Destroy is deferred.
            edge.SetActive(false);
            Destroy(edge);
        }
        edges.Clear();
        // renderers is inherited from Piece; spawned edges and props add to it, so it is emptied
        // along with them.
        renderers.Clear();
    }

    private void SpawnEdge(Vector3i edgeDirection, int directionIndex, int edgeCount)
    {
        // Filters out the -1 and 0 counts that the run walk produces.
        if (edgeCount < 1)
        {
            return;
        }
        
        List<GameObject> prefabList = GetPrefabListByEdgeCount(edgeCount);
        if (prefabList != null && prefabList.Count != 0)
        {
            int index = Mathf.Min(prefabList.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, prefabList.Count, GetNoise(directionIndex))));

            GameObject edge = Instantiate(prefabList[index]);
            edge.transform.SetParent(transform, true);
            edge.transform.position += transform.position;
            // Faces the model along the first open side of its run.
            edge.transform.rotation = edge.transform.rotation * Quaternion.LookRotation(edgeDirection.ToVector3(), Vector3.up);
            edge.transform.localPosition = edge.transform.rotation * edge.transform.localPosition;

            foreach (var renderer in edge.GetComponentsInChildren<Renderer>())
            {
                MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetVector("_MainTex_ST", new Vector4(1, 1, 0.5f * ((directionIndex + 1) % 2), 0));
                renderer.SetPropertyBlock(materialPropertyBlock);
            }

            edges.Add(edge);

            foreach (var renderer in edge.GetComponentsInChildren<Renderer>())
            {
                renderers.Add(renderer);
            }
        }
    }
    
    private void SpawnProp()
    {
        if (propPrefabs.Count == 0)
        {
            return;
        }
        
        // The seed mixes the tile's x and y: tile (2, 1) uses 2 × 7 - 1 × 3 = 11.
        int index = Mathf.Min(propPrefabs.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, propPrefabs.Count, GetNoise((position.x * 7) - (position.y * 3)))));
        GameObject prefab = propPrefabs[index];
        
        if (prefab == null)
        {
            return;
        }

        GameObject edge = Instantiate(prefab);
        edge.transform.SetParent(transform, true);
        edge.transform.position += transform.position;
        // No rotation is added, so the prop keeps the prefab's own orientation.
        edge.transform.localPosition = edge.transform.rotation * edge.transform.localPosition;

        edges.Add(edge);

        foreach (var renderer in edge.GetComponentsInChildren<Renderer>())
        {
            renderers.Add(renderer);
        }
    }
}
