using UnityEngine;

/// <summary>
/// Marks levels that belong together, such as the parts of one area that the camera frames as a
/// whole. Levels of a group share the same asset; it is only compared.
/// </summary>
public class SerializedLevelGroup : ScriptableObject
{
}
