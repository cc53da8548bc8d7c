/*
 * Each LateUpdate copies the followed transform's position onto this object, but only on the axes
 * whose flag is set.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour {
    public bool x, y, z;

    public Transform follow;

    void LateUpdate() {
        transform.position = new Vector3(
            x ? follow.position.x : transform.position.x,
            y ? follow.position.y : transform.position.y,
            z ? follow.position.z : transform.position.z);
    }
}
