/*
 * A component whose Awake is empty, so attaching it does nothing.
 */
using UnityEngine;

public class DeactivateInExpo : MonoBehaviour
{
    private void Awake()
    {
    }
}
