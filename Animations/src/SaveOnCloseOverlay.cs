/*
 * Shows a full-screen overlay with a spinning loading circle during quit. StartQuit enables the
 * object and fades its canvas group in, then the circle. FinishQuit cancels any running fade and
 * reverses the order: circle first, then group, then it disables the object. Update spins the
 * circle cover while circleActive is set. All timing uses unscaled time, so the animation runs
 * even when Time.timeScale is 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SaveOnCloseOverlay : MonoBehaviour
{
	public bool isFading;
	public Color loadCircleColor;
	public Color loadCoverColor;

	//Reference Slots - Needs to be Manually Set
	public Image loadingCircle, loadingCircleCover;
	[SerializeField]private CanvasGroup canvasGroup;

	[SerializeField] private float fadeInTime = 1f, fadeOutTime = 1f;
	[SerializeField] private float fadeInIconTime = 0.75f, fadeOutIconTime = 0.75f;
	public float iconZRotationIncreaseAmount = 100;

	private bool circleActive;
	Color tempColor;

	private bool panelActive;
	public bool PanelActive { get { return panelActive; } }

	private void Update()
	{
		if (circleActive)
		{
			// The rate is in degrees per second about Z. At 100 with a 0.02 s frame, the cover
			// turns 2 degrees.
			loadingCircleCover.transform.Rotate(Time.unscaledDeltaTime * iconZRotationIncreaseAmount * Vector3.forward);
		}

		if (EventSystem.current != null)
		{
			if (EventSystem.current.currentSelectedGameObject != null)
			{
				// Clears any UI selection every frame while the overlay is active, so navigation
				// input can't act on controls beneath it.
				EventSystem.current.SetSelectedGameObject(null);
			}
		}
	}

	#region Public methods

	public void StartQuit()
	{
		// Repeat calls are ignored while the overlay is shown, so a second fade-in never starts.
		if (gameObject.activeSelf) return;
		gameObject.SetActive(true);
		StartCoroutine(FadeInSaveScreen(true));
	}

	public void FinishQuit()
	{
		// Stops a fade-in that is still running, so it can't keep writing alpha while the fade-out
		// runs.
		StopAllCoroutines();
		StartCoroutine(FadeOutLoadingScreen());
	}

	#endregion

	#region Fading Coroutines

	public IEnumerator FadeInSaveScreen(bool fade = true)
	{
		float _fadeInTime = fade ? fadeInTime : 0f;
		float _fadeInIconTime = fade ? fadeInIconTime : 0f;

		gameObject.SetActive(true);
		panelActive = true;

		isFading = true;

		loadingCircle.gameObject.SetActive(false);
		loadingCircleCover.gameObject.SetActive(false);

		yield return FadeGroup(0, 1, _fadeInTime);

		// Fade in the loading circle
		loadingCircle.gameObject.SetActive(true);
		loadingCircleCover.gameObject.SetActive(true);

		// The cover appears fully opaque at once; only the circle fades.
		loadCoverColor.a = 1;
		loadingCircleCover.color = loadCoverColor;

		circleActive = true;
		float currentTime = 0.0f;
		// A zero duration skips the loop and sets full alpha directly, avoiding a division by zero
		// in Remap.
		if (_fadeInIconTime > 0f)
		{
			while (currentTime < _fadeInIconTime)
			{
				currentTime += Time.unscaledDeltaTime;
				// Mathf.Lerp clamps, so last-frame overshoot is harmless: with 0.75 s and
				// currentTime 0.8, the remapped 1.07 gives alpha 1.
				loadCircleColor.a = Mathf.Lerp(0f, 1f, Remap(currentTime, 0f, _fadeInIconTime, 0f, 1f));
				loadingCircle.color = loadCircleColor;
				yield return null;
			}
		}
		else
		{
			loadCircleColor.a = 1f;
			loadingCircle.color = loadCircleColor;
		}
		isFading = false;
	}

	public IEnumerator FadeOutLoadingScreen()
	{
		float _fadeOutTime = fadeOutTime;
		float _fadeOutIconTime = fadeOutIconTime;

		isFading = true;
		circleActive = false;

		float currentTime = 0.0f;

		while (currentTime < _fadeOutIconTime)
		{
			currentTime += Time.unscaledDeltaTime;
			loadCoverColor.a = loadCircleColor.a = Mathf.Lerp(1f, 0f, Remap(currentTime, 0f, _fadeOutIconTime, 0f, 1f));
			loadingCircle.color = loadCircleColor;
			loadingCircleCover.color = loadCoverColor;
			yield return null;
		}

		yield return FadeGroup(1, 0, _fadeOutTime);

		panelActive = false;
		// Deactivating stops Update and lets StartQuit run again.
		gameObject.SetActive(false);
		isFading = false;
	}

	private IEnumerator FadeGroup(float _from, float _to, float _fadeTime)
	{
		AppleSplashScreenManager.SplashLog("LoadingPanel: FadeGroup");

		float currentTime = 0.0f;

		// A zero fade time skips the loop and jumps straight to the target alpha.
		while (currentTime < _fadeTime)
		{
			currentTime += Time.unscaledDeltaTime;
			canvasGroup.alpha = Mathf.Lerp(_from, _to, Remap(currentTime, 0f, _fadeTime, 0f, 1f));
			yield return null;
		}
		// Snaps to the exact target, since the last step can stop short of it.
		canvasGroup.alpha = _to;
	}

	#endregion

	#region Helper methods

	// Remaps a value from one range to another e.g. 1:10 to 1:100
	private static float Remap(float value, float from1, float to1, float from2, float to2)
	{
		// For example, 0.3 in 0..0.75 mapped to 0..1 gives 0.4.
		return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
	}
	#endregion
}
