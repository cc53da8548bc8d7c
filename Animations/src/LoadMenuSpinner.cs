/*
 * A loading spinner overlay: while active it turns spinnyTransform and clears the UI selection.
 * Show and Hide switch the HUD back button on or off when the Load, Backup or LoadConflict menu is
 * current.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LoadMenuSpinner : MonoBehaviour
{
	public Transform spinnyTransform;

	private bool allowBackButton;

	private float spinSpeed = 90f;

	private void Update()
	{
		if (spinnyTransform != null)
		{
			// Unscaled time keeps it turning at 90 degrees per second, one full turn every 4
			// seconds, even when the time scale is 0.
			spinnyTransform.eulerAngles += Vector3.forward * spinSpeed * Time.unscaledDeltaTime;
		}
		// Every frame while shown, nothing stays selected in the EventSystem.
		EventSystem.current.SetSelectedGameObject(null);
	}

	public void Reset()
	{
		gameObject.SetActive(false);
	}

	public void Show(bool _allowBackButton = false)
	{
		gameObject.SetActive(true);
		allowBackButton = _allowBackButton;
		if (allowBackButton)
		{
			if (Globals.simulator.hud.currentMenu == HUD.MenuType.Load || Globals.simulator.hud.currentMenu == HUD.MenuType.Backup || Globals.simulator.hud.currentMenu == HUD.MenuType.LoadConflict)
			{
				Globals.simulator.hud.ForceBackButtonState(active: true);
			}
		}
		else if (Globals.simulator.hud.currentMenu == HUD.MenuType.Load || Globals.simulator.hud.currentMenu == HUD.MenuType.Backup || Globals.simulator.hud.currentMenu == HUD.MenuType.LoadConflict)
		{
			Globals.simulator.hud.ForceBackButtonState(active: false);
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		if (Globals.simulator.hud.currentMenu == HUD.MenuType.Load || Globals.simulator.hud.currentMenu == HUD.MenuType.Backup || Globals.simulator.hud.currentMenu == HUD.MenuType.LoadConflict)
		{
			Globals.simulator.hud.ForceBackButtonState(active: true);
		}
	}

	public bool IsShowing()
	{
		return gameObject.activeSelf;
	}

	public bool IsBlockingBack()
	{
		// Back is blocked only while the spinner is shown without allowBackButton.
		if (gameObject.activeSelf)
		{
			return !allowBackButton;
		}
		return false;
	}
}
