/*
 * Plays the ending ferry sequence and the camera tour that follows it. StartOutro, allowed only
 * while Waiting, jumps the player aboard, plays the outro animation and sound, marks the ending as
 * seen and saves. It also starts a coroutine that preloads the levels visible from each camera
 * focus. Departed creates the credits and runs CameraMovement, which steps through cameraFocuses
 * over duration seconds with a slow zoom-out at each. On the last focus it teleports the player to
 * the starting island and raises setupForIntro so the intro ferry can start again. When the tour
 * ends, the state returns to Waiting and the main menu is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FerryOutro : MonoBehaviour {
    public Animator animator;
    public Transform playerContainer;
    public Vector3i playerEntryOffset;
    public Vector3i playerDirection;
    public CreditsScroller creditsResource;
    CreditsScroller credits;

    enum State {
        Waiting,
        Outro,
        Finished,
    }
    State state;

    [Serializable]
    class CameraFocus {
        public Vector3 position;
        public float distance;
        public string name = "";
    }
    [SerializeField]
    private List<CameraFocus> cameraFocuses;
    [SerializeField]
    private float delay = 1f;
    [SerializeField]
    private float duration = 53f;
    /// <summary>
    /// Each focus's distance is interpolated from initialDistanceMultiplier to
    /// finalDistanceMultiplier across its slot, e.g. distance 20 goes from 18 to 22 with the
    /// defaults.
    /// </summary>
    [SerializeField]
    private float initialDistanceMultiplier = 0.9f;
    [SerializeField]
    private float finalDistanceMultiplier = 1.1f;

    private void OnEnable() {
        state = State.Waiting;
        Events.load += ReadyForBoarding;
    }

    private void OnDisable() {
        Events.load -= ReadyForBoarding;
    }


    private void ReadyForBoarding() {
        state = State.Waiting;
        this.animator.Play("Waiting");
    }

    public void StartOutro() {
        if(state != State.Waiting)
            return;

        state = State.Outro;
        Landmark landmark = GetComponent<Landmark>();
        // The jump target is one step ahead of the entry offset in the player's current facing,
        // and that facing is kept.
        Globals.simulator.player.JumpUp(landmark.position + playerEntryOffset + Globals.simulator.player.direction, Globals.simulator.player.direction);
        // Parenting while keeping the world position lets the player ride along with the animated
        // container.
        Globals.simulator.player.transform.SetParent(playerContainer, true);

        Globals.sounds.boatOutroSequence.Stop();
        Globals.sounds.boatOutroSequence.Play();

        animator.SetTrigger("Outro");
        Globals.simulator.progress.profile.hasJustSeenEnding = true;
        Globals.simulator.progress.profile.hasSeenEnding = true;
        Globals.simulator.fog.seaFogOpacity = 0;
        Globals.simulator.progress.Save(true, true);
        Events.endingShown?.Invoke();
        GameState.Set(GameState.Outro);
        StartCoroutine(Coroutines.RunForTimePerFrame(SpawnInLevelsToShow(), 1f / 120f));
    }

    void Departed() {
        // Finished blocks StartOutro until CameraMovement ends and calls ReadyForBoarding.
        state = State.Finished;
        credits = Instantiate(creditsResource);
        credits.OnCreditsReachedEnd.AddListener(CreditsComplete);
        StartCoroutine(CameraMovement());
    }

    void CreditsComplete() {
    }

    IEnumerator SpawnInLevelsToShow() {
        yield return new WaitForSeconds(0.5f);
        OffsetCamera offsetCamera = GameplayCamera.OffsetCamera;
        Camera camera = GameplayCamera.MainCamera;
        LoadLevels levelLoader = Globals.simulator.levelLoader;
        List<IEnumerator> subroutines = new List<IEnumerator>(cameraFocuses.Count);
        Vector3 previousOffsetCameraPosition = offsetCamera.position;
        float previousOffsetCameraDistance = offsetCamera.distance;
        // Each focus is applied to the offset camera before its bounds are taken, and the bounds
        // argument is evaluated at once, while the collected enumerators are only advanced in the
        // loop below.
        foreach(CameraFocus cameraFocus in cameraFocuses) {
            offsetCamera.position = cameraFocus.position;
            offsetCamera.distance = cameraFocus.distance;
            subroutines.Add(levelLoader.SpawnLevelsIntersectingFlatCoroutine(camera.GetBounds()));
        }
        // No yield happens between moving and restoring the camera, so the focus hops occur within
        // a single frame.
        offsetCamera.position = previousOffsetCameraPosition;
        offsetCamera.distance = previousOffsetCameraDistance;

        yield return null;
        // Subroutines run one after another, each advanced by one step per frame.
        foreach(IEnumerator subroutine in subroutines) {
            while(subroutine.MoveNext())
                yield return null;
        }
    }

    IEnumerator CameraMovement() {
        Camera camera = GameplayCamera.MainCamera;
        GameplayCamera gameplayCamera = GameplayCamera.Instance;
        OffsetCamera offsetCamera = GameplayCamera.OffsetCamera;
        LoadLevels levelLoader = Globals.simulator.levelLoader;
        World world = Globals.simulator.world;
        float elapsed = 0;
        int count = cameraFocuses.Count;
        int previousFocusIndex = -1;
        // Island 1 is used as the starting island; if it isn't loaded, its level is spawned so its
        // camera bounds can be taken, and the bounds stay null if it still can't be found.
        Island startingIsland = world.GetIsland(1);
        if(startingIsland == null) {
            levelLoader.SpawnLevelContainingIsland(1);
            startingIsland = world.GetIsland(1);
        }
        Bounds? startingIslandBounds = startingIsland?.GetCameraBounds();

        yield return new WaitForSeconds(delay);

        GameplayCamera.Instance.tiltContainer.localRotation = Quaternion.identity;
        Globals.simulator.player.transform.SetParent(null, true);
        Globals.simulator.player.Hide();
        GameState.Set(GameState.OutroNoGameplayCamera);
        while(elapsed < duration) {
            // With duration 53 and 4 focuses, elapsed 20 gives r ≈ 1.51, so focus 1 at
            // interpolation 0.51; since elapsed stays below duration, c stays below count.
            float r = (elapsed / duration) * count;
            int c = Mathf.FloorToInt(r);
            float cameraInterpolation = r - c;
            CameraFocus cameraFocus = cameraFocuses[c];
            bool cameraFocusChanged = c != previousFocusIndex;

            if(cameraFocusChanged) {
                previousFocusIndex = c;
                // This runs once, on entering the last slot: it moves the player to the starting
                // island, clears history and raises setupForIntro, which puts FerryIntro into
                // PreIntro.
                if(c == count - 1 && startingIsland != null) {
                    Globals.simulator.TeleportPlayerTo(startingIsland.TransformPieceState(new Piece.PieceState {
                        position = new Vector3i(5, 2, -12),
                        direction = Vector3i.east,
                    }));
                    Globals.simulator.history.Clear();
                    Events.setupForIntro?.Invoke();
                }
            }

            Vector3 cameraPosition = cameraFocus.position;
            float cameraDistance = cameraFocus.distance;
            if(c == count - 1 && startingIslandBounds != null) {
                (cameraPosition, cameraDistance) = gameplayCamera.GetCameraPositionToShowIsland(startingIslandBounds.Value);
                cameraInterpolation = Easing.Quadratic.Out(cameraInterpolation);
                if(Config.cameraTilt && gameplayCamera.tiltWithPlayerPosition) {
                    Quaternion tilt = gameplayCamera.GetTiltForCameraBoundsAtPosition(startingIslandBounds.Value, Globals.simulator.player.transform.position);
                    gameplayCamera.tiltContainer.localRotation = Quaternion.Lerp(Quaternion.identity, tilt, cameraInterpolation);
                }
            }

            offsetCamera.position = cameraPosition;
            offsetCamera.distance = Mathf.LerpUnclamped(cameraDistance * initialDistanceMultiplier, cameraDistance * finalDistanceMultiplier, cameraInterpolation);
            if(cameraFocusChanged) {
                // Listeners are only notified when the focus changes, not on every zoom step.
                Events.cameraUpdated?.Invoke();
            }

            // Levels under the current view keep being spawned each frame as the camera moves.
            levelLoader.SpawnLevelsIntersectingFlat(camera.GetBounds());
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Puts the ferry back in Waiting so StartOutro can run again.
        ReadyForBoarding();
        Globals.simulator.hud.ShowMainMenu();
        // Sets the full tilt, since the loop's last frame can end before the interpolation reaches
        // 1.
        if(startingIslandBounds != null && Config.cameraTilt && gameplayCamera.tiltWithPlayerPosition) {
            gameplayCamera.tiltContainer.localRotation = gameplayCamera.GetTiltForCameraBoundsAtPosition(startingIslandBounds.Value, Globals.simulator.player.transform.position);
        }
    }
}
