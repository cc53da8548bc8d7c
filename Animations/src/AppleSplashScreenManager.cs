/*
 * Plays a startup splash sequence from a coroutine started in Start: a black screen hold, a fade
 * of the black background while the loading panel fades in, a skippable studio logo hold, and a
 * cross-fade to the transition logo. It then loads the "Play" scene asynchronously, keeping
 * activation off until the loading panel has faded out. FadeGroup and Remap drive every alpha
 * change. The transition screen is left visible for FadeOutStudioLogoTransitionScreen to fade.
 */
using System.Collections;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AppleSplashScreenManager : MonoBehaviour
{
    /// <summary>
    /// Durations in seconds for the steps of the splash sequence.
    /// </summary>
    private float initialBlackScreenTime = 2;
    private float logoFadeInTime = 1.5f;
    private float logoFadeOutTime = 1.5f;
    private float studioLogoHoldDuration = 2;
    private float beforeTransitionBlackScreenTime = 1;
    private float transitionScreenHoldTime = 0.1f;

    private const float InterstitialBlackScreenTime = 1f;
    private float loadScreenFadeInTime = 1f;
    private float loadScreenFadeOutTime = 2f;

    public CanvasGroup gameTransitionScreen;
    [SerializeField] private CanvasGroup gameTransitionLogo;
    [SerializeField] private CanvasGroup studioSplashLogo;
    public CanvasGroup blackBackground;
    [SerializeField] private LoadingPanel loadingPanel;
    [SerializeField]private CanvasGroup appleArcadeSplashScreen;

    private bool canSkipAppleArcadeLogo = false;

    public bool TransitionScreenHeld => transitionScreenHeld;

    private const float AppleArcadeSplashScreenDisplayDuration = 2f;

    /// <summary>
    /// Set by HandleException, whose parameters match Unity's log callback signature.
    /// </summary>
    private static string loggedError;
    private static bool showSplashLog = false;

    private bool transitionScreenHeld = false;

    private void Awake()
    {
    }

    private static void HandleException(string condition, string stackTrace, LogType type)
    {
        loggedError = condition;
    }

    private void Start()
    {
        // Hide mouse
        Cursor.visible = false;

        // Set initial states
        gameTransitionScreen.alpha = 1;
        gameTransitionLogo.alpha = 0;
        studioSplashLogo.alpha = 1;
        appleArcadeSplashScreen.alpha = 0;
        blackBackground.alpha = 1;

        // True only when the PlayerPrefs key "ShownArcadeLogo" holds 1; a missing key reads as 0.
        canSkipAppleArcadeLogo = PlayerPrefs.GetInt("ShownArcadeLogo", 0) == 1;
        transitionScreenHeld = false;

        StartCoroutine(ShowStudioSplashAndLoadStartScreen());
    }

    private IEnumerator ShowStudioSplashAndLoadStartScreen()
    {
        float delaySeconds = 0;

        // How long to hold a plain black screen for.
        SplashLog("Show black screen for " + initialBlackScreenTime + " seconds - Time: " + Time.time);
        yield return new WaitForSeconds(initialBlackScreenTime);

        // How long to hold the black screen before the transition.
        SplashLog("StudioLogoScreenManager: Show before transition screen for " + beforeTransitionBlackScreenTime + " seconds - Time: " + Time.time);
        yield return new WaitForSeconds(beforeTransitionBlackScreenTime);

        yield return FadeGroup(blackBackground, 1f, 0f, loadScreenFadeInTime);
        blackBackground.alpha = 0f;
        // Started without waiting, so the loading panel fades in while the studio logo is held;
        // the later loops wait on isFading.
        StartCoroutine(loadingPanel.FadeInLoadingScreen(true));

        delaySeconds = studioLogoHoldDuration;

        // Counts down with unscaled time, so the hold still ends when Time.timeScale is 0. At 60
        // fps a 2-second hold runs about 120 frames. Input sets the counter to -1, which ends the
        // loop on the next check.
        while (delaySeconds >= 0)
        {
            delaySeconds -= Time.unscaledDeltaTime;
            yield return null;

            // Skip this screen when touch, controller or mouse input detected.
            if (Input.touchCount > 0 || (ReInput.isReady && ReInput.controllers.GetAnyButtonDown()) || Input.GetMouseButtonDown(0))
            {
                delaySeconds = -1f;
            }
        }

        yield return FadeGroup(studioSplashLogo, 1f, 0f, loadScreenFadeInTime);
        studioSplashLogo.alpha = 0f;
        
        yield return FadeGroup(gameTransitionLogo, 0f, 1f, loadScreenFadeInTime);
        gameTransitionLogo.alpha = 1;

        // Wait for set amount of time to keep the transition logo on screen.
        yield return new WaitForSeconds(transitionScreenHoldTime);
        blackBackground.alpha = 0f;
        // TransitionScreenHeld exposes this flag once the transition logo is fully shown.
        transitionScreenHeld = true;
        Cursor.visible = true;

        // Start loading start screen in background and by default prevent the new scene from activating by setting allowSceneActivation to false
        var loadSceneOperation = SceneManager.LoadSceneAsync("Play");
        loadSceneOperation.allowSceneActivation = false;

        // Wait until scene has loaded.
        while (loadSceneOperation.progress < 0.9f || loadingPanel.isFading)
        {
            yield return null;
        }

        StartCoroutine(loadingPanel.FadeOutLoadingScreen(true));
        while (loadingPanel.isFading)
        {
            yield return null;
        }

        // Activating only after the fade-out keeps the new scene from appearing mid-fade.
        loadSceneOperation.allowSceneActivation = true;
    }

    IEnumerator FadeGroup(CanvasGroup _group, float _from, float _to, float _fadeTime)
    {
        float currentTime = 0;
        // Uses scaled time, unlike the logo hold. A fade time of 0 or less skips the loop and
        // snaps straight to _to. With a fade time of 1.5 s and 0.75 s elapsed, Remap gives 0.5, so
        // alpha sits halfway.
        while (currentTime < _fadeTime)
        {
            currentTime += Time.deltaTime;
            _group.alpha = Mathf.Lerp(_from, _to, Remap(currentTime, 0, _fadeTime, 0f, 1));
            yield return null;
        }
        // The last frame can overshoot the fade time. Mathf.Lerp clamps its t, and this line pins
        // the exact end value.
        _group.alpha = _to;
    }

    public IEnumerator FadeOutStudioLogoTransitionScreen()
    {
        yield return FadeGroup(gameTransitionScreen, 1f, 0f, loadScreenFadeOutTime);
    }

    static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Linear map from one range to another. It divides by zero when from1 equals to1, which
        // FadeGroup avoids because a zero fade time never enters its loop.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    public static void SplashLog(string format, params object[] args)
    {
        if (showSplashLog)
        {
            // Only logs when showSplashLog is true. The colour tag is rich text for the Unity
            // console.
            Debug.LogFormat("<color=orange>SPLASH-></color> " + format, args);
        }
    }
}
