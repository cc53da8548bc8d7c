/*
 * Keeps a text prompt on screen over a world position and drives its show and hide animations.
 * Show sets the caption and position and restarts the "Delay" state. While enabled, the screen
 * position is recomputed whenever the camera reports an update.
 */
using UnityEngine;
using TMPro;

public class InteractionPrompt : MonoBehaviour
{
	[SerializeField] private CanvasGroup group;
	[SerializeField] private Animator animator;
	[SerializeField] private TextMeshProUGUI text;

	private Vector3 worldPosition;

	private void OnEnable()
	{
		Events.cameraUpdated += OnCameraUpdated;
	}
	
	private void OnDisable()
	{
		Events.cameraUpdated -= OnCameraUpdated;
	}
	
	private void OnCameraUpdated()
	{
		UpdateTransform();
	}

	private void UpdateTransform()
	{
		transform.position = GameplayCamera.MainCamera.WorldToScreenPoint(worldPosition);
	}
	
	public void Show(string caption, Vector3 position)
	{
		text.text = caption;
		worldPosition = position;
		UpdateTransform();
		animator.Play("Delay", -1, 0f);
		animator.ResetTrigger("Hide");
	}
	
	public void Hide()
	{
		animator.SetTrigger("Hide");
	}

	public void ResetDelay()
	{
		// The Delay restart is skipped once the animator's Visible flag is set.
		if (animator.GetBool("Visible")) return;
		animator.Play("Delay", -1, 0f);
	}
}
