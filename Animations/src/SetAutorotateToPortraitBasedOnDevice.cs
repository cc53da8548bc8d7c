/*
 * Sets both portrait autorotation flags once at startup, allowing portrait on iPads and on other
 * devices whose physical short side is large enough.
 */
using UnityEngine;

public class SetAutorotateToPortraitBasedOnDevice : MonoBehaviour
{
	public float minimumPortraitScreenSizeInches = 3.5f;

	private void Awake()
	{
		bool autorotateToPortrait = ShouldAllowPortrait();
		Screen.autorotateToPortraitUpsideDown = (Screen.autorotateToPortrait = autorotateToPortrait);
	}

	private bool ShouldAllowPortrait()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return SystemInfo.deviceModel.Contains("iPad");
		}
		// Pixels over dpi gives inches, e.g. 1080 px at 400 dpi is 2.7 in, below the 3.5 default.
		return (float)Mathf.Min(Screen.width, Screen.height) / Screen.dpi >= minimumPortraitScreenSizeInches;
	}
}
