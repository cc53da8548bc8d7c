/*
 * Survives scene loads, and after the active scene changes waits a few frames and destroys its own
 * object; OnDestroy removes the scene-change subscription.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashToMenu : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        SceneManager.activeSceneChanged += SceneManagerOnactiveSceneChanged;
    }

    private void SceneManagerOnactiveSceneChanged(Scene previous, Scene current)
    {
        StartCoroutine(WaitAFewFramesAndDestroy());
    }

    private System.Collections.IEnumerator WaitAFewFramesAndDestroy()
    {
        // Four yields, so destruction comes four frames after the scene change.
        int howMany = 4;
        while (howMany>0)
        {
            howMany--;
            yield return null;
        }
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= SceneManagerOnactiveSceneChanged;
    }

    private void Update()
    {
    }
}
