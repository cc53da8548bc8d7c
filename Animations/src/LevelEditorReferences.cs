using UnityEngine;

/// <summary>
/// Assets that the editing and solving tools draw their overlays with.
/// </summary>
[CreateAssetMenu(fileName = "Level Editor References", menuName = "Level Editor References")]
public class LevelEditorReferences : ScriptableObject
{
    public GameObject quad;
    public Material shouldBeWaterMaterial;
    public Material shouldBeLandMaterial;
}
