/*
 * Previews a log blend in the editor and at runtime. Each frame it places the log's inner
 * transform between the local pose of two LogStates. Position follows t raised to the power p,
 * while rotation and scale follow t linearly. Example: with t = 0.5 and p = 2, the position is a
 * quarter of the way while the rotation is halfway. Both blends are unclamped, so t outside 0 to 1
 * extrapolates past either state.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LogStateTweener : MonoBehaviour {
  // ------------------------------------------------------------ Serialized
  public Log.LogState start;
  public Log.LogState end;
  public float t;
  public float p;
  public Log log;

  void Update() {
    Vector3 startPosition = log.GetLogTransformLocalPosition(start);
    Vector3 endPosition = log.GetLogTransformLocalPosition(end);
    Quaternion startRotation = log.GetLogTransformLocalRotation(start);
    Quaternion endRotation = log.GetLogTransformLocalRotation(end);
    Vector3 startScale = log.GetLogTransformLocalScale(start);
    Vector3 endScale = log.GetLogTransformLocalScale(end);

    log.logTransform.localPosition = Vector3.LerpUnclamped(startPosition, endPosition, Mathf.Pow(t, p));
    log.logTransform.localRotation = Quaternion.LerpUnclamped(startRotation, endRotation, t);
    log.logTransform.localScale = Vector3.LerpUnclamped(startScale, endScale, t);
  }
}
