using UnityEngine;

/// <summary>
/// The frame rate counter that the debug mode looks up; the scene holds none.
/// </summary>
public class FPSCounter : MonoBehaviour
{
}
