using System;
using UnityEngine;

/// <summary>
/// A pool of mesh renderers made from one prefab; mesh is the prefab's mesh, for baking without
/// an instance.
/// </summary>
[Serializable]
public class MeshRendererPool : GameObjectPool<MeshRenderer> {
    public Mesh mesh {
        get { return prefab.GetComponent<MeshFilter>().sharedMesh; }
    }

    public MeshRendererPool() {
    }

    public MeshRendererPool(GameObject prefab) : base(prefab) {
    }
}
