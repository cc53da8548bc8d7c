/*
 * Caches its Renderer when enabled and switches that renderer's shadow casting off.
 */
using UnityEngine;

public class Decoration : MonoBehaviour
{
    [System.NonSerialized]
    public new Renderer renderer;

    void OnEnable()
    {
        renderer = GetComponent<Renderer>();
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }
}
