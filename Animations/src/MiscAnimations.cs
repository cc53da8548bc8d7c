/*
 * Asset of settings for dropping a piece, with a duration, impact percentage, rotation curve and Y
 * curve for landing on a platform and again for landing in water.
 */
using UnityEngine;

public class MiscAnimations : ScriptableObject
{
    [Header("Drop piece into place")]
    public float dropPieceOntoPlatformDuration;
    public float dropPieceOntoPlatformImpactPercentage;
    public AnimationCurve dropPieceOntoPlatformRotationCurve;
    public AnimationCurve dropPieceOntoPlatformYCurve;

    public float dropPieceIntoWaterDuration;
    public float dropPieceIntoWaterImpactPercentage;
    public AnimationCurve dropPieceIntoWaterRotationCurve;
    public AnimationCurve dropPieceIntoWaterYCurve;
}
