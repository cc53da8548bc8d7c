using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A button that acts for as long as it is held: onPointerDown when pressed and again each frame
/// while held (as a held key is read each frame), onPointerUp when released, or when the button is
/// hidden while still held.
/// </summary>
public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent onPointerDown = new UnityEvent();
    public UnityEvent onPointerUp = new UnityEvent();

    bool held;

    public void OnPointerDown(PointerEventData eventData)
    {
        held = true;
        onPointerDown.Invoke();
    }

    void Update()
    {
        if (held)
        {
            onPointerDown.Invoke();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Release();
    }

    void OnDisable()
    {
        Release();
    }

    void Release()
    {
        if (!held)
        {
            return;
        }
        held = false;
        onPointerUp.Invoke();
    }
}
