/*
 * Shows and hides a loading overlay: a CanvasGroup fades the whole panel, then a circle image
 * fades in while its cover image spins, and hiding reverses those steps. Both public methods
 * return enumerators that the caller runs as coroutines; Awake deactivates this object, so they
 * must be started from a behaviour on an active object. All timing uses unscaled time, so fades
 * and the spin still advance when Time.timeScale is zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour
{
	[SerializeField] private float fadeInTime = 1f;
	[SerializeField] private float fadeOutTime = 1f;

	[SerializeField] private float fadeInIconTime = 0.75f;
	[SerializeField] private float fadeOutIconTime = 0.75f;

	/// <summary>
	/// True while either fade coroutine runs, so callers can poll it to wait for the transition to
	/// end.
	/// </summary>
	public bool isFading;

	public Color loadCircleColor;
	public Color loadCoverColor;

	private CanvasGroup group;

	public Image loadingCircle;
	public Image loadingCircleCover;

	public GameObject goBackground;

	public float iconZRotationIncreaseAmount = 100;

	/// <summary>
	/// Gates the spin in Update: set once the circle appears and cleared as fading out begins.
	/// </summary>
	private bool circleActive;

	private bool panelActive;

	public bool PanelActive {
		get { return panelActive; }
	}

	private void Awake()
	{
		group = GetComponent<CanvasGroup>();
		// The panel starts hidden until FadeInLoadingScreen reactivates it.
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if (circleActive)
		{
			// Turns the cover by iconZRotationIncreaseAmount degrees per real second, e.g. 100
			// degrees each second at the default.
			loadingCircleCover.transform.Rotate(Vector3.forward * Time.unscaledDeltaTime * iconZRotationIncreaseAmount);
		}
	}

	public IEnumerator FadeInLoadingScreen(bool fade = true)
	{
		// Passing false gives zero durations, so each fade below jumps straight to its end value.
		float _fadeInTime   = fade ? fadeInTime : 0;
		float _fadeInIconTime = fade ? fadeInIconTime : 0;

		AppleSplashScreenManager.SplashLog("LoadingPanel - FadeInLoadingScreen");

		gameObject.SetActive(true);
		panelActive = true;

		AppleSplashScreenManager.SplashLog("LoadingPanel: FadeInLoadingScreenRoutine");
		isFading = true;

		loadingCircle.gameObject.SetActive(false);
		loadingCircleCover.gameObject.SetActive(false);

		// Fade in panel
		yield return FadeGroup(0, 1, _fadeInTime);
		loadingCircle.gameObject.SetActive(true);
		loadingCircleCover.gameObject.SetActive(true);

		loadingCircleCover.color = loadCoverColor;

		circleActive             = true;

		// Fade in cicle
		float currentTime        = 0;
		// Keeps Remap from dividing by zero when no icon fade is wanted.
		if (_fadeInIconTime > 0)
		{
			while (currentTime < _fadeInIconTime)
			{
				currentTime += Time.unscaledDeltaTime;
				// currentTime can overshoot on the last frame, e.g. Remap(0.9, 0, 0.75, 0, 1)
				// gives 1.2, but Mathf.Lerp clamps it so alpha stays 1.
				loadingCircle.color = new Color(loadCircleColor.r, loadCircleColor.g, loadCircleColor.b, Mathf.Lerp(0, 1, Remap(currentTime, 0, _fadeInIconTime, 0, 1)));

				yield return null;
			}
		}
		else
			loadingCircle.color = new Color(loadCircleColor.r, loadCircleColor.g, loadCircleColor.b, 1);

		isFading = false;
	}

	public IEnumerator FadeOutLoadingScreen(bool fade = true)
	{
		float _fadeOutTime = fade ? fadeOutTime : 0;
		float _fadeOutIconTime =  fade ? fadeOutIconTime : 0;

		isFading          = true;
		circleActive      = false;
		// Fade out cicle
		float currentTime = 0;
		while (currentTime < _fadeOutIconTime)
		{
			currentTime += Time.unscaledDeltaTime;

			loadingCircle.color = new Color(loadCircleColor.r, loadCircleColor.g, loadCircleColor.b,
				Mathf.Lerp(1, 0, Remap(currentTime, 0, _fadeOutIconTime, 0, 1)));
			loadingCircleCover.color = new Color(loadCoverColor.r, loadCoverColor.g, loadCoverColor.b,
				Mathf.Lerp(1, 0, Remap(currentTime, 0, _fadeOutIconTime, 0, 1)));

			yield return null;
		}

		// Fade out panel
		yield return FadeGroup(1, 0, _fadeOutTime);
		panelActive = false;
		gameObject.SetActive(false);

		isFading = false;
	}

	private IEnumerator FadeGroup(float _from, float _to, float _fadeTime)
	{
		AppleSplashScreenManager.SplashLog("LoadingPanel: FadeGroup");

		float currentTime = 0;
		while (currentTime < _fadeTime)
		{
			currentTime  += Time.unscaledDeltaTime;
			group.alpha = Mathf.Lerp(_from, _to, Remap(currentTime, 0, _fadeTime, 0, 1));

			yield return null;
		}

		// Needed for a zero duration, where the loop never runs.
		group.alpha = _to;
	}

	private static float Remap(float value, float from1, float to1, float from2, float to2)
	{
		// Maps value linearly from from1..to1 onto from2..to2; equal from1 and to1 would divide by
		// zero, which the callers' loop conditions avoid.
		return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
	}
}
