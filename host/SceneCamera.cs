/*
 * Builds the camera hierarchy under the rig as "Camera Offset", then "Tilt", then the camera, and
 * puts an OffsetCamera on the offset object. It fills GameplayCamera's numbers and curves with
 * fixed values. Streaming sets the level loader to despawn levels that are off screen.
 */
using UnityEngine;

/// <summary>
/// The camera rig as the scene held it: the OffsetCamera on the ground point, a tilt container below
/// it and the main camera below that; plus plain working values for GameplayCamera's serialized
/// numbers and curves, and for level streaming.
/// </summary>
static class SceneCamera
{
    public static OffsetCamera Rig(GameObject cameraRig, GameplayCamera gameplayCamera, Camera camera)
    {
        GameObject point = Wire.Child(cameraRig, "Camera Offset");
        GameObject tilt = Wire.Child(point, "Tilt");
        // Reparented with worldPositionStays false, so the camera keeps its local pose relative to
        // Tilt, and the tilt transform GameplayCamera turns carries it.
        camera.transform.SetParent(tilt.transform, false);
        gameplayCamera.tiltContainer = tilt.transform;
        OffsetCamera offsetCamera = point.AddComponent<OffsetCamera>();
        offsetCamera.camera = camera;
        offsetCamera.distance = 50f;

        // One ease-in-out curve from (0, 0) to (1, 1) is shared by the default,
        // standing-to-sitting and outro transitions.
        AnimationCurve ease = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        gameplayCamera.cameraDistanceOutOfIsland = 30f;
        gameplayCamera.cameraShiftSpeed = 5f;
        gameplayCamera.cameraIslandPadding = new Vector3(2f, 0f, 2f);
        gameplayCamera.cameraLandmarkGroupPadding = new Vector3(2f, 2f, 2f);
        gameplayCamera.overviewCameraSize = new Vector3(40f, 0f, 40f);
        gameplayCamera.trailerCameraZoom = 1f;
        gameplayCamera.shiftWithPlayerPosition = true;
        gameplayCamera.shiftMultiplier = 0.5f;
        gameplayCamera.minimumShiftDistance = 0.01f;
        gameplayCamera.minimumZoomDifference = 0.01f;
        gameplayCamera.tiltWithPlayerPosition = true;
        gameplayCamera.minimumTiltAngle = 0.1f;
        // Pitch tilt is driven on z by 4 and yaw tilt on x by -4; y gets no tilt in either.
        gameplayCamera.pitchTiltMulitplier = new Vector3(0f, 0f, 4f);
        gameplayCamera.yawTiltMultiplier = new Vector3(-4f, 0f, 0f);
        // Pitch, yaw and roll tilt are all capped at the same 5.
        gameplayCamera.maximumPitchTiltAngle = gameplayCamera.maximumYawTiltAngle = gameplayCamera.maximumRollTiltAngle = 5f;
        gameplayCamera.defaultTransitionTime = 1f;
        gameplayCamera.defaultTransitionCurve = ease;
        gameplayCamera.sittingCameraIslandToPlayerFocus = 0.3f;
        gameplayCamera.sittingCameraDistanceMultiplier = 0.8f;
        gameplayCamera.standingToSittingTime = 1f;
        gameplayCamera.standingToSittingCurve = ease;
        gameplayCamera.outroTransitionTime = 3f;
        gameplayCamera.outroTransitionDistance = 40f;
        gameplayCamera.outroFollowDistance = 5f;
        gameplayCamera.outroTransitionCurve = ease;
        gameplayCamera.playerFollowSpeed = 5f;
        gameplayCamera.playerDriftFollowDistance = 3f;
        gameplayCamera.playerDriftTransitionTime = 1f;
        return offsetCamera;
    }

    public static void Streaming(LoadLevels levelLoader)
    {
        levelLoader.despawnOffscreenLevels = true;
        // Padding of 8 on x and z and 0 on y.
        levelLoader.despawnPadding = new Vector3i(8, 0, 8);
    }
}
