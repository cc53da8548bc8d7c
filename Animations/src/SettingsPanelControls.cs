/*
 * Shows the joystick reassign button only while gamepad input is active and Rewired reports at
 * least one joystick, and the keyboard reassign button only while keyboard input is active. Hiding
 * and showing go through the SettingsMenu helpers so up/down navigation skips hidden buttons. The
 * check runs on enable and on each Events.inputMethodChanged, and each button opens the remapper
 * menu for its controller type.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanelControls : MonoBehaviour
{
    public Button controls_reassignJoystick;
    public Button controls_reassignKeyboard;
    public ControlRemapperMenu controlRemapperMenu;

    // Start is called before the first frame update
    private void Start()
    {
    }

    private void OnEnable()
    {
        controls_reassignJoystick.onClick.AddListener(OpenReassignJoystick);
        controls_reassignKeyboard.onClick.AddListener(OpenReassignKeyboard);
        Events.inputMethodChanged += InputMethodChanged;
        // Called at once so the buttons match the input state as soon as the panel opens.
        InputMethodChanged();
    }

    private void OnDisable()
    {
        controls_reassignJoystick.onClick.RemoveListener(OpenReassignJoystick);
        controls_reassignKeyboard.onClick.RemoveListener(OpenReassignKeyboard);
        Events.inputMethodChanged -= InputMethodChanged;
    }

    private void InputMethodChanged()
    {
        if (InputMode.HasInputMethod(InputMode.Method.Gamepad) && Globals.rewired.controllers.joystickCount>0)
        {
            SettingsMenu.EnableSelectableUpdatingNavigation(controls_reassignJoystick);
        }
        else
        {
            SettingsMenu.DisableSelectableUpdatingNavigation(controls_reassignJoystick);
        }
        
        if (InputMode.HasInputMethod(InputMode.Method.Keyboard))
        {
            SettingsMenu.EnableSelectableUpdatingNavigation(controls_reassignKeyboard);
        }
        else
        {
            SettingsMenu.DisableSelectableUpdatingNavigation(controls_reassignKeyboard);
        }
    }

    private void OpenReassignJoystick()
    {
        controlRemapperMenu.Open(ControlType.Joystick);
    }

    private void OpenReassignKeyboard()
    {
        controlRemapperMenu.Open(ControlType.Keyboard);
    }

    private void Update()
    {
    }
}
