/*
 * Modal dialog with an OK button and an optional cancel button, faded in and out through its
 * CanvasGroup. OpenConfirmation shows both buttons and OpenAlert only OK. Either press stops
 * interaction and invokes its event, and Update fades the dialog out, deactivates it and asks HUD
 * to process its alert queue. Callers must add OnOK and OnCancel listeners after each open,
 * because OnDisable removes them all.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConfirmationBox : MonoBehaviour
{
	[SerializeField]
	private Button OKButton;

	[SerializeField]
	private Button cancelButton;

	public TextMeshProUGUI mainTextfield;

	public UnityEvent OnOK;

	public UnityEvent OnCancel;

	public CanvasGroup myCanvasGroup;

	private float alpha;

	private bool closing;

	/// <summary>
	/// Alpha per second, so a full fade takes about 0.2 seconds.
	/// </summary>
	private float fadeSpeed = 5f;

	private void Start()
	{
		OKButton.onClick.AddListener(OKPressed);
		cancelButton.onClick.AddListener(cancelPressed);
	}

	public void SetCurrentSelection()
	{
		if (cancelButton.gameObject.activeSelf)
		{
			EventSystem.current.SetSelectedGameObject(cancelButton.gameObject);
		}
		else
		{
			EventSystem.current.SetSelectedGameObject(OKButton.gameObject);
		}
	}

	/// <summary>
	/// Escape counts as cancel when cancel is shown, otherwise as OK, and is ignored once closing
	/// has started.
	/// </summary>
	public void EscapePressed()
	{
		if (!closing)
		{
			if (cancelButton.gameObject.activeSelf)
			{
				cancelPressed();
			}
			else
			{
				OKPressed();
			}
		}
	}

	public void OpenConfirmation(string descriptionText)
	{
		Globals.sounds.quitGame.Play();
		// An empty description keeps the text from the previous opening.
		if (!string.IsNullOrEmpty(descriptionText))
		{
			mainTextfield.SetTextWrapped(Localization.StyleType.Label, descriptionText, false);
		}
		mainTextfield.isRightToLeftText = Config.languageData.styleSheet.rtl;
		alpha = 0f;
		closing = false;
		myCanvasGroup.alpha = alpha;
		myCanvasGroup.interactable = true;
		base.gameObject.SetActive(value: true);
		cancelButton.gameObject.SetActive(value: true);
		EventSystem.current.SetSelectedGameObject(cancelButton.gameObject);
	}

	public void OpenAlert(string descriptionText)
	{
		Globals.sounds.quitGame.Play();
		if (!string.IsNullOrEmpty(descriptionText))
		{
			mainTextfield.SetTextWrapped(Localization.StyleType.Label, descriptionText, false);
		}
		mainTextfield.isRightToLeftText = Config.languageData.styleSheet.rtl;
		alpha = 0f;
		closing = false;
		myCanvasGroup.alpha = alpha;
		myCanvasGroup.interactable = true;
		base.gameObject.SetActive(value: true);
		cancelButton.gameObject.SetActive(value: false);
		EventSystem.current.SetSelectedGameObject(OKButton.gameObject);
	}

	private void OnEnable()
	{
		alpha = 0f;
		closing = false;
		myCanvasGroup.alpha = alpha;
		myCanvasGroup.interactable = true;
	}

	private void OnDisable()
	{
		OnOK.RemoveAllListeners();
		OnCancel.RemoveAllListeners();
	}

	private void cancelPressed()
	{
		Globals.sounds.forwardSelect.Play();
		myCanvasGroup.interactable = false;
		closing = true;
		OnCancel.Invoke();
	}

	private void OKPressed()
	{
		Globals.sounds.forwardSelect.Play();
		myCanvasGroup.interactable = false;
		closing = true;
		OnOK.Invoke();
	}

	private void Update()
	{
		if (closing)
		{
			alpha -= Time.deltaTime * fadeSpeed;
			// With camera motion turned off, fades finish in a single frame.
			if (alpha <= 0f || !Config.cameraMotion)
			{
				alpha = 0f;
				base.gameObject.SetActive(value: false);
				HUD.ProcessAlertQueue();
			}
			myCanvasGroup.alpha = alpha;
		}
		else
		{
			if (alpha < 1f)
			{
				alpha += Time.deltaTime * fadeSpeed;
				if (alpha > 1f || !Config.cameraMotion)
				{
					alpha = 1f;
				}
				myCanvasGroup.alpha = alpha;
			}
			// While open, the selection is pulled back into the dialog whenever it lands outside
			// it.
			if (EventSystem.current.currentSelectedGameObject != null && !EventSystem.current.currentSelectedGameObject.transform.IsChildOf(base.transform))
			{
				SetCurrentSelection();
			}
		}
	}
}
