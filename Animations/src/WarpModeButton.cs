/*
 * A warp-mode UI button that raises a UnityEvent carrying itself when the pointer enters. It
 * rotates a child RectTransform either at once or in bounded steps. It also switches an Animator
 * among three trigger states. The showPrompt and isPriority setters act only on an actual change,
 * forwarding the value to an animator bool or resetting the rotation to zero.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Marked serializable so the event can be wired up in the Inspector.
/// </summary>
[Serializable]
public class WarpModeButtonEvent : UnityEvent<WarpModeButton>
{
}

public class WarpModeButton : MonoBehaviour
{
    public delegate void WarpButtonEvent(WarpModeButton warpButton);

    private enum WarpButtonStates
    {
        Normal,
        Highlighted,
        Pressed
    }

    private float _buttonWidth = 70f;

    public RectTransform rotationTransform;

    public Vector3i position;

    public Vector3 worldPosition;

    public Button button;

    public Animator animator;

    private WarpButtonStates warpButtonState;

    public WarpModeButtonEvent OnPointerEnter = new WarpModeButtonEvent();

    private bool _isPriority;

    private bool _showPrompt;

    public float buttonWidth => _buttonWidth;

    public bool isPriority
    {
        get
        {
            return _isPriority;
        }
        set
        {
            if (_isPriority != value)
            {
                _isPriority = value;
                rotationTransform.localEulerAngles = Vector3.zero;
            }
        }
    }

    public bool showPrompt
    {
        get
        {
            return _showPrompt;
        }
        set
        {
            if (_showPrompt != value)
            {
                _showPrompt = value;
                animator.SetBool(AKEY.Show_Prompt, value);
            }
        }
    }

    private void Start()
    {
    }

    public void SetRotation(float rotation, bool lerp = false)
    {
        if (lerp)
        {
            float currentAngle = rotationTransform.localEulerAngles.z;
            // DeltaAngle gives the shortest signed difference, so the target is re-based next to
            // the current angle and each call turns at most 12 degrees. E.g. going from 350 toward
            // 10, the target becomes 370 and one call gives 362, stored as 2; repeated calls are
            // needed to arrive.
            rotation = currentAngle + Mathf.DeltaAngle(currentAngle, rotation);
            rotationTransform.localEulerAngles = Vector3.forward * Mathf.MoveTowardsAngle(rotationTransform.localEulerAngles.z, rotation, 12f);
        }
        else
        {
            rotationTransform.localEulerAngles = Vector3.forward * rotation;
        }
    }

    public void SetIconOnly()
    {
        // Each of the three state methods sets its own trigger and clears the other two, so a
        // trigger still pending from an earlier call cannot fire a later transition.
        warpButtonState = WarpButtonStates.Normal;
        animator.SetTrigger(AKEY.Normal);
        animator.ResetTrigger(AKEY.Highlighted);
        animator.ResetTrigger(AKEY.Pressed);
    }

    public void SetCurrentSelection()
    {
        warpButtonState = WarpButtonStates.Highlighted;
        animator.SetTrigger(AKEY.Highlighted);
        animator.ResetTrigger(AKEY.Normal);
        animator.ResetTrigger(AKEY.Pressed);
    }

    public void SetPressed()
    {
        warpButtonState = WarpButtonStates.Pressed;
        animator.SetTrigger(AKEY.Pressed);
        animator.ResetTrigger(AKEY.Highlighted);
        animator.ResetTrigger(AKEY.Normal);
    }

    public void PointerEnter()
    {
        WarpModeButtonEvent onPointerEnter = OnPointerEnter;
        if (onPointerEnter != null)
        {
            onPointerEnter.Invoke(this);
        }
    }

    public void PointerExit()
    {
    }
}
