/*
 * Plays the forward-select sound when this component is enabled or disabled, with the disable
 * sound skipped while the game is quitting. Update turns the component off once the parent
 * CanvasGroup's alpha starts to fall, so a fade-out plays the sound once.
 */
using UnityEngine;

public class PlaySoundsOnEnableDisable : MonoBehaviour
{
    private bool playOnEnable = true;
    private bool playOnDisable = true;

    public CanvasGroup canvasGroup;

    private float prevAlpha;

    void Start()
    {

    }

    void OnEnable()
    {
        canvasGroup = GetComponentInParent<CanvasGroup>();
        // Starting from 0 means the first Update cannot see a drop, because alpha is never below
        // 0.
        prevAlpha = 0f;
        if (playOnEnable)
        {
            Globals.sounds.forwardSelect.Play();
        }
    }

    void OnDisable()
    {
        prevAlpha = 0f;
        if (playOnDisable && !Globals.quitting)
        {
            Globals.sounds.forwardSelect.Play();
        }
    }

    void Update()
    {
        if (prevAlpha > canvasGroup.alpha)
        {
            // Setting enabled to false runs OnDisable, which plays the sound.
            enabled = false;
        }
        prevAlpha = canvasGroup.alpha;
    }
}
