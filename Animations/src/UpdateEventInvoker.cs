/*
 * Forwards Unity's Update and LateUpdate each frame to the static Events delegates, skipping any
 * that are unassigned.
 */
using UnityEngine;

public class UpdateEventInvoker : MonoBehaviour
{
    private void Update()
    {
        Events.update?.Invoke();
    }

    private void LateUpdate()
    {
        Events.lateUpdate?.Invoke();
    }
}
