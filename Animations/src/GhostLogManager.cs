/*
 * Shows a semi-transparent preview of where a log, tree or raft will end up after a move, and
 * animates it there. Render works out the end pose of a piece for a direction and distance by
 * writing it into the scratch transform targetTF, with help from SetTransform, LockToGround and
 * DropToWater. It stores that pose as nextPos/nextQuat, and Update then moves the visible parent
 * transform TF from lastPos/lastQuat toward it as prog goes from 0 to 1 over totalTime. Update
 * also places the move arrow and the raft arrow, which RenderRaft drives separately. Start must
 * run before Render, because it creates targetTF and gets the materials that SetOpacity and the
 * fade write to.
 */
using MoreMountains.NiceVibrations;
using PathFinding;
using System.Collections;
using UnityEngine;

public class GhostLogManager : MonoBehaviour
{
    /// <summary>
    /// Models for each preview shape; SetType turns on only the ones that match the current
    /// LogType, and each raft shape uses a pair.
    /// </summary>
    public GameObject bigLog;
    public GameObject smallLog;
    public GameObject bigRaft1, bigRaft2;
    public GameObject smallRaft1, smallRaft2;

    /// <summary>
    /// Per-renderer material instances taken in Start; SetOpacity writes one alpha to all six,
    /// taking the colour from smallMaterial.
    /// </summary>
    private Material bigMaterial;
    private Material smallMaterial;
    private Material bigRaftMaterial1, bigRaftMaterial2;
    private Material smallRaftMaterial1, smallRaftMaterial2;

    public Simulator simulator;
    public InteractionPreview interactionPreview;
    public InteractionPreview raftInteractionPreview;

    /// <summary>
    /// The shape now shown; SetType returns at once when it is asked for this same value.
    /// </summary>
    public LogType currentLogType = LogType.None;
    /// <summary>
    /// TF is the visible transform that Update moves; targetTF is a hidden scratch object where
    /// each target pose is built before it is copied into nextPos/nextQuat.
    /// </summary>
    private Transform TF;
    private Transform targetTF;

    /// <summary>
    /// Ends of the current animation; prog at 1 means idle, and Update then puts TF straight on the
    /// next pose.
    /// </summary>
    private Vector3 lastPos;
    private Vector3 nextPos;
    private Quaternion lastQuat;
    private Quaternion nextQuat;
    private float prog = 1;
    /// <summary>
    /// Once set during a raft ride it stays set until Clear, and it keeps the move arrow hidden.
    /// </summary>
    private bool hideArrow;

    /// <summary>
    /// A non-rolling move lasts as long as the time since the previous animated Render, clamped to
    /// this range: calls 0.07 s apart give 0.07 s, calls 0.5 s apart give 0.1 s.
    /// </summary>
    public float minimumFlipTime = 0.05f;
    public float maximumFlipTime = 0.1f;
    /// <summary>
    /// A roll of shortRoll cells or fewer uses shortRollSpeed per cell, a roll of longRoll or more
    /// uses longRollSpeed, and values in between are blended linearly.
    /// </summary>
    public int shortRoll = 2;
    public int longRoll = 8;
    public float shortRollSpeed = 0.1f;
    public float longRollSpeed = 0.05f;
    /// <summary>
    /// Duration in seconds of the tree-fall animation.
    /// </summary>
    public float chopSpeed = 0.1f;

    /// <summary>
    /// Set when an animation starts so that the first Update leaves prog at 0 and shows the start
    /// pose for one frame.
    /// </summary>
    private bool firstFrame;
    /// <summary>
    /// Records whether SetMesh has moved smallLog down one unit, so the shift is applied and undone
    /// only once.
    /// </summary>
    private bool offsetLogB;
    /// <summary>
    /// wasTree makes Update hide both arrows during a tree fall; wasRolling picks the sideways
    /// arrow offset for a big log.
    /// </summary>
    private bool wasTree;
    private bool wasRolling;

    /// <summary>
    /// A change of direction between Render calls resets the pose with no animation;
    /// lastOrientation keeps the orientation from the last animated move, and baseOrientation is
    /// the target's resting axis.
    /// </summary>
    private Vector3i lastDirection;
    private Vector3i lastOrientation;
    private Vector3i baseOrientation;

    /// <summary>
    /// Start point of the move arrow, set when a new direction begins or a tree starts to fall.
    /// </summary>
    private Vector3 lastPosition;

    /// <summary>
    /// The lengths are how far the arrow tip stays back from the moving piece, blended by prog;
    /// lastVerticalOffset is the level difference that SetTransform found for the current move.
    /// </summary>
    private float lastLengthOffset;
    private float nextLengthOffset;
    private float lastVerticalOffset;

    /// <summary>
    /// Raft arrow state: raftProg animates the arrow length from lastRaftDistance to raftDistance,
    /// and raftOrientation is the raft's horizontal extent, which is zero for a one-cell raft.
    /// </summary>
    private float raftProg = 1;
    private Vector3 raftAnchor;
    private Vector3 raftDirection;
    private Vector3i raftOrientation;
    private int raftDistance;
    private int lastRaftDistance;

    /// <summary>
    /// totalTime is the length in seconds of the current animation, lastTime is the time of the
    /// last animated Render, and lockVerticalOffset is filled in by LockToGround.
    /// </summary>
    private float totalTime = 0.1f;
    private Vector3i setOrientation;
    private float lastTime;
    private int lockVerticalOffset;

    private float fadeOutDuration = 0.5f;
    private bool fading;

    /// <summary>
    /// Set when FadeOut is called while an animation is still running; Update then calls FadeOut
    /// once prog reaches 1.
    /// </summary>
    private bool queueFadeout;

    public void Start()
    {
        // The scratch object is never shown; it exists so that Transform helpers such as Rotate
        // and RotateAround can be used to work out poses.
        targetTF = new GameObject().transform;
        // The parent of smallLog is what moves, so every child under that parent moves with it.
        TF = smallLog.transform.parent.transform;
        lastPos = nextPos = targetTF.position;
        lastQuat = nextQuat = targetTF.rotation;

        // Renderer.material gives each renderer its own material instance, so changing alpha here
        // affects only these previews.
        bigMaterial = bigLog.GetComponent<Renderer>().material;
        smallMaterial = smallLog.GetComponent<Renderer>().material;
        bigRaftMaterial1 = bigRaft1.GetComponent<Renderer>().material;
        bigRaftMaterial2 = bigRaft2.GetComponent<Renderer>().material;
        smallRaftMaterial1 = smallRaft1.GetComponent<Renderer>().material;
        smallRaftMaterial2 = smallRaft2.GetComponent<Renderer>().material;

        interactionPreview.Clear();
        raftInteractionPreview.Clear();
    }

    public void Update()
    {
        // Runs while the piece animation or the raft arrow animation is still going; otherwise the
        // else branch holds TF on the final pose.
        if (prog < 1 || raftProg < 1)
        {
            if (!firstFrame)
            {
                prog += Time.deltaTime / totalTime;
                // The raft arrow never takes longer than maximumFlipTime: a 0.375 s roll still
                // grows the raft arrow over 0.1 s.
                raftProg += Time.deltaTime / Mathf.Min(maximumFlipTime, totalTime);
            }
            else
            {
                firstFrame = false;
            }

            // prog is clamped to 1, and the fade that was put off is started only once the pose
            // has fully arrived.
            if (prog >= 1)
            {
                prog = 1;
                if (queueFadeout)
                {
                    queueFadeout = false;
                    FadeOut();
                }
            }
            if (raftProg > 1)
            {
                raftProg = 1;
            }

            TF.position = Vector3.Lerp(lastPos, nextPos, prog);
            TF.rotation = Quaternion.Lerp(lastQuat, nextQuat, prog);

            // A falling tree shows no arrows, so the move-arrow code below is skipped.
            if (wasTree)
            {
                interactionPreview.Clear();
                raftInteractionPreview.Clear();
                return;
            }

            Vector3 logDirection = lastDirection.ToVector3();

            // The fourth argument given to SetPosition is non-zero only for a rolling big log or a
            // long raft, and it is half of the orientation from the last move.
            Vector3 offset = Vector3.zero;
            if (currentLogType == LogType.Big && wasRolling)
            {
                offset = lastOrientation.ToVector3() * 0.5f;
            }
            else if (currentLogType == LogType.LongRaft)
            {
                offset = lastOrientation.ToVector3() * 0.5f;
            }

            // Multiplying by the unit direction keeps only the extent along the move, with its
            // sign: bounds (0.25, 0, 0.7) with direction (1, 0, 0) become (0.25, 0, 0).
            Vector3 logBounds = GetLogBounds(baseOrientation, lastDirection, currentLogType);
            logBounds.x *= logDirection.x;
            logBounds.y *= logDirection.y;
            logBounds.z *= logDirection.z;

            if (currentLogType == LogType.Big)
            {
                // The z extent of a big log comes from the opposite orientation, which reverses
                // GetLogBounds' sign test between 0.67 and 1.67.
                logBounds.z = GetLogBounds(-baseOrientation, lastDirection, currentLogType).z * logDirection.z;
            }
            else if (currentLogType == LogType.Small)
            {
                // A standing small log gets extra z padding that depends on whether the arrow
                // points toward +z or −z.
                if (baseOrientation == Vector3i.up)
                {
                    if (lastDirection.z > 0)
                    {
                        logBounds.z += 0.12f;
                    }
                    else if (lastDirection.z < 0)
                    {
                        logBounds.z += 0.2f;
                    }
                }
            }
            else if (currentLogType == LogType.LongRaft || currentLogType == LogType.ShortRaft)
            {
                // For rafts, the raft edge offset replaces the log extents completely.
                logBounds = GetLandRaftOffset(lastDirection, currentLogType == LogType.LongRaft, baseOrientation);
            }

            // rshift is the piece's current horizontal position at the arrow's starting height; a
            // log's arrow only appears once the piece is more than one unit from lastPosition,
            // while rafts and None always show theirs.
            Vector3 rshift = new Vector3(TF.position.x, lastPosition.y, TF.position.z);
            if ((rshift - lastPosition).magnitude > 1f || (currentLogType != LogType.Big && currentLogType != LogType.Small))
            {
                if (!hideArrow)
                {
                    // The arrow runs from the start point plus the extent to the moving piece,
                    // pulled back along the direction by the blended length offset.
                    interactionPreview.SetPosition(lastPosition + logBounds, rshift - logDirection * (lastLengthOffset * (1 - prog) + nextLengthOffset * prog), logDirection, offset);
                }
                else
                {
                    interactionPreview.Clear();
                }
            }
            else
            {
                interactionPreview.Clear();
            }

            Vector3 raftOffset = GetRaftOffset(raftDirection.ToVector3i(), raftOrientation != Vector3i.zero, raftOrientation);
            // The arrow length blends the old and new raft distance and adds the edge offset:
            // going from 1 to 3 with raftProg 0.5 and an edge of 0.5 gives 2.5.
            raftInteractionPreview.SetPosition(raftAnchor + raftOffset, raftAnchor + raftDirection * ((1 - raftProg) * lastRaftDistance + raftProg * raftDistance + raftOffset.magnitude), raftDirection);
        }
        else
        {
            TF.position = nextPos;
            TF.rotation = nextQuat;
        }
    }

    /// <summary>
    /// Copies the given geometry into the instance mesh of bigLog or smallLog; Clear runs first so
    /// the old triangles can't refer to vertices that no longer exist once the new vertex array is
    /// assigned.
    /// </summary>
    public void SetMesh(Mesh mesh, bool isBig = false, bool isLogB = false)
    {
        Mesh targetMesh = (isBig ? bigLog : smallLog).GetComponent<MeshFilter>().mesh;
        targetMesh.Clear();
        targetMesh.vertices = mesh.vertices;
        targetMesh.triangles = mesh.triangles;

        // The one-unit drop always applies to smallLog, even when isBig picks bigLog's mesh.
        if (isLogB)
        {
            if (!offsetLogB)
            {
                smallLog.transform.localPosition += new Vector3(0, -1, 0);
                offsetLogB = true;
            }
        }
        else if (offsetLogB)
        {
            smallLog.transform.localPosition -= new Vector3(0, -1, 0);
            offsetLogB = false;
        }
    }

    /// <summary>
    /// Brings the preview back at opacity 0.6 and cancels any fade that is running; it does nothing
    /// if the preview is already visible.
    /// </summary>
    private void SetVisible()
    {
        if (!this.visible)
        {
            this.visible = true;
            StopCoroutine("FadeOutCoroutine");
            SetOpacity(0.6f);
        }
    }

    /// <summary>
    /// Takes one of three paths: no move and no wall snaps to the resting pose and clears; a tree
    /// not ridden on a raft plays a fall; anything else moves a log or raft preview.
    /// </summary>
    public void Render(Piece target, Vector3i direction, int distance, bool sinkToWater = false, bool hitWall = false, bool raftRide = false)
    {
        SetVisible();
        if (distance == 0 && !hitWall)
        {
            this.lastPos = target.transform.position;

            this.targetTF.position = target.transform.position;
            LockToGround(target.position, direction, (target.height > 2) ? Vector3i.up : Vector3i.north, 0, target);
            this.nextPos = targetTF.position;

            if (target.height > 2)
            {
                this.nextQuat = SetRotation(Vector3i.up);
            }
            else
            {
                this.nextQuat = SetRotation(target.direction);
            }
            this.lastQuat = this.nextQuat;

            // Start and end are the same pose and both progress values are 1, so nothing animates;
            // Clear then hides the models and both arrows.
            prog = raftProg = 1;
            Clear();
        }
        else if (target.type == PieceType.Tree && !raftRide)
        {
            // A tree of height 5 or less falls as a small log; a taller one falls as a big log.
            SetType(target.height <= 5 ? LogType.Small : LogType.Big);

            targetTF.position = target.position.ToVector3();
            int floorHeight = GetHeightAt(target.position + direction);

            bool breakTree = false;
            // Ground three or more levels above the tree's base stops a flat fall, so the tree
            // only tips 20 degrees into the half cell ahead, raised 0.75.
            if (floorHeight - target.position.y >= 3)
            {
                breakTree = true;
                targetTF.position = target.position.ToVector3() + direction.ToVector3() * 0.5f + new Vector3(0, 0.75f, 0);
            }
            else if (currentLogType == LogType.Small)
            {
                if (floorHeight == 0)
                {
                    DropToWater();
                }
                else
                {
                    LockToGround(target.position + direction, direction, direction);
                }
            }
            else
            {
                // A big log drops into water only when both cells it would cover, one and two
                // steps ahead, have no platform.
                if (floorHeight == 0 && GetHeightAt(target.position + direction * 2) == 0)
                {
                    DropToWater();
                }
                else
                {
                    LockToGround(target.position + direction, direction, direction);
                }
            }

            // The fall restarts only when the computed end differs from the current end, so
            // repeated Render calls with the same input don't restart it; the flat fall compares
            // after adding direction, because nextPos gets that step added.
            if (breakTree ? (targetTF.position != this.nextPos) : (targetTF.position + direction.ToVector3() != this.nextPos))
            {
                // The fall starts from the middle between the tree's base and top, one level
                // higher.
                this.lastPos = ((target.position + target.top) / 2 + Vector3i.up).ToVector3();
                this.lastPosition = lastPos;

                if (target.height > 2)
                {
                    this.targetTF.rotation = SetRotation(Vector3i.up);
                }
                else
                {
                    this.targetTF.rotation = SetRotation(direction);
                }
                this.lastQuat = this.targetTF.rotation;

                if (breakTree)
                {
                    // Tilts the pose by 20 degrees, taking the amount on the x and z rotation axes
                    // from direction's z and −x parts.
                    this.targetTF.Rotate(direction.z * 20, 0, -direction.x * 20);
                    this.nextPos = targetTF.position;
                    this.nextQuat = targetTF.rotation;
                }
                else
                {
                    // A full fall turns the pose 90 degrees and ends one cell further along the
                    // direction.
                    this.targetTF.Rotate(direction.z * 90, 0, -direction.x * 90);
                    this.nextPos = targetTF.position + direction.ToVector3();
                    this.nextQuat = targetTF.rotation;
                }

                totalTime = chopSpeed;

                firstFrame = true;
                interactionPreview.Show();
                prog = 0;
            }

            wasRolling = false;
            wasTree = true;
        }
        else
        {
            if (target.type != PieceType.Log)
            {
                SetType(LogType.None);
                wasRolling = false;
            }
            if (target.height > 2)
            {
                baseOrientation = Vector3i.up;
            }
            else if (target.direction.x != 0)
            {
                baseOrientation = Vector3i.right;
            }
            else
            {
                baseOrientation = Vector3i.north;
            }

            if (raftRide)
            {
                // On a raft ride the arrow is hidden for any non-log, and for a log that is lying
                // down or is big and is moving along its own axis (the dot product is non-zero).
                if (target.type != PieceType.Log || (target.type == PieceType.Log && (target.height <= 2 || currentLogType == LogType.Big) && (direction.x * target.direction.x + direction.z * target.direction.z) != 0))
                {
                    hideArrow = true;
                }
            }

            if (target.type == PieceType.Raft)
            {
                // A raft whose bounds have zero size in x and z covers one cell and is shown as
                // the short raft.
                SetType(((target.bounds.size.x == 0 && target.bounds.size.z == 0) ? LogType.ShortRaft : LogType.LongRaft));
            }
            else if (target.type != PieceType.Log || hideArrow)
            {
                SetType(LogType.None);
            }
            else
            {
                SetType((((Log)target).length == 1) ? LogType.Small : LogType.Big);
            }

            // When the direction changes, the pose jumps with no animation; after ResetTransform
            // targetTF equals nextPos, so the block below is skipped.
            if (direction != this.lastDirection)
            {
                ResetTransform(target, direction);
                this.lastDirection = direction;
            }
            else
            {
                SetTransform(target, direction, distance, sinkToWater, hitWall, raftRide);
            }

            // A new end pose starts from wherever TF is now, so a change in the middle of a move
            // carries on smoothly.
            if (targetTF.position != this.nextPos)
            {
                // Rolling means a piece of height 2 moving across its own axis, where the dot
                // product of the two directions is zero.
                bool isRolling = target.height == 2 && ((direction.x * target.direction.x + direction.z * target.direction.z) == 0);
                this.lastPos = TF.position;
                this.lastQuat = TF.rotation;

                Vector3 logBounds = GetLogBounds(setOrientation, direction, currentLogType);
                this.lastOrientation = setOrientation;

                this.lastLengthOffset = this.nextLengthOffset;
                if (direction.z <= 0 || !sinkToWater)
                {
                    // The arrow stops at the piece's extent along the move plus 0.15, and moves
                    // 0.2 per level on z moves: a standing small log going +z with offset −2 gives
                    // 0.5 + 0.15 + 0.4 = 1.05.
                    this.nextLengthOffset = Mathf.Abs(direction.x * logBounds.x + direction.z * logBounds.z) + 0.15f;

                    this.nextLengthOffset += -lastVerticalOffset * direction.z * 0.2f;
                }
                else
                {
                    // When sinking while moving toward +z, the extent is replaced by a fixed 1.
                    this.nextLengthOffset = -lastVerticalOffset * direction.z * 0.2f + 1;
                }

                if (target.type == PieceType.Rock || target.type == PieceType.Obstacle)
                {
                    // Rocks and obstacles pull the arrow tip in by a further half unit.
                    this.nextLengthOffset -= 0.5f;
                }

                // Rafts add their own extent; sinking toward +z takes part of it back off.
                if (currentLogType == LogType.LongRaft)
                {
                    if (!isRolling)
                    {
                        if (direction.z == 0)
                        {
                            nextLengthOffset += 1;
                        }
                        else
                        {
                            nextLengthOffset += 1.25f;
                            if (direction.z > 0 & sinkToWater)
                            {
                                nextLengthOffset -= 0.5f;
                            }
                        }
                    }
                    else
                    {
                        nextLengthOffset += 0.5f;
                        if (direction.z > 0 & sinkToWater)
                        {
                            nextLengthOffset -= 0.5f;
                        }
                    }
                }
                else if (currentLogType == LogType.ShortRaft)
                {
                    nextLengthOffset += 0.5f;
                    if (direction.z != 0)
                    {
                        nextLengthOffset += 0.15f;
                    }
                    if (direction.z > 0 & sinkToWater)
                    {
                        nextLengthOffset -= 0.65f;
                    }
                }

                this.nextPos = targetTF.position;
                this.nextQuat = targetTF.rotation;

                if (!isRolling || currentLogType == LogType.LongRaft || currentLogType == LogType.ShortRaft)
                {
                    // Flip time follows how quickly Render is being called, kept within the
                    // minimum and maximum flip times.
                    this.totalTime = Mathf.Min(
                        this.maximumFlipTime,
                        Time.time - lastTime
                    );
                    this.totalTime = Mathf.Max(minimumFlipTime, this.totalTime);
                }
                else
                {
                    // Roll time blends the per-cell speeds by distance: with the defaults, a
                    // distance of 5 gives t = 0.5, a speed of 0.075 and a total of 0.375 s.
                    this.totalTime = Mathf.Clamp01((float)(distance - shortRoll) / (longRoll - shortRoll));
                    this.totalTime = distance * (shortRollSpeed * (1 - totalTime) + longRollSpeed * totalTime);
                }

                firstFrame = true;
                this.wasRolling = isRolling;
                this.lastTime = Time.time;
                interactionPreview.Show();
                prog = 0;

                // Each new animated move plays a light haptic pulse.
                MMVibrationManager.Haptic(HapticTypes.LightImpact);
            }
        }
    }

    /// <summary>
    /// Points the raft arrow from the centre of the raft bounds, raised 0.25; when the anchor,
    /// direction and distance are unchanged it returns early so the arrow animation is not
    /// restarted.
    /// </summary>
    public void RenderRaft(Vector3i direction, Boundsi raftBounds, int distance = 1)
    {
        Vector3 anchor = (raftBounds.min.ToVector3() + raftBounds.max.ToVector3()) * 0.5f;
        anchor.y += 0.25f;
        if (anchor == raftAnchor && direction.ToVector3() == raftDirection && distance == raftDistance)
        {
            return;
        }

        raftAnchor = anchor;
        raftDirection = direction.ToVector3();
        raftOrientation = raftBounds.max - raftBounds.min;
        raftOrientation.y = 0;

        // The previous distance is kept so that Update can grow or shrink the arrow from it.
        lastRaftDistance = raftDistance;
        raftDistance = distance;
        raftProg = 0;

        SetVisible();
        raftInteractionPreview.Show();
    }

    public bool RaftPreviewIsVisible()
    {
        return raftInteractionPreview.visible;
    }

    /// <summary>
    /// Gives a piece's extent for a log type, resting orientation and arrow direction; y is always
    /// 0, and rafts, None and unmatched orientations give zero.
    /// </summary>
    private Vector3 GetLogBounds(Vector3i direction, Vector3i arrowDirection, LogType type)
    {
        if (type == LogType.Small)
        {
            if (direction.y != 0)
            {
                if (arrowDirection.z < 0)
                {
                    return new Vector3(0.25f, 0, 0.8f);
                }
                if (arrowDirection.z > 0)
                {
                    return new Vector3(0.25f, 0, 0.5f);
                }
                return new Vector3(0.25f, 0, 0.7f);
            }
            if (direction.x != 0)
            {
                return new Vector3(0.5f, 0, 0.33f);
            }
            if (direction.z != 0)
            {
                return new Vector3(0.25f, 0, 0.7f);
            }
        }
        else if (type == LogType.Big)
        {
            if (direction.y != 0)
            {
                return Vector3.zero;
            }
            if (direction.x != 0)
            {
                // A big log along x reaches 0.5 when its orientation and the arrow share a sign,
                // and 1.5, one unit more, when they don't; the z case works the same with 0.67 and
                // 1.67.
                if (direction.x > 0 == arrowDirection.x > 0)
                {
                    return new Vector3(0.5f, 0, 0.33f);
                }
                else
                {
                    return new Vector3(1.5f, 0, 0.33f);
                }
            }
            if (direction.z != 0)
            {
                if (direction.z > 0 == arrowDirection.z > 0)
                {
                    return new Vector3(0.25f, 0, 0.67f);
                }
                else
                {
                    return new Vector3(0.25f, 0, 1.67f);
                }
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Offset from a raft's centre to its edge in the move direction: half a cell, or a whole cell
    /// along a long raft's length; bigDirection with x set and direction (−1, 0, 0) gives (−1, 0,
    /// 0).
    /// </summary>
    private Vector3 GetRaftOffset(Vector3i direction, bool bigLog, Vector3i bigDirection = default(Vector3i))
    {
        if (!bigLog)
        {
            if (direction.x != 0)
            {
                return new Vector3(0.5f * direction.x, 0.0f, 0.0f);
            }
            return new Vector3(0.0f, 0.0f, 0.5f * direction.z);
        }
        if (bigDirection.x != 0)
        {
            if (direction.x != 0)
            {
                return new Vector3(1 * direction.x, 0.0f, 0.0f);
            }
            return new Vector3(0.0f, 0.0f, 0.5f * direction.z);
        }
        if (direction.x != 0)
        {
            return new Vector3(0.5f * direction.x, 0.0f, 0.0f);
        }
        return new Vector3(0.0f, 0.0f, 1 * direction.z);
    }

    /// <summary>
    /// Returns the same values as GetRaftOffset for the same inputs; Update uses it for the move
    /// arrow of a raft.
    /// </summary>
    private Vector3 GetLandRaftOffset(Vector3i direction, bool bigLog, Vector3i bigDirection = default(Vector3i))
    {
        if (!bigLog)
        {
            if (direction.x != 0)
            {
                return new Vector3(0.5f * direction.x, 0.0f, 0.0f);
            }
            return new Vector3(0.0f, 0.0f, 0.5f * direction.z);
        }
        if (bigDirection.x != 0)
        {
            if (direction.x != 0)
            {
                return new Vector3(1 * direction.x, 0.0f, 0.0f);
            }
            return new Vector3(0.0f, 0.0f, 0.5f * direction.z);
        }
        if (direction.x != 0)
        {
            return new Vector3(0.5f * direction.x, 0.0f, 0.0f);
        }
        return new Vector3(0.0f, 0.0f, 1 * direction.z);
    }

    /// <summary>
    /// Makes the pose at distance 0 both the start and the end, zeroes the arrow length offsets,
    /// moves the arrow origin there and cancels any fade that was put off.
    /// </summary>
    public void ResetTransform(Piece target, Vector3i direction)
    {
        SetTransform(target, direction, 0);
        lastPos = nextPos = targetTF.position;
        lastQuat = nextQuat = targetTF.rotation;
        lastLengthOffset = nextLengthOffset = 0;
        lastPosition = lastPos;
        queueFadeout = false;
    }

    /// <summary>
    /// Builds in targetTF the pose of target after moving distance cells in direction, then stores
    /// the orientation it chose in setOrientation and the level change in lastVerticalOffset.
    /// </summary>
    private void SetTransform(Piece target, Vector3i direction, int distance, bool sinkToWater = false, bool hitWall = false, bool raftRide = false)
    {
        bool isRolling = target.height == 2 && ((direction.x * target.direction.x + direction.z * target.direction.z) == 0);
        Vector3i orientation = default(Vector3i);
        Vector3 offset = default(Vector3);
        if (currentLogType == LogType.Big)
        {
            orientation = target.direction;
            // A rolling big log that hits a wall moves half a cell further.
            targetTF.position = target.position.ToVector3() + direction.ToVector3() * (distance + (isRolling && hitWall ? 0.5f : 0));
            targetTF.rotation = SetRotation(orientation);
            if (!isRolling && hitWall)
            {
                // A big log that is flipping and hits a wall tips back 15 degrees around a point
                // two cells ahead and is raised 0.5·sin 15° ≈ 0.13.
                targetTF.RotateAround(targetTF.position + direction.ToVector3() * 2, new Vector3(-direction.z, 0, direction.x), -15.0f);
                offset += new Vector3(0.0f, 0.5f * Mathf.Sin(Mathf.Deg2Rad * 15), 0.0f);
            }
        }
        else if (currentLogType == LogType.Small)
        {
            // Each cell of flipping swaps standing and lying: a standing log (height 3) flipped
            // one cell ends lying, because true XOR true is false.
            bool vertical = target.height > 2 ^ (distance & 1) == 1;
            if (!isRolling && raftRide)
            {
                // The cap is applied after vertical has been worked out from the original
                // distance.
                distance = Mathf.Min(1, distance);
            }

            if (isRolling)
            {
                orientation = target.direction;
            }
            else if (sinkToWater || (((distance & 1) == 0) ^ target.height > 2))
            {
                orientation = direction;
            }
            else if (distance % 4 >= 2)
            {
                orientation = Vector3i.up;
            }
            else
            {
                orientation = Vector3i.down;
            }

            targetTF.position = target.position.ToVector3() + direction.ToVector3() * (distance + (isRolling && hitWall ? 0.5f : 0));
            if (isRolling)
            {
                targetTF.rotation = SetRotation(orientation);
            }
            else
            {
                if (target.height > 2)
                {
                    targetTF.rotation = SetRotation(Vector3i.up);
                }
                else
                {
                    targetTF.rotation = SetRotation(target.direction);
                }
                // The pose turns a quarter turn for each cell moved.
                targetTF.Rotate(direction.z * 90 * distance, 0, -direction.x * 90 * distance);

                if (sinkToWater && vertical)
                {
                    // A log that sinks while upright gets almost another quarter turn.
                    targetTF.Rotate(direction.z * 89.9f, 0, -direction.x * 89.9f);
                }
            }

            if (!isRolling && hitWall)
            {
                if (!vertical)
                {
                    targetTF.RotateAround(targetTF.position + direction.ToVector3(), new Vector3(-direction.z, 0, direction.x), -30.0f);
                    // A lying small log tipped 30 degrees against a wall is raised 0.25·sin 30° =
                    // 0.125.
                    offset += new Vector3(0.0f, 0.25f * Mathf.Sin(Mathf.Deg2Rad * 30), 0.0f);
                }
                else
                {
                    targetTF.RotateAround(targetTF.position + Vector3.down, new Vector3(-direction.z, 0, direction.x), -15.0f);
                }
            }
        }
        else if (currentLogType == LogType.LongRaft)
        {
            orientation = target.direction;
            // A raft that hits a wall after one cell stays where it is and is pushed 0.3 toward
            // the wall.
            if (hitWall && distance == 1)
            {
                distance = 0;
            }
            // On a raft ride any distance other than 1 is capped at 1, so 0 stays 0, and sinking
            // is turned off.
            if (raftRide && distance != 1)
            {
                distance = Mathf.Min(1, distance);
                sinkToWater = false;
            }
            targetTF.position = target.position.ToVector3() + direction.ToVector3() * (distance + (hitWall ? 0.3f : 0));
            // A long raft facing −z is turned to face +z and moved one cell south.
            if (orientation.z < 0)
            {
                orientation.z *= -1;
                this.targetTF.position += Vector3i.south.ToVector3();
            }
            targetTF.rotation = SetRotation(orientation);
        }
        else if (currentLogType == LogType.ShortRaft)
        {
            orientation = target.direction;
            if (hitWall && distance == 1)
            {
                distance = 0;
            }
            if (raftRide && distance != 1)
            {
                distance = Mathf.Min(1, distance);
                sinkToWater = false;
            }
            targetTF.position = target.position.ToVector3() + direction.ToVector3() * (distance + (hitWall ? 0.3f : 0));
            if (orientation.z < 0)
            {
                orientation.z *= -1;
            }
            targetTF.rotation = SetRotation(orientation);
        }
        else
        {
            orientation = target.direction;
            targetTF.position = target.position.ToVector3() + direction.ToVector3() * distance;
        }

        // The height is set last: water level, ground under the end cell, or a lift for a piece
        // that doesn't move.
        lastVerticalOffset = 0;
        if (sinkToWater)
        {
            DropToWater();
            lastVerticalOffset = -target.position.y;
            if (direction.z > 0)
            {
                // Moving toward +z, the level is read at the cell just before the end, and the
                // piece's own platform counts at its base.
                int height = GetHeightAt(target.position + direction * (distance - 1), target);
                if (orientation.z != 0)
                {
                    this.lastVerticalOffset = height - target.position.y;
                }
                else
                {
                    this.lastVerticalOffset = Mathf.Max(height - target.position.y, -target.position.y);
                }
            }
        }
        else if (distance != 0)
        {
            // The level change is kept so that Render can lengthen or shorten the arrow.
            LockToGround(target.position + direction * distance, direction, orientation, distance, target);
            this.lastVerticalOffset = lockVerticalOffset;
        }
        else if (orientation.y == 0 || currentLogType == LogType.Big)
        {
            targetTF.position += new Vector3(0, 0.25f);
        }
        else
        {
            targetTF.position += new Vector3(0, 0.5f);
        }

        // The wall-tilt lift is added after the ground height, because LockToGround resets y.
        targetTF.position += offset;
        setOrientation = orientation;
    }

    /// <summary>
    /// Switches models only when the type changes; any value not listed, including None, hides them
    /// all.
    /// </summary>
    private void SetType(LogType type)
    {
        if (currentLogType == type)
        {
            return;
        }
        switch (type)
        {
            case LogType.Big:
                bigLog.SetActive(true);
                smallLog.SetActive(false);
                bigRaft1.SetActive(false);
                bigRaft2.SetActive(false);
                smallRaft1.SetActive(false);
                smallRaft2.SetActive(false);
                break;

            case LogType.Small:
                bigLog.SetActive(false);
                smallLog.SetActive(true);
                bigRaft1.SetActive(false);
                bigRaft2.SetActive(false);
                smallRaft1.SetActive(false);
                smallRaft2.SetActive(false);
                break;

            case LogType.ShortRaft:
                bigLog.SetActive(false);
                smallLog.SetActive(false);
                bigRaft1.SetActive(false);
                bigRaft2.SetActive(false);
                smallRaft1.SetActive(true);
                smallRaft2.SetActive(true);
                break;

            case LogType.LongRaft:
                bigLog.SetActive(false);
                smallLog.SetActive(false);
                bigRaft1.SetActive(true);
                bigRaft2.SetActive(true);
                smallRaft1.SetActive(false);
                smallRaft2.SetActive(false);
                break;

            default:
                bigLog.SetActive(false);
                smallLog.SetActive(false);
                bigRaft1.SetActive(false);
                bigRaft2.SetActive(false);
                smallRaft1.SetActive(false);
                smallRaft2.SetActive(false);
                break;
        }

        currentLogType = type;
    }

    /// <summary>
    /// Level of the highest platform at a cell, or 0 when there is none; when that platform is
    /// target itself, its base level is used, so a moving piece doesn't stand on itself.
    /// </summary>
    private int GetHeightAt(Vector3i position, Piece target = null)
    {
        Piece pieceAt = simulator.board.GetHighestPlatformAt(position);
        if (pieceAt == null)
        {
            return 0;
        }
        if (target && (pieceAt == target))
        {
            return pieceAt.position.y;
        }
        return pieceAt.top.y;
    }

    private void DropToWater()
    {
        // Sets y to 0.25 and keeps x and z.
        targetTF.position -= new Vector3(0, targetTF.position.y - 0.25f);
    }

    /// <summary>
    /// Puts targetTF on the ground at a cell, 0.25 world units per level: level 4 under an upright
    /// small log gives y = 1 + 0.5 = 1.5.
    /// </summary>
    private void LockToGround(Vector3i position, Vector3i direction, Vector3i orientation, int distance = 0, Piece target = null)
    {
        int height = GetHeightAt(position, target);
        if (currentLogType == LogType.Big)
        {
            // A big log rests on the higher of the two cells it covers.
            height = Mathf.Max(height, GetHeightAt(position + orientation, target));
        }
        this.lockVerticalOffset = height - position.y;

        targetTF.position += new Vector3(0, -targetTF.position.y);
        targetTF.position += new Vector3(0, height * 0.25f);
        if (orientation.y == 0 || currentLogType == LogType.Big)
        {
            targetTF.position += new Vector3(0, 0.25f);
        }
        else
        {
            targetTF.position += new Vector3(0, 0.5f);
        }
    }

    /// <summary>
    /// Turns a unit grid direction into a fixed rotation for the model; each of the six cases has
    /// its own forward and up pair.
    /// </summary>
    private Quaternion SetRotation(Vector3i rotation)
    {
        if (rotation == Vector3i.south)
        {
            return Quaternion.LookRotation(new Vector3(0, 1, 0), new Vector3(0, 1, 0));
        }
        if (rotation == Vector3i.north)
        {
            return Quaternion.LookRotation(new Vector3(1, 0, 0), new Vector3(0, 0, 1));
        }
        if (rotation == Vector3i.up)
        {
            return Quaternion.LookRotation(new Vector3(0, 0, 1), new Vector3(0, 0, 1));
        }
        if (rotation == Vector3i.down)
        {
            return Quaternion.LookRotation(new Vector3(0, 0, -1), new Vector3(1, -1, 1));
        }
        if (rotation == Vector3i.left)
        {
            return Quaternion.LookRotation(new Vector3(0, 0, 1), new Vector3(-1, 0, 0));
        }
        if (rotation == Vector3i.right)
        {
            return Quaternion.LookRotation(new Vector3(0, 0, 1), new Vector3(1, 0, 0));
        }
        return Quaternion.LookRotation(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Hides every model and both arrows and resets the type, direction, raft and offset state, so
    /// the next Render starts fresh.
    /// </summary>
    public void Clear()
    {
        bigLog.SetActive(false);
        smallLog.SetActive(false);
        bigRaft1.SetActive(false);
        bigRaft2.SetActive(false);
        smallRaft1.SetActive(false);
        smallRaft2.SetActive(false);
        visible = false;
        currentLogType = LogType.None;

        wasRolling = false;

        this.queueFadeout = false;
        this.lastDirection = Vector3i.zero;
        this.lastOrientation = Vector3i.zero;
        this.baseOrientation = Vector3i.zero;

        this.raftDirection = Vector3.zero;
        this.raftDistance = 0;

        this.lastVerticalOffset = 0;

        this.wasTree = false;
        this.hideArrow = false;
        this.lastLengthOffset = nextLengthOffset = 0;

        StopCoroutine("FadeOutCoroutine");
        interactionPreview.Clear();
        raftInteractionPreview.Clear();
    }

    /// <summary>
    /// True after SetVisible and false after Clear or FadeOut.
    /// </summary>
    public bool visible { get; private set; }

    /// <summary>
    /// Does nothing if the preview is already hidden; during an animation it only queues itself for
    /// Update.
    /// </summary>
    public void FadeOut()
    {
        if (!visible)
        {
            return;
        }
        if (prog < 1)
        {
            queueFadeout = true;
            return;
        }
        visible = false;
        interactionPreview.FadeOut();
        raftInteractionPreview.FadeOut();

        StopCoroutine("FadeOutCoroutine");
        StartCoroutine("FadeOutCoroutine");
    }

    /// <summary>
    /// Eases alpha from its current value to zero over fadeOutDuration with a cubic ease-in of the
    /// remaining fraction, and ends at exactly 0.
    /// </summary>
    private IEnumerator FadeOutCoroutine()
    {
        float elapsed = 0f;
        float initialOpacity = smallMaterial.color.a;

        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            SetOpacity(initialOpacity * Easing.Cubic.In(Mathf.InverseLerp(fadeOutDuration, 0, elapsed)));
            yield return null;
        }
        SetOpacity(0);
    }

    /// <summary>
    /// Every material gets smallMaterial's RGB with the new alpha.
    /// </summary>
    private void SetOpacity(float a)
    {
        Color col = smallMaterial.color;
        col.a = a;

        bigMaterial.color = col;
        smallMaterial.color = col;
        bigRaftMaterial1.color = col;
        bigRaftMaterial2.color = col;
        smallRaftMaterial1.color = col;
        smallRaftMaterial2.color = col;
    }

    /// <summary>
    /// None is the last value, so default(LogType) is Small; currentLogType begins at None through
    /// its initializer.
    /// </summary>
    public enum LogType
    {
        Small,
        Big,
        ShortRaft,
        LongRaft,
        None
    }
}
