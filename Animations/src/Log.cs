/*
 * Models a log piece that lies along its direction across length cells or stands upright in a
 * single cell, with a LogState carrying only the standing flag. Static helpers compute height,
 * occupied cells, top cells and bounds for any piece and log state, so placements can be tested
 * before they are applied, and instance wrappers pass in the log's own length. A snapshot of the
 * original log state feeds change detection and undoable LogStateChanged records. The transform
 * section maps the grid state to the root transform and the inner logTransform, either snapping or
 * tweening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class Log : Piece {
    [Serializable]
    public struct LogState {
        public static LogState Lying = new LogState(false);
        public static LogState Standing = new LogState(true);

        public bool standing;

        public LogState(bool standing) {
            this.standing = standing;
        }

        public override bool Equals(object other)
        {
            return other is LogState && this == (LogState)other;
        }

        public override int GetHashCode()
        {
            return standing.GetHashCode();
        }

        public static bool operator==(LogState a, LogState b) {
            return a.standing == b.standing;
        }

        public static bool operator!=(LogState a, LogState b)
        {
            return !(a == b);
        }

        public override string ToString() {
            return standing ? "Standing" : "Lying";
        }
    }

    /// <summary>
    /// Pairs a grid placement with a log state so both travel as one value.
    /// </summary>
    public struct PieceAndLogState {
        public PieceState pieceState;
        public LogState logState;

        public PieceAndLogState(PieceState pieceState, LogState logState) {
            this.pieceState = pieceState;
            this.logState = logState;
        }
    }

    [Serializable]
    public class SerializedLog : Piece.SerializedPiece {
        public LogState logState;

        public SerializedLog(Piece.PieceState pieceState, LogState logState)
            : base(pieceState) {
            this.logState = logState;
        }

        public SerializedLog(SerializedLog previousSerializedLog)
            : base(previousSerializedLog) {
            this.logState = previousSerializedLog.logState;
        }

        public void CopyLogStateTo(Log log) {
            log.logState = this.logState;
        }
    }

    /// <summary>
    /// Undoable change covering both piece and log state; Redo and Undo set the log state first and
    /// then let the base apply the piece state.
    /// </summary>
    public class LogStateChanged : Piece.PieceStateChanged, IStateChange {
        private Log log;
        private LogState originalLogState;
        private LogState updatedLogState;

        public LogStateChanged(Log log,
                               PieceState originalPieceState,
                               PieceState updatedPieceState,
                               LogState originalLogState,
                               LogState updatedLogState)
        : base(log, originalPieceState, updatedPieceState) {
            this.log = log;
            this.originalLogState = originalLogState;
            this.updatedLogState = updatedLogState;
        }

        public override void Redo() {
            log.logState = updatedLogState;
            base.Redo();
        }

        public override void Undo() {
            log.logState = originalLogState;
            base.Undo();
        }
    }

    public bool standing {
        get { return this.m_logState.standing; }
        // Unlike the logState setter, this recalculates the top on every assignment, even when the
        // value is unchanged.
        set {
            this.m_logState.standing = value;
            this.RecalculateTop();
        }
    }

    public override int height
    {
        get {
            // Standing height is four per unit of length and lying height is 2; CanBeStoodUp
            // allows standing only at length 1, which gives a height of 4.
            return standing ? length * 4 : 2;
        }
    }

    public override IEnumerable<Vector3i> positions
    {
        get {
            return GetPositions(this.pieceState, this.logState);
        }
    }

    public override IEnumerable<Vector3i> tops {
        get {
            return GetTops(this.pieceState, this.logState);
        }
    }

    public override Boundsi bounds
    {
        get {
            return GetLogBounds(this.pieceState, this.logState);
        }
    }

    public override PieceType type { get { return PieceType.Log; } }

    public override bool floats { get { return true; } }

    // MARK: Climbing

    protected bool IsAlongAxis(Vector3i d) {
        // True for both ends of a lying log's axis.
        return d == direction || d == -direction;
    }

    public override bool CanClimbFrom(Vector3i d) {
        // can't climb from a standing log because it's too slippery.
        return standing ? false : IsAlongAxis(d);
    }

    public override bool CanFallOntoFrom(Vector3i d) {
        // if the log is in the water, allow the player to walk onto the long end
        
        return position.y == 0 ? 
            IsAlongAxis(d) :
            IsACardinalDirectionAndIsStandable(d);
    }

    /// <summary>
    /// A standing log defers to IsACardinalDirectionAndIsStandable, while a lying log accepts entry
    /// only along its own axis, from either end; CanWalkOffTo applies the same rule to leaving.
    /// </summary>
    public override bool CanWalkOntoFrom(Vector3i d) {
        return standing ? 
            IsACardinalDirectionAndIsStandable(d) :
            IsAlongAxis(d);
    }

    public override bool CanWalkOffTo(Vector3i d) {
        return standing ?
            IsACardinalDirectionAndIsStandable(d) :
            IsAlongAxis(d);
    }

    public override bool IsPhysical()
    {
        return true;
    }

    public override bool IsStandable() { return true; }

    // MARK: Directional convenience

    public bool IsParallelTo(Vector3i direction) {
        // A standing log is neither parallel nor perpendicular to anything, so both checks return
        // false while it stands.
        return !standing && direction.IsParallelTo(this.direction);
    }

    public bool IsPerpendicularTo(Vector3i direction) {
        return !standing && direction.IsPerpendicularTo(this.direction);
    }

    // MARK: Standing / Lying Utilities
    public static bool CanBeStoodUp(int length) {
        // Only single-cell logs may stand; longer logs can only lie.
        return length == 1;
    }

    public bool CanBeStoodUp() {
        return Log.CanBeStoodUp(this.length);
    }

    public static int GetHeight(int length, LogState forLogState) {
        return forLogState.standing ? length * 4 : 2;
    }

    public int GetHeight(LogState forLogState) {
        return Log.GetHeight(this.length, forLogState);
    }

    public static IEnumerable<Vector3i> GetPositions(int length, PieceState forPieceState, LogState forLogState) {
        // Yields lazily: one cell when standing or of length 1, otherwise length cells stepping
        // along the direction; e.g. length 3 at (0,0,0) facing (1,0,0) yields (0,0,0), (1,0,0) and
        // (2,0,0).
        if (forLogState.standing || length == 1) {
            yield return forPieceState.position;
        } else {
            
            // we're lying down
            for (int offset = 0; offset < length; offset++) {
                yield return forPieceState.position + forPieceState.direction * offset;
            }
        }
    }
    public IEnumerable<Vector3i> GetPositions(PieceState forPieceState, LogState forLogState) {
        return Log.GetPositions(this.length, forPieceState, forLogState);
    }

    public static IEnumerable<Vector3i> GetTops(int length, PieceState forPieceState, LogState forLogState) {
        // Tops are the same cells as GetPositions, raised by the height for that log state; e.g.
        // lying cells are shifted up by 2.
        int height = Log.GetHeight(length, forLogState);

        if (forLogState.standing || length == 1) {
            yield return forPieceState.position + new Vector3i(0, height, 0);
        } else {
            // we're lying down
            for (int offset = 0; offset < length; offset++) {
                yield return forPieceState.position + new Vector3i(0, height, 0) + forPieceState.direction * offset;
            }
        }
    }
    public IEnumerable<Vector3i> GetTops(PieceState forPieceState, LogState forLogState) {
        return GetTops(this.length, forPieceState, forLogState);
    }

    public static Boundsi GetLogBounds(int length, PieceState forPieceState, LogState forLogState) {
        // Single-cell case: a vertical column from the position up to height minus one; e.g.
        // standing at (0,2,0) covers y 2 to 5.
        if (forLogState.standing || length == 1) {
            return new Boundsi(forPieceState.position,
                               new Vector3i(forPieceState.position.x,
                                            forPieceState.position.y + Mathf.Max(0, Log.GetHeight(length, forLogState) - 1),
                                            forPieceState.position.z));
        }

        // The far corner is the top of the last cell along the direction; e.g. length 3 lying at
        // (0,0,0) facing (1,0,0) gives (2,1,0), so the bounds are (0,0,0) to (2,1,0). Min and Max
        // reorder the corners when the direction is negative.
        Vector3i m = new Vector3i(forPieceState.position.x,
                         forPieceState.position.y + Mathf.Max(0, Log.GetHeight(length, forLogState) - 1),
                         forPieceState.position.z) +
            forPieceState.direction * Mathf.Max(0, length - 1);

        Vector3i min = Vector3i.Min(forPieceState.position, m);
        Vector3i max = Vector3i.Max(forPieceState.position, m);
        return new Boundsi(min, max);
    }
    public Boundsi GetLogBounds(PieceState forPieceState, LogState forLogState) {
        return Log.GetLogBounds(this.length, forPieceState, forLogState);
    }

    // MARK: State Change

    public override void StoreOriginalState() {
        base.StoreOriginalState();
        // Extends the base snapshot with the log state, which HasChanged and GetResetStateChange
        // compare against.
        originalLogState = logState;
    }

    public override IStateChange GetResetStateChange() {
        // When the log state differs, a single LogStateChanged resets both piece and log state
        // together; otherwise the base change handles the piece alone.
        if (this.logState != this.originalLogState) {
            return new LogStateChanged(this, this.pieceState, this.originalPieceState, this.logState, this.originalLogState);
        } else {
            return base.GetResetStateChange();
        }
    }

    public override bool HasChanged() {
        return base.HasChanged() || (logState != originalLogState);
    }
    // MARK: Transform

    public override Vector3 GetTransformPositionFromState()
    {
        return this.GetLogTransformPosition(this.pieceState, this.logState);

    }

    public override void SetTransformFromState() {
        // Snaps the root and log transforms, then stops this piece's tween through PieceTweener so
        // the snapped pose is not left to a tween still in progress.
        base.SetTransformFromState();
        SetLogTransformFromState();
        PieceTweener.StopTween(this);
    }

    public void SetLogTransformFromState() {
        transform.position = GetLogTransformPosition(this.pieceState, this.logState);
        logTransform.localPosition = GetLogTransformLocalPosition(this.logState);
        logTransform.localScale = GetLogTransformLocalScale(this.logState);

        // Aligns the log's forward with up when standing, or with the piece's forward when lying,
        // using whichever sign is nearer its current forward, so the log turns at most 90 degrees
        // instead of flipping end to end.
        Vector3 targetForward = standing ? Vector3.up : transform.forward;
        Quaternion target = Quaternion.FromToRotation(logTransform.forward, Vector3.Dot(logTransform.forward, targetForward) < 0 ? -targetForward : targetForward);
        logTransform.rotation = target * logTransform.rotation;
    }

    public override void TweenToTransformFromState() {
        Vector3 targetForward = standing ? Vector3.up : transform.forward;
        // Same alignment as SetLogTransformFromState, but handed to PieceTweener together with the
        // target root position, root rotation, local position and scale to animate toward.
        Quaternion target = Quaternion.FromToRotation(logTransform.forward, Vector3.Dot(logTransform.forward, targetForward) < 0 ? -targetForward : targetForward) * logTransform.rotation;
        PieceTweener.TweenTo(this, GetLogTransformPosition(this.pieceState, this.logState), pieceState.ToTransformRotation(), GetLogTransformLocalPosition(this.logState), target, GetLogTransformLocalScale(this.logState));
    }

    public void TweenToTransformFromState(Vector3 targetForward) {
        // No sign choice here: the log turns to exactly the given forward, which can mean a half
        // turn.
        Quaternion target = Quaternion.FromToRotation(logTransform.forward, targetForward) * logTransform.rotation;
        PieceTweener.TweenTo(this, GetLogTransformPosition(this.pieceState, this.logState), pieceState.ToTransformRotation(), GetLogTransformLocalPosition(this.logState), target, GetLogTransformLocalScale(this.logState));
    }

    // MARK: Placement presets

    public void SetToEastToWestInWater() {
        // Each preset puts the log at y 0 in water or y 2 on land, lying west or north, except the
        // standing preset, and then snaps the transforms.
        position = new Vector3i(position.x, 0, position.z);
        direction = Vector3i.west;
        m_logState.standing = false;
        SetTransformFromState();
    }

    public void SetToNorthToSouthInWater() {
        position = new Vector3i(position.x, 0, position.z);
        direction = Vector3i.north;
        m_logState.standing = false;
        SetTransformFromState();
    }

    public void SetToEastToWestOnLand() {
        position = new Vector3i(position.x, 2, position.z);
        direction = Vector3i.west;
        m_logState.standing = false;
        SetTransformFromState();
    }

    public void SetToNorthToSouthOnLand() {
        position = new Vector3i(position.x, 2, position.z);
        direction = Vector3i.north;
        m_logState.standing = false;
        SetTransformFromState();
    }

    public void SetToStandingOnLand() {
        position = new Vector3i(position.x, 2, position.z);
        direction = Vector3i.north;
        m_logState.standing = true;
        SetTransformFromState();
    }

    public Log[] splitLogPrefabs;
    public TreeType treeType;

    public int length = 1;

    public bool split;
    public float logStatePowerY;

    public SpawnTrunkPrefab trunk;
    public Log parentLog;

    [HideInInspector]
    public LogState originalLogState;
    [HideInInspector]
    public LogState previousLogState;
    [HideInInspector]
    public LogState potentialNextLogState;

    public PieceAnimation treeToLogAnimation;

    [SerializeField]
    [FormerlySerializedAs("logState")]
    private LogState m_logState;
    public LogState logState {
        get => m_logState;
        set
        {
            // Recalculates the top only on an actual change, compared by the standing flag.
            if (m_logState != value) {
                m_logState = value;
                RecalculateTop();
            }
        }
    }
    
    #region Log Transform

    public Transform logTransform;

    /// <summary>
    /// Local pose of logTransform for each state, chosen by the three getters below.
    /// </summary>
    [SerializeField]
    private Vector3 logStandingPosition = new Vector3(0f, 0.5f, 0f);
    [SerializeField]
    private Quaternion logStandingRotation = Quaternion.Euler(-90f, 0f, 0f);
    [SerializeField]
    private Vector3 logStandingScale = Vector3.one;

    [SerializeField]
    private Vector3 logLyingPosition = new Vector3(0f, 0.25f, 0f);
    [SerializeField]
    private Quaternion logLyingRotation = Quaternion.Euler(0f, 0f, 0f);
    [SerializeField]
    private Vector3 logLyingScale = new Vector3(1f, 1f, 0.95f);

    public Vector3 GetLogTransformLocalPosition(LogState logState) {
        return !logState.standing ? logLyingPosition : logStandingPosition;
    }    

    public Quaternion GetLogTransformLocalRotation(LogState logState) {
        return !logState.standing ? logLyingRotation : logStandingRotation;
    }

    public Vector3 GetLogTransformLocalScale(LogState logState) {
        return !logState.standing ? logLyingScale : logStandingScale;
    }    

    public static Vector3 GetLogTransformPosition(int length, PieceState forPieceState, LogState forLogState) {
        // A lying log is placed at the middle of its cells; e.g. length 3 at (0,0,0) facing
        // (1,0,0) gives (1,0,0). A standing log sits at its position.
        return forLogState.standing ?
            forPieceState.position.ToVector3() :
            forPieceState.position.ToVector3() + forPieceState.direction.ToVector3() * (float)(length - 1) * 0.5f;
    }
    
    public Vector3 GetLogTransformPosition(PieceState forPieceState, LogState forLogState) {
        return Log.GetLogTransformPosition(this.length, forPieceState, forLogState);
    }

    public override PieceState GetPieceStateFromTransform() {
        // Inverse of GetLogTransformPosition for a lying log: steps back half of length minus one
        // along the facing to recover the first cell; e.g. a transform at (1,0,0) facing (1,0,0)
        // with length 3 gives (0,0,0).
        Vector3 d = transform.rotation * Vector3.forward;
        Vector3 p = transform.position - d * (float)(this.length - 1) * 0.5f;

        return new PieceState {
            direction = d.ToVector3i(),
            position = p.ToVector3i()
        };
    }

    public SerializedLog GetSerializedLog() {
        // Reads the state back from the transform and passes it through the island's
        // InverseTransformPieceState before pairing it with the current log state.
        return new SerializedLog(this.island.InverseTransformPieceState(GetPieceStateFromTransform()), this.logState);
    }


    #endregion
}
