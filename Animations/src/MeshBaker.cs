/*
 * Collects renderers, pooled renderer instances and bare mesh-plus-pose records, then merges their
 * meshes into one mesh shown by this object's MeshFilter. Callers Add sources, may call Mix to
 * capture meshes and world poses into combine instances, and then call Bake to build the merged
 * mesh. Mix destroys or disposes the source objects and empties the queues. Bake mixes first when
 * anything was added since the last Mix. Unbake and OnDestroy destroy the built mesh and detach it
 * from the filter.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(Renderer))]
public class MeshBaker : MonoBehaviour
{
    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    // Unsaved resources
    [System.NonSerialized] private Mesh mesh;

    /// <summary>
    /// Filled by Mix and kept after baking, so Unbake followed by Bake rebuilds the same mesh
    /// without mixing again.
    /// </summary>
    private CombineInstance[] combineInstances;
    private List<Renderer> unbakedRenderers;
    private List<GameObjectPool<MeshRenderer>.Instance> unbakedPooledRenderers;
    private List<Dough> unbakedDoughs;

    /// <summary>
    /// Cleared by every Add, so the next Bake calls Mix before building.
    /// </summary>
    private bool mixed;
    private bool baked;
    /// <summary>
    /// Set by Mix and cleared by Bake; Bake skips rebuilding only while this is false and a baked
    /// mesh exists.
    /// </summary>
    private bool mixedSinceBake;

    private void Awake()
    {
        mixed = false;
        baked = false;
        unbakedRenderers = new List<Renderer>();
        unbakedPooledRenderers = new List<GameObjectPool<MeshRenderer>.Instance>();
        unbakedDoughs = new List<Dough>(64);
    }

    private void OnDestroy()
    {
        DestroyBakedMesh();
    }

    public bool IsBaked()
    {
        return baked;
    }

    public void Add(Renderer renderer)
    {
        unbakedRenderers.Add(renderer);
        mixed = false;
    }

    public void Add(List<Renderer> renderers)
    {
        unbakedRenderers.AddRange(renderers);
        mixed = false;
    }

    public void Add(GameObjectPool<MeshRenderer>.Instance instance)
    {
        unbakedPooledRenderers.Add(instance);
        mixed = false;
    }

    public void Add(List<GameObjectPool<MeshRenderer>.Instance> instances)
    {
        unbakedPooledRenderers.AddRange(instances);
        mixed = false;
    }

    public void Add(Dough dough)
    {
        unbakedDoughs.Add(dough);
        mixed = false;
    }

    public void Mix()
    {
        mixed = true;
        mixedSinceBake = true;
        // One slot per queued source, sized before the loops fill it in queue order.
        combineInstances = new CombineInstance[unbakedRenderers.Count + unbakedPooledRenderers.Count + unbakedDoughs.Count];

        int index = 0;
        foreach (Renderer renderer in unbakedRenderers)
        {
            CreateCombineInstance(renderer, index++);
            // The source object is destroyed once its mesh and pose are captured.
            Destroy(renderer.gameObject);
        }
        foreach (GameObjectPool<MeshRenderer>.Instance instance in unbakedPooledRenderers)
        {
            if (instance != null)
            {
                CreateCombineInstance(instance.value, index++);
                instance.Dispose();
            }
        }
        foreach (Dough dough in unbakedDoughs)
        {
            combineInstances[index++] = new CombineInstance
            {
                mesh = dough.mesh,
                transform = transform.worldToLocalMatrix * Matrix4x4.TRS(dough.position, dough.rotation, dough.localScale)
            };
        }

        // Emptied so a later Mix does not capture the same sources twice.
        unbakedRenderers.Clear();
        unbakedPooledRenderers.Clear();
        unbakedDoughs.Clear();
    }
    
    public void Bake()
    {
        // After Mix then Bake, a second Bake returns here; Add then Bake, or Mix then Bake,
        // rebuilds.
        if (mixed && baked && !mixedSinceBake)
        {
            return;
        }

        if (!mixed)
        {
            Mix();
        }

        Unbake();
        baked = true;
        mixedSinceBake = false;
        mesh = new Mesh();
        // mergeSubMeshes true folds everything into one submesh, and useMatrices true applies each
        // instance's transform.
        mesh.CombineMeshes(combineInstances, true, true);
        meshFilter.sharedMesh = mesh;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void CreateCombineInstance(Renderer renderer, int index)
    {
        MeshFilter rendererMeshFilter = renderer.GetComponent<MeshFilter>();
        if (rendererMeshFilter == null)
        {
            return;
        }
        combineInstances[index] = new CombineInstance
        {
            mesh = rendererMeshFilter.sharedMesh,
            transform = transform.worldToLocalMatrix * renderer.transform.localToWorldMatrix
        };
    }

    public void Unbake()
    {
        if (!baked)
        {
            return;
        }

        baked = false;
        DestroyBakedMesh();
    }

    private void ClearBakedMesh()
    {
        if (mesh == null)
        {
            return;
        }

        mesh.Clear();
    }

    private void DestroyBakedMesh()
    {
        if (mesh == null)
        {
            return;
        }

        Destroy(mesh);
        mesh = null;
        // Cleared so the filter no longer references the destroyed mesh.
        meshFilter.sharedMesh = null;
    }

    /// <summary>
    /// A mesh and a world pose to merge without any GameObject behind it.
    /// </summary>
    public struct Dough
    {
        public Mesh mesh;
        public Vector3 position;
        public Vector3 localScale;
        public Quaternion rotation;
    }
}
