/*
 * Holds tuning data for player animations as a Unity ScriptableObject asset. It stores clip
 * references for idle, turn, refusal, drop and campfire states, and clip-and-curve pairs for moves
 * between surfaces. Pushing is set by a duration and a curve instead of a clip. The class has no
 * methods, so every value comes from what is saved in the asset and edited in the Inspector. The
 * Header attributes only group the fields in the Inspector and have no effect at run time.
 */
using UnityEngine;

public class PlayerMiscAnimations : ScriptableObject
{
    #region Player idle

    [Header("Player idle")]
    public AnimationClip playerIdleOnLandClip;
    public AnimationClip playerIdleOnLogOnLandClip;
    public AnimationClip playerIdleOnLogInWaterClip;
    public AnimationClip playerIdleOnMovingLogClip;

    #endregion

    #region Player turn

    [Header("Player turn")]
    public AnimationClip playerTurnLeftOnLandClip;
    public AnimationClip playerTurnRightOnLandClip;
    public AnimationClip playerTurn180OnLandClip;
    public AnimationClip playerTurnLeftOnLogOnLandClip;
    public AnimationClip playerTurnRightOnLogOnLandClip;
    public AnimationClip playerTurn180OnLogOnLandClip;
    public AnimationClip playerTurnLeftOnLogInWaterClip;
    public AnimationClip playerTurnRightOnLogInWaterClip;
    public AnimationClip playerTurn180OnLogInWaterClip;

    #endregion

    #region Player refusal

    [Header("Player refusal")]
    public AnimationClip playerRefusalOnLandClip;
    public AnimationClip playerRefusalOnLogOnLandClip;
    public AnimationClip playerRefusalOnLogInWaterClip;

    #endregion

    #region Move along level

    [Header("Move player on same vertical level")]
    public AnimationClip playerMoveAlongLandToLandClip;
    public AnimationCurve playerMoveAlongLandToLandCurve;

    public AnimationClip playerMoveAlongLogToLogOnLandClip;
    public AnimationCurve playerMoveAlongLogToLogOnLandCurve;

    public AnimationClip playerMoveAlongLogToLogInWaterClip;
    public AnimationCurve playerMoveAlongLogToLogInWaterCurve;

    public AnimationClip playerMoveAlongLandToLogOnLandClip;
    public AnimationCurve playerMoveAlongLandToLogOnLandCurve;

    public AnimationClip playerMoveAlongLogOnLandToLandClip;
    public AnimationCurve playerMoveAlongLogOnLandToLandCurve;

    public AnimationClip playerMoveAlongLandToLogInWaterClip;
    public AnimationCurve playerMoveAlongLandToLogInWaterCurve;

    public AnimationClip playerMoveAlongLogInWaterToLandClip;
    public AnimationCurve playerMoveAlongLogInWaterToLandCurve;

    public AnimationClip playerMoveAlongStumpToStumpClip;
    public AnimationCurve playerMoveAlongStumpToStumpCurve;

    #endregion

    #region Move up or down

    [Header("Move player vertically up")]
    public AnimationClip playerClimbLandToLandClip;
    public AnimationCurve playerClimbLandToLandCurve;

    public AnimationClip playerClimbLandToLogOnLandClip;
    public AnimationCurve playerClimbLandToLogOnLandCurve;

    public AnimationClip playerClimbLogOnLandToLandClip;
    public AnimationCurve playerClimbLogOnLandToLandCurve;

    public AnimationClip playerClimbLogToLogOnLandClip;
    public AnimationCurve playerClimbLogToLogOnLandCurve;

    public AnimationClip playerClimbLogInWaterToLandClip;
    public AnimationCurve playerClimbLogInWaterToLandCurve;

    [Header("Move player vertically down")]
    public AnimationClip playerDropStartOnLandClip;
    public AnimationClip playerDropStartOnLogOnLandClip;
    public AnimationClip playerDropStartOnLogInWaterClip;
    public AnimationClip playerDropLoopClip;
    public AnimationClip playerDropStopOnLandClip;
    public AnimationClip playerDropStopOnLogOnLandClip;
    public AnimationClip playerDropStopOnLogInWaterClip;
    public AnimationCurve playerDropCurve;

    #endregion

    #region Move to sides and push

    [Header("Move player and push")]
    public float playerMoveAndPushDuration;
    public AnimationCurve playerMoveAndPushCurve;

    #endregion

    #region Push alone

    [Header("Player push")]
    public float playerPushDuration;
    public AnimationCurve playerPushCurve;
    /// <summary>
    /// Stored as its own value rather than derived from the push duration, so changing the duration
    /// leaves this scale as it is.
    /// </summary>
    public float playerPushBounceBackTimeScale;

    #endregion

    #region Campfire

    [Header("Campfire")]
    public AnimationClip playerCampfireStart;
    public AnimationClip playerCampfireLoop;
    public AnimationClip playerCampfireEnd;

    #endregion
}
