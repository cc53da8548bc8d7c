using UnityEngine;

/// <summary>
/// Turns the mouse and touches into the cursor events that touch controls and warp mode listen
/// to: cursorDown on press, cursorMove while pressed and the pointer or the number of touches
/// changes, cursorUp on release. A mouse that moves without a press marks the cursor as in use.
/// </summary>
public class ScreenInput : MonoBehaviour
{
    public static bool cursorIsDown;

    /// <summary>
    /// Set when the window changes size, so the pointer jump that follows is not taken for the
    /// player moving the mouse.
    /// </summary>
    public static bool ignoreNextMouseMove;

    Vector3 lastPosition;
    int lastTouchCount;

    void OnEnable()
    {
        lastPosition = Input.mousePosition;
    }

    void Start()
    {
        // The input methods are worked out once the scene is up, so the touch controls follow the saved setting.
        InputMode.HardReset();
    }

    void OnDisable()
    {
        if (cursorIsDown)
        {
            cursorIsDown = false;
            Events.cursorUp?.Invoke();
        }
    }

    void Update()
    {
        var position = Input.mousePosition;
        var touchCount = Input.touchCount;
        var down = touchCount > 0 || Input.GetMouseButton(0);
        var moved = position != lastPosition;

        if (moved && touchCount == 0 && !cursorIsDown)
        {
            if (ignoreNextMouseMove)
            {
                ignoreNextMouseMove = false;
            }
            else
            {
                AutoHideCursor.mouseMoved = true;
            }
        }

        if (down && !cursorIsDown)
        {
            cursorIsDown = true;
            Events.cursorDown?.Invoke();
        }
        else if (down && (moved || touchCount != lastTouchCount))
        {
            Events.cursorMove?.Invoke();
        }
        else if (!down && cursorIsDown)
        {
            cursorIsDown = false;
            Events.cursorUp?.Invoke();
        }

        lastPosition = position;
        lastTouchCount = touchCount;
    }
}
