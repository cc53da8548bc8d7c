/*
 * Drives a log through a tween while an animation moves its public fields. SetParameters sets the
 * endpoints and builds a reference frame from the horizontal travel direction. Each LateUpdate,
 * UpdateLogTransforms turns the fields into the log's position, rotation and scale. Those values
 * go to the log's PieceTweener tween if it has one, and are written to the transforms directly if
 * not. After each update, collisions are tested against the pieces given to
 * NotifyAboutCollisionWith, and the callback runs when they overlap. Reset returns every field to
 * defaults so the tweener can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LogTweener : MonoBehaviour {
  // ------------------------------------------------------------ Serialized
  public Log log;

  public Vector3 initialPosition;
  public Vector3 finalPosition;
  /// <summary>
  /// x drives both the x and z position blends and y drives height, so the two can follow separate
  /// curves, for example an arc.
  /// </summary>
  public Vector2 tPosition;
  public bool initialPositionBobs;
  public bool finalPositionBobs;

  public Vector3 referenceDirection;
  public Vector3 positionOffset;

  /// <summary>
  /// Built from referenceDirection. It turns positionOffset into the travel frame, so the offset is
  /// measured relative to the direction of motion.
  /// </summary>
  public Quaternion referenceOrientation;
  public Vector3 pitchAxis;
  public Vector3 rollAxis;
  public float yaw;
  public float pitch;
  public float roll;
  public bool flipRollDirection;

  public Log.LogState initialLogState;
  public Log.LogState finalLogState;
  public float initialLogStateValue;
  public float finalLogStateValue;
  public float tLogState;
  public bool flipRotationDirection;

  public float twist;
  public float twistDirection;
  public float twistMultiplier;
  public Quaternion twistRotation;

  public Quaternion rotationOffset;

  /// <summary>
  /// Pieces that receive onHit. If both a single piece and a list were registered, all of them are
  /// notified.
  /// </summary>
  private Piece theirPiece;
  private List<Piece> theirPieces;

  private List<Collider> ourColliders;
  private List<Collider> theirColliders;

  private Events.VoidEvent collisionCallback;
  private bool unbindAfterCollision;

  /// <summary>
  /// Set by SetParameters and consumed on the next UpdateLogTransforms, so the offset uses the
  /// log's pose at the moment the tween starts.
  /// </summary>
  private bool needToSetupRotationOffset;
  /// <summary>
  /// Parent position captured in SetParameters. Later parent movement is added to the tween
  /// position so the log follows its parent.
  /// </summary>
  private Vector3 parentOriginalPosition;

  /// <summary>
  /// Non-zero only while a collision callback runs; LateUpdate sets it to zero again afterwards.
  /// </summary>
  public Vector3 collisionOverlap { get; private set; }

  public void SetParameters(
    Log log,
    Vector3 initialPosition,
    Vector3 finalPosition,
    Quaternion rotation,
    Vector3? direction = null
  ) {
      this.log = log;
      this.initialPosition = initialPosition;
      this.finalPosition = finalPosition;
      transform.rotation = rotation;

      // Horizontal travel vector between the endpoints; any height difference is ignored.
      Vector3 rawReferenceDirection = new Vector3(
        finalPosition.x - initialPosition.x,
        0f,
        finalPosition.z - initialPosition.z
      );

      if (direction.HasValue) {
        referenceDirection = direction.Value;
      } else {
        referenceDirection = Vector3.Normalize(rawReferenceDirection);
      }

      Vector3 referenceRight = Vector3.Normalize(referenceDirection);
      // Right crossed with up gives a horizontal axis at right angles to travel, which serves as
      // the pitch axis.
      Vector3 referenceForward = Vector3.Cross(referenceRight, Vector3.up);

      referenceOrientation = Quaternion.LookRotation(referenceDirection, Vector3.up);
      pitchAxis = referenceForward;
      rollAxis = -referenceRight;

      // The sign follows whether travel points along or against the tweener's left side, so a
      // twist turns the same way relative to the motion.
      twistDirection = Vector3.Dot(referenceRight, -transform.right);
      // Twist scales with horizontal distance: a longer throw twists more for the same twist
      // value.
      twistMultiplier = rawReferenceDirection.magnitude;

      needToSetupRotationOffset = true;

      if (log.transform.parent != null) {
        parentOriginalPosition = log.transform.parent.position;
      }
  }

  public void NotifyAboutCollisionWith(
    Piece piece,
    Events.VoidEvent callback,
    bool once = true
  ) {
    theirPiece = piece;

    // Colliders are collected once, when registering, so colliders added to either piece later are
    // not tested.
    ourColliders = ColliderHelpers.GetColliders(log);
    theirColliders = ColliderHelpers.GetColliders(piece);
    collisionCallback = callback;
    unbindAfterCollision = once;
  }

  public void NotifyAboutCollisionWith<P>(
    List<P> pieces,
    Events.VoidEvent callback,
    bool once = true
  ) where P : Piece {
      if (pieces != null && pieces.Count != 0) {
        theirPieces = new List<Piece>(pieces);
      }

      ourColliders = ColliderHelpers.GetColliders(log);
      theirColliders = ColliderHelpers.GetColliders(pieces);
      collisionCallback = callback;
      unbindAfterCollision = once;
  }

  private void CalculateRotationOffset() {
    if (log == null) {
      rotationOffset = Quaternion.identity;

      return;
    }

    // A standing start aligns the log with world up; otherwise it aligns with the tweener's
    // forward.
    Vector3 direction = initialLogState.standing ? Vector3.up : transform.forward;
    float dot = Vector3.Dot(log.logTransform.forward, direction);

    // Flips the target to the log's own hemisphere, so the snap below turns the log by at most 90
    // degrees rather than flipping it end over end.
    if (dot < 0f) {
      direction = -direction;
    }

    Quaternion toVertical = Quaternion.FromToRotation(log.logTransform.forward, direction);

    // Cancels the rotation that the initial state would produce and keeps the snapped current
    // rotation instead. With pitch, roll, yaw and twist at 0 and t = 0, logRotation comes out as
    // toVertical times the log's current rotation. The tween therefore starts from the log's
    // present orientation.
    rotationOffset = Quaternion.Inverse(transform.rotation * log.GetLogTransformLocalRotation(initialLogState)) * toVertical * log.logTransform.rotation;
  }

  void LateUpdate() {
    // Transforms are updated first so the collision test uses this frame's pose.
    UpdateLogTransforms();

    if (collisionCallback != null && IsColliding(out Vector3 overlap)) {
      collisionOverlap = overlap;

      InvokeHitEvents();

      // The callback is copied before the field may be cleared, so the callback can register a new
      // one without it being wiped.
      Events.VoidEvent callback = collisionCallback;

      if (unbindAfterCollision) {
        collisionCallback = null;
      }

      callback();

      collisionOverlap = Vector3.zero;
    }
  }

  public bool IsColliding(out Vector3 overlap) {
    if (ColliderHelpers.GetPenetration(ourColliders, theirColliders, out Vector3 penetration)) {
      overlap = penetration;

      return true;
    }

    overlap = Vector3.zero;

    return false;
  }

  public void InvokeHitEvents() {
    Events.hit?.Invoke(log.transform.position);

    if (theirPiece != null) {
      theirPiece.onHit.Invoke(referenceDirection);
    }

    if (theirPieces != null) {
      foreach (Piece theirPiece in theirPieces) {
        theirPiece.onHit.Invoke(referenceDirection);
      }
    }
  }

  public void UpdateLogTransforms() {
    if (log == null) {
      return;
    }

    if (needToSetupRotationOffset) {
      needToSetupRotationOffset = false;

      CalculateRotationOffset();
    }

    // Converts twist to degrees around local forward. Example: twist 0.5, direction 1 and
    // multiplier 2 give 0.5 × 1 × 2 × π radians, which is 180 degrees.
    twistRotation = Quaternion.AngleAxis(twist * twistDirection * twistMultiplier * Mathf.PI * Mathf.Rad2Deg, Vector3.forward);

    // A bobbing endpoint is replaced by its position at the water surface each frame, so it rises
    // and falls with the water.
    Vector3 initialP = initialPositionBobs ? Piece.GetPositionAtWater(initialPosition) : initialPosition;
    Vector3 finalP = finalPositionBobs ? Piece.GetPositionAtWater(finalPosition) : finalPosition;
    Quaternion rotation = transform.rotation;
    Vector3 position = referenceOrientation * positionOffset + new Vector3(
      Mathf.LerpUnclamped(initialP.x, finalP.x, tPosition.x),
      Mathf.LerpUnclamped(initialP.y, finalP.y, tPosition.y),
      Mathf.LerpUnclamped(initialP.z, finalP.z, tPosition.x)
    );

    float t = Mathf.LerpUnclamped(initialLogStateValue, finalLogStateValue, tLogState);
    Vector3 initialLogLocalPosition = log.GetLogTransformLocalPosition(initialLogState);
    Vector3 finalLogLocalPosition = log.GetLogTransformLocalPosition(finalLogState);
    // PingPong makes the position blend return toward the initial state when t runs from 1 to 2.
    // Rotation below uses the raw t.
    float tZ = Mathf.PingPong(t, 1f);
    // Height is eased by logStatePowerY: ease in from a standing start, ease out otherwise.
    // Example: power 2 and tZ 0.5 give 0.25 when standing and 0.75 when lying.
    float tY = initialLogState.standing ? Mathf.Pow(tZ, log.logStatePowerY) : 1f - Mathf.Pow(1f - tZ, log.logStatePowerY);
    Vector3 logLocalPosition = new Vector3(
      Mathf.LerpUnclamped(initialLogLocalPosition.x, finalLogLocalPosition.x, tZ),
      Mathf.LerpUnclamped(initialLogLocalPosition.y, finalLogLocalPosition.y, tY),
      Mathf.LerpUnclamped(initialLogLocalPosition.z, finalLogLocalPosition.z, tZ)
    );
    Quaternion startRotation = twistRotation * log.GetLogTransformLocalRotation(initialLogState) * rotationOffset;
    Quaternion endRotation = twistRotation * log.GetLogTransformLocalRotation(finalLogState) * rotationOffset;
    // Pitch, roll and yaw are in half turns (1 means 180 degrees) and are applied on top of the
    // tweener rotation and the blended log state.
    Quaternion logRotation =
      Quaternion.AngleAxis(pitch * 180f, pitchAxis) *
      Quaternion.AngleAxis(roll * 180f * (flipRollDirection ? -1 : 1), rollAxis) *
      Quaternion.AngleAxis(yaw * 180f, Vector3.up) *
      transform.rotation *
      Quaternion.SlerpUnclamped(
        startRotation,
        endRotation,
        flipRotationDirection ? -t : t
      );

    Vector3 layingScale = log.GetLogTransformLocalScale(Log.LogState.Lying);
    Vector3 standingScale = log.GetLogTransformLocalScale(Log.LogState.Standing);
    // Scale follows how upright the log is: pointing straight up gives the standing scale, flat
    // gives the lying scale. The forward used is read before this call writes the new rotation.
    Vector3 logScale = Vector3.LerpUnclamped(
      layingScale,
      standingScale,
      Mathf.Abs(Vector3.Dot(log.logTransform.forward, Vector3.up))
    );

    if (log.transform.parent != null) {
      position += log.transform.parent.position - parentOriginalPosition;
    }

    // An active tween takes the values instead, so writing the transforms directly would conflict
    // with it.
    var tween = PieceTweener.GetTween(log);

    if (tween != null) {
      tween.position = position;
      tween.rotation = rotation;
      tween.logTransformLocalPosition = logLocalPosition;
      tween.logTransformRotation = logRotation;
      tween.logTransformLocalScale = logScale;
    } else {
      log.transform.position = position;
      log.transform.rotation = rotation;
      log.logTransform.localPosition = logLocalPosition;
      log.logTransform.rotation = logRotation;
      log.logTransform.localScale = logScale;
    }
  }

  /// <summary>
  /// Repeats the rotation formula with finalLogStateValue in place of t and returns the forward
  /// axis there. It uses the twistRotation and angles from the last update.
  /// </summary>
  public Vector3 GetFinalLogVector() {
    Quaternion startRotation = twistRotation * log.GetLogTransformLocalRotation(initialLogState) * rotationOffset;
    Quaternion endRotation = twistRotation * log.GetLogTransformLocalRotation(finalLogState) * rotationOffset;
    Quaternion logRotation =
      Quaternion.AngleAxis(pitch * 180f, pitchAxis) *
      Quaternion.AngleAxis(roll * 180f * (flipRollDirection ? -1 : 1), rollAxis) *
      Quaternion.AngleAxis(yaw * 180f, Vector3.up) *
      transform.rotation *
      Quaternion.SlerpUnclamped(
        startRotation,
        endRotation,
        flipRotationDirection ? -finalLogStateValue : finalLogStateValue
      );
    Vector3 direction = logRotation * Vector3.forward;

    return direction;
  }

  public void Reset() {
    log = null;

    needToSetupRotationOffset = false;

    initialPosition = Vector3.zero;
    finalPosition = Vector3.zero;
    tPosition = Vector2.zero;
    initialPositionBobs = false;
    finalPositionBobs = false;

    referenceDirection = Vector3.forward;
    positionOffset = Vector3.zero;

    referenceOrientation = Quaternion.identity;
    pitchAxis = Vector3.zero;
    rollAxis = Vector3.zero;
    yaw = 0f;
    pitch = 0f;
    roll = 0f;
    flipRollDirection = false;

    initialLogState = new Log.LogState(false);
    finalLogState = new Log.LogState(false);
    initialLogStateValue = 0f;
    // With these defaults, tLogState maps straight to a log state blend of 0 to 1.
    finalLogStateValue = 1f;
    tLogState = 0f;
    flipRotationDirection = false;

    twist = 0f;
    twistMultiplier = 1f;
    twistRotation = Quaternion.identity;

    rotationOffset = Quaternion.identity;

    theirPiece = null;
    theirPieces = null;

    ourColliders = null;
    theirColliders = null;

    collisionCallback = null;

    parentOriginalPosition = Vector3.zero;
  }
}
