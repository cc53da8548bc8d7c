/*
 * Scales and resizes its RectTransform to the HUD or root canvas size so the menu layout stays
 * between minimumSizes and maximumSizes. When the canvas is under the minimum or over the maximum,
 * the tighter axis picks a uniform scale; otherwise the canvas scale is undone. Sizes come from
 * the HUD's size-change event, or from per-frame polling of the root when no HUD is set.
 */
using System.Collections;
using UnityEngine;

public class MenusScaler : MonoBehaviour
{
	public Vector2 minimumSizes = new Vector2(1000f, 800f);

	public Vector2 maximumSizes = new Vector2(2100f, 1200f);
	private Vector2 previousSize;

	private Vector2 newSizeDelta;

	private Vector3 scale;
	public HUD hud;

	public bool useCoroutineIfNoHUD = true;

	protected RectTransform hudTransform;

	private void OnEnable()
	{
		// Outside play mode nothing is subscribed or polled.
		if (Application.isPlaying)
		{
			if (hud != null)
			{
				hud.onCanvasPixelSizeChange += UpdateSizes;
				hudTransform = hud.transform as RectTransform;
				UpdateSizes(hudTransform.sizeDelta, hudTransform.localScale.x);
			}
			else
			{
				hudTransform = base.transform.root as RectTransform;
				if (useCoroutineIfNoHUD)
				{
					StartCoroutine(CheckScreenSize());
				}
			}
		}
	}

	private IEnumerator CheckScreenSize()
	{
		Vector2 previousPixelSize = Vector2.zero;
		while (true)
		{
			if (previousPixelSize != hudTransform.sizeDelta)
			{
				previousPixelSize = hudTransform.sizeDelta;
				UpdateSizes(previousPixelSize, hudTransform.localScale.x);
			}
			yield return null;
		}
	}

	private void OnDisable()
	{
		if (hud != null)
		{
			hud.onCanvasPixelSizeChange -= UpdateSizes;
		}
	}

	protected void UpdateSizes(Vector2 newSize, float canvasScale)
	{
		// Only a new size triggers work; a change in canvas scale alone is ignored.
		if (previousSize == newSize)
		{
			return;
		}
		previousSize = newSize;
		newSizeDelta = Vector2.zero;
		scale = (base.transform as RectTransform).localScale;
		float minHeightShortfall = minimumSizes.y - newSize.y * canvasScale;
		float minWidthShortfall = minimumSizes.x - newSize.x * canvasScale;
		float minWidthRatio = newSize.x / minimumSizes.x;
		float minHeightRatio = newSize.y / minimumSizes.y;
		float maxWidthRatio = newSize.x / maximumSizes.x;
		float maxHeightRatio = newSize.y / maximumSizes.y;
		float maxHeightShortfall = maximumSizes.y - newSize.y * canvasScale;
		float maxWidthShortfall = maximumSizes.x - newSize.x * canvasScale;
		// Example: size 1600x600 at canvas scale 1 with minimum 1000x800 gives width and height
		// ratios of 1.6 and 0.75, so the scale is 0.75, sizeDelta.y is 200 and sizeDelta.x is
		// (1600 - 1200) / 0.75, about 533.
		if (minimumSizes.y > 0f && minHeightShortfall > 0f && minWidthRatio >= minHeightRatio)
		{
			scale.x = (scale.y = minHeightRatio);
			newSizeDelta.y = minimumSizes.y - newSize.y;
			newSizeDelta.x = (newSize.x - newSize.x * scale.x) / scale.x;
		}
		else if (minimumSizes.x > 0f && minWidthShortfall > 0f && minHeightRatio > minWidthRatio)
		{
			scale.x = (scale.y = minWidthRatio);
			newSizeDelta.x = minimumSizes.x - newSize.x;
			newSizeDelta.y = (newSize.y - newSize.y * scale.y) / scale.y;
		}
		else if (maximumSizes.y > 0f && maxHeightShortfall < 0f && maxWidthRatio <= maxHeightRatio)
		{
			scale.x = (scale.y = maxHeightRatio);
			newSizeDelta.y = maximumSizes.y - newSize.y;
			newSizeDelta.x = (newSize.x - newSize.x * scale.x) / scale.x;
		}
		else if (maximumSizes.x > 0f && maxWidthShortfall < 0f && maxHeightRatio < maxWidthRatio)
		{
			scale.x = (scale.y = maxWidthRatio);
			newSizeDelta.x = maximumSizes.x - newSize.x;
			newSizeDelta.y = (newSize.y - newSize.y * scale.y) / scale.y;
		}
		else
		{
			// Otherwise the scale is 1/canvasScale and sizeDelta is newSize times (canvasScale -
			// 1); at canvas scale 2, size 960x540 gives scale 0.5 and sizeDelta 960x540.
			scale = Vector3.one / canvasScale;
			newSizeDelta.y = (newSize.y - newSize.y * scale.y) / scale.y;
			newSizeDelta.x = (newSize.x - newSize.x * scale.x) / scale.x;
		}
		(base.transform as RectTransform).localScale = scale;
		(base.transform as RectTransform).sizeDelta = newSizeDelta;
	}
}
