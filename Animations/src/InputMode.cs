using Rewired;
using UnityEngine;

/// <summary>
/// The input methods the player can use right now: a keyboard where the platform has one, a
/// gamepad while a joystick is connected, and touch (tap and drag path-finding) on mobile or when
/// the player turned touch controls on. Any change raises Events.inputMethodChanged.
/// </summary>
public static class InputMode
{
    [System.Flags]
    public enum Method
    {
        Touch = 1 << 0,
        Keyboard = 1 << 1,
        Gamepad = 1 << 2,
    }

    // Rewired's repeat timings for held buttons and sticks. Menus repeat sooner, so moving through
    // a list by holding a direction feels quick, while in play a held direction waits longer.
    const float menuRepeatDelay = 0.3f;
    const float menuRepeatRate = 8f;
    const float gameplayRepeatDelay = 0.5f;
    const float gameplayRepeatRate = 4f;

    static bool initialised;
    static bool touch;
    static Method methods;

    static Method current
    {
        get
        {
            if (!initialised)
            {
                initialised = true;
                ReInput.ControllerConnectedEvent += args => Refresh();
                ReInput.ControllerDisconnectedEvent += args => Refresh();
                touch = Application.isMobilePlatform || Config.useTouchControls;
                methods = Detect();
            }
            return methods;
        }
    }

    /// <summary>
    /// True if any of the given methods is available, so Keyboard | Gamepad asks for either.
    /// </summary>
    public static bool HasInputMethod(Method method)
    {
        return (current & method) != 0;
    }

    /// <summary>
    /// Consoles and Apple TV can only be played with a controller.
    /// </summary>
    public static bool DoesPlatformRequireController()
    {
        return Application.isConsolePlatform || Application.platform == RuntimePlatform.tvOS;
    }

    public static void SetMenuSpecificValues(bool menu = true)
    {
        if (!ReInput.isReady)
        {
            return;
        }

        var behavior = Globals.rewired.controllers.maps.GetInputBehavior(RewiredConsts.Layout.InputBehavior.Default);
        if (behavior == null)
        {
            return;
        }
        behavior.buttonRepeatDelay = menu ? menuRepeatDelay : gameplayRepeatDelay;
        behavior.buttonRepeatRate = menu ? menuRepeatRate : gameplayRepeatRate;
    }

    /// <summary>
    /// Turns touch controls on or off; the path-finding input on the player follows.
    /// </summary>
    public static void ToggleTouchInput()
    {
        touch = !HasInputMethod(Method.Touch);
        SetTouchInputEnabled();
        Refresh();
    }

    /// <summary>
    /// Works the input methods out again from the platform, the connected controllers and the
    /// touch setting, as on start.
    /// </summary>
    public static void HardReset()
    {
        touch = Application.isMobilePlatform || Config.useTouchControls;
        SetTouchInputEnabled();
        Refresh();
    }

    static void SetTouchInputEnabled()
    {
        if (Globals.simulator == null || Globals.simulator.player == null)
        {
            return;
        }
        var pathFindingInput = Globals.simulator.player.GetComponent<PathFinding.PathFindingInput>();
        if (pathFindingInput != null && pathFindingInput.enabled != touch)
        {
            pathFindingInput.enabled = touch;
        }
    }

    static Method Detect()
    {
        Method detected = 0;
        if (touch)
        {
            detected |= Method.Touch;
        }
        if (!Application.isMobilePlatform && !DoesPlatformRequireController())
        {
            detected |= Method.Keyboard;
        }
        if (ReInput.isReady && Globals.rewired.controllers.joystickCount > 0)
        {
            detected |= Method.Gamepad;
        }
        return detected;
    }

    static void Refresh()
    {
        var previous = current;
        methods = Detect();
        if (methods != previous)
        {
            Events.inputMethodChanged?.Invoke();
        }
    }
}
