using System.Collections.Generic;
using UnityEngine;

public partial class FogMeshGenerator
{
    /// <summary>
    /// Fog levels move toward their targets at this many units per second, four times faster
    /// while forceTime runs (just after arriving on an island or pushing off).
    /// </summary>
    private const float FadeSpeed = 1f;

    /// <summary>
    /// Land cells of each island by id, in world space. Islands never change shape, so they are
    /// worked out once.
    /// </summary>
    private readonly Dictionary<int, List<Vector3i>> landCells = new Dictionary<int, List<Vector3i>>();

    private Mesh fogMesh;

    /// <summary>
    /// Builds the fog for the area the camera sees. Each cell gets a target level from the island
    /// on it (visited islands clear, islands reachable from one stepped on half-clear, open sea
    /// and unknown land covered), the raft routes sailed and a bubble around a player at sea clear
    /// the water, and the current levels blend toward those targets over time. The blurred result
    /// goes to the static colors (x-major, bounds.size.z cells per column), to the output texture,
    /// and to a quad over the area. generateProgress counts the stages passed and is set
    /// to expectedGenerateProgress once all have.
    /// </summary>
    void Generate(bool force)
    {
        generateProgress = 0f;
        float now = Time.unscaledTime;
        float started = Time.realtimeSinceStartup;
        float deltaTime = Mathf.Min(now - lastGenerationTime, 0.1f);
        lastGenerationTime = now;
        generateProgress++;

        paddedBounds = GetCameraBounds();
        size = paddedBounds.size;
        sizeArea = size.x * size.z;
        if (sizeArea <= 0)
        {
            generateProgress = -1f;
            return;
        }
        generateProgress++;

        EnsureBuffers();
        generateProgress++;

        // A new area keeps the levels of the cells it shares with the old one. After resetFog
        // (lastSize zero) nothing is kept, so the fog snaps to its targets.
        bool snap = force || lastSize == new Vector3i();
        if (paddedBounds.min != lastMin || size != lastSize)
        {
            MoveFogMap(snap);
        }
        generateProgress++;

        lastMin = paddedBounds.min;
        lastSize = size;
        lastPaddedBounds = paddedBounds;
        bounds = paddedBounds;
        generateProgress++;

        int count = world.GetSerializedIslandsIntersectingFlatNonAlloc(ref paddedBounds, islandBuffer);
        islandsIntersectingBounds = count;
        count = Mathf.Min(count, islandBuffer.Length);
        generateProgress++;

        islRef.Clear();
        islState.Clear();
        generateProgress++;

        for (int i = 0; i < sizeArea; i++)
        {
            idMap[i] = 0;
        }
        generateProgress++;

        for (int i = 0; i < count; i++)
        {
            IIsland island = islandBuffer[i];
            int id = island.id;
            islRef[id] = island;
            islState[id] = GetLandState(island);
            foreach (Vector3i cell in GetLandCells(island))
            {
                int x = cell.x - paddedBounds.min.x;
                int z = cell.z - paddedBounds.min.z;
                if (x >= 0 && x < size.x && z >= 0 && z < size.z)
                {
                    idMap[x * size.z + z] = id;
                }
            }
        }
        generateProgress++;

        if (useExpand)
        {
            ExpandVisitedCoasts();
        }
        generateProgress++;

        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                int c = x * size.z + z;
                SetFogTile(x, z, c);
                FogTile tile = nextFogMap[x, z];
                if (tile.state == LandState.UnvisitedReachable)
                {
                    tile.level = StateToFloat(tile.state, tile.id);
                }
            }
        }
        generateProgress++;

        ClearRaftPaths();
        generateProgress++;

        UpdateBubble(deltaTime);
        generateProgress++;

        ClearBubble();
        generateProgress++;

        float step = snap ? 1f : deltaTime * FadeSpeed * (forceTime > 0f ? 4f : 1f);
        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                FogTile current = fogMap[x, z];
                FogTile target = nextFogMap[x, z];
                int c = x * size.z + z;
                if (timeMap[c].state != target.state)
                {
                    timeMap[c] = new TimeTile(target.state, now);
                }
                current.id = target.id;
                current.state = target.state;
                current.time = now - timeMap[c].time;
                current.level = Mathf.MoveTowards(current.level, target.level, step);
            }
        }
        generateProgress++;

        Blur();
        generateProgress++;

        if (colors.Length != sizeArea)
        {
            colors = new Color[sizeArea];
        }
        generateProgress++;

        for (int i = 0; i < sizeArea; i++)
        {
            colors[i].r = camFog[i];
        }
        generateProgress++;

        if (outTex != null)
        {
            CreateOutputTexture(size.x, size.z);
        }
        generateProgress++;

        BuildMesh();
        generateProgress++;

        lastFogRadius = fogRadius;
        lastFogCalculationTime = Time.realtimeSinceStartup - started;
        generateProgress++;

        if (force)
        {
            LogAction("Forced generate at " + paddedBounds);
        }
        generateProgress++;

        if (DebugExtras.ShowDebugInfo)
        {
            fogLogString.Clear();
            fogLogString.Append("Fog ").Append(paddedBounds).Append(", islands ").Append(islandsIntersectingBounds)
                .Append(", radius ").Append(fogRadius).Append(", on land ").Append(playerOnLand);
        }
        generateProgress++;

        // Every stage has passed; the count above tells how far a failed run got.
        errorOnLastFrame = false;
        generateProgress = expectedGenerateProgress;
    }

    void OnRaftJourneyStopped()
    {
        // The raft has landed, so the land check runs again at once instead of waiting out the
        // push-off stun, and the fog catches up quickly.
        stunPlayerOnLandCheck = 0f;
        CheckIfPlayerIsOnLand();
        forceTime = 0.5f;
        Generate();
    }

    LandState GetLandState(IIsland island)
    {
        if (progress.profile.HasVisitedIsland(island.id))
        {
            return LandState.Visited;
        }
        if (progress.IsIslandReachableFromSteppedOn(island))
        {
            return LandState.UnvisitedReachable;
        }
        return LandState.Unvisited;
    }

    List<Vector3i> GetLandCells(IIsland island)
    {
        if (landCells.TryGetValue(island.id, out List<Vector3i> cells))
        {
            return cells;
        }

        cells = new List<Vector3i>();
        SerializedIsland serializedIsland = island.serializedIsland;
        if (serializedIsland != null)
        {
            foreach (Piece.SerializedPiece serializedPiece in serializedIsland.serializedPieces)
            {
                if (serializedPiece.isLandPiece)
                {
                    cells.Add(serializedIsland.TransformPieceState(serializedPiece.pieceState).position);
                }
            }
        }
        landCells[island.id] = cells;
        return cells;
    }

    void EnsureBuffers()
    {
        if (idMap == null || idMap.Length < sizeArea)
        {
            int length = sizeArea + ArrayBufferMargin;
            idMap = new int[length];
            originalIdMap = new int[length];
            camFog = new float[length];
            dist = new float[length];
            timeMap = new TimeTile[length];
        }
        if (camFog.Length != sizeArea)
        {
            camFog = new float[sizeArea];
        }
    }

    /// <summary>
    /// Re-lays the fog tiles for the new area, keeping the level of every cell that was already
    /// covered. New cells start fully fogged, or at their targets when snapping.
    /// </summary>
    void MoveFogMap(bool snap)
    {
        FogTile[,] oldMap = fogMap;
        TimeTile[] oldTimes = (TimeTile[])timeMap.Clone();
        fogMap = new FogTile[size.x, size.z];
        nextFogMap = new FogTile[size.x, size.z];
        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                nextFogMap[x, z] = new FogTile();
                int oldX = x + paddedBounds.min.x - lastMin.x;
                int oldZ = z + paddedBounds.min.z - lastMin.z;
                bool kept = !snap && oldMap != null && oldX >= 0 && oldX < oldMap.GetLength(0) && oldZ >= 0 && oldZ < oldMap.GetLength(1);
                if (kept)
                {
                    fogMap[x, z] = oldMap[oldX, oldZ];
                    timeMap[x * size.z + z] = oldTimes[oldX * lastSize.z + oldZ];
                }
                else
                {
                    fogMap[x, z] = new FogTile();
                    timeMap[x * size.z + z] = new TimeTile();
                }
            }
        }
    }

    /// <summary>
    /// Around visited islands the sea within visitedBorder cells of the coast counts as part of
    /// the island, so the shore shows clear.
    /// </summary>
    void ExpandVisitedCoasts()
    {
        System.Array.Copy(idMap, originalIdMap, sizeArea);
        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                if (originalIdMap[x * size.z + z] != 0)
                {
                    continue;
                }
                for (int dx = -visitedBorder; dx <= visitedBorder && idMap[x * size.z + z] == 0; dx++)
                {
                    for (int dz = -visitedBorder; dz <= visitedBorder; dz++)
                    {
                        int nx = x + dx;
                        int nz = z + dz;
                        if (nx < 0 || nx >= size.x || nz < 0 || nz >= size.z)
                        {
                            continue;
                        }
                        int id = originalIdMap[nx * size.z + nz];
                        if (id != 0 && islState[id] == LandState.Visited)
                        {
                            idMap[x * size.z + z] = id;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every raft route sailed clears the sea along it, fading out fogRadius cells to either side.
    /// </summary>
    void ClearRaftPaths()
    {
        if (raftPathList == null)
        {
            return;
        }
        foreach (RaftPath path in raftPathList)
        {
            if (path.setState < 1 || !path.inBounds(paddedBounds.GrowBy(new Vector3i(fogRadius, 0, fogRadius))))
            {
                continue;
            }
            Vector3i end = path.setState >= 2 ? path.end : path.start;
            int minX = Mathf.Min(path.start.x, end.x) + Mathf.Min(path.offx, 0);
            int maxX = Mathf.Max(path.start.x, end.x) + Mathf.Max(path.offx, 0);
            int minZ = Mathf.Min(path.start.z, end.z) + Mathf.Min(path.offz, 0);
            int maxZ = Mathf.Max(path.start.z, end.z) + Mathf.Max(path.offz, 0);
            ClearWater(new Vector3(minX, 0f, minZ), new Vector3(maxX, 0f, maxZ), fogRadius);
        }
    }

    /// <summary>
    /// While the player is at sea a bubble of clear water grows around them and follows them, and
    /// it shrinks away once they are back on land. Starting a raft ride pops it back to nothing.
    /// </summary>
    void UpdateBubble(float deltaTime)
    {
        Vector3 playerPosition = progress.simulator.player.transform.position;
        bubblePosition = raftSmoother <= 0f ? playerPosition : Vector3.Lerp(bubblePosition, playerPosition, Mathf.Clamp01(deltaTime * 10f));
        float target = playerOnLand ? 0f : 1f;
        float speed = (playerOnLand ? rSmoothDown : rSmoothUp) / 100f;
        raftSmoother = Mathf.MoveTowards(raftSmoother, target, speed * deltaTime);
        logBubble = raftSmoother * currentFogRadius;
        raftOffset = new Vector3i(Mathf.RoundToInt(playerPosition.x - lastPlayerPosition.x), 0, Mathf.RoundToInt(playerPosition.z - lastPlayerPosition.z));
        lastPlayerPosition = playerPosition;
    }

    void ClearBubble()
    {
        if (logBubble <= 0f)
        {
            return;
        }
        ClearWater(bubblePosition, bubblePosition, logBubble);
    }

    /// <summary>
    /// Lowers the sea fog near the segment from a to b: clear on it, back to the full level at
    /// radius cells away.
    /// </summary>
    void ClearWater(Vector3 a, Vector3 b, float radius)
    {
        int r = Mathf.CeilToInt(radius);
        int minX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, b.x)) - r - paddedBounds.min.x);
        int maxX = Mathf.Min(size.x - 1, Mathf.CeilToInt(Mathf.Max(a.x, b.x)) + r - paddedBounds.min.x);
        int minZ = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.z, b.z)) - r - paddedBounds.min.z);
        int maxZ = Mathf.Min(size.z - 1, Mathf.CeilToInt(Mathf.Max(a.z, b.z)) + r - paddedBounds.min.z);
        for (int x = minX; x <= maxX; x++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                FogTile tile = nextFogMap[x, z];
                if (tile.state != LandState.IsWater)
                {
                    continue;
                }
                var cell = new Vector3(x + paddedBounds.min.x, 0f, z + paddedBounds.min.z);
                int c = x * size.z + z;
                dist[c] = DistanceToSegment(cell, a, b);
                tile.level = Mathf.Min(tile.level, Smoothify(dist[c], radius, 1f) * seaFogOpacity);
            }
        }
    }

    static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float lengthSquared = ab.x * ab.x + ab.z * ab.z;
        float t = lengthSquared > 0f ? Mathf.Clamp01(((p.x - a.x) * ab.x + (p.z - a.z) * ab.z) / lengthSquared) : 0f;
        float dx = p.x - (a.x + ab.x * t);
        float dz = p.z - (a.z + ab.z * t);
        return SqrtFast(dx * dx + dz * dz);
    }

    /// <summary>
    /// Softens the edges of the fog: each cell takes the weighted mean of the levels around it,
    /// using the gauss table, where that is lower than its own level, so clear cells stay clear
    /// and fog thins toward them. Cells past the edge of the area count as the cell itself.
    /// </summary>
    void Blur()
    {
        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                float sum = 0f;
                float weight = 0f;
                for (int g = 0; g < gauss.Length; g++)
                {
                    GaussTile G = gauss[g];
                    int nx = x + G.x;
                    int nz = z + G.z;
                    bool inside = nx >= 0 && nx < size.x && nz >= 0 && nz < size.z;
                    sum += (inside ? fogMap[nx, nz].level : fogMap[x, z].level) * G.amount;
                    weight += G.amount;
                }
                float level = fogMap[x, z].level;
                camFog[x * size.z + z] = weight > 0f ? Mathf.Min(level, sum / weight) : level;
            }
        }
    }

    /// <summary>
    /// One quad over the fogged area, at sea level, whose texture coordinates span the output
    /// texture.
    /// </summary>
    void BuildMesh()
    {
        Vector3 min = new Vector3(paddedBounds.min.x - 0.5f, 0f, paddedBounds.min.z - 0.5f);
        Vector3 max = new Vector3(paddedBounds.min.x + size.x - 0.5f, 0f, paddedBounds.min.z + size.z - 0.5f);
        if (vertices == null)
        {
            vertices = new Vector3[4];
            uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        }
        vertices[0] = new Vector3(min.x, 0f, min.z);
        vertices[1] = new Vector3(min.x, 0f, max.z);
        vertices[2] = new Vector3(max.x, 0f, max.z);
        vertices[3] = new Vector3(max.x, 0f, min.z);

        if (fogMesh == null)
        {
            fogMesh = new Mesh();
            fogMesh.name = "Fog";
            meshFilter.sharedMesh = fogMesh;
        }
        fogMesh.vertices = vertices;
        fogMesh.uv = uv;
        fogMesh.triangles = triangles;
        fogMesh.RecalculateBounds();
        fogBounds = new Bounds((min + max) * 0.5f, max - min);
    }
}
