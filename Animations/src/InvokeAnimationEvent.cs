/*
 * Forwards a named animation event to Events.animationEvent subscribers.
 */
using UnityEngine;

public class InvokeAnimationEvent : MonoBehaviour
{
    public void Invoke(string name)
    {
        Events.animationEvent?.Invoke(name);
    }
}
