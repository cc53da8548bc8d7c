/*
 * Shows a hug overlay when a friend is hugged and hides it again once play moves on. Starting
 * turns on the canvas and the animator's show flag, and subscribes to undo, redo, move and load,
 * which only clear that flag. The canvas is switched off, and those listeners are dropped, when
 * the animation reports it is done.
 */
using UnityEngine;

public class ShowFriendHugOverlay : MonoBehaviour
{
    public Animator animator;
    public GameObject canvasToActivate;
    public Simulator simulator;

    /// <summary>
    /// Guards against subscribing twice when hugs repeat before the overlay finishes.
    /// </summary>
    bool addedActiveListeners;

    void OnEnable()
    {
        Events.friendHugged += StartHugOverlay;
    }

    void OnDisable()
    {
        Events.friendHugged -= StartHugOverlay;
        RemoveListeners();
    }

    void AddListeners()
    {
        if (!addedActiveListeners)
        {
            Events.animationEvent += OnAnimationEvent;
            Events.undo += StopHugOverlay;
            Events.redo += StopHugOverlay;
            Events.playerMoved += StopHugOverlay;
            Events.load += StopHugOverlay;
            addedActiveListeners = true;
        }
    }

    void RemoveListeners()
    {
        if (addedActiveListeners)
        {
            Events.animationEvent -= OnAnimationEvent;
            Events.undo -= StopHugOverlay;
            Events.redo -= StopHugOverlay;
            Events.playerMoved -= StopHugOverlay;
            Events.load -= StopHugOverlay;
            addedActiveListeners = false;
        }
    }

    void OnAnimationEvent(string eventname)
    {
        if (eventname == "HugOverlayDone")
        {
            RemoveListeners();
            canvasToActivate.SetActive(false);
        }
    }

    void StartHugOverlay()
    {
        canvasToActivate.SetActive(true);
        animator.SetBool(AKEY.show, true);
        AddListeners();
    }

    void StopHugOverlay()
    {
        animator.SetBool(AKEY.show, false);
    }
}
