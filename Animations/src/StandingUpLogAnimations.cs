/*
 * Holds the tuning data for log animations as a ScriptableObject asset: animation clips,
 * AnimationCurves, durations, trigger times and penetration sizes, grouped under inspector
 * headers. It has no methods and runs no code, so each value matters only to code that reads these
 * public fields. The values live in the asset, so every object that references the same asset
 * shares one set of numbers, and editing the asset changes them for all of them.
 */
using UnityEngine;

/// <summary>
/// Unity serializes every public field under its exact name, so renaming a field makes the asset
/// lose that stored value unless a FormerlySerializedAs attribute carries the old name, as on
/// slideLogInWaterDipTiltCurve.
/// </summary>
public class StandingUpLogAnimations : ScriptableObject
{
   #region Inspector variables
   #region Standing up log

   /// <summary>
   /// The three-below, two-below and one-below groups each list the same three failure cases,
   /// starting from land, from a log on land and from a log in water, with one clip and one
   /// trigger-time float per case.
   /// </summary>
   [Header("Standing up a log (3 steps below)")]
   public AnimationClip playerFailToStandUpLogFromLand3BelowClip;
   public float playerFailToStandUpLogFromLand3BelowTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogOnLand3BelowClip;
   public float playerFailToStandUpLogFromLogOnLand3BelowTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogInWater3BelowClip;
   public float playerFailToStandUpLogFromLogInWater3BelowTriggerTime;

   [Header("Standing up a log (2 steps below)")]
   public AnimationClip playerFailToStandUpLogFromLand2BelowClip;
   public float playerFailToStandUpLogFromLand2BelowTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogOnLand2BelowClip;
   public float playerFailToStandUpLogFromLogOnLand2BelowTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogInWater2BelowClip;
   public float playerFailToStandUpLogFromLogInWater2BelowTriggerTime;

   [Header("Standing up a log (1 step below)")]
   public AnimationClip playerFailToStandUpLogFromLand1BelowClip;
   public float playerFailToStandUpLogFromLand1BelowTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogOnLand1BelowClip;
   public float playerFailToStandUpLogFromLogOnLand1BelowTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogInWater1BelowClip;
   public float playerFailToStandUpLogFromLogInWater1BelowTriggerTime;

   /// <summary>
   /// Unlike the three- and two-below groups, this group also has success cases, each a clip, an
   /// AnimationCurve and a trigger time in that order.
   /// </summary>
   public AnimationClip playerStandUpLogFromLandAndClimbToLand1BelowClip;
   public AnimationCurve playerStandUpLogFromLandAndClimbToLand1BelowCurve;
   public float playerStandUpLogFromLandAndClimbToLand1BelowTriggerTime;
   public AnimationClip playerStandUpLogFromLandAndClimbToLogOnLand1BelowClip;
   public AnimationCurve playerStandUpLogFromLandAndClimbToLogOnLand1BelowCurve;
   public float playerStandUpLogFromLandAndClimbToLogOnLand1BelowTriggerTime;
   public AnimationClip playerStandUpLogFromLogOnLandAndClimbToLand1BelowClip;
   public AnimationCurve playerStandUpLogFromLogOnLandAndClimbToLand1BelowCurve;
   public float playerStandUpLogFromLogOnLandAndClimbToLand1BelowTriggerTime;
   public AnimationClip playerStandUpLogFromLogOnLandAndClimbToLogOnLand1BelowClip;
   public AnimationCurve playerStandUpLogFromLogOnLandAndClimbToLogOnLand1BelowCurve;
   public float playerStandUpLogFromLogOnLandAndClimbToLogOnLand1BelowTriggerTime;
   public AnimationClip playerStandUpLogFromLogInWaterAndClimbToLand1BelowClip;
   public AnimationCurve playerStandUpLogFromLogInWaterAndClimbToLand1BelowCurve;
   public float playerStandUpLogFromLogInWaterAndClimbToLand1BelowTriggerTime;

   [Header("Standing up a log (player's feet and bottom of log level)")]
   public AnimationClip playerFailToStandUpLogFromLandLevelClip;
   public float playerFailToStandUpLogFromLandLevelTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogOnLandLevelClip;
   public float playerFailToStandUpLogFromLogOnLandLevelTriggerTime;
   public AnimationClip playerFailToStandUpLogFromLogInWaterLevelClip;
   public float playerFailToStandUpLogFromLogInWaterLevelTriggerTime;

   /// <summary>
   /// Level success cases use MoveTo where the one-below ones use ClimbTo, and add a stump-to-stump
   /// case that the one-below group lacks.
   /// </summary>
   public AnimationClip playerStandUpLogFromLandAndMoveToLandLevelClip;
   public AnimationCurve playerStandUpLogFromLandAndMoveToLandLevelCurve;
   public float playerStandUpLogFromLandAndMoveToLandLevelTriggerTime;
   public AnimationClip playerStandUpLogFromLandAndMoveToLogOnLandLevelClip;
   public AnimationCurve playerStandUpLogFromLandAndMoveToLogOnLandLevelCurve;
   public float playerStandUpLogFromLandAndMoveToLogOnLandLevelTriggerTime;
   public AnimationClip playerStandUpLogFromLogOnLandAndMoveToLandLevelClip;
   public AnimationCurve playerStandUpLogFromLogOnLandAndMoveToLandLevelCurve;
   public float playerStandUpLogFromLogOnLandAndMoveToLandLevelTriggerTime;
   public AnimationClip playerStandUpLogFromLogOnLandAndMoveToLogOnLandLevelClip;
   public AnimationCurve playerStandUpLogFromLogOnLandAndMoveToLogOnLandLevelCurve;
   public float playerStandUpLogFromLogOnLandAndMoveToLogOnLandLevelTriggerTime;
   public AnimationClip playerStandUpLogFromLogInWaterAndMoveToLandLevelClip;
   public AnimationCurve playerStandUpLogFromLogInWaterAndMoveToLandLevelCurve;
   public float playerStandUpLogFromLogInWaterAndMoveToLandLevelTriggerTime;
   public AnimationClip playerStandUpLogFromStumpAndMoveToStumpLevelClip;
   public AnimationCurve playerStandUpLogFromStumpAndMoveToStumpLevelCurve;
   public float playerStandUpLogFromStumpAndMoveToStumpLevelTriggerTime;
   #endregion

   #region Stand Up Log
   /// <summary>
   /// Durations are plain floats with no unit or range enforced here; nothing in this asset rejects
   /// a zero or negative value.
   /// </summary>
   [Header("Stand Up Log")]
   public float logStandUpDuration;
   public AnimationCurve logStandUpCurve;

   public float logStandUpAndContinueDuration;
   public AnimationCurve logStandUpAndContinueCurve;

   /// <summary>
   /// Like every float in this asset, these start at 0 in a new asset and keep whatever the
   /// inspector sets, unclamped.
   /// </summary>
   public float logStandUpBounceBackDurationPadding;
   public float logStandUpBounceBackDurationMultiplier;
   public AnimationCurve logStandUpBounceBackCurve;

   /// <summary>
   /// Ordinary and longer logs get separate Y and time curves, so editing one curve of a pair
   /// leaves its counterpart unchanged.
   /// </summary>
   public float logStandUpIntoWaterDuration;
   public float logStandUpIntoWaterTriggerPenetrationSize;
   public AnimationCurve logStandUpIntoWaterYCurve;
   public AnimationCurve logStandUpIntoWaterLongerLogYCurve;
   public AnimationCurve logStandUpIntoWaterTimeCurve;
   public AnimationCurve logStandUpIntoWaterLongerLogTimeCurve;

   /// <summary>
   /// Nothing here fixes whether the percentage is on a 0–1 or 0–100 scale, so it must match what
   /// the reading code expects.
   /// </summary>
   public float failToStandUpLogTimeMultiplier;
   public float failToStandUpLogPercentage;
   #endregion
   #region Stand Up Log Onto Parallel Log

   /// <summary>
   /// This case has only curves and no duration field of its own.
   /// </summary>
   [Header("Stand Up Log Onto Parallel Log")]
   public AnimationCurve standUpLogOntoParallelLogXZCurve;
   public AnimationCurve standUpLogOntoParallelLogYCurve;
   #endregion
   #region Stand Up Log Onto Perpendicular Log

   /// <summary>
   /// Motion is split into a main phase with its own duration and five curves, and a rotate phase
   /// with a separate duration and two curves.
   /// </summary>
   [Header("Stand Up Log Onto Perpendicular Log")]
   public float standUpLogOntoPerpendicularLogDuration;

   public AnimationCurve standUpLogOntoPerpendicularLogLocalCurve;
   public AnimationCurve standUpLogOntoPerpendicularLogXZCurve;
   public AnimationCurve standUpLogOntoPerpendicularLogYCurve;
   public AnimationCurve standUpLogOntoPerpendicularLogTargetXZCurve;
   public AnimationCurve standUpLogOntoPerpendicularLogTargetYCurve;

   public float standUpLogOntoPerpendicularLogRotateDuration;
   public AnimationCurve standUpLogOntoPerpendicularLogRotateXZCurve;
   public AnimationCurve standUpLogOntoPerpendicularLogRotateYCurve;
   #endregion
   #region Slide Log

   /// <summary>
   /// Three sets follow, the base slide, a perpendicular in-water slide and an in-water dip, each
   /// with its own duration.
   /// </summary>
   [Header("Slide Log")]
   public float slideLogDuration;
   public float slideLogTriggerPenetrationSize;

   public AnimationCurve slideLogTimeCurve;
   public AnimationCurve slideLogXZCurve;
   public AnimationCurve slideLogYCurve;

   public float slideLogInWaterPerpendicularDuration;
   public AnimationCurve slideLogInWaterPerpendicularXZCurve;
   public AnimationCurve slideLogInWaterPerpendicularYCurve;

   public float slideLogInWaterDipDuration;
   /// <summary>
   /// Unity loads data stored under the key slideLogInWaterDipTimeCurve into this field, so assets
   /// saved with that key keep their curve; without the attribute those assets would give this
   /// field its default.
   /// </summary>
   [UnityEngine.Serialization.FormerlySerializedAs("slideLogInWaterDipTimeCurve")]
   public AnimationCurve slideLogInWaterDipTiltCurve;
   public AnimationCurve slideLogInWaterDipXZCurve;
   public AnimationCurve slideLogInWaterDipYCurve;
   #endregion
   #region Slide Log Onto Parallel Log In Water

   /// <summary>
   /// One penetration size is shared by the on-platform and in-water variants, while each variant
   /// has its own duration and four curves.
   /// </summary>
   [Header("Slide Log Onto Parallel Log In Water")]
   public float slideLogOntoParallelLogTriggerPenetrationSize;

   public float slideLogOntoParallelLogOnPlatformDuration;
   public AnimationCurve slideLogOntoParallelLogOnPlatformYCurve;
   public AnimationCurve slideLogOntoParallelLogOnPlatformTimeCurve;
   public AnimationCurve slideLogOntoParallelLogOnPlatformXZCurve;
   public AnimationCurve slideLogOntoParallelLogOnPlatformDipYCurve;

   public float slideLogOntoParallelLogInWaterDuration;
   public AnimationCurve slideLogOntoParallelLogInWaterYCurve;
   public AnimationCurve slideLogOntoParallelLogInWaterTimeCurve;
   public AnimationCurve slideLogOntoParallelLogInWaterXZCurve;
   public AnimationCurve slideLogOntoParallelLogInWaterDipYCurve;
   #endregion
   #region Slide Log Onto Perpendicular Log In Water

   /// <summary>
   /// Unlike the parallel group, this slide has a single duration and displaces through separate XZ
   /// and Y curves.
   /// </summary>
   [Header("Slide Log Onto Perpendicular Log In Water")]
   public float slideLogOntoPerpendicularLogDuration;
   public float slideLogOntoPerpendicularLogTriggerPenetrationSize;

   public AnimationCurve slideLogOntoPerpendicularLogYCurve;
   public AnimationCurve slideLogOntoPerpendicularLogTimeCurve;
   public AnimationCurve slideLogOntoPerpendicularLogDisplaceXZCurve;
   public AnimationCurve slideLogOntoPerpendicularLogDisplaceYCurve;
   #endregion
   #region Dip Log Underwater

   /// <summary>
   /// The dip pairs a duration and tilt curve with a separate float for the Y displacement amount
   /// and its own Y curve.
   /// </summary>
   [Header("Dip Log Underwater")]
   public float dipParallelLogDuration;
   public AnimationCurve dipParallelLogTiltCurve;

   public float dipParallelLogYDisplacementAmount;
   public AnimationCurve dipParallelLogYCurve;
   #endregion
   #endregion
}
