using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Intended to allow manual scaling of UI on consoles, using the device's screen DPI
/// alongside traditional resolution-based scaling. This makes UI size adjust on a
/// per-physical-basis, so people sitting further away from big TVs can see the text
/// better, and remain readable on devices with high DPI values.
/// 
/// Modified version of CanvasScaler intended for screen DPI scaling. (Mostly copy/pasted).
/// </summary>
[RequireComponent(typeof(Canvas))]
public class CanvasDPIResolutionScaler : UIBehaviour
{
	// Common DPI values for screen types: http://dpi.lv/
	public bool alwaysUseFallbackDPI = false;
	/// <summary>
	/// The DPI used when the device reports none, or when alwaysUseFallbackDPI is set.
	/// </summary>
	public float fallbackDPI = 96;
	public float referenceDPI = 96;
	/// <summary>
	/// The scale on the resolution side is min(width/480, height/320).
	/// </summary>
	public Vector2 referenceResolution = new Vector2(480 * 1, 320 * 1);
	/// <summary>
	/// At 0 the final scale is pure DPI; at 1 it is pure resolution.
	/// </summary>
	[Range(0, 1)]
	public float dpiResolutionWeight = 0.5f;

	private Canvas canvas;
	private float _dpi = 0;
	private float _resolutionScaleFactor = 0;
	private float _dpiScaleFactor = 0;

	protected override void OnEnable()
	{
		base.OnEnable();
		canvas = GetComponent<Canvas>();

		// Rerunning on reapplyDrivenProperties keeps the scale current whenever layout is driven
		// again.
		RectTransform.reapplyDrivenProperties += UpdateScaleFactor;
		UpdateScaleFactor(null);
	}

    protected override void OnDisable()
	{
		base.OnDisable();
		// The handler is removed here so a disabled scaler is not called back through the static
		// event.
		RectTransform.reapplyDrivenProperties -= UpdateScaleFactor;
	}
	
	// Prefer to call this manually when the Canvas size changes.
	public void UpdateScaleFactor(RectTransform rekt)
	{
		_dpi = Screen.dpi;

		if (alwaysUseFallbackDPI || _dpi == 0)
		{
			_dpi = fallbackDPI;
		}

		float w = Screen.width;
		float h = Screen.height;

		// Resolution based scale factor.
		float widthScale = w / referenceResolution.x;
		float heightScale = h / referenceResolution.y;
		_resolutionScaleFactor = Mathf.Min(widthScale, heightScale);

		// DPI based scale factor.
		_dpiScaleFactor = _dpi / referenceDPI;

		// Choose final scale.

		SetScaleFactor(Mathf.Lerp(_dpiScaleFactor, _resolutionScaleFactor, dpiResolutionWeight));
	}

	private void SetScaleFactor(float scaleFactor)
	{
		// The assignment is skipped when the value is unchanged, so the canvas is not dirtied on
		// every layout pass.
		if (canvas.scaleFactor == scaleFactor) return;

		canvas.scaleFactor = scaleFactor;
	}
}
