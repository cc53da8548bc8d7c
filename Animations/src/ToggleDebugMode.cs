/*
 * Finds the scene's FPSCounter each time it is enabled; Toggle has an empty body.
 */
using UnityEngine;

public class ToggleDebugMode : MonoBehaviour
{
    private FPSCounter fpsCounter;

    private void OnEnable()
    {
        fpsCounter = FindObjectOfType<FPSCounter>();
    }

    public void Toggle()
    {
    }
}
