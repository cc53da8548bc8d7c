/*
 * Each frame, moves a transform to a per-axis blend between two points and copies this object's
 * rotation onto it; also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PositionTweener : MonoBehaviour {
  // ------------------------------------------------------------ Serialized
  public Vector3 start;
  public Vector3 end;
  public Vector3 t;

  public Transform moving;

  void Update() {
    moving.rotation = transform.rotation;
    // Uses clamped Lerp, so each t component is limited to the range 0 to 1.
    moving.position = new Vector3(
      Mathf.Lerp(start.x, end.x, t.x),
      Mathf.Lerp(start.y, end.y, t.y),
      Mathf.Lerp(start.z, end.z, t.z)
    );
  }
}
