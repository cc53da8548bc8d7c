/*
 * Replaces its piece's obstacle model each time the piece raises onRedraw. It destroys any
 * previous model, then picks a prefab list from the island's biome, or the default biome, by
 * obstacle type, piece height and whether the piece sits at y 0. The prefab and its facing both
 * come from the piece's noise. The new model's renderers join the piece's renderers, and its first
 * mesh gets a convex collider on layer 8.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Piece))]
public class SpawnRandomObstacle : MonoBehaviour
{
    /// <summary>
    /// Optional parent for the model; when unset, the component's own transform is used.
    /// </summary>
    [SerializeField] private Transform container = null;
    [SerializeField] private Type type = Type.Rock;
    
    private GameObject obstacle = null;

    private Piece piece = null;

    public Type ObstacleType { get { return type; } }

    private void OnEnable()
    {
        // The listener is added on every enable and removed on disable, so only one subscription
        // exists at a time.
        piece = GetComponent<Piece>();
        piece.onRedraw.AddListener(SpawnPrefab);
    }

    private void OnDisable()
    {
        piece.onRedraw.RemoveListener(SpawnPrefab);
        piece = null;
    }

    private void DestroyObstacle()
    {
        if (obstacle == null)
        {
            return;
        }

        // The model's renderers are removed from the piece before the model is destroyed.
        foreach (var renderer in obstacle.GetComponentsInChildren<Renderer>())
        {
            piece.renderers.Remove(renderer);
        }

        Destroy(obstacle);
        obstacle = null;
    }

    private void SpawnPrefab()
    {
        DestroyObstacle();
        
        List<GameObject> prefabList = GetPrefabList();
        if (prefabList == null || prefabList.Count == 0)
        {
            // The message names the biome that was searched.
            Biome biome = (piece.island != null) ? piece.island.biome : Biomes.Default;
            Debug.LogError($"No prefabs found for obstacle of height {piece.height} in {biome.name}");
            return;
        }

        // Same clamped pick as for other prefabs: 4 prefabs and noise 0.9 give floor(3.6) = 3.
        int index = Mathf.Min(prefabList.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, prefabList.Count, piece.GetNoise(97))));
        GameObject prefab = prefabList[index];

        // Raised land turns only to the four cardinal directions; rocks use the compass set.
        Vector3i[] directions = (type == Type.RaisedLand)
            ? Vector3i.cardinals : Vector3i.compass;
        Quaternion rotation = Quaternion.LookRotation(directions[Mathf.FloorToInt(Mathf.Lerp(0, directions.Length, piece.GetNoise(29)))].ToVector3());

        Transform container = this.container ? this.container : transform;
        obstacle = Instantiate(prefab);
        obstacle.transform.SetParent(container, true);
        // Keeps the prefab's offset relative to the container, and the line after next rotates
        // that offset with the model.
        obstacle.transform.position += container.position;
        obstacle.transform.rotation = rotation * obstacle.transform.rotation;
        obstacle.transform.localPosition = rotation * obstacle.transform.localPosition;

        foreach (var renderer in obstacle.GetComponentsInChildren<Renderer>())
        {
            piece.renderers.Add(renderer);
        }

        MeshFilter meshFilter = obstacle.GetComponentInChildren<MeshFilter>();
        if (meshFilter != null)
        {
            // Only the first MeshFilter found gets a collider.
            MeshCollider meshCollider = meshFilter.gameObject.AddComponent<MeshCollider>();
            meshCollider.convex = true;
            meshCollider.sharedMesh = meshFilter.sharedMesh;
            meshCollider.gameObject.layer = 8;
        }
    }

    private List<GameObject> GetPrefabList()
    {
        Biome biome = (piece.island != null) ? piece.island.biome : Biomes.Default;
        switch (type)
        {
            case Type.Rock:
            {
                if (piece.height == 2)
                {
                    // At y 0 the submerged set is used if it has any prefabs; otherwise the normal
                    // set is used.
                    return (piece.position.y == 0 && biome.obstacle2Submerged.prefabs.Count != 0) ? biome.obstacle2Submerged.prefabs : biome.obstacle2.prefabs;
                }
                else if (piece.height == 4)
                {
                    return (piece.position.y == 0 && biome.obstacle4Submerged.prefabs.Count != 0) ? biome.obstacle4Submerged.prefabs : biome.obstacle4.prefabs;
                }
                else if (piece.height == 6)
                {
                    return (piece.position.y == 0 && biome.obstacle6Submerged.prefabs.Count != 0) ? biome.obstacle6Submerged.prefabs : biome.obstacle6.prefabs;
                }
                // Other heights fall through to null, which SpawnPrefab reports as an error.
                break;
            }
            case Type.RaisedLand:
            {
                if (piece.height == 2)
                {
                    return biome.raisedLand2.prefabs;
                }
                break;
            }
        }
        
        return null;
    }

    public enum Type { Rock, RaisedLand }
}
