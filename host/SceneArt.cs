using UnityEngine;

/// <summary>
/// Gives the scene's art parts the renderers and materials that the scene files held (blank
/// placeholders): the interaction highlight, the ghost logs and rafts, the world map's water.
/// </summary>
static class SceneArt
{
    static Renderer Paint(GameObject go)
    {
        Renderer renderer = go.GetComponent<Renderer>();
        if (renderer == null)
            renderer = go.AddComponent<MeshRenderer>();
        if (renderer.sharedMaterial == null)
            renderer.sharedMaterial = new Material((Shader)null) { name = go.name };
        return renderer;
    }

    public static void Apply()
    {
        foreach (InteractionHighlight highlight in Object.FindObjectsOfType<InteractionHighlight>(true))
            Paint(highlight.highlight);
        foreach (GhostLogManager ghost in Object.FindObjectsOfType<GhostLogManager>(true))
            foreach (GameObject part in new[] { ghost.bigLog, ghost.smallLog, ghost.bigRaft1, ghost.bigRaft2, ghost.smallRaft1, ghost.smallRaft2 })
            {
                Paint(part);
                if (part.GetComponent<MeshFilter>() == null)
                    part.AddComponent<MeshFilter>();
            }
        foreach (Worldmap worldmap in Object.FindObjectsOfType<Worldmap>(true))
            Wire.Set(worldmap, "waterRenderer", Paint(Wire.Child(worldmap.gameObject, "waterRenderer")));
    }
}
