/*
 * Reapplies the base sizing in LateUpdate whenever hudTransform's size differs from the last value
 * seen.
 */
using UnityEngine;

public class MenusScalerLateUpdate : MenusScaler
{
	private Vector2 prevPixelSize;

	private void Start()
	{
		prevPixelSize = Vector2.zero;
	}

	private void LateUpdate()
	{
		if (prevPixelSize != hudTransform.sizeDelta)
		{
			prevPixelSize = hudTransform.sizeDelta;
			UpdateSizes(prevPixelSize, hudTransform.localScale.x);
		}
	}
}
