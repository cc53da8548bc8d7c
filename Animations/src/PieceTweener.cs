using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Eases a piece's transforms from where they are to a target pose, one tween per piece. The
/// targets are public fields, so code that drives a piece while its tween runs can write into the
/// tween instead of the transform. Tweens advance every LateUpdate and, when done, leave the
/// transforms exactly at the targets and fire onFinish.
/// </summary>
public static class PieceTweener
{
    public const float duration = 0.2f;

    public class PieceTransformTween
    {
        public Piece piece;
        public Vector3 position;
        public Quaternion rotation;
        public Events.VoidEvent onFinish;
        public float elapsed;

        Vector3 startPosition;
        Quaternion startRotation;

        public virtual void Begin()
        {
            elapsed = 0f;
            startPosition = piece.transform.position;
            startRotation = piece.transform.rotation;
        }

        public virtual void Apply(float t)
        {
            piece.transform.position = Vector3.LerpUnclamped(startPosition, position, t);
            piece.transform.rotation = Quaternion.SlerpUnclamped(startRotation, rotation, t);
        }
    }

    public class LogTransformTween : PieceTransformTween
    {
        public Vector3 logTransformLocalPosition;
        public Quaternion logTransformRotation;
        public Vector3 logTransformLocalScale;

        Vector3 startLocalPosition;
        Quaternion startRotation;
        Vector3 startLocalScale;

        Transform logTransform => ((Log)piece).logTransform;

        public override void Begin()
        {
            base.Begin();
            startLocalPosition = logTransform.localPosition;
            startRotation = logTransform.rotation;
            startLocalScale = logTransform.localScale;
        }

        public override void Apply(float t)
        {
            // The root moves first, since the log's rotation target is in world space.
            base.Apply(t);
            logTransform.localPosition = Vector3.LerpUnclamped(startLocalPosition, logTransformLocalPosition, t);
            logTransform.rotation = Quaternion.SlerpUnclamped(startRotation, logTransformRotation, t);
            logTransform.localScale = Vector3.LerpUnclamped(startLocalScale, logTransformLocalScale, t);
        }
    }

    public class RaftTransformTween : PieceTransformTween
    {
        public Vector3 containerLocalPosition;
        public Quaternion containerLocalRotation;
        public Vector3 containerLocalScale;

        Vector3 startLocalPosition;
        Quaternion startLocalRotation;
        Vector3 startLocalScale;

        public override void Begin()
        {
            base.Begin();
            startLocalPosition = piece.container.localPosition;
            startLocalRotation = piece.container.localRotation;
            startLocalScale = piece.container.localScale;
        }

        public override void Apply(float t)
        {
            base.Apply(t);
            piece.container.localPosition = Vector3.LerpUnclamped(startLocalPosition, containerLocalPosition, t);
            piece.container.localRotation = Quaternion.SlerpUnclamped(startLocalRotation, containerLocalRotation, t);
            piece.container.localScale = Vector3.LerpUnclamped(startLocalScale, containerLocalScale, t);
        }
    }

    /// <summary>
    /// Steps the tweens once a frame, after the animations of the frame have written their targets.
    /// </summary>
    class Runner : MonoBehaviour
    {
        void LateUpdate()
        {
            Step(Time.deltaTime);
        }
    }

    static readonly Dictionary<Piece, PieceTransformTween> tweens = new Dictionary<Piece, PieceTransformTween>();
    static Runner runner;

    /// <summary>
    /// A piece that already has a tween of the same kind keeps it, with its onFinish listeners, and
    /// starts again from where it is now toward the new targets.
    /// </summary>
    static T Start<T>(Piece piece, Vector3 position, Quaternion rotation) where T : PieceTransformTween, new()
    {
        if (runner == null)
        {
            GameObject gameObject = new GameObject("PieceTweener");
            Object.DontDestroyOnLoad(gameObject);
            runner = gameObject.AddComponent<Runner>();
        }

        if (!tweens.TryGetValue(piece, out PieceTransformTween existing) || !(existing is T tween))
        {
            tween = new T { piece = piece };
            tweens[piece] = tween;
        }
        tween.position = position;
        tween.rotation = rotation;
        return tween;
    }

    public static void TweenTo(Piece piece, Vector3 position, Quaternion rotation)
    {
        Start<PieceTransformTween>(piece, position, rotation).Begin();
    }

    public static void TweenTo(Log log, Vector3 position, Quaternion rotation, Vector3 logTransformLocalPosition, Quaternion logTransformRotation, Vector3 logTransformLocalScale)
    {
        LogTransformTween tween = Start<LogTransformTween>(log, position, rotation);
        tween.logTransformLocalPosition = logTransformLocalPosition;
        tween.logTransformRotation = logTransformRotation;
        tween.logTransformLocalScale = logTransformLocalScale;
        tween.Begin();
    }

    public static void TweenTo(Raft raft, Vector3 position, Quaternion rotation, Vector3 containerLocalPosition, Quaternion containerLocalRotation, Vector3 containerLocalScale)
    {
        RaftTransformTween tween = Start<RaftTransformTween>(raft, position, rotation);
        tween.containerLocalPosition = containerLocalPosition;
        tween.containerLocalRotation = containerLocalRotation;
        tween.containerLocalScale = containerLocalScale;
        tween.Begin();
    }

    public static PieceTransformTween GetTween(Piece piece)
    {
        return tweens.TryGetValue(piece, out PieceTransformTween tween) ? tween : null;
    }

    public static LogTransformTween GetTween(Log log)
    {
        return GetTween((Piece)log) as LogTransformTween;
    }

    public static RaftTransformTween GetTween(Raft raft)
    {
        return GetTween((Piece)raft) as RaftTransformTween;
    }

    /// <summary>
    /// Drops the piece's tween where it is, without firing onFinish.
    /// </summary>
    public static void StopTween(Piece piece)
    {
        tweens.Remove(piece);
    }

    /// <summary>
    /// Puts every tweening piece at its targets at once and fires the onFinish listeners.
    /// </summary>
    public static void FinishAll()
    {
        List<PieceTransformTween> finished = new List<PieceTransformTween>(tweens.Values);
        tweens.Clear();
        foreach (PieceTransformTween tween in finished)
            Finish(tween);
    }

    static void Step(float deltaTime)
    {
        List<PieceTransformTween> finished = null;
        foreach (PieceTransformTween tween in tweens.Values)
        {
            tween.elapsed += deltaTime;
            if (tween.elapsed < duration && tween.piece != null)
            {
                tween.Apply(Easing.Quadratic.Out(tween.elapsed / duration));
                continue;
            }
            finished ??= new List<PieceTransformTween>();
            finished.Add(tween);
        }
        if (finished == null)
            return;
        foreach (PieceTransformTween tween in finished)
            tweens.Remove(tween.piece);
        foreach (PieceTransformTween tween in finished)
            Finish(tween);
    }

    static void Finish(PieceTransformTween tween)
    {
        // A piece destroyed while tweening is dropped.
        if (tween.piece == null)
            return;
        tween.Apply(1f);
        tween.onFinish?.Invoke();
    }
}
