/*
 * Holds, as one editable asset, the clips, timing values and curves for a player chopping a tree
 * and knocking over a log. They are grouped by how many steps the log sits above or below the
 * player, and by whether the player stands on land, on a log on land or on a log in water. Each
 * clip comes with a float trigger time, and variants whose names add a climb, move or drop also
 * carry an AnimationCurve. Later groups hold durations, percentages and XZ/Y curve pairs named for
 * the log itself. The class has no methods, so nothing here computes; every value is set on the
 * asset.
 */
using UnityEngine;

/// <summary>
/// Derives from ScriptableObject, so the values live in an asset file that is shared by whatever
/// references it, not on a scene object, and edits made in play mode in the editor stay in the
/// asset.
/// </summary>
public class KnockingOverLogAnimations : ScriptableObject
{
    /// <summary>
    /// Header only labels the Inspector and has no effect at runtime. The fields are public, so
    /// Unity serializes them by name: renaming one makes existing assets lose its stored value
    /// unless a FormerlySerializedAs attribute carries the old name.
    /// </summary>
    [Header("Player chopping a tree (1 step below)")]
    public AnimationClip playerChopTreeFromLandBelowClip;
    /// <summary>
    /// Each clip is followed by its trigger time, with a curve between them where one exists; keep
    /// new entries in the same pairing so the Inspector stays readable.
    /// </summary>
    public float playerChopTreeFromLandBelowTriggerTime;
    public AnimationClip playerChopTreeFromLogOnLandBelowClip;
    public float playerChopTreeFromLogOnLandBelowTriggerTime;

    /// <summary>
    /// The level group has three player-position variants, where the other chopping groups have
    /// two.
    /// </summary>
    [Header("Player chopping a tree (player's feet and base of tree level)")]
    public AnimationClip playerChopTreeFromLandLevelClip;
    public float playerChopTreeFromLandLevelTriggerTime;
    public AnimationClip playerChopTreeFromLogOnLandLevelClip;
    public float playerChopTreeFromLogOnLandLevelTriggerTime;
    /// <summary>
    /// Of the chopping groups, only this level one has a log-in-water variant.
    /// </summary>
    public AnimationClip playerChopTreeFromLogInWaterLevelClip;
    public float playerChopTreeFromLogInWaterLevelTriggerTime;

    [Header("Player chopping a tree (1 step above)")]
    public AnimationClip playerChopTreeFromLandAboveClip;
    public float playerChopTreeFromLandAboveTriggerTime;
    public AnimationClip playerChopTreeFromLogOnLandAboveClip;
    public float playerChopTreeFromLogOnLandAboveTriggerTime;

    [Header("Player chopping a tree (2 steps above)")]
    public AnimationClip playerChopTreeFromLand2AboveClip;
    public float playerChopTreeFromLand2AboveTriggerTime;
    public AnimationClip playerChopTreeFromLogOnLand2AboveClip;
    public float playerChopTreeFromLogOnLand2AboveTriggerTime;

    /// <summary>
    /// The groups from 3 steps below up to level each add a log-in-water variant; the groups above
    /// the player have none and add drop variants instead.
    /// </summary>
    [Header("Knocking over log (3 steps below)")]
    public AnimationClip playerKnockOverLogFromLand3BelowClip;
    public float playerKnockOverLogFromLand3BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand3BelowClip;
    public float playerKnockOverLogFromLogOnLand3BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogInWater3BelowClip;
    public float playerKnockOverLogFromLogInWater3BelowTriggerTime;

    [Header("Knocking over log (2 steps below)")]
    public AnimationClip playerKnockOverLogFromLand2BelowClip;
    public float playerKnockOverLogFromLand2BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand2BelowClip;
    public float playerKnockOverLogFromLogOnLand2BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogInWater2BelowClip;
    public float playerKnockOverLogFromLogInWater2BelowTriggerTime;

    [Header("Knocking over log (1 step below)")]
    public AnimationClip playerKnockOverLogFromLand1BelowClip;
    public float playerKnockOverLogFromLand1BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand1BelowClip;
    public float playerKnockOverLogFromLogOnLand1BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogInWater1BelowClip;
    public float playerKnockOverLogFromLogInWater1BelowTriggerTime;

    /// <summary>
    /// No Header precedes these fields, so the Inspector shows them under the 1-step-below heading.
    /// Each of the five climb variants has a clip, a curve and a trigger time, in that order.
    /// </summary>
    public AnimationClip playerKnockOverLogFromLandAndClimbToLand1BelowClip;
    public AnimationCurve playerKnockOverLogFromLandAndClimbToLand1BelowCurve;
    public float playerKnockOverLogFromLandAndClimbToLand1BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLandAndClimbToLogOnLand1BelowClip;
    public AnimationCurve playerKnockOverLogFromLandAndClimbToLogOnLand1BelowCurve;
    public float playerKnockOverLogFromLandAndClimbToLogOnLand1BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndClimbToLogOnLand1BelowClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndClimbToLogOnLand1BelowCurve;
    public float playerKnockOverLogFromLogOnLandAndClimbToLogOnLand1BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndClimbToLand1BelowClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndClimbToLand1BelowCurve;
    public float playerKnockOverLogFromLogOnLandAndClimbToLand1BelowTriggerTime;
    public AnimationClip playerKnockOverLogFromLogInWaterAndClimbToLand1BelowClip;
    public AnimationCurve playerKnockOverLogFromLogInWaterAndClimbToLand1BelowCurve;
    public float playerKnockOverLogFromLogInWaterAndClimbToLand1BelowTriggerTime;

    /// <summary>
    /// Three plain clip and trigger-time pairs, then six move variants that each add a curve; the
    /// last one starts from a stump, the only stump entry in the asset.
    /// </summary>
    [Header("Knocking over log (player's feet and bottom of log level)")]
    public AnimationClip playerKnockOverLogFromLandLevelClip;
    public float playerKnockOverLogFromLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandLevelClip;
    public float playerKnockOverLogFromLogOnLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLogInWaterLevelClip;
    public float playerKnockOverLogFromLogInWaterLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLandAndMoveToLandLevelClip;
    public AnimationCurve playerKnockOverLogFromLandAndMoveToLandLevelCurve;
    public float playerKnockOverLogFromLandAndMoveToLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLandAndMoveToLogOnLandLevelClip;
    public AnimationCurve playerKnockOverLogFromLandAndMoveToLogOnLandLevelCurve;
    public float playerKnockOverLogFromLandAndMoveToLogOnLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndMoveToLandLevelClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndMoveToLandLevelCurve;
    public float playerKnockOverLogFromLogOnLandAndMoveToLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndMoveToLogOnLandLevelClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndMoveToLogOnLandLevelCurve;
    public float playerKnockOverLogFromLogOnLandAndMoveToLogOnLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromLogInWaterAndMoveToLandLevelClip;
    public AnimationCurve playerKnockOverLogFromLogInWaterAndMoveToLandLevelCurve;
    public float playerKnockOverLogFromLogInWaterAndMoveToLandLevelTriggerTime;
    public AnimationClip playerKnockOverLogFromStumpAndMoveToStumpLevelClip;
    public AnimationCurve playerKnockOverLogFromStumpAndMoveToStumpLevelCurve;
    public float playerKnockOverLogFromStumpAndMoveToStumpLevelTriggerTime;

    /// <summary>
    /// From here up to 4 steps above, every group has the same four entries: land and log-on-land
    /// clips with trigger times, then two drop variants.
    /// </summary>
    [Header("Knocking over log (1 step above)")]
    public AnimationClip playerKnockOverLogFromLand1AboveClip;
    public float playerKnockOverLogFromLand1AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand1AboveClip;
    public float playerKnockOverLogFromLogOnLand1AboveTriggerTime;
    /// <summary>
    /// The drop clip and trigger-time names contain DropStart but the matching curve names contain
    /// only Drop, so a search for the clip's full name will not find its curve.
    /// </summary>
    public AnimationClip playerKnockOverLogFromLandAndDropStart1AboveClip;
    public AnimationCurve playerKnockOverLogFromLandAndDrop1AboveCurve;
    public float playerKnockOverLogFromLandAndDropStart1AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndDropStart1AboveClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndDrop1AboveCurve;
    public float playerKnockOverLogFromLogOnLandAndDropStart1AboveTriggerTime;

    [Header("Knocking over log (2 steps above)")]
    public AnimationClip playerKnockOverLogFromLand2AboveClip;
    public float playerKnockOverLogFromLand2AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand2AboveClip;
    public float playerKnockOverLogFromLogOnLand2AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLandAndDropStart2AboveClip;
    public AnimationCurve playerKnockOverLogFromLandAndDrop2AboveCurve;
    public float playerKnockOverLogFromLandAndDropStart2AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndDropStart2AboveClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndDrop2AboveCurve;
    public float playerKnockOverLogFromLogOnLandAndDropStart2AboveTriggerTime;

    [Header("Knocking over log (3 steps above)")]
    public AnimationClip playerKnockOverLogFromLand3AboveClip;
    public float playerKnockOverLogFromLand3AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand3AboveClip;
    public float playerKnockOverLogFromLogOnLand3AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLandAndDropStart3AboveClip;
    public AnimationCurve playerKnockOverLogFromLandAndDrop3AboveCurve;
    public float playerKnockOverLogFromLandAndDropStart3AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndDropStart3AboveClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndDrop3AboveCurve;
    public float playerKnockOverLogFromLogOnLandAndDropStart3AboveTriggerTime;

    /// <summary>
    /// This is the highest group; no setting exists for a log more than 4 steps above.
    /// </summary>
    [Header("Knocking over log (4 steps above)")]
    public AnimationClip playerKnockOverLogFromLand4AboveClip;
    public float playerKnockOverLogFromLand4AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLand4AboveClip;
    public float playerKnockOverLogFromLogOnLand4AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLandAndDropStart4AboveClip;
    public AnimationCurve playerKnockOverLogFromLandAndDrop4AboveCurve;
    public float playerKnockOverLogFromLandAndDropStart4AboveTriggerTime;
    public AnimationClip playerKnockOverLogFromLogOnLandAndDropStart4AboveClip;
    public AnimationCurve playerKnockOverLogFromLogOnLandAndDrop4AboveCurve;
    public float playerKnockOverLogFromLogOnLandAndDropStart4AboveTriggerTime;

    /// <summary>
    /// From this header on, the fields are named for the log rather than the player. Each motion
    /// has a duration, one or two percentage values and separate XZ and Y curves, so horizontal and
    /// vertical motion can be shaped independently.
    /// </summary>
    [Header("Knock Over Log")]
    public float logKnockOverOntoPlatformDuration;
    /// <summary>
    /// The scale these percentage values use is set by the code that reads them, not here; no field
    /// in this class has a range check.
    /// </summary>
    public float logKnockOverOntoPlatformTriggerPercentage;
    public float logKnockOverOntoPlatformImpactPercentage;
    public AnimationCurve logKnockOverOntoPlatformXZCurve;
    public AnimationCurve logKnockOverOntoPlatformYCurve;

    /// <summary>
    /// Same five-field layout as the onto-platform set; with no Header of its own, it also shows
    /// under Knock Over Log.
    /// </summary>
    public float logKnockOverAndContinueDuration;
    public float logKnockOverAndContinueTriggerPercentage;
    public float logKnockOverAndContinueImpactPercentage;
    public AnimationCurve logKnockOverAndContinueXZCurve;
    public AnimationCurve logKnockOverAndContinueYCurve;

    /// <summary>
    /// Third copy of the same layout, for the into-water case.
    /// </summary>
    public float logKnockOverIntoWaterDuration;
    public float logKnockOverIntoWaterTriggerPercentage;
    public float logKnockOverIntoWaterImpactPercentage;
    public AnimationCurve logKnockOverIntoWaterXZCurve;
    public AnimationCurve logKnockOverIntoWaterYCurve;

    /// <summary>
    /// Unlike the three sets above, bounce-back has a time scale and a single curve, with no
    /// duration or percentages.
    /// </summary>
    public float logKnockOverBounceBackTimeScale;
    public AnimationCurve logKnockOverBounceBackCurve;

    /// <summary>
    /// The stutter settings are multipliers applied to a duration, not durations themselves. Only
    /// one final-position curve is given, for both the platform and the water case.
    /// </summary>
    [Header("Knock Over Log With Stutter")]
    public float logKnockOverOntoPlatformStutterDurationMultiplier;
    public AnimationCurve logKnockOverOntoPlatformStutterCurve;
    public float logKnockOverIntoWaterStutterDurationMultiplier;
    public AnimationCurve logKnockOverIntoWaterStutterCurve;
    public AnimationCurve logKnockOverWithStutterFinalPositionCurve;

    /// <summary>
    /// Three phases, each with its own XZ/Y curve pair: the knock, a bounce and a target. Bounce
    /// and target have a second, in-water copy, while the first phase has one duration and one
    /// trigger percentage and no impact percentage.
    /// </summary>
    [Header("Knock Over Log Onto Parallel Log")]
    public float knockOverLogOntoParallelLogDuration;
    public float knockOverLogOntoParallelLogTriggerPercentage;
    public AnimationCurve knockOverLogOntoParallelLogXZCurve;
    public AnimationCurve knockOverLogOntoParallelLogYCurve;
    public float knockOverLogOntoParallelLogBounceDuration;
    public AnimationCurve knockOverLogOntoParallelLogBounceXZCurve;
    public AnimationCurve knockOverLogOntoParallelLogBounceYCurve;
    public AnimationCurve knockOverLogOntoParallelLogTargetXZCurve;
    public AnimationCurve knockOverLogOntoParallelLogTargetYCurve;
    public float knockOverLogOntoParallelLogBounceInWaterDuration;
    public AnimationCurve knockOverLogOntoParallelLogBounceInWaterXZCurve;
    public AnimationCurve knockOverLogOntoParallelLogBounceInWaterYCurve;
    public AnimationCurve knockOverLogOntoParallelLogTargetInWaterXZCurve;
    public AnimationCurve knockOverLogOntoParallelLogTargetInWaterYCurve;

    /// <summary>
    /// The phases here are knock, tip, target and rotate, each with an XZ/Y pair. Knock, tip and
    /// rotate have durations, target has none.
    /// </summary>
    [Header("Knock Over Log Onto Perpendicular Log")]
    public float knockOverLogOntoPerpendicularLogDuration;
    public float knockOverLogOntoPerpendicularLogTriggerPercentage;
    public AnimationCurve knockOverLogOntoPerpendicularLogXZCurve;
    public AnimationCurve knockOverLogOntoPerpendicularLogYCurve;
    public float knockOverLogOntoPerpendicularLogTipDuration;
    public AnimationCurve knockOverLogOntoPerpendicularLogTipXZCurve;
    public AnimationCurve knockOverLogOntoPerpendicularLogTipYCurve;
    public AnimationCurve knockOverLogOntoPerpendicularLogTargetXZCurve;
    public AnimationCurve knockOverLogOntoPerpendicularLogTargetYCurve;
    public float knockOverLogOntoPerpendicularLogRotateDuration;
    public AnimationCurve knockOverLogOntoPerpendicularLogRotateXZCurve;
    public AnimationCurve knockOverLogOntoPerpendicularLogRotateYCurve;
    /// <summary>
    /// The last four curves carry a Tall prefix: a displace pair and a tip pair, with no duration
    /// of their own.
    /// </summary>
    public AnimationCurve knockOverTallLogOntoPerpendicularLogDisplaceXZCurve;
    public AnimationCurve knockOverTallLogOntoPerpendicularLogDisplaceYCurve;
    public AnimationCurve knockOverTallLogOntoPerpendicularLogTipXZCurve;
    public AnimationCurve knockOverTallLogOntoPerpendicularLogTipYCurve;

    /// <summary>
    /// Only a duration and a velocity are given here; there is no curve or trigger time for this
    /// motion.
    /// </summary>
    [Header("Tree To Log")]
    public float treeToLogFallDuration;
    /// <summary>
    /// A Vector3 rather than a speed, so both direction and magnitude are set on the asset; on a
    /// new asset every component is zero.
    /// </summary>
    public Vector3 treeToLogFallFinalVelocity;
}
