using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scatters small decorations (grass, flowers, pebbles) over an island's free land before its mesh
/// is baked. Each group places clusters on land tiles that nothing decoration-blocking stands on,
/// keeping clusters apart by the group's avoidance radius. The layout is seeded by the island id,
/// so an island looks the same every time it is drawn.
/// </summary>
public class Decorator : MonoBehaviour
{
    public List<DecorationGroup> decorationGroups = new List<DecorationGroup>();

    private readonly HashSet<(int, int)> blocked = new HashSet<(int, int)>();
    private readonly List<Piece> freeLand = new List<Piece>();
    private readonly List<Vector3> clusterCentres = new List<Vector3>();

    public void SpawnAdditionalDecorationsOnIsland(Island island)
    {
        var board = island.board;
        blocked.Clear();
        freeLand.Clear();

        for (int i = 0; i < board.Count; i++)
        {
            var piece = board[i];
            if (piece.type == PieceType.Land || !piece.BlocksLandDecoration())
            {
                continue;
            }
            var b = piece.bounds;
            for (int x = b.min.x; x <= b.max.x; x++)
            {
                for (int z = b.min.z; z <= b.max.z; z++)
                {
                    blocked.Add((x, z));
                }
            }
        }

        for (int i = 0; i < board.Count; i++)
        {
            var piece = board[i];
            if (piece.type == PieceType.Land && !piece.BlocksLandDecoration() && !blocked.Contains((piece.position.x, piece.position.z)))
            {
                freeLand.Add(piece);
            }
        }

        var random = new System.Random(island.id.uid);
        foreach (var group in decorationGroups)
        {
            SpawnGroup(island, group, random);
        }
    }

    private void SpawnGroup(Island island, DecorationGroup group, System.Random random)
    {
        if (group.prefabPools == null || group.prefabPools.Count == 0 || freeLand.Count == 0)
        {
            return;
        }

        clusterCentres.Clear();
        var order = new List<Piece>(freeLand);
        // Fisher-Yates, so every tile is tried once in a seeded order.
        for (int i = order.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            var swap = order[i];
            order[i] = order[j];
            order[j] = swap;
        }

        foreach (var land in order)
        {
            if (random.NextDouble() > group.successRate)
            {
                continue;
            }

            var centre = land.top.ToVector3();
            if (group.spawnBehaviour == DecorationGroup.SpawnBehaviour.PositiveCorners)
            {
                centre += new Vector3(0.5f, 0f, 0.5f);
            }
            else
            {
                centre += new Vector3(Range(random, -0.5f, 0.5f), 0f, Range(random, -0.5f, 0.5f));
            }

            float avoidance = Range(random, group.minAvoidanceRadius, group.maxAvoidanceRadius);
            bool tooClose = false;
            foreach (var other in clusterCentres)
            {
                if ((other - centre).sqrMagnitude < avoidance * avoidance)
                {
                    tooClose = true;
                    break;
                }
            }
            if (tooClose)
            {
                continue;
            }
            clusterCentres.Add(centre);

            int count = Mathf.RoundToInt(Mathf.Lerp(group.minClusterCount, group.maxClusterCount, Evaluate(group.clusterCountFrequency, (float)random.NextDouble())));
            var pool = PickPool(group, random);
            for (int i = 0; i < count; i++)
            {
                if (group.mixClusters)
                {
                    pool = PickPool(group, random);
                }
                if (pool == null)
                {
                    continue;
                }

                float angle = Range(random, 0f, 360f);
                float radius = i == 0 ? 0f : Range(random, group.minClusterRadiusOffset, group.maxClusterOffsetRadius);
                var offset = Quaternion.Euler(0f, angle, 0f) * Vector3.forward * radius;

                var instance = pool.Auto();
                var t = instance.value.transform;
                t.position = centre + offset;
                t.rotation = group.randomRotation ? Quaternion.Euler(0f, Range(random, 0f, 360f), 0f) : pool.prefab.transform.rotation;
                t.localScale = Vector3.one * Range(random, group.minScale, group.maxScale);
                island.meshBaker.Add(instance);
            }
        }
    }

    /// <summary>
    /// The frequency curve maps a uniform number onto 0..1, weighting which prefab in the list is
    /// picked.
    /// </summary>
    private static MeshRendererPool PickPool(DecorationGroup group, System.Random random)
    {
        float t = Evaluate(group.prefabFrequency, (float)random.NextDouble());
        int index = Mathf.Clamp(Mathf.FloorToInt(t * group.prefabPools.Count), 0, group.prefabPools.Count - 1);
        var pool = group.prefabPools[index];
        return pool != null && pool.IsValid() ? pool : null;
    }

    private static float Evaluate(AnimationCurve curve, float t)
    {
        return curve != null && curve.length > 0 ? Mathf.Clamp01(curve.Evaluate(t)) : t;
    }

    private static float Range(System.Random random, float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}
