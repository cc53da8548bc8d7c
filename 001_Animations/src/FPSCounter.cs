using UnityEngine;

/// <summary>
/// Shows the frame rate, averaged over half a second, in the corner of the screen.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    public float updateInterval = 0.5f;

    public float fps { get; private set; }

    int frames;
    float elapsed;

    void Update()
    {
        frames++;
        elapsed += Time.unscaledDeltaTime;
        if (elapsed >= updateInterval)
        {
            fps = frames / elapsed;
            frames = 0;
            elapsed = 0f;
        }
    }

    void OnGUI()
    {
        GUILayout.Box(fps.ToString("0") + " FPS");
    }
}
