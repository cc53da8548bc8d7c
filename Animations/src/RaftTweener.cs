using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens Raft transforms between the initial and final positions defined in
/// <see cref="raftsWithPositions"/>, and tips each Raft between its lying and standing pose.
/// 
/// This also sets each Raft's water trail to <see cref="emitWaterTrail"/> every update, unless
/// <see cref="ignoreEmitWaterTrail"/> is true.
/// </summary>
[ExecuteInEditMode]
public class RaftTweener : MonoBehaviour
{
    /// <summary>
    /// The Rafts to tween, each with its own initial and final position and orientation.
    /// </summary>
    public List<RaftWithPositions> raftsWithPositions;

    /// <summary>
    /// Lifetime parameter shared by all Rafts. The x component drives the horizontal position,
    /// the y component drives the vertical position.
    /// </summary>
    public Vector2 tPosition;

    /// <summary>
    /// True if each Piece's initial position should be adjusted to where it would bob as if the
    /// raft were floating in water.
    /// </summary>
    public bool initialPositionBobs = false;

    /// <summary>
    /// True if each Piece's final position should be adjusted to where it would bob as if the
    /// raft were floating in water.
    /// </summary>
    public bool finalPositionBobs = false;

    /// <summary>
    /// True if <see cref="RaftTweener"/> should not update the Raft's position in world space.
    /// </summary>
    public bool ignorePosition;

    /// <summary>
    /// True if <see cref="RaftTweener"/> should not attempt to update Piece's emitting water trail.
    /// </summary>
    public bool ignoreEmitWaterTrail = false;

    /// <summary>
    /// True if the Rafts's water trail should emit.
    /// </summary>
    public bool emitWaterTrail = false;

    /// <summary>
    /// Lifetime parameter that defines how far each Raft is tipped between lying and standing.
    /// </summary>
    public float tip;

    /// <summary>
    /// Scales <see cref="tip"/> before it is applied to the Raft's container.
    /// </summary>
    public float tipMultiplier;

    /// <summary>
    /// Added to the lerped position after rotation by the raft's referenceOrientation, so the
    /// offset follows the direction of travel rather than world axes.
    /// </summary>
    public Vector3 positionOffset;

    private Piece theirPiece;
    private List<Piece> raftStack;
    private List<Piece> theirPieces;
    private List<Collider> ourColliders;
    private List<Collider> theirColliders;
    private Events.VoidEvent collisionCallback;
    private bool unbindAfterCollision = false;

    /// <summary>
    /// raftStack, when given, replaces the tweened rafts as the source of our colliders in
    /// NotifyAboutCollisionWith; pass it before registering a collision.
    /// </summary>
    public void SetParameters(List<RaftWithPositions> raftsWithPositions, List<Piece> raftStack = null)
    {
        this.raftsWithPositions = raftsWithPositions;
        this.raftStack = raftStack;
    }

    /// <summary>
    /// Colliders are gathered once here, so later changes to raftsWithPositions or raftStack are
    /// not seen until this is called again.
    /// </summary>
    public void NotifyAboutCollisionWith(Piece piece, Events.VoidEvent callback, bool once = true)
    {
        theirPiece = piece;
        if (raftStack != null)
        {
            ourColliders = ColliderHelpers.GetColliders(raftStack);
        }
        else
        {
            ourColliders = ColliderHelpers.GetColliders(GetRaftList(raftsWithPositions));
        }
        theirColliders = ColliderHelpers.GetColliders(piece);
        collisionCallback = callback;
        unbindAfterCollision = once;
    }

    /// <summary>
    /// An empty or null list leaves any earlier theirPieces in place for hit events, while
    /// theirColliders is still rebuilt from pieces.
    /// </summary>
    public void NotifyAboutCollisionWith<P>(List<P> pieces, Events.VoidEvent callback, bool once = true) where P : Piece
    {
        if (pieces != null && pieces.Count > 0)
        {
            theirPieces = new List<Piece>(pieces);
        }
        if (raftStack != null)
        {
            ourColliders = ColliderHelpers.GetColliders(raftStack);
        }
        else
        {
            ourColliders = ColliderHelpers.GetColliders(GetRaftList(raftsWithPositions));
        }
        theirColliders = ColliderHelpers.GetColliders(pieces);
        collisionCallback = callback;
        unbindAfterCollision = once;
    }

    [Serializable]
    public struct RaftWithPositions
    {
        public Raft raft;
        public Vector3 initialPosition;
        public Vector3 finalPosition;
        public Vector3 referenceDirection;
        public Quaternion referenceOrientation;
        public Quaternion preRotation;
        public Quaternion postRotation;
        public bool tipOnAxis;

        // preRotation is the rotation from the reference orientation to local orientation
        // postRotation is the rotation from local to the reference orientation
        // referenceOrientation is the global orientation that the raft will be rotated to first
        public RaftWithPositions(
            Raft raft, Vector3 initialPosition, Vector3 finalPosition,
            bool tipOnAxis,
            Vector3? referenceDirection = null)
        {
            this.raft = raft;
            this.initialPosition = initialPosition;
            this.finalPosition = finalPosition;
            // With no direction given, the horizontal travel from initial to final position is
            // used; equal x and z give a zero vector.
            this.referenceDirection = referenceDirection ?? Vector3.Normalize(new Vector3(
                finalPosition.x - initialPosition.x,
                0f,
                finalPosition.z - initialPosition.z));
            this.tipOnAxis = tipOnAxis;

            // A zero horizontal direction cannot feed LookRotation, so the identity orientation is
            // used instead.
            if (this.referenceDirection.x == 0f && this.referenceDirection.z == 0f)
            {
                referenceOrientation = Quaternion.identity;
            }
            else
            {
                referenceOrientation = Quaternion.LookRotation(this.referenceDirection, Vector3.up);
            }

            // Both rotations are taken from the raft's rotation at construction time, so build
            // this after the raft has its resting rotation.
            preRotation = referenceOrientation * Quaternion.Inverse(raft.transform.rotation);
            postRotation = Quaternion.Inverse(referenceOrientation) * raft.transform.rotation;
        }
    }

    private void LateUpdate()
    {
        UpdateRaftTransforms();
        // Collisions are tested after the transforms are written, so the check uses this frame's
        // pose.
        if (collisionCallback != null && IsColliding())
        {
            InvokeHitEvents();
            // The callback is copied before a one-shot unbind, so it still runs once and may
            // register a new callback without it being cleared.
            var callback = collisionCallback;
            if (unbindAfterCollision)
            {
                collisionCallback = null;
            }
            callback();
        }
    }

    public bool IsColliding()
    {
        Vector3 pushVector;
        return ColliderHelpers.GetPenetration(
            ourColliders, theirColliders, out pushVector);
    }

    public void InvokeHitEvents()
    {
        if (theirPiece != null)
        {
            theirPiece.onHit.Invoke(Vector3.zero);
        }
        if (theirPieces != null)
        {
            foreach (var piece in theirPieces)
            {
                piece.onHit.Invoke(Vector3.zero);
            }
        }
    }

    /// <summary>
    /// tPosition.x drives both x and z and tPosition.y drives height, so a raft can rise and fall
    /// on its own curve while moving horizontally. Unclamped lerps let t outside 0..1 overshoot.
    /// </summary>
    public void UpdateRaftTransforms()
    {
        if (raftsWithPositions == null)
        {
            return;
        }
        foreach (var raftWithPositions in raftsWithPositions)
        {
            Raft raft = raftWithPositions.raft;

            // Bobbing is applied to the stored positions each frame, not baked in, so toggling the
            // flags takes effect immediately.
            Vector3 initialPosition = initialPositionBobs ? Piece.GetPositionAtWater(raftWithPositions.initialPosition) : raftWithPositions.initialPosition;
            Vector3 finalPosition = finalPositionBobs ? Piece.GetPositionAtWater(raftWithPositions.finalPosition) : raftWithPositions.finalPosition;
            Vector3 position = raftWithPositions.referenceOrientation * positionOffset + new Vector3(
                Mathf.LerpUnclamped(initialPosition.x, finalPosition.x, tPosition.x),
                Mathf.LerpUnclamped(initialPosition.y, finalPosition.y, tPosition.y),
                Mathf.LerpUnclamped(initialPosition.z, finalPosition.z, tPosition.x));

            if (!ignoreEmitWaterTrail)
            {
                raft.waterTrail.emitting = emitWaterTrail;
            }

            // raft orientation on the ground surface
            Vector3 lyingPosition = raftWithPositions.tipOnAxis ?
                raft.onAxisLyingPosition :
                raft.offAxisLyingPosition;
            Quaternion lyingRotation = raftWithPositions.tipOnAxis ?
                raft.onAxisLyingRotation :
                raft.offAxisLyingRotation;
            Vector3 lyingScale = raftWithPositions.tipOnAxis ?
                raft.onAxisLyingScale :
                raft.offAxisLyingScale;

            // raft orientation standing up-straight
            Vector3 standingPosition = raftWithPositions.tipOnAxis ?
                raft.onAxisStandingPosition :
                raft.offAxisStandingPosition;
            Quaternion standingRotation = raftWithPositions.tipOnAxis ?
                raft.onAxisStandingRotation :
                raft.offAxisStandingRotation;
            Vector3 standingScale = raftWithPositions.tipOnAxis ?
                raft.onAxisStandingScale :
                raft.offAxisStandingScale;

            float tipPowerY = raftWithPositions.tipOnAxis ? raft.onAxisTipPowerY : raft.offAxisTipPowerY;

            // PingPong folds tip into 0..1 and back; for example tip 1.5 gives 0.5, times
            // tipMultiplier.
            float tPositionY = Mathf.PingPong(tip, 1f) * tipMultiplier;
            // Height eases by a power curve; with tPositionY 0.5 and tipPowerY 2, tPositionX is 1
            // - 0.25 = 0.75, so height leads the horizontal shift.
            float tPositionX = 1f - Mathf.Pow(1f - tPositionY, tipPowerY);

            Vector3 containerLocalPosition = new Vector3(
                Mathf.LerpUnclamped(lyingPosition.x, standingPosition.x, tPositionY),
                Mathf.LerpUnclamped(lyingPosition.y, standingPosition.y, tPositionX),
                Mathf.LerpUnclamped(lyingPosition.z, standingPosition.z, tPositionY));

            // The unfolded, negated tip drives rotation, so unlike position it is not mirrored by
            // PingPong. Pre and post rotation move the slerp into the reference frame and back.
            Quaternion containerLocalRotation = raftWithPositions.preRotation * Quaternion.SlerpUnclamped(
                lyingRotation, standingRotation, -this.tip * tipMultiplier) * raftWithPositions.postRotation;

            // Scale blends by how vertical the container's current forward axis is, so it reads
            // last frame's rotation, not the one computed above.
            Vector3 containLocalScale = Vector3.LerpUnclamped(
                lyingScale, standingScale,
                Mathf.Abs(Vector3.Dot(raft.container.forward, Vector3.up)));

            // When a tween exists for the raft, values go to it instead of the transform so the
            // two do not fight.
            var tween = PieceTweener.GetTween(raft);
            if (tween != null)
            {
                if (!ignorePosition)
                {
                    tween.position = position;
                }
                tween.containerLocalPosition = containerLocalPosition;
                tween.containerLocalRotation = containerLocalRotation;
                tween.containerLocalScale = containLocalScale;
            }
            else
            {
                if (!ignorePosition)
                {
                    raft.transform.position = position;
                }
                raft.container.localPosition = containerLocalPosition;
                raft.container.localRotation = containerLocalRotation;
                raft.container.localScale = containLocalScale;
            }
        }
    }

    /// <summary>
    /// tipMultiplier resets to 1, not 0, so a reset tweener still tips; unbindAfterCollision is
    /// left as it was.
    /// </summary>
    public void Reset()
    {
        raftsWithPositions = null;
        tPosition = Vector2.zero;
        initialPositionBobs = false;
        finalPositionBobs = false;
        ignorePosition = false;
        ignoreEmitWaterTrail = false;
        emitWaterTrail = false;
        tip = 0f;
        tipMultiplier = 1f;
        positionOffset = Vector3.zero;
        theirPiece = null;
        raftStack = null;
        theirPieces = null;
        ourColliders = null;
        theirColliders = null;
        collisionCallback = null;
    }

    /// <summary>
    /// Keeps the order of raftsWithPositions; a null list throws here.
    /// </summary>
    private static List<Raft> GetRaftList(List<RaftWithPositions> raftsWithPositions)
    {
        var rafts = new List<Raft>(raftsWithPositions.Count);
        foreach (var raftWithPositions in raftsWithPositions)
        {
            rafts.Add(raftWithPositions.raft);
        }
        return rafts;
    }
}
