/*
 * Moves logs through water as iterator coroutines that the animator steps once per frame. Each
 * step yields Continue while the motion advances by PieceAnimator.deltaTime, and yields Trigger
 * when a collision should let dependent animations start. Positions are projected onto the water
 * again on every frame through Piece.GetPositionAtWater and shaped by curves from the serialized
 * animation assets. Collisions are tested with Physics.ComputePenetration on collider lists
 * gathered before the motion begins. Static events let other code react when a log or a raft
 * enters water.
 */
using System.Collections.Generic;
using UnityEngine;

public class PieceAnimations : ScriptableObject {
	/// <summary>
	/// OnEnable turns this layer index into the mask 1 &lt;&lt; 8 = 256.
	/// </summary>
	private const int colliderLayerIndex = 8;
	/// <summary>
	/// Capacity of the shared neighbours buffer; OverlapSphereNonAlloc reports at most this many
	/// hits, so colliders beyond that count are not tested.
	/// </summary>
	private const int maximumNeighbourCount = 64;
	/// <summary>
	/// Upper bound on push-out passes in both penetration solvers, so a pair that keeps overlapping
	/// still stops after 16 passes.
	/// </summary>
	private const int maximumPenetrationTestIterations = 16;

	[SerializeField] private MiscAnimations misc;
	[SerializeField] private KnockingOverLogAnimations knockingOverLog;
	[SerializeField] private RollingLogAnimations rollingLog;
	[SerializeField] private StandingUpLogAnimations standingUpLog;
	[SerializeField] private RaftMovementAnimations raftMovement;
	[SerializeField] private SoundLibrary sounds;
	[SerializeField] private PieceAnimationHelperPool pieceAnimationHelperPool;

	private int colliderLayerMask;
	/// <summary>
	/// Allocated once and refilled by each overlap query, so the queries create no new arrays.
	/// </summary>
	private Collider[] neighbours;
	private List<AnimationState> queuedAnimations;
	private Animation targetAnimation;

	public delegate void LogEvent(Log log);
	/// <summary>
	/// Static, so subscribers need no reference to the asset; raised through LogEnteredWater.
	/// </summary>
	public static event LogEvent onLogEnteredWater;
	public delegate void VoidEvent();
	public static event VoidEvent onRaftEnteredWater;

	/// <summary>
	/// The mask and the buffers exist only after this has run, so DisplacePositionIfColliding
	/// depends on the asset having been enabled.
	/// </summary>
	void OnEnable() {
		colliderLayerMask = 1 << colliderLayerIndex;
		neighbours = new Collider[maximumNeighbourCount];
		queuedAnimations = new List<AnimationState>();
	}

	void OnDisable() {
		pieceAnimationHelperPool.Clear();
	}

	public static void LogEnteredWater(Log log) {
		onLogEnteredWater?.Invoke(log);
	}

	public static void RaftEnteredWater() {
		onRaftEnteredWater?.Invoke();
	}

	/// <summary>
	/// Pushes a position out of any overlap between colliders and other piece-layer colliders
	/// within radius 2 of it. Each pass tests every own collider, shifted by the delta so far,
	/// against each neighbour. It averages the direction × distance results and adds that average
	/// to the delta. Passes stop on the first clean pass or after 16. axis masks the delta, e.g.
	/// (1,0,1) turns (0.3,0.2,0) into (0.3,0,0).
	/// </summary>
	private Vector3 DisplacePositionIfColliding(Vector3 position, List<Collider> colliders, List<Collider> collidersToIgnore = null, Vector3? axis = null) {
		// The neighbour set comes from the starting position and is reused by every pass.
		int neighbourCount = Physics.OverlapSphereNonAlloc(position, 2, neighbours, colliderLayerMask);
		Vector3 deltaPosition = Vector3.zero;

		for (int penetrationTestIteration = 0; penetrationTestIteration < maximumPenetrationTestIterations; penetrationTestIteration++) {
			Vector3 averageDeltaPosition = Vector3.zero;
			int penetrationCount = 0;

			for (int neighbourIndex = 0; neighbourIndex < neighbourCount; neighbourIndex++) {
				Collider neighbour = neighbours[neighbourIndex];

				if (colliders.Contains(neighbour)) {
					continue;
				}

				if (collidersToIgnore != null && collidersToIgnore.Contains(neighbour)) {
					continue;
				}

				foreach (Collider collider in colliders) {
					if (Physics.ComputePenetration(collider, collider.transform.position + deltaPosition, collider.transform.rotation, neighbour, neighbour.transform.position, neighbour.transform.rotation, out Vector3 direction, out float distance)) {
						averageDeltaPosition += direction * distance;
						penetrationCount++;
					}
				}
			}

			// A clean pass means the delta is final, and it also keeps the division below from
			// seeing a zero count.
			if (penetrationCount == 0) {
				break;
			}

			deltaPosition += averageDeltaPosition / penetrationCount;
			deltaPosition.Scale(axis ?? Vector3.one);
		}

		return position + deltaPosition;
	}

	/// <summary>
	/// Returns true when ourColliders overlap theirColliders, and sets penetration to the offset
	/// that separates them, refined pass by pass as in DisplacePositionIfColliding. If either list
	/// is empty, no pair is tested, so the result is false with a zero offset. If overlap remains
	/// after 16 passes, the result is true with the offset reached so far.
	/// </summary>
	private bool GetPenetration(List<Collider> ourColliders, List<Collider> theirColliders, out Vector3 penetration) {
		penetration = Vector3.zero;

		bool hasPenetration = false;

		for (int i = 0; i < maximumPenetrationTestIterations; i++) {
			Vector3 averagePenetration = Vector3.zero;
			int penetrations = 0;

			foreach (Collider theirCollider in theirColliders) {
				foreach (Collider ourCollider in ourColliders) {
					if (Physics.ComputePenetration(ourCollider, ourCollider.transform.position + penetration, ourCollider.transform.rotation, theirCollider, theirCollider.transform.position, theirCollider.transform.rotation, out Vector3 direction, out float distance)) {
						averagePenetration += direction * distance;
						penetrations++;
					}
				}
			}

			// A clean pass returns false if nothing overlapped at the start, or true if earlier
			// passes moved the colliders apart.
			if (penetrations == 0) {
				return hasPenetration;
			}

			hasPenetration = true;
			penetration += averagePenetration / penetrations;
		}

		return hasPenetration;
	}

	/// <summary>
	/// Turns a move into a roll about the log transform's local Z axis. direction is horizontal and
	/// at right angles to the log's forward, and dot keeps only the part of the move across the
	/// log, so a move along its length gives no roll. The angle is magnitude × dot × 180 degrees:
	/// moving 0.5 units straight across gives 90 degrees, and a zero move gives none.
	/// </summary>
	private Quaternion CalculateLogRotationFromDeltaPosition(Log log, Vector3 deltaPosition) {
		Vector3 direction = Vector3.Cross(Vector3.up, log.logTransform.forward);
		float dot = Vector3.Dot(deltaPosition.normalized, direction);

		return Quaternion.AngleAxis(deltaPosition.magnitude * dot * Mathf.PI * Mathf.Rad2Deg, Vector3.forward);
	}

	private static List<Collider> GetColliders(Piece piece) {
		return new List<Collider>(piece.GetComponentsInChildren<Collider>());
	}

	/// <summary>
	/// A null list yields an empty one, so callers may pass null obstacles.
	/// </summary>
	private static List<Collider> GetColliders<P>(List<P> pieces) where P : Piece {
		List<Collider> colliders = new List<Collider>();

		if (pieces == null) {
			return colliders;
		}

		foreach (P piece in pieces) {
			colliders.AddRange(piece.GetComponentsInChildren<Collider>());
		}

		return colliders;
	}

	/// <summary>
	/// Rolls a lying log by movement, with its height taken from a Y curve and its spin matched to
	/// the travel. On the first contact with an obstacle, the log is pushed clear, an impact sound
	/// plays and Trigger is yielded. After that, the XZ curve runs backwards from the contact time
	/// at bounceTimeMultiplier speed. The loop lasts until both duration and bounceFinishTime have
	/// passed.
	/// </summary>
	public IEnumerator<PieceAnimationInstruction> RollLogAndBounceInWater(Log log, Vector3i movement, List<Piece> obstacles) {
		Vector3 initialPosition = log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying);
		Vector3 finalPosition = initialPosition + movement.ToVector3();
		Vector3 currentPosition = initialPosition;

		float duration = rollingLog.rollLogAndBounceInWaterDuration;
		float elapsed = 0;

		AnimationCurve xzAnimationCurve = rollingLog.logRollAlongWaterXZCurve;
		AnimationCurve yAnimationCurve = rollingLog.rollLogAndBounceInWaterYCurve;

		List<Collider> logColliders = GetColliders(log);
		List<Collider> obstacleColliders = GetColliders(obstacles);

		bool bounced = false;
		float bounceElapsed = 0;
		float bounceFinishTime = 0;
		float bounceTimeMultiplier = rollingLog.rollLogAndBounceInWaterBounceTimeMultiplier;

		yield return PieceAnimationInstruction.Setup;

		// Gathered after Setup from the log's children; GetComponentsInChildren also returns the
		// log's own Piece component, which is why the log is passed to Without.
		List<Piece> piecesOnLog = new List<Piece>(log.GetComponentsInChildren<Piece>()).Without(log);

		while (elapsed < duration || elapsed < bounceFinishTime) {
			yield return PieceAnimationInstruction.Continue;

			elapsed += PieceAnimator.deltaTime;

			Vector3 calculatedInitialPosition = Piece.GetPositionAtWater(initialPosition);
			Vector3 calculatedFinalPosition = Piece.GetPositionAtWater(finalPosition);

			// durationCompletion only moves forward and drives the height; timeCompletion drives
			// XZ and is the value that reverses after a bounce.
			float durationCompletion = Mathf.Clamp01(elapsed / duration);
			float timeCompletion = durationCompletion;

			if (bounced) {
				bounceElapsed -= PieceAnimator.deltaTime * bounceTimeMultiplier;
				timeCompletion = Mathf.Clamp01(bounceElapsed / duration);
			}

			float xzAmount = xzAnimationCurve.Evaluate(timeCompletion);

			currentPosition = Vector3.LerpUnclamped(calculatedInitialPosition, calculatedFinalPosition, xzAmount) + Vector3.up * yAnimationCurve.Evaluate(durationCompletion);

			// Measured from the log's current world position, which includes any bounce push from
			// an earlier frame.
			Vector3 deltaPosition = currentPosition - log.transform.position;

			log.logTransform.localRotation *= CalculateLogRotationFromDeltaPosition(log, deltaPosition);

			log.transform.position = currentPosition;

			// Holds only the horizontal part of the move (y set to 0). The riders are children of
			// the log, so subtracting it keeps them in place in XZ while they still follow the
			// log's height.
			Vector3 verticalDeltaPosition = deltaPosition;
			verticalDeltaPosition.y = 0;

			foreach (Piece pieceOnLog in piecesOnLog) {
				pieceOnLog.transform.position -= verticalDeltaPosition;
			}

			if (!bounced) {
				// Only the first contact is handled; later overlaps are ignored once bounced is
				// set.
				if (GetPenetration(logColliders, obstacleColliders, out Vector3 penetration)) {
					currentPosition += penetration;
					log.transform.position = currentPosition;

					Vector3 displacementNormal = penetration;
					displacementNormal.y = 0;
					foreach (Piece pieceOnLog in piecesOnLog) {
						pieceOnLog.transform.position -= displacementNormal;
					}

					// The impact sound is skipped while PieceAnimator.finishing is set.
					if (!PieceAnimator.finishing) {
						sounds.rollLogAndBounceImpact.Play();
					}

					bounced = true;
					bounceElapsed = elapsed;
					// Time at which the reversed XZ time reaches zero. For example, contact at 0.4
					// s with a multiplier of 2 gives 0.4 + 0.4 / 2 = 0.6 s, by which point
					// bounceElapsed has fallen from 0.4 to 0.
					bounceFinishTime = bounceElapsed + bounceElapsed / bounceTimeMultiplier;
					// Lets animations waiting on this one's trigger start at the moment of impact;
					// the coroutine then carries on in the same loop.
					yield return PieceAnimationInstruction.Trigger;
				}
			}
		}
	}

	/// <summary>
	/// Slides a lying log through water to nextPieceState while tipping it toward the
	/// LogState(true) shape. In the first phase, which runs only when perpendicularDirection
	/// converts to true, the log heads one step that way and half a unit lower, and stops early on
	/// touching perpendicularObstacles. In the dip phase, it travels from where the first phase
	/// ended to the final position while turning 90 degrees. During the dip it yields Trigger once,
	/// on first touching obstacles.
	/// </summary>
	public IEnumerator<PieceAnimationInstruction> SlideLogInWater(Log log, Piece.PieceState nextPieceState, Vector3i perpendicularDirection, List<Piece> perpendicularObstacles, List<Piece> obstacles) {
		Vector3 initialPosition = log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying);
		Vector3 bouncePosition = initialPosition + perpendicularDirection.ToVector3() + new Vector3(0, -0.5f, 0);
		Vector3 finalPosition = log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying);
		Vector3 currentPosition = initialPosition;

		Log.LogState targetLogState = new Log.LogState(true);

		Vector3 initialLocalPosition = log.GetLogTransformLocalPosition(log.logState);
		Vector3 finalLocalPosition = log.GetLogTransformLocalPosition(targetLogState);

		Vector3 initialLocalScale = log.GetLogTransformLocalScale(log.logState);
		Vector3 finalLocalScale = log.GetLogTransformLocalScale(targetLogState);

		Vector3 directionOfMovement = (nextPieceState.position.AtWater() - log.position.AtWater()).ToVector3();

		List<Collider> logColliders = GetColliders(log);
		List<Collider> perpendicularObstacleColliders = GetColliders(perpendicularObstacles);
		List<Collider> obstacleColliders = GetColliders(obstacles);

		List<Collider> perpendicularAndObstacleColliders = new List<Collider>(perpendicularObstacleColliders);
		perpendicularAndObstacleColliders.AddRange(obstacleColliders);

		yield return PieceAnimationInstruction.Setup;

		// A zero duration skips the first loop entirely.
		float perpendicularDuration = perpendicularDirection ? standingUpLog.slideLogInWaterPerpendicularDuration : 0;
		float perpendicularElapsed = 0;

		while (perpendicularElapsed < perpendicularDuration) {
			yield return PieceAnimationInstruction.Continue;

			perpendicularElapsed += PieceAnimator.deltaTime;

			Vector3 calculatedInitialPosition = Piece.GetPositionAtWater(initialPosition);
			Vector3 calculatedBouncePosition = Piece.GetPositionAtWater(bouncePosition);

			float durationCompletion = Mathf.Clamp01(perpendicularElapsed / perpendicularDuration);

			float xzAmount = standingUpLog.slideLogInWaterPerpendicularXZCurve.Evaluate(durationCompletion);

			currentPosition.x = Mathf.LerpUnclamped(calculatedInitialPosition.x, calculatedBouncePosition.x, xzAmount);
			currentPosition.z = Mathf.LerpUnclamped(calculatedInitialPosition.z, calculatedBouncePosition.z, xzAmount);

			// The curve is inverted, so as the curve goes from 0 to 1, Y goes from the bounce
			// height back to the initial height.
			float yAmount = 1 - standingUpLog.slideLogInWaterPerpendicularYCurve.Evaluate(durationCompletion);

			currentPosition.y = Mathf.LerpUnclamped(calculatedInitialPosition.y, calculatedBouncePosition.y, yAmount);

			log.logTransform.localRotation *= CalculateLogRotationFromDeltaPosition(log, currentPosition - log.transform.position);
			log.transform.position = currentPosition;

			if (GetPenetration(logColliders, perpendicularObstacleColliders, out Vector3 penetration)) {
				log.transform.position = currentPosition;

				if (!PieceAnimator.finishing) {
					sounds.rollLogAndBounceImpact.Play();
				}

				break;
			}
		}

		// Horizontal axis at right angles to the direction of travel; the 90 degree tilt of the
		// dip turns about it.
		Vector3 unitY = Vector3.Cross(directionOfMovement, Vector3.up);

		Quaternion initialRotation = log.logTransform.rotation;
		Quaternion finalRotation = Quaternion.AngleAxis(90, unitY) * initialRotation;
		// Change from the log's current root rotation to the rotation nextPieceState gives; the
		// start and end local offsets are rotated by it.
		Quaternion accumulatedRotation = Quaternion.Inverse(log.transform.rotation) * nextPieceState.ToTransformRotation();

		initialLocalPosition = accumulatedRotation * initialLocalPosition;
		finalLocalPosition = accumulatedRotation * finalLocalPosition;

		float dipDuration = standingUpLog.slideLogInWaterDipDuration;
		float dipElapsed = 0;

		// Where the first phase stopped, with or without contact; the dip's XZ path starts here.
		Vector3 collisionPosition = log.transform.position;
		bool collidedWithObstacle = false;

		while (dipElapsed < dipDuration) {
			yield return PieceAnimationInstruction.Continue;

			dipElapsed += PieceAnimator.deltaTime;
			// Keeps advancing, so the start point's height goes on along the perpendicular Y curve
			// instead of freezing at the moment of contact.
			perpendicularElapsed += PieceAnimator.deltaTime;

			Vector3 initialCalculatedPosition = Piece.GetPositionAtWater(initialPosition);
			Vector3 bounceCalculatedPosition = Piece.GetPositionAtWater(bouncePosition);
			Vector3 finalCalculatedPosition = Piece.GetPositionAtWater(finalPosition);

			float perpendicularDurationCompletion = Mathf.Clamp01(perpendicularElapsed / perpendicularDuration);
			float perpendicularYAmount = 1 - standingUpLog.slideLogInWaterPerpendicularYCurve.Evaluate(perpendicularDurationCompletion);

			Vector3 yAdjustedCollisionPosition = collisionPosition;
			yAdjustedCollisionPosition.y = Mathf.LerpUnclamped(initialCalculatedPosition.y, bounceCalculatedPosition.y, perpendicularYAmount);

			float dipDurationCompletion = Mathf.Clamp01(dipElapsed / dipDuration);

			float dipXZAmount = standingUpLog.slideLogInWaterDipXZCurve.Evaluate(dipDurationCompletion);

			currentPosition.x = Mathf.LerpUnclamped(yAdjustedCollisionPosition.x, finalCalculatedPosition.x, dipXZAmount);
			currentPosition.z = Mathf.LerpUnclamped(yAdjustedCollisionPosition.z, finalCalculatedPosition.z, dipXZAmount);

			float dipYAmount = 1 - standingUpLog.slideLogInWaterDipYCurve.Evaluate(dipDurationCompletion);

			currentPosition.y = Mathf.LerpUnclamped(yAdjustedCollisionPosition.y, finalCalculatedPosition.y, dipYAmount);

			log.transform.position = currentPosition;

			float tiltAmount = standingUpLog.slideLogInWaterDipTiltCurve.Evaluate(dipDurationCompletion);

			log.logTransform.localPosition = Vector3.LerpUnclamped(initialLocalPosition, finalLocalPosition, tiltAmount);
			log.logTransform.rotation = Quaternion.LerpUnclamped(initialRotation, finalRotation, tiltAmount);
			log.logTransform.localScale = Vector3.LerpUnclamped(initialLocalScale, finalLocalScale, tiltAmount);

			// Only the first overlap yields Trigger; the dip continues afterwards either way.
			if (!collidedWithObstacle && GetPenetration(logColliders, obstacleColliders, out Vector3 _)) {
				collidedWithObstacle = true;

				yield return PieceAnimationInstruction.Trigger;
			}
		}
	}

	/// <summary>
	/// Dips a log in place by the Y curve scaled by dipParallelLogYDisplacementAmount, while
	/// turning it 90 degrees about the horizontal axis across direction and blending toward the
	/// LogState(true) local position and scale. It tests no collisions and yields no Setup.
	/// </summary>
	public IEnumerator<PieceAnimationInstruction> DipLogUnderwaterToAvoid(Log log, Log displacingLog, Vector3i direction) {
		Vector3 initialPosition = log.position.ToVector3();

		Log.LogState targetLogState = new Log.LogState(true);

		Vector3 initialLocalPosition = log.GetLogTransformLocalPosition(log.logState);
		Vector3 finalLocalPosition = log.GetLogTransformLocalPosition(targetLogState);

		Vector3 initialLocalScale = log.GetLogTransformLocalScale(log.logState);
		Vector3 finalLocalScale = log.GetLogTransformLocalScale(targetLogState);

		Vector3 unitY = Vector3.Cross(direction.ToVector3(), Vector3.up);

		Quaternion initialRotation = log.logTransform.rotation;
		Quaternion finalRotation = Quaternion.AngleAxis(90, unitY) * initialRotation;

		float duration = standingUpLog.dipParallelLogDuration;
		float elapsed = 0;

		while (elapsed < duration) {
			yield return PieceAnimationInstruction.Continue;

			elapsed += PieceAnimator.deltaTime;

			Vector3 calculatedInitialPosition = Piece.GetPositionAtWater(initialPosition);

			float durationCompletion = Mathf.Clamp01(elapsed / duration);
			float yValue = standingUpLog.dipParallelLogYCurve.Evaluate(durationCompletion);

			// The height is an offset from the water-projected start; for example, a curve value
			// of -0.5 with an amount of 2 lowers the log by 1 unit.
			log.transform.position = calculatedInitialPosition + new Vector3(0, yValue * standingUpLog.dipParallelLogYDisplacementAmount, 0);
			float amount = standingUpLog.dipParallelLogTiltCurve.Evaluate(durationCompletion);

			log.logTransform.localPosition = Vector3.LerpUnclamped(initialLocalPosition, finalLocalPosition, amount);
			log.logTransform.rotation = Quaternion.LerpUnclamped(initialRotation, finalRotation, amount);
			log.logTransform.localScale = Vector3.LerpUnclamped(initialLocalScale, finalLocalScale, amount);
		}
	}
}
