/*
 * Moves a prompt along a spherical arc from start to finish at parameter t each LateUpdate. It
 * also sets the renderer's _Color alpha to alpha × visibility × the colour's original alpha,
 * through a MaterialPropertyBlock. FadeIn and FadeOut share one coroutine slot, so starting either
 * one stops the other. Fade-in hides the prompt, waits, restarts the Swipe animation and then
 * shows it at full visibility. Fade-out ramps visibility down to zero and then deactivates the
 * GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Voltage;

public class SwipePrompt : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Transform promptTransform;

    [SerializeField]
    private MeshRenderer promptRenderer;

    [SerializeField]
    private float fadeInDelay = 1.0f;

    [SerializeField]
    private float fadeOutTime = 0.25f;

    public Vector3 start;
    public Vector3 finish;
    public float t;

    public float alpha;

    private bool quitting;
    private float visibility;

    public Color color;
    /// <summary>
    /// The inspector alpha is captured once in Awake, because LateUpdate overwrites color.a every
    /// frame and would otherwise compound the product.
    /// </summary>
    private float colorA;

    private MaterialPropertyBlock propertyBlock;

    private Coroutine transition;

    private void Awake()
    {
        propertyBlock = new MaterialPropertyBlock();
        colorA = color.a;
    }

    private void OnEnable()
    {
    }

    private void OnApplicationQuit()
    {
        quitting = true;
    }

    public void FadeIn(float delay = 0.0f)
    {
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        StartTransition(FadeInTransition(delay));
    }

    public void FadeOut()
    {
        // While the application is quitting no fade-out coroutine is started; the object is left
        // as it is.
        if (quitting || gameObject.activeInHierarchy == false)
        {
            return;
        }

        StartTransition(FadeOutTransition());
    }

    private void LateUpdate()
    {
        promptTransform.position = Vector3.SlerpUnclamped(start, finish, t);

        // Example: alpha 1, visibility 0.5 and an original alpha of 0.8 give a final alpha of 0.4.
        color.a = alpha * visibility * colorA;
        propertyBlock.SetColor("_Color", color);
        promptRenderer.SetPropertyBlock(propertyBlock);
    }

    private void StartTransition(IEnumerator enumerator)
    {
        // Stopping the running coroutine first keeps a fade-in and a fade-out from writing
        // visibility in the same frame.
        StopTransition();
        transition = StartCoroutine(enumerator);
    }

    private void StopTransition()
    {
        if (transition == null)
        {
            return;
        }

        StopCoroutine(transition);
        transition = null;
    }

    private IEnumerator FadeInTransition(float delay)
    {
        // Total wait is the serialized delay plus the caller's delay: 1.0 + 0.5 shows the prompt
        // 1.5 s after the call.
        float start = Time.time + fadeInDelay + delay;
        // Zero visibility keeps the prompt invisible for the whole wait.
        visibility = 0.0f;

        while (Time.time < start)
        {
            yield return null;
        }

        animator.Play("Swipe", -1, 0.0f);
        visibility = 1.0f;
        // Clearing the handle stops a later StopTransition from stopping a coroutine that has
        // already finished.
        transition = null;
    }

    private IEnumerator FadeOutTransition()
    {
        float initialVisibility = visibility;
        float start = Time.time;
        // Duration scales with the starting visibility: at 0.4 and fadeOutTime 0.25 the fade lasts
        // 0.1 s. At 0 the loop is skipped and the object deactivates at once.
        float finish = start + fadeOutTime * initialVisibility;

        while (Time.time < finish)
        {
            visibility = Mathf.Lerp(
                initialVisibility,
                0.0f,
                Mathf.InverseLerp(start, finish, Time.time));
            yield return null;
        }

        visibility = 0.0f;
        transition = null;

        gameObject.SetActive(false);
    }
}
