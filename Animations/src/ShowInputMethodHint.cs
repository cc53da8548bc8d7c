/*
 * Shows one input hint object, for gamepad, keyboard or touch, to match the current input method.
 * It refreshes on enable and whenever inputMethodChanged fires while enabled.
 */
using UnityEngine;

public class ShowInputMethodHint : MonoBehaviour
{
    public GameObject gamepad;
    public GameObject keyboard;
    public GameObject touch;

    void OnEnable()
    {
        Events.inputMethodChanged += UpdateVisibility;
        // This refresh brings the hint up to date straight away, since the method may have changed
        // while the object was disabled.
        UpdateVisibility();
    }

    void OnDisable()
    {
        // Unsubscribing here means a disabled or destroyed hint is no longer called by the static
        // event.
        Events.inputMethodChanged -= UpdateVisibility;
    }

    void UpdateVisibility()
    {
        // If several methods are present, gamepad wins over keyboard and keyboard over touch. If
        // none matches, every object keeps its state. Any object left unassigned is skipped.
        if (InputMode.HasInputMethod(InputMode.Method.Gamepad))
        {
            if (gamepad != null)
            {
                gamepad.SetActive(true);
            }
            if (keyboard != null)
            {
                keyboard.SetActive(false);
            }
            if (touch != null)
            {
                touch.SetActive(false);
            }
        }
        else if (InputMode.HasInputMethod(InputMode.Method.Keyboard))
        {
            if (gamepad != null)
            {
                gamepad.SetActive(false);
            }
            if (keyboard != null)
            {
                keyboard.SetActive(true);
            }
            if (touch != null)
            {
                touch.SetActive(false);
            }
        }
        else if (InputMode.HasInputMethod(InputMode.Method.Touch))
        {
            if (gamepad != null)
            {
                gamepad.SetActive(false);
            }
            if (keyboard != null)
            {
                keyboard.SetActive(false);
            }
            if (touch != null)
            {
                touch.SetActive(true);
            }
        }
    }
}
