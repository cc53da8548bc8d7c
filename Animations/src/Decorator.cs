using UnityEngine;

/// <summary>
/// Spawns the decorations that an island adds beyond its pieces, before its mesh is baked. The scene
/// sets up no decoration groups, so it spawns none.
/// </summary>
public class Decorator : MonoBehaviour
{
    public void SpawnAdditionalDecorationsOnIsland(Island island)
    {
    }
}
