/*
 * Holds tuning data for log-rolling animations as a ScriptableObject asset. Player entries are
 * grouped by how far the target is from the player: three, two and one steps below, the same
 * level, and one and two steps above. Within each group, entries are split by the surface the
 * player starts on, with extra variants that also climb, move or start a drop. Log entries set
 * durations, impact percentages or time multipliers, and curves for rolls onto platforms, into
 * water, along water, into rafts, back to center, bouncing, stuttering and against perpendicular
 * logs. There is no code here, and every value comes from the saved asset.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class RollingLogAnimations : ScriptableObject
{
    #region Roll from 3 below target

    [Header("Rolling a log (3 steps below)")]
    public AnimationClip playerRollLogFromLand3BelowClip;
    public float playerRollLogFromLand3BelowTriggerTime;

    public AnimationClip playerRollLogFromLogOnLand3BelowClip;
    public float playerRollLogFromLogOnLand3BelowTriggerTime;

    /// <summary>
    /// Every below group has a log-in-water start, but the above groups list only land and log on
    /// land.
    /// </summary>
    public AnimationClip playerRollLogFromLogInWater3BelowClip;
    public float playerRollLogFromLogInWater3BelowTriggerTime;

    #endregion

    #region Roll from 2 below target

    [Header("Rolling a log (2 steps below)")]
    public AnimationClip playerRollLogFromLand2BelowClip;
    public float playerRollLogFromLand2BelowTriggerTime;

    public AnimationClip playerRollLogFromLogOnLand2BelowClip;
    public float playerRollLogFromLogOnLand2BelowTriggerTime;

    public AnimationClip playerRollLogFromLogInWater2BelowClip;
    public float playerRollLogFromLogInWater2BelowTriggerTime;

    #endregion

    #region Roll from 1 below target

    [Header("Rolling a log (1 step below)")]
    public AnimationClip playerRollLogFromLand1BelowClip;
    public float playerRollLogFromLand1BelowTriggerTime;

    public AnimationClip playerRollLogFromLogOnLand1BelowClip;
    public float playerRollLogFromLogOnLand1BelowTriggerTime;

    public AnimationClip playerRollLogFromLogInWater1BelowClip;
    public float playerRollLogFromLogInWater1BelowTriggerTime;

    /// <summary>
    /// Climb variants add a curve to the clip and trigger time. There is no climb from log in water
    /// to log on land, so that combination has no data here.
    /// </summary>
    public AnimationClip playerRollLogFromLandAndClimbToLand1BelowClip;
    public AnimationCurve playerRollLogFromLandAndClimbToLand1BelowCurve;
    public float playerRollLogFromLandAndClimbToLand1BelowTriggerTime;

    public AnimationClip playerRollLogFromLandAndClimbToLogOnLand1BelowClip;
    public AnimationCurve playerRollLogFromLandAndClimbToLogOnLand1BelowCurve;
    public float playerRollLogFromLandAndClimbToLogOnLand1BelowTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandAndClimbToLand1BelowClip;
    public AnimationCurve playerRollLogFromLogOnLandAndClimbToLand1BelowCurve;
    public float playerRollLogFromLogOnLandAndClimbToLand1BelowTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandAndClimbToLogOnLand1BelowClip;
    public AnimationCurve playerRollLogFromLogOnLandAndClimbToLogOnLand1BelowCurve;
    public float playerRollLogFromLogOnLandAndClimbToLogOnLand1BelowTriggerTime;

    public AnimationClip playerRollLogFromLogInWaterAndClimbToLand1BelowClip;
    public AnimationCurve playerRollLogFromLogInWaterAndClimbToLand1BelowCurve;
    public float playerRollLogFromLogInWaterAndClimbToLand1BelowTriggerTime;

    #endregion

    #region Roll from target level

    [Header("Rolling a log (player's feet and bottom of log level)")]
    public AnimationClip playerRollLogFromLandLevelClip;
    public AnimationCurve playerRollLogFromLandLevelCurve;
    public float playerRollLogFromLandLevelTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandLevelClip;
    public AnimationCurve playerRollLogFromLogOnLandLevelCurve;
    public float playerRollLogFromLogOnLandLevelTriggerTime;

    public AnimationClip playerRollLogFromLogInWaterLevelClip;
    public AnimationCurve playerRollLogFromLogInWaterLevelCurve;
    public float playerRollLogFromLogInWaterLevelTriggerTime;

    public AnimationClip playerRollLogFromLandAndMoveToLandLevelClip;
    public AnimationCurve playerRollLogFromLandAndMoveToLandLevelCurve;
    public float playerRollLogFromLandAndMoveToLandLevelTriggerTime;

    public AnimationClip playerRollLogFromLandAndMoveToLogOnLandLevelClip;
    public AnimationCurve playerRollLogFromLandAndMoveToLogOnLandLevelCurve;
    public float playerRollLogFromLandAndMoveToLogOnLandLevelTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandAndMoveToLandLevelClip;
    public AnimationCurve playerRollLogFromLogOnLandAndMoveToLandLevelCurve;
    public float playerRollLogFromLogOnLandAndMoveToLandLevelTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandAndMoveToLogOnLandLevelClip;
    public AnimationCurve playerRollLogFromLogOnLandAndMoveToLogOnLandLevelCurve;
    public float playerRollLogFromLogOnLandAndMoveToLogOnLandLevelTriggerTime;

    public AnimationClip playerRollLogFromLogInWaterAndMoveToLandLevelClip;
    public AnimationCurve playerRollLogFromLogInWaterAndMoveToLandLevelCurve;
    public float playerRollLogFromLogInWaterAndMoveToLandLevelTriggerTime;

    /// <summary>
    /// Stumps appear only in this same-level stump-to-stump entry, matching the stump-to-stump move
    /// in PlayerMiscAnimations.
    /// </summary>
    public AnimationClip playerRollLogFromStumpAndMoveToStumpLevelClip;
    public AnimationCurve playerRollLogFromStumpAndMoveToStumpLevelCurve;
    public float playerRollLogFromStumpAndMoveToStumpLevelTriggerTime;

    #endregion

    #region Roll from 1 above target

    [Header("Rolling a log (1 step above)")]
    public AnimationClip playerRollLogFromLand1AboveClip;
    public float playerRollLogFromLand1AboveTriggerTime;

    public AnimationClip playerRollLogFromLogOnLand1AboveClip;
    public float playerRollLogFromLogOnLand1AboveTriggerTime;

    public AnimationClip playerRollLogFromLandAndDropStart1AboveClip;
    /// <summary>
    /// This curve field leaves out the word Start that its clip and trigger time fields carry, so a
    /// search by the full clip name will not find it.
    /// </summary>
    public AnimationCurve playerRollLogFromLandAndDrop1AboveCurve;
    public float playerRollLogFromLandAndDropStart1AboveTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandAndDropStart1AboveClip;
    public AnimationCurve playerRollLogFromLogOnLandAndDrop1AboveCurve;
    public float playerRollLogFromLogOnLandAndDropStart1AboveTriggerTime;

    #endregion

    #region Roll from 2 above target

    [Header("Rolling a log (2 steps above)")]
    public AnimationClip playerRollLogFromLand2AboveClip;
    public float playerRollLogFromLand2AboveTriggerTime;

    public AnimationClip playerRollLogFromLogOnLand2AboveClip;
    public float playerRollLogFromLogOnLand2AboveTriggerTime;

    public AnimationClip playerRollLogFromLandAndDropStart2AboveClip;
    /// <summary>
    /// The same naming difference holds here: the curve omits Start while its clip and trigger time
    /// keep it.
    /// </summary>
    public AnimationCurve playerRollLogFromLandAndDrop2AboveCurve;
    public float playerRollLogFromLandAndDropStart2AboveTriggerTime;

    public AnimationClip playerRollLogFromLogOnLandAndDropStart2AboveClip;
    public AnimationCurve playerRollLogFromLogOnLandAndDrop2AboveCurve;
    public float playerRollLogFromLogOnLandAndDropStart2AboveTriggerTime;

    #endregion

    #region Basic rolling animations

    [Header("Roll Log")]
    public float logRollOntoPlatformDuration;
    /// <summary>
    /// The impact percentage is stored beside the duration with no range check here, so the asset
    /// alone decides its value.
    /// </summary>
    public float logRollOntoPlatformImpactPercentage;
    public AnimationCurve logRollOntoPlatformXZCurve;
    public AnimationCurve logRollOntoPlatformYCurve;

    public float logRollIntoWaterDuration;
    public float logRollIntoWaterImpactPercentage;
    public AnimationCurve logRollIntoWaterXZCurve;
    public AnimationCurve logRollIntoWaterYCurve;

    /// <summary>
    /// Rolling along water has no impact percentage, unlike rolls onto a platform or into water.
    /// </summary>
    public float logRollAlongWaterDuration;
    public AnimationCurve logRollAlongWaterXZCurve;
    public AnimationCurve logRollAlongWaterYCurve;

    #endregion

    #region Roll and form raft

    [Header("Roll Log And Form Raft")]
    [FormerlySerializedAs("logRollAndFormRaftDuration")]
    public float logRollAndFormRaftInWaterDuration;
    [FormerlySerializedAs("logRollAndFormRaftBounceXZCurve")]
    public AnimationCurve logRollAndFormRaftInWaterBounceXZCurve;
    [FormerlySerializedAs("logRollAndFormRaftBounceYCurve")]
    public AnimationCurve logRollAndFormRaftInWaterBounceYCurve;
    [FormerlySerializedAs("logRollAndFormRaftTargetXZCurve")]
    public AnimationCurve logRollAndFormRaftInWaterTargetXZCurve;
    [FormerlySerializedAs("logRollAndFormRaftTargetYCurve")]
    public AnimationCurve logRollAndFormRaftInWaterTargetYCurve;

    /// <summary>
    /// The on-land set has no FormerlySerializedAs attributes, so only values saved under these
    /// exact names load into it.
    /// </summary>
    public float logRollAndFormRaftOnLandDuration;
    public AnimationCurve logRollAndFormRaftOnLandBounceXZCurve;
    public AnimationCurve logRollAndFormRaftOnLandBounceYCurve;
    public AnimationCurve logRollAndFormRaftOnLandTargetXZCurve;
    public AnimationCurve logRollAndFormRaftOnLandTargetYCurve;

    #endregion

    #region Roll back to center

    [Header("Roll Split Log Back To Center")]
    [FormerlySerializedAs("splitLogRollBackToCenterDuration")]
    public float splitLogRollBackToCenterOnPlatformDuration;
    public float splitLogRollBackToCenterOnPlatformImpactPercentage;
    [FormerlySerializedAs("splitLogRollBackToCenterCurve")]
    public AnimationCurve splitLogRollBackToCenterOnPlatformXZCurve;
    public AnimationCurve splitLogRollBackToCenterOnPlatformYCurve;

    /// <summary>
    /// The in-water set mirrors the on-platform set field for field, with a duration, an impact
    /// percentage and XZ and Y curves.
    /// </summary>
    public float splitLogRollBackToCenterInWaterDuration;
    public float splitLogRollBackToCenterInWaterImpactPercentage;
    public AnimationCurve splitLogRollBackToCenterInWaterXZCurve;
    public AnimationCurve splitLogRollBackToCenterInWaterYCurve;

    #endregion

    #region Roll and bounce

    [Header("Roll Log And Bounce")]
    public float rollLogAndBounceInWaterDuration;
    /// <summary>
    /// The bounce is set by a time multiplier rather than a second duration, and only a Y curve is
    /// given.
    /// </summary>
    public float rollLogAndBounceInWaterBounceTimeMultiplier;
    public AnimationCurve rollLogAndBounceInWaterYCurve;

    #endregion

    #region Roll with stutter

    [Header("Roll Log With Stutter")]
    public float rollLogStutterBounceBackTimeMultiplier;
    public AnimationCurve rollLogStutterBounceBackXZCurve;
    public AnimationCurve rollLogStutterBounceBackYCurve;

    public float rollLogStutterSettleTimeMultiplier;
    public AnimationCurve rollLogStutterSettleXZCurve;
    public AnimationCurve rollLogStutterSettleYCurve;

    public float rollLogStutterSettleIntoWaterTimeMultiplier;
    public AnimationCurve rollLogStutterSettleIntoWaterXZCurve;
    public AnimationCurve rollLogStutterSettleIntoWaterYCurve;

    #endregion

    #region Roll on perpendicular log in water

    [Header("Roll Log And Bounce On Perpendicular Log In Water")]
    public float rollLogAndBounceOnPerpendicularLogInWaterBounceBackDuration;
    public AnimationCurve rollLogAndBounceOnPerpendicularLogInWaterBounceBackXZCurve;
    public AnimationCurve rollLogAndBounceOnPerpendicularLogInWaterBounceBackDipYCurve;
    public AnimationCurve rollLogAndBounceOnPerpendicularLogInWaterTipCurve;

    public float rollLogAndBounceOnPerpendicularLogInWaterRightDuration;
    public AnimationCurve rollLogAndBounceOnPerpendicularLogInWaterRightCurve;

    #endregion

    #region Roll tall log and slide into water

    [Header("Roll Tall Log And Bounce On Perpendicular Log Then Slide Into Water")]
    public float rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterFallInPlaceDuration;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterFallInPlaceParallelCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterFallInPlacePerpendicularCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterFallInPlaceYCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterFallInPlaceLocalCurve;

    public float rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterSlideDuration;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterSlideParallelCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterSlidePerpendicularCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterSlideYCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenSlideIntoWaterSlideLocalCurve;

    #endregion

    #region Roll tall log and form

    [Header("Roll Tall Log And Bounce On Perpendicular Log Then Form Raft")]
    public float rollTallLogAndBounceOnPerpendicularLogThenFormRaftDuration;
    /// <summary>
    /// One duration covers the tip, rotate and Y offset curves. The rotation start is given as a
    /// percentage rather than as a separate duration.
    /// </summary>
    public float rollTallLogAndBounceOnPerpendicularLogThenFormRaftRotationStartPercentage;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenFormRaftTipXZCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenFormRaftRotateXZCurve;
    public AnimationCurve rollTallLogAndBounceOnPerpendicularLogThenFormRaftYOffsetCurve;

    #endregion
}
