/*
 * Drives a trailer camera from a gamepad. In custom mode, trigger and stick axes feed smoothed
 * zoom and pan velocities into GameplayCamera.trailerCameraZoom and trailerCameraOffset every
 * frame. Joystick buttons toggle the settings panel, ease between the custom framing and the
 * default (zero offset, zoom 1), and pause the camera's own transitions. UI widgets edit a State
 * that is loaded from and saved to persistentDataPath. Dropdown and text edits save immediately,
 * while slider edits are debounced.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Voltage;

public class TrailerCameraControls : MonoBehaviour
{
    public enum TransitionEase
    {
        Linear,
        QuadraticIn,
        QuadraticOut,
        QuadraticInOut,
        CubicIn,
        CubicOut,
        CubicInOut
    }

    [Serializable]
    public class State
    {
        public float analogueStickPanSmoothing = 0.5f;
        public float analogueStickPanSpeed = 0.5f;

        public float triggerZoomSmoothing = 0.5f;
        public float triggerZoomSpeed = 0.5f;

        public TransitionEase toggleTransitionEase = TransitionEase.CubicInOut;
        public float toggleTransitionTime = 0.5f;

        /// <summary>
        /// Any enum value without its own case falls back to linear easing.
        /// </summary>
        public Func<float, float> GetEasingFunc()
        {
            switch (toggleTransitionEase)
            {
                case TransitionEase.QuadraticIn:
                    return Easing.Quadratic.In;
                case TransitionEase.QuadraticOut:
                    return Easing.Quadratic.Out;
                case TransitionEase.QuadraticInOut:
                    return Easing.Quadratic.InOut;
                case TransitionEase.CubicIn:
                    return Easing.Cubic.In;
                case TransitionEase.CubicOut:
                    return Easing.Cubic.Out;
                case TransitionEase.CubicInOut:
                    return Easing.Cubic.InOut;
                default:
                case TransitionEase.Linear:
                    return Easing.Linear;
            }
        }
    }

    [Serializable]
    private class FilePersistence : Persistence.FilePersistence<State>
    {
        public FilePersistence(string directory, string filename) : base(directory, filename)
        {
        }
    }

    public GameObject container;

    [Header("Controls")]
    public Dropdown toggleTransitionEase;
    public InputField toggleTransitionTime;
    public Slider analogueStickPanSmoothing;
    public Slider analogueStickPanSpeed;
    public Slider triggerZoomSpeed;
    public Slider triggerZoomSmoothing;

    [Header("Parameters")]
    public float minimumAnalogueStickPanSmoothing;
    public float maximumAnalogueStickPanSmoothing;

    public float minimumAnalogueStickPanSpeed;
    public float maximumAnalogueStickPanSpeed;

    public float minimumTriggerZoomSmoothing;
    public float maximumTriggerZoomSmoothing;

    public float minimumTriggerZoomSpeed;
    public float maximumTriggerZoomSpeed;

    private GameplayCamera gameplayCamera;
    private FilePersistence persistence;
    public State state;

    private bool customCamera;

    private Vector3 panSpeed;
    private float zoomSpeed;

    /// <summary>
    /// Until an axis has reported a nonzero value, its zoom term is forced to zero, so a trigger at
    /// rest before first use cannot drive the zoom.
    /// </summary>
    private bool hasZoomedIn = false;
    private bool hasZoomedOut = false;

    private Vector3 customOffset;
    private float customZoom;
    private Coroutine transitionToCoroutine;

    public void Awake()
    {
        // The UI widgets below are filled from state as it stands when Load returns.
        this.persistence = new FilePersistence(Application.persistentDataPath, "trailer_camera_controls");
        this.persistence.Load(LoadComplete);

        toggleTransitionEase.value = (int)state.toggleTransitionEase;
        toggleTransitionTime.text = state.toggleTransitionTime.ToString();
        analogueStickPanSmoothing.value = state.analogueStickPanSmoothing;
        analogueStickPanSpeed.value = state.analogueStickPanSpeed;
        triggerZoomSpeed.value = state.triggerZoomSpeed;
        triggerZoomSmoothing.value = state.triggerZoomSmoothing;
    }

    public void LoadComplete(State cstate, State lstate)
    {
        if (lstate == null)
        {
            lstate = new State();
        }
        // A missing saved state is replaced by defaults; the first callback argument is ignored.
        state = lstate;
    }

    private void OnEnable()
    {
        gameplayCamera = FindObjectOfType<GameplayCamera>();
        // Each enable starts in custom mode, so stick and trigger input apply at once.
        customCamera = true;

        // Listeners added here are removed in OnDisable, so they never register twice.
        toggleTransitionEase.onValueChanged.AddListener(SetToggleTransitionEaseTo);
        toggleTransitionTime.onValueChanged.AddListener(SetToggleTransitionTimeTo);
        analogueStickPanSmoothing.onValueChanged.AddListener(SetAnalogueStickPanSmoothingTo);
        analogueStickPanSpeed.onValueChanged.AddListener(SetAnalogueStickPanSpeedTo);
        triggerZoomSpeed.onValueChanged.AddListener(SetTriggerZoomSpeedTo);
        triggerZoomSmoothing.onValueChanged.AddListener(SetTriggerZoomSmoothingTo);
    }

    private void OnDisable()
    {
        toggleTransitionEase.onValueChanged.RemoveListener(SetToggleTransitionEaseTo);
        toggleTransitionTime.onValueChanged.RemoveListener(SetToggleTransitionTimeTo);
        analogueStickPanSmoothing.onValueChanged.RemoveListener(SetAnalogueStickPanSmoothingTo);
        analogueStickPanSpeed.onValueChanged.RemoveListener(SetAnalogueStickPanSpeedTo);
        triggerZoomSpeed.onValueChanged.RemoveListener(SetTriggerZoomSpeedTo);
        triggerZoomSmoothing.onValueChanged.RemoveListener(SetTriggerZoomSmoothingTo);
    }

    private void Start()
    {
        // Flips the panel from its scene state, so a panel saved as active starts hidden.
        ToggleControls();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.JoystickButton3))
        {
            ToggleControls();
        }

        if (Input.GetKeyDown(KeyCode.JoystickButton0))
        {
            ToggleTransition();
        }

        if (Input.GetKeyDown(KeyCode.JoystickButton1))
        {
            ToggleCameraTransition();
        }

        if (customCamera == true)
        {
            UpdateCameraControls();
        }
    }

    private void UpdateCameraControls()
    {
        if (gameplayCamera == null)
        {
            return;
        }
        // Zoom
        float zoomOut = Input.GetAxis("Zoom Out");
        float zoomIn = Input.GetAxis("Zoom In");

        if (zoomOut != 0.0f)
        {
            hasZoomedOut = true;
        }

        if (zoomIn != 0.0f)
        {
            hasZoomedIn = true;
        }

        // Maps an axis value of 1 to 0 and -1 to -1. With Zoom Out at 1 and Zoom In at -1 the
        // difference is 0 − (−1) = +1.
        float targetZoomOut = (zoomOut - 1.0f) * 0.5f;
        float targetZoomIn = (zoomIn - 1.0f) * 0.5f;

        if (hasZoomedOut == false)
        {
            targetZoomOut = 0.0f;
        }

        if (hasZoomedIn == false)
        {
            targetZoomIn = 0.0f;
        }

        // The setting is squared before interpolating: speed 0.5 gives 0.25 of the range, so with
        // min 0 and max 4 the target is 1 per unit of trigger difference.
        float targetZoom = Mathf.Lerp(minimumTriggerZoomSpeed, maximumTriggerZoomSpeed, (state.triggerZoomSpeed * state.triggerZoomSpeed)) * (targetZoomOut - targetZoomIn);
        // The interpolation factor is setting² × deltaTime × 60, clamped to 1 by Lerp. At 60 fps,
        // smoothing 0.5 moves a quarter of the way from min to max.
        zoomSpeed = Mathf.Lerp(zoomSpeed, targetZoom, Mathf.Lerp(minimumTriggerZoomSmoothing, maximumTriggerZoomSmoothing, (state.triggerZoomSmoothing * state.triggerZoomSmoothing) * Time.unscaledDeltaTime * 60.0f));

        // Zoom compounds multiplicatively: zoomSpeed 1 at 1/60 s scales it by about 1.0167 each
        // frame.
        gameplayCamera.trailerCameraZoom *= 1.0f + zoomSpeed * Time.unscaledDeltaTime;

        // Pan
        Vector3 targetPanSpeed = new Vector3(
            TransformAnalogueStickValue(Input.GetAxis("X axis")),
            0.0f,
            TransformAnalogueStickValue(-Input.GetAxis("Y axis")));

        // Same squared-setting, frame-scaled smoothing as the zoom above, applied per axis of the
        // pan velocity.
        panSpeed = Vector3.Lerp(panSpeed, targetPanSpeed, Mathf.Lerp(minimumAnalogueStickPanSmoothing, maximumAnalogueStickPanSmoothing, (state.analogueStickPanSmoothing * state.analogueStickPanSmoothing) * Time.unscaledDeltaTime * 60.0f));
        // Pan is multiplied by the current zoom, so the same stick input covers proportionally
        // more ground when zoomed further out.
        gameplayCamera.trailerCameraOffset += panSpeed * gameplayCamera.trailerCameraZoom * Time.unscaledDeltaTime;
    }

    private void ToggleControls()
    {
        container.SetActive(!container.activeSelf);
    }

    private void ToggleTransition()
    {
        if (gameplayCamera == null)
        {
            return;
        }

        // Leaving custom mode stores the current framing and eases to the default; entering it
        // eases back to the stored framing. Coroutines resume after Update, so during that return
        // the transition overrides stick input.
        if (customCamera == true)
        {
            customOffset = gameplayCamera.trailerCameraOffset;
            customZoom = gameplayCamera.trailerCameraZoom;

            StartTransitionTo(Vector3.zero, 1.0f);
            customCamera = false;
        }
        else
        {
            StartTransitionTo(customOffset, customZoom);
            customCamera = true;
        }
    }

    private void ToggleCameraTransition()
    {
        if (gameplayCamera == null)
        {
            return;
        }

        gameplayCamera.pauseTransitions = !gameplayCamera.pauseTransitions;
    }

    private void StopTransition()
    {
        if (transitionToCoroutine != null)
        {
            StopCoroutine(transitionToCoroutine);
            transitionToCoroutine = null;
        }
    }

    private void StartTransitionTo(Vector3 offset, float zoom)
    {
        StopTransition();
        // Duration and easing are read once here, so settings changed mid-transition apply only to
        // the next one.
        transitionToCoroutine = StartCoroutine(TransitionTo(offset, zoom, state.toggleTransitionTime, state.GetEasingFunc()));
    }

    private IEnumerator TransitionTo(Vector3 offset, float zoom, float duration, Func<float, float> ease)
    {
        Vector3 originalOffset = gameplayCamera.trailerCameraOffset;
        float originalZoom = gameplayCamera.trailerCameraZoom;

        // Elapsed time is added before sampling, so the first frame already moves. With a duration
        // of 0 or less the loop is skipped and the values snap to the target.
        for (float elapsed = 0.0f; elapsed < duration;)
        {
            elapsed += Time.unscaledDeltaTime;

            float t = Mathf.Clamp01(elapsed / duration);
            float k = ease(t);

            gameplayCamera.trailerCameraOffset = Vector3.Lerp(originalOffset, offset, k);
            gameplayCamera.trailerCameraZoom = Mathf.Lerp(originalZoom, zoom, k);

            yield return null;
        }

        // Assigning the exact target removes any remaining interpolation error.
        gameplayCamera.trailerCameraOffset = offset;
        gameplayCamera.trailerCameraZoom = zoom;

        transitionToCoroutine = null;
    }

    private void Save()
    {
        persistence.Save(state, null);
    }

    private void SaveAfterDelay()
    {
        // Each slider change cancels the pending save and schedules a new one 0.5 s later, so a
        // drag writes once after it settles.
        CancelInvoke("Save");
        Invoke("Save", 0.5f);
    }

    private void SetToggleTransitionEaseTo(int value)
    {
        state.toggleTransitionEase = (TransitionEase)value;
        Save();
    }

    private void SetToggleTransitionTimeTo(string value)
    {
        float parsed;
        // Unparsable text is ignored and the last valid duration stays in state.
        if (float.TryParse(value, out parsed) == false)
        {
            return;
        }

        state.toggleTransitionTime = parsed;
        Save();
    }

    private void SetAnalogueStickPanSmoothingTo(float value)
    {
        state.analogueStickPanSmoothing = value;
        SaveAfterDelay();
    }

    private void SetAnalogueStickPanSpeedTo(float value)
    {
        state.analogueStickPanSpeed = value;
        SaveAfterDelay();
    }

    private void SetTriggerZoomSmoothingTo(float value)
    {
        state.triggerZoomSmoothing = value;
        SaveAfterDelay();
    }

    private void SetTriggerZoomSpeedTo(float value)
    {
        state.triggerZoomSpeed = value;
        SaveAfterDelay();
    }

    private float TransformAnalogueStickValue(float value)
    {
        // Stick deflection is scaled by the squared speed setting: 0.5 gives 0.25 of the way from
        // min to max, so with min 0 and max 2 a full deflection pans at 0.5.
        return Mathf.Lerp(minimumAnalogueStickPanSpeed, maximumAnalogueStickPanSpeed, (state.analogueStickPanSpeed * state.analogueStickPanSpeed)) * value;
    }
}
