/*
 * Gives all listed text fields one shared font size after each language change. It waits three
 * frames and then until the canvas group is interactable, then finds the widest text among fields
 * whose parent is active. It lets TextMeshPro auto-size that field once and copies the resulting
 * size to every field.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MainMenuScaler : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI[] textfields;

	[SerializeField]
	private CanvasGroup _canvasGroup;

	private Coroutine theCoroutine;

	private void Start()
	{
		OnLanguageChange();
	}

	private void OnEnable()
	{
		Events.languageChanged += OnLanguageChange;
	}

	public void OnDisable()
	{
		Events.languageChanged -= OnLanguageChange;
	}

	private void OnLanguageChange()
	{
		// A newer language change restarts the wait instead of running two waits at once.
		if (theCoroutine != null)
		{
			StopCoroutine(theCoroutine);
		}
		theCoroutine = StartCoroutine(LangaugeChangeWait());
	}

	private IEnumerator LangaugeChangeWait()
	{
		yield return null;
		yield return null;
		yield return null;
		while (!_canvasGroup.interactable)
		{
			yield return null;
		}
		UpdateTextFieldSizes();
		theCoroutine = null;
	}

	private void UpdateTextFieldSizes()
	{
		// If no parent is active, index 0 is the field that gets auto-sized.
		int widestIndex = 0;
		float widestWidth = 0f;
		for (int i = 0; i < textfields.Length; i++)
		{
			if (textfields[i].transform.parent.gameObject.activeSelf)
			{
				float preferredWidth = textfields[i].preferredWidth;
				if (preferredWidth > widestWidth)
				{
					widestWidth = preferredWidth;
					widestIndex = i;
				}
			}
		}
		textfields[widestIndex].enableAutoSizing = true;
		textfields[widestIndex].ForceMeshUpdate();
		float fontSize = textfields[widestIndex].fontSize;
		textfields[widestIndex].enableAutoSizing = false;
		for (int j = 0; j < textfields.Length; j++)
		{
			textfields[j].fontSize = fontSize;
		}
	}
}
