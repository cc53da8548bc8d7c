/*
 * Holds tuning data for raft animations as a ScriptableObject asset. It stores a push-off clip and
 * time, combined push-and-move entries for each listed pair of start and end surfaces, and failed
 * pushes per surface. It also stores durations, impact percentages and curves for moving and
 * forming a raft. No logic lives here, and all values are read from the saved asset.
 */
using UnityEngine;

public class RaftMovementAnimations : ScriptableObject
{
    #region Push off

    [Header("Push off")]
    public AnimationClip playerPushOffOnRaftClip;
    public float playerPushOffOnRaftTriggerTime;

    #endregion

    #region Move along level

    [Header("Player pushing raft on a platform and moving")]
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLandAndMoveToLand;
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLandAndMoveToLogOnLand;
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLandAndMoveToLogInWater;
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLogOnLandAndMoveToLand;
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLogOnLandAndMoveToLogOnLand;
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLogInWaterAndMoveToLogInWater;
    public PieceAnimationDataWithCurveTriggerTime playerPushRaftFromLogInWaterAndMoveToLand;

    #endregion

    #region Fail to push

    [Header("Player failing to push raft on land")]
    public PieceAnimationDataWithTriggerTime playerFailToPushRaftFromLand;
    public PieceAnimationDataWithTriggerTime playerFailToPushRaftFromLogOnLand;
    public PieceAnimationDataWithTriggerTime playerFailToPushRaftFromLogInWater;

    #endregion

    #region Move raft

    [Header("Move Raft")]
    public float moveRaftOntoPlatformDuration;
    public float moveRaftOntoPlatformImpactPercentage;
    /// <summary>
    /// Horizontal and vertical parts of the move get separate curves, so the XZ and Y motion can
    /// follow different shapes over the same duration.
    /// </summary>
    public AnimationCurve moveRaftOntoPlatformXZCurve;
    public AnimationCurve moveRaftOntoPlatformYCurve;

    public float moveRaftIntoWaterDuration;
    public float moveRaftIntoWaterImpactPercentage;
    public AnimationCurve moveRaftIntoWaterXZCurve;
    public AnimationCurve moveRaftIntoWaterYCurve;

    /// <summary>
    /// Moves through water have a single curve and no impact percentage, unlike the platform and
    /// water-entry moves above.
    /// </summary>
    public float moveRaftThroughWaterDuration;
    public AnimationCurve moveRaftThroughWaterCurve;

    public float moveRaftThroughWaterAndStopDuration;
    public AnimationCurve moveRaftThroughWaterAndStopCurve;

    /// <summary>
    /// The bounce is tuned by a time scale rather than a duration of its own.
    /// </summary>
    public float moveRaftBounceTimeScale;
    public AnimationCurve moveRaftBounceCurve;

    #endregion

    #region Form raft

    [Header("Form Raft")]
    public float formRaftOntoPlatformDuration;
    public float formRaftOntoPlatformImpactPercentage;
    public AnimationCurve formRaftOntoPlatformYCurve;

    public float formRaftIntoWaterDuration;
    public float formRaftIntoWaterImpactPercentage;
    public AnimationCurve formRaftIntoWaterYCurve;

    #endregion
}
