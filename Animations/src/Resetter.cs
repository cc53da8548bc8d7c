using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a change behind a fade to an overlay: the overlay fades in, the change is made while the
/// screen is covered, and the overlay fades out again. While this runs, resetting is true and the
/// player's movement input is ignored.
/// </summary>
public class Resetter : MonoBehaviour
{
    public Simulator simulator;
    public CanvasGroup overlay;
    public float fadeTime = 0.25f;

    [System.NonSerialized]
    public bool resetting;

    /// <summary>
    /// Puts the current island back as it was when first reached. Does nothing while a transition
    /// runs or when the simulator has nothing to reset.
    /// </summary>
    public void ResetIsland()
    {
        if (resetting || !simulator.CanReset())
        {
            return;
        }

        Transition(() =>
        {
            simulator.Reset();
            Events.reset?.Invoke();
        });
    }

    public void Transition(System.Action onCovered)
    {
        if (resetting)
        {
            return;
        }
        StartCoroutine(TransitionCoroutine(onCovered));
    }

    IEnumerator TransitionCoroutine(System.Action onCovered)
    {
        resetting = true;
        yield return Fade(0f, 1f);
        onCovered();
        yield return Fade(1f, 0f);
        resetting = false;
    }

    IEnumerator Fade(float from, float to)
    {
        for (float elapsed = 0f; elapsed < fadeTime; elapsed += Time.unscaledDeltaTime)
        {
            overlay.alpha = Mathf.Lerp(from, to, elapsed / fadeTime);
            yield return null;
        }
        overlay.alpha = to;
    }
}
