/*
 * Serializable settings for one decoration group: prefab pools and frequency curves, a spawn
 * behaviour, rotation and mixing flags, and min/max pairs for avoidance radius, scale, cluster
 * count and cluster offset.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DecorationGroup
{
    public enum SpawnBehaviour
    {
        Scatter,
        PositiveCorners,
    }

    public List<MeshRendererPool> prefabPools;
    public AnimationCurve prefabFrequency;
    public bool randomRotation;

    public AnimationCurve clusterCountFrequency;
    public bool mixClusters;

    public SpawnBehaviour spawnBehaviour;

    public float minAvoidanceRadius = 9;
    public float maxAvoidanceRadius = 12;

    [Range(0, 1)]
    public float successRate = 1;

    public float minScale = 1;
    public float maxScale = 1;

    public int minClusterCount = 1;
    public int maxClusterCount = 3;

    public float minClusterRadiusOffset = 0.05f;
    public float maxClusterOffsetRadius = 0.1f;
}
