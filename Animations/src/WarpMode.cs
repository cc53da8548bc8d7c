/*
 * Runs an overlay map in which the player, after entering a warp point, sees a button for each
 * warp point on visited islands, pans, drags and zooms the camera, and picks a destination. Enter
 * sets enabled, which runs OnEnable to build the buttons from pools and a hull of visited and
 * reachable islands, then starts TransitionIn, moving state from Disabled through TransitioningIn
 * to Enabled. While active, Update handles back, pan or drag, zoom and keyboard or gamepad
 * selection, and LateUpdate projects each button onto the screen. Exit picks a landing cell,
 * teleports the player and runs TransitionOut, which disables the component and restores Gameplay.
 * Pan, drag and inertia share panPosition, inputState and offsetCamera.position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using PathFinding;

/// <summary>
/// The drag handler interface methods have empty bodies; drag input instead arrives through the
/// Events cursor callbacks subscribed in OnEnable.
/// </summary>
public class WarpMode : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	#region Variables
	#region Inspector variables

	/// <summary>
	/// Warp-view camera distance reached by TransitionIn; it also becomes targetDistanceBase, the
	/// base the zoom limits are multiplied from.
	/// </summary>
	[SerializeField]
	private float cameraDistance = 100f;
	/// <summary>
	/// Local height the audio listener rises to during TransitionIn; TransitionOut brings it back
	/// to 0.25.
	/// </summary>
	[SerializeField]
	private float listenerHeight = 30f;
	/// <summary>
	/// Seconds into TransitionOut after which AnimateExit lets the player leave the postbox.
	/// </summary>
	[SerializeField]
	private float exitDelay = 0.5f;
	[SerializeField]
	private float minimumDragFinishSpeed = 1f;
	[SerializeField]
	private float panAccelerationMultiplier = 1f;
	[SerializeField]
	private float panDrag = 1f;
	/// <summary>
	/// Stick input below this magnitude counts as a finished pan (WasPanning) rather than an active
	/// one (Panning).
	/// </summary>
	[SerializeField]
	private float minimumPanMagnitude = 0.01f;
	[SerializeField]
	private CanvasGroup group;
	[SerializeField]
	private Image image;
	[SerializeField]
	private Camera camera;
	[SerializeField]
	private GameplayCamera gameplayCamera;
	[SerializeField]
	private OffsetCamera offsetCamera;
	[SerializeField]
	private Localization.ExhibitDescriptions exhibitDescriptions;
	[SerializeField]
	private Board board;
	[SerializeField]
	private Progress progress;
	[SerializeField]
	private Simulator simulator;
	/// <summary>
	/// Warp buttons on critical-path islands come from the CriticalPath pool and are also added to
	/// keepOnScreen; the rest come from the plain pool. OnDisable clears all five pools.
	/// </summary>
	[SerializeField]
	private WarpModeButtonPool warpExitButtonPool;
	[SerializeField]
	private WarpModeButtonPool warpExitButtonCriticalPathPool;
	[SerializeField]
	private WarpModeButtonPool infoMarkerCriticalPathPool;
	[SerializeField]
	private WarpModeButtonPool infoMarkerExhibitPool;
	[SerializeField]
	private WarpModeButtonPool infoMarkerFriendPool;
	[SerializeField]
	private CriticalPath criticalPath;
	[SerializeField]
	private AnimationCurve transitionInCurve;
	[SerializeField]
	private AnimationCurve transitionOutCurve;
	#endregion
	#region Public variables

	/// <summary>
	/// Set in Enter and cleared at the end of TransitionOut; null means no warp view is active,
	/// which CameraDistanceT reports as -1.
	/// </summary>
	public static WarpMode currentWarpMode;

	public float CameraDistance { get { return cameraDistance; } }
	/// <summary>
	/// Zoom progress from the gameplay distance toward 70% of the warp distance, clamped to 0..1 by
	/// InverseLerp. Example: gameplay 20, cameraDistance 100 gives a target of 70, and an offset
	/// distance of 45 gives (45-20)/(70-20) = 0.5.
	/// </summary>
	public static float CameraDistanceT
	{
		get
		{
			if (currentWarpMode)
			{
				float gameplayCameraDistance = GameplayCamera.Instance.distance;
				float warpModeCameraDistance = currentWarpMode.CameraDistance * 0.7f;

				return Mathf.InverseLerp(gameplayCameraDistance, warpModeCameraDistance, GameplayCamera.OffsetCamera.distance);
			}
			else
				return -1f;
		}
	}
	#endregion
	#region Private variables

	/// <summary>
	/// Reset to cameraDistance in TransitionIn. Pan speed is scaled by offsetCamera.distance
	/// divided by this value, so a zoomed-out view pans over more world per step.
	/// </summary>
	private float targetDistanceBase = 500f;
	/// <summary>
	/// Distance that UpdateZoom eases the camera toward; the input paths clamp it between
	/// zoomInLimit and zoomOutLimit.
	/// </summary>
	private float targetDistance = 500f;
	private float zoomStep = 1.5f;
	private float targetDistanceRank;

	/// <summary>
	/// Set in TransitionIn as targetDistanceBase times the platform's limit factors below.
	/// </summary>
	private float zoomOutLimit;
	private float zoomInLimit;

	// The currently active warp exit buttons
	private List<WarpModeButton> warpExitButtons;

	// Tracks the warp button that should always stay on screen (the end of the critical path)
	private WarpModeButton highestPriorityButton;

	/// <summary>
	/// Transitions move Disabled to TransitioningIn to Enabled, and from there to TransitioningOut,
	/// which ends with the component disabled.
	/// </summary>
	private State state = State.Disabled;
	/// <summary>
	/// Dragging while a pointer is held, WasDragging after release until button input resumes,
	/// Panning or WasPanning for stick input, None right after OnEnable.
	/// </summary>
	private InputState inputState = InputState.None;
	/// <summary>
	/// True until the first warp point seeds dragBounds in CreateWarpButtons; every later point is
	/// encapsulated into it.
	/// </summary>
	private bool dragBoundsFresh = true;
	private bool dragging = false;
	private Bounds dragBounds;
	private Vector3 dragStartWorldPosition;
	private Vector3 dragVelocity;
	private Vector3 dragPointerPosition;
	private Vector3 lastMousePosition;
	private Vector3 initialMousePosition;
	private Vector3 tempVector3;
	private Vector3 originalPositionTempVector3;
	/// <summary>
	/// Inertia coroutine started on pointer release; it is stopped when a new press begins so the
	/// camera holds still under the finger.
	/// </summary>
	private Coroutine dragFinish;
	private Coroutine transition;
	/// <summary>
	/// Set by the "Entered Postbox" animation event so TransitionIn can stop waiting for the fly-in
	/// before its two-second cap.
	/// </summary>
	private bool playerEntered = false;
	/// <summary>
	/// The point the player came in through; Exit compares its target with this to decide whether
	/// the player travelled elsewhere.
	/// </summary>
	private WarpPoint entrance = null;
	/// <summary>
	/// Destination set in Exit and read by AnimateExit during TransitionOut, then cleared when
	/// TransitionOut ends.
	/// </summary>
	private WarpPoint exit = null;
	private Vector3 panVelocity;
	/// <summary>
	/// Smoothed pan position written to offsetCamera.position; it is resynced from the camera when
	/// input resumes after a drag so panning continues from where inertia left off.
	/// </summary>
	private Vector3 panPosition;

	/// <summary>
	/// True when the selection came from the closest-to-centre logic rather than pointer hover;
	/// only then does the prompt show once panning settles.
	/// </summary>
	private bool selectionChangedWithKeyboard;
	private bool useKeyboardControls;
	/// <summary>
	/// -1 means nothing is selected; any other value indexes warpExitButtons.
	/// </summary>
	private int previouslySelectedWarpButtonIndex = -1;
	private bool lastButtonChangeWasShowingControlPrompts;

	// keyboard down pressed
	private bool forceSelectionOfClosest;

	/// <summary>
	/// Multipliers of targetDistanceBase. With the defaults, desktop zoom ranges from 0.3x to 2x of
	/// cameraDistance and mobile from 0.3x to 1x.
	/// </summary>
	public float desktopZoomInLimit = 0.3f;
	public float desktopZoomOutLimit = 2f;
	public float mobileZoomInLimit = 0.3f;
	public float mobileZoomOutLimit = 1f;

	private float axialInputMultiplier = 1f;

	// Buffer used it GetIslandsIntersectingFlat() calls
	private Island[] islandIntersectionBuffer;

	// Hull cutting off the pan (calculated by GenerateHull() below based on visited islands and the islands they're connected to)
	private ConvexHull hull = new ConvexHull();

	private Biomes biomes;
	/// <summary>
	/// Critical-path, exhibit and friend markers; they are positioned each frame but are not in
	/// warpExitButtons, so they are never selected or clicked.
	/// </summary>
	private List<WarpModeButton> infoMarkers;
	/// <summary>
	/// Buttons clamped to the screen edges in LateUpdate, with their icon rotated to point at their
	/// true position.
	/// </summary>
	private List<WarpModeButton> keepOnScreen;

	/// <summary>
	/// Set once the pointer has moved past dragThreshold since the press; it suppresses the button
	/// click so a drag that ends over a button does not warp.
	/// </summary>
	private bool wasDragged;
	#endregion
	#endregion

	#region Enable/Disable events
	/// <summary>
	/// Lists and input state are reset before CreateWarpButtons because it fills these lists and
	/// expects dragBoundsFresh to be true. The intersection buffer has one slot, so
	/// SetSelectedButton only ever reads the first island found.
	/// </summary>
	private void OnEnable()
	{
		warpExitButtons = new List<WarpModeButton>();
		infoMarkers = new List<WarpModeButton>();
		keepOnScreen = new List<WarpModeButton>();
		islandIntersectionBuffer = new Island[1];
		inputState = InputState.None;
		dragBoundsFresh = true;
		group.alpha = 0f;
		image.raycastTarget = true;
		// Seeding from the camera makes the first pan start from the current view instead of a
		// stale position.
		panPosition = offsetCamera.position;

		CreateWarpButtons();
		// Keyboard controls are chosen when the player's path-finding input component is disabled.
		useKeyboardControls = !simulator.player.GetComponent<PathFindingInput>().enabled;

		// These subscriptions are removed in OnDisable, so cursor events are ignored while the
		// warp view is off.
		Events.animationEvent += OnAnimationEvent;
		Events.cursorDown += OnBeginDrag_FromScreenInput;
		Events.cursorMove += OnDrag_FromScreenInput;
		Events.cursorUp += OnEndDrag_FromScreenInput;
		
		// The hull is rebuilt on each enable so it reflects the islands visited so far.
		GenerateHull();
	}

	private void OnDisable()
	{
		// The button lists are not emptied here; the next OnEnable replaces them with new lists.
		warpExitButtonPool.Clear();
		warpExitButtonCriticalPathPool.Clear();
		infoMarkerCriticalPathPool.Clear();
		infoMarkerExhibitPool.Clear();
		infoMarkerFriendPool.Clear();
		state = State.Disabled;
		image.raycastTarget = false;
		
		Events.animationEvent -= OnAnimationEvent;
		Events.cursorDown -= OnBeginDrag_FromScreenInput;
		Events.cursorMove -= OnDrag_FromScreenInput;
		Events.cursorUp -= OnEndDrag_FromScreenInput;
	}
	#endregion

	#region Input events
	/// <summary>
	/// Order matters: back is checked first, then the camera moves, then zoom, then selection, so
	/// selection reads this frame's camera position.
	/// </summary>
	private void Update()
	{
		//If the input hasn't been configured yet, just return
		if (!ReInput.isReady)
			return;
		//if BACK is pressed...
		if (Globals.rewired.GetButtonDown((int)CustomActions.Quit) && (state == State.Enabled || state == State.TransitioningIn))
			// return the player to the location they were just at
			Exit(entrance);

		#region Pan or drag
		UpdatePanOrDrag();
		#endregion

		#region Zoom
		UpdateZoom();
		#endregion

		#region Buttons
		UpdateWarpButtonSelection();
		#endregion
	}

	/// <summary>
	/// While a drag's inertia is running, this returns early until a button is pressed; on that
	/// press panPosition is taken from the camera before panning resumes.
	/// </summary>
	private void UpdatePanOrDrag()
	{
		//As long as there's user input happening (fresh user input), just return so that the position stays the same. It's when we receive no input that the input should smoothly interpolate towards where it was at the end of the fresh user input.
		if(inputState == InputState.WasDragging)
			if(!Globals.rewired.GetAnyButton() && !Globals.rewired.GetAnyNegativeButton())
				return;
			else
				panPosition = offsetCamera.position;

		// A held pointer is handled entirely by UpdateDrag, and stick panning is skipped for the
		// frame.
		if (inputState == InputState.Dragging)
		{
			UpdateDrag();
			return;
		}

		// Panning is frozen during transitions so the transition coroutines alone drive the
		// camera.
		if (state != State.TransitioningOut && state != State.TransitioningIn)
		{
			Vector3 input = new Vector3(Globals.rewired.GetAxis((int)CustomActions.Horizontal), 0, Globals.rewired.GetAxis((int)CustomActions.Vertical));

			// Normalising only above 1 keeps diagonal input from being faster than straight input,
			// while still allowing partial stick deflection.
			if (input.magnitude > 1f)
				input.Normalize();

			float acceleration = 0.5f;
			// Counts 60 Hz steps in this frame. At 30 fps (deltaTime about 0.033) this is 2 steps;
			// at 144 fps it is about 0.42 of a step.
			float updateLoops = Time.deltaTime * 60f;
			float remainingLoops = updateLoops;
			float stretchLimit = 140f;

			// Hard limit: a centre more than 140 units outside the hull bounds is snapped to
			// exactly 140 outside. Example: overlap.x = -200 adds -200 - (-140) = -60, leaving the
			// position 140 past the edge.
			Vector3 overlap = GetOverlap(panPosition);
			if (overlap.magnitude > stretchLimit)
			{
				Vector3 normalized = overlap;
				normalized.Normalize();
				panPosition += overlap - normalized * stretchLimit;
			}

			// Move in towards the hull somewhat
			overlap = GetOverlap(panPosition);
			// Soft pull scaled by the overlap squared. At 140 outside and one step it moves
			// 140*0.5*1 = 70; at 70 outside it moves 70*0.5*0.5 = 17.5.
			panPosition += overlap * 0.5f * (overlap.magnitude / stretchLimit) * updateLoops;

			// Integrates whole 60 Hz steps plus a fractional last one. Each step moves velocity
			// halfway toward the input and the position by 0.8 times the velocity scaled by the
			// zoom ratio, so full input at base distance settles near 0.8 units per step.
			while (remainingLoops > 0)
			{
				float loopFraction = remainingLoops > 1 ? 1 : remainingLoops;
				panVelocity += (input - panVelocity) * acceleration * loopFraction;
				panPosition += (0.8f * panVelocity * (offsetCamera.distance / targetDistanceBase)) * loopFraction;
				remainingLoops--;
			}
			offsetCamera.position = panPosition;

			// This line runs every non-transition frame outside a drag, so None or WasPanning
			// become Panning as soon as the stick passes the threshold.
			inputState = input.magnitude < minimumPanMagnitude ? InputState.WasPanning : InputState.Panning;
		}

		// The prompt shows only for keyboard-driven selections, and only once the stick has come
		// to rest.
		if (previouslySelectedWarpButtonIndex != -1)
			warpExitButtons[previouslySelectedWarpButtonIndex].showPrompt = selectionChangedWithKeyboard && inputState == InputState.WasPanning;
	}

	/// <summary>
	/// Multiplies the target by a ratio, then clamps. Example: target 500, limits 150 and 1000,
	/// zoom 0.2 gives 100, which is clamped to 150. It is not blocked during transitions.
	/// </summary>
	public void SetTouchZoom(float zoom)
	{
		targetDistance *= zoom;
		if (targetDistance > zoomOutLimit)
			targetDistance = zoomOutLimit;
		if (targetDistance < zoomInLimit)
			targetDistance = zoomInLimit;
	}
	
	private void UpdateZoom()
	{
		// Zoom is frozen during transitions, which set offsetCamera.distance themselves.
		if (state == State.TransitioningOut || state == State.TransitioningIn)
			return;

		// Targets might be updated multiple frames depending on how slow the current frame is (jittery UX if you don't do it this way)
		float updateLoops = Time.deltaTime * 60f;

		float lerpSpeed = 0.1f;

		// Holding the action scales the target by 1.02 per 60 Hz step through Pow, so the rate is
		// frame-rate independent: about 1.02^60 ≈ 3.3 times per second.
		if (Globals.rewired.GetButton((int)CustomActions.ZoomIn) && targetDistance < zoomOutLimit)
		{
			// Zoom out
			targetDistance *= Mathf.Pow(1.02f, updateLoops);
			if (targetDistance > zoomOutLimit)
				targetDistance = zoomOutLimit;
		}
		else if (Globals.rewired.GetButton((int)CustomActions.ZoomOut) && targetDistance > zoomInLimit)
		{
			// Zoom in
			targetDistance /= Mathf.Pow(1.02f, updateLoops);
			if (targetDistance < zoomInLimit)
				targetDistance = zoomInLimit;
		}

		// Each scroll unit changes the target by 4% of itself. At 500, one notch up gives 500 -
		// 4*1*5 = 480.
		if (Input.mouseScrollDelta.y != 0)
		{
			targetDistance -= 4 * Input.mouseScrollDelta.y * (targetDistance / 100f);
			if (targetDistance > zoomOutLimit)
				targetDistance = zoomOutLimit;
			else if (targetDistance < zoomInLimit)
				targetDistance = zoomInLimit;
		}

		//Zoom in and out taking into account the delta
		while (updateLoops > 0)
		{
			// Each whole step closes 10% of the gap; a fractional last step closes a proportional
			// share, for example 5% for half a step.
			if (updateLoops > 1)
				offsetCamera.distance += (targetDistance - offsetCamera.distance) * lerpSpeed;
			else
				offsetCamera.distance += updateLoops * (targetDistance - offsetCamera.distance) * lerpSpeed;
			updateLoops--;
		}
	}
	#endregion

	#region Button selection
	/// <summary>
	/// Registered on each warp button in CreateButton. Hover only selects while Enabled and not
	/// during an active drag or pan, and buttons missing from warpExitButtons are ignored.
	/// </summary>
	private void OnWarpButtonPointerEnter(WarpModeButton warpButton)
	{
		if (state != State.Enabled || (inputState != InputState.WasDragging && inputState != InputState.WasPanning && inputState != InputState.None))
			return;

		int warpButtonIndex = warpExitButtons.IndexOf(warpButton);
		if (warpButtonIndex == -1)
			return;
		if (warpButtonIndex != previouslySelectedWarpButtonIndex)
			DeselectPreviousButton();

		// It's safe to assume it was the mouse which activated this
		SetSelectedButton(warpButtonIndex, false);
		selectionChangedWithKeyboard = false;
	}

	/// <summary>
	/// Picks the button nearest the view centre while panning or when forced, then warps to the
	/// selected button while Confirm is held.
	/// </summary>
	private void UpdateWarpButtonSelection()
	{
		if (state == State.Disabled || state == State.TransitioningOut)
			return;

		int closestWarpButtonIndex = -1;

		// When panning (or when forced), use the closest button to the center of the screen
		if (state != State.TransitioningOut && (inputState == InputState.Panning || forceSelectionOfClosest))
		{
			// One-shot: Enter sets this flag so the first frame selects the nearest button without
			// waiting for a pan.
			forceSelectionOfClosest = false;

			// focus on whichever button is closest to the middle of the screen
			closestWarpButtonIndex = GetClosestWarpButtonIndex(offsetCamera.position);
		}

		// If we've changed what our selected button to an alternative button and it wasn't previously the closest (main) button...
		if (closestWarpButtonIndex != previouslySelectedWarpButtonIndex || !lastButtonChangeWasShowingControlPrompts)
		{
			// A closest index of -1 (not panning, or no buttons) leaves the current selection,
			// including a hover selection, untouched.
			if (closestWarpButtonIndex != -1)
			{
				if (closestWarpButtonIndex != previouslySelectedWarpButtonIndex)
					DeselectPreviousButton();

				SetSelectedButton(closestWarpButtonIndex, false);
				selectionChangedWithKeyboard = true;
			}
		}

		// If we pressed the forward input using a keyboard or a gamepad, go toward the currently focused button
		if (previouslySelectedWarpButtonIndex != -1 && Globals.rewired.GetButton((int)CustomActions.Confirm))
			WarpTo(warpExitButtons[previouslySelectedWarpButtonIndex].position);
	}

	/// <summary>
	/// Appearance and prompt are refreshed on every call, but the biome lookup and index update run
	/// only when the selection actually changes.
	/// </summary>
	private void SetSelectedButton(int selectedWarpButtonIndex, bool showButtonPrompt = true)
	{
		if (selectedWarpButtonIndex == -1)
			return;
		lastButtonChangeWasShowingControlPrompts = showButtonPrompt;
		WarpModeButton selectedWarpButton = warpExitButtons[selectedWarpButtonIndex];
		selectedWarpButton.SetCurrentSelection();
		selectedWarpButton.showPrompt = showButtonPrompt;
		if (selectedWarpButtonIndex == previouslySelectedWarpButtonIndex)
			return;

		// A zero-size box at the button's cell finds the island under it, whose level biome then
		// becomes current.
		Boundsi positionBounds = new Boundsi(selectedWarpButton.position, selectedWarpButton.position);
		World world = Globals.simulator.world;
		// A nonzero count means the single buffer slot was filled.
		if (world.GetIslandsIntersectingFlatNonAlloc(ref positionBounds, islandIntersectionBuffer) != 0)
		{
			Island island = islandIntersectionBuffer[0];
			if (island.level != null && island.level.biome != null)
				Biomes.Current = island.level.biome;
		}

		previouslySelectedWarpButtonIndex = selectedWarpButtonIndex;
	}

	/// <summary>
	/// Clearing the index makes the next SetSelectedButton treat any button as a new selection,
	/// which reruns the biome lookup.
	/// </summary>
	private void DeselectPreviousButton()
	{
		if (previouslySelectedWarpButtonIndex != -1)
		{
			warpExitButtons[previouslySelectedWarpButtonIndex].SetIconOnly();
			previouslySelectedWarpButtonIndex = -1;
		}
	}
	#endregion
	
	#region What happens after the fixed update
	/// <summary>
	/// Runs after Update and after coroutines resumed with yield null, so the projected positions
	/// match the camera as moved this frame.
	/// </summary>
	private void LateUpdate()
	{
		UpdateButtonPositions();
	}
	#endregion

	#region Hull generation
	/// <summary>
	/// Adds the flat centre of each visited island and of each island reachable from it. GetOverlap
	/// uses only hull.bounds, the axis-aligned box around these points.
	/// </summary>
	private void GenerateHull()
	{
		hull.Clear();

		foreach (SerializedIsland serializedIsland in simulator.levelLoader.serializedWorld.serializedIslands)
		{
			if (!progress.profile.HasVisitedIsland(serializedIsland))
				continue;

			// Island bounds are moved into world space by their level, then the x/z centre is
			// stored as a Vector2. Example: min x 0, z 10 and max x 20, z 30 give (10, 20).
			Boundsi bounds = serializedIsland.serializedLevel.TransformBounds(serializedIsland.bounds);
			hull.Add(new Vector2((bounds.min.x + bounds.max.x) * 0.5f, (bounds.min.z + bounds.max.z) * 0.5f));

			foreach (SerializedIsland iter in serializedIsland.serializedIslandsReachableFromHere)
			{
				bounds = iter.serializedLevel.TransformBounds(iter.bounds);
				hull.Add(new Vector2((bounds.min.x + bounds.max.x) * 0.5f, (bounds.min.z + bounds.max.z) * 0.5f));
			}
		}
	}
	#endregion

	#region Button creation
	/// <summary>
	/// For each visited island it creates a warp button per warp point piece. Islands with no warp
	/// point get a critical-path marker before the ending is seen, or an exhibit or friend marker
	/// after it.
	/// </summary>
	private void CreateWarpButtons()
	{
		highestPriorityButton = null;

		//Cache these so we don't check them for every button
		bool showCriticalPath = !progress.profile.hasSeenEnding;
		bool foundAllExhibits = progress.profile.hasSeenEnding;

		// Null once the ending is seen; it is read only when showCriticalPath is true, through the
		// short-circuit below.
		List<int> criticalPathIslandUids = showCriticalPath ? this.criticalPath.GetIslands(progress.profile) : null;

		foreach (SerializedIsland serializedIsland in simulator.levelLoader.serializedWorld.serializedIslands)
		{
			if (!progress.profile.HasVisitedIsland(serializedIsland))
				continue;

			bool showCriticalPathButtons = showCriticalPath && criticalPathIslandUids.Contains(serializedIsland.id.uid);

			//Control variables for determining if we're stepping on something
			bool islandHasPiece = false;

			// .Where() would just allocate
			// Create a warp button for every warp point piece on this island
			foreach (Piece.SerializedPiece serializedPiece in serializedIsland.serializedPieces)
				if (serializedPiece.prefab.GetComponent<Piece>().type == PieceType.WarpPoint)
				{
					islandHasPiece = true;
					Piece.PieceState pieceState = serializedIsland.TransformPieceState(serializedPiece.pieceState);
					// The pool choice decides the button's look; critical-path buttons are also
					// pinned on screen.
					WarpModeButton b = CreateButton(pieceState.position, showCriticalPathButtons ? warpExitButtonCriticalPathPool : warpExitButtonPool);
					if (showCriticalPathButtons)
						keepOnScreen.Add(b);
					
					// dragBounds grows to enclose the world position of every warp point created.
					if(dragBoundsFresh)
					{
						dragBounds = new Bounds(pieceState.position.ToVector3(), Vector3.zero);
						dragBoundsFresh = false;
					}
					else
						dragBounds.Encapsulate(pieceState.position.ToVector3());
				}

			#region Adds markers and highlights to all the islands on the critical path, so the player can see the progression better
			//If the current island has no warppieces
			if (!islandHasPiece) {
				//If we're on the critical path (The crit path will never have warp pieces)
				if (showCriticalPathButtons)
				{
					//Grab some data on the island
					Boundsi unomdifiedBounds = serializedIsland.CalculateLandBounds();    
					// The integer sum is converted before halving, so odd sums keep their .5.
					// Example: min (3,0,4) and max (8,2,9) give (5.5,1,6.5).
					Vector3 position = (unomdifiedBounds.min + unomdifiedBounds.max).ToVector3() / 2;
					//The buttons will clamp on the edges so no need to offset it
					
					WarpModeButton b = CreateCriticalPathMarker(position);
					keepOnScreen.Add(b);
				}

				Landmark landmarkOnIsland;
				//Once the player has seen the ending, mark the exhibits and friends that are still left
				if (foundAllExhibits)
				{
					// if there is an exhibit or a friend on this island
					if (GetExhibitOrFriendOnSerializedIsland(serializedIsland, out landmarkOnIsland))
					{
						// Exhibits get a marker only when their description is found and not yet
						// viewed; continue skips the rest of this island.
						if (landmarkOnIsland.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption)
						{

							// use the title of this point of interest to determine
							// what caption to use for this location

							if (exhibitDescriptions == null)
							{
								// The island gets no exhibit marker when the description reference
								// is missing.
								Debug.LogError($"ExhibitDescriptions was null in {nameof(WarpMode)}, check reference in Inspector", this);
							}
							else
							{
								// grab this exhibit description from our list of loaded exhibit descriptions
								Localization.ExhibitDescription desc = exhibitDescriptions.GetExhibitDescriptionForLandmarkGroup(landmarkOnIsland.group);

								// if we were unable to identify this exhibit, or we have already viewed its info, skip adding a location marker
								if ((desc == null) || (progress.profile.exhibitsViewed.Contains(desc.intId)))
									continue;


								//Calulate unit position
								Boundsi bounds = landmarkOnIsland.bounds;
								Vector3 position = (bounds.min + bounds.max).ToVector3() / 2;

								//Spawn the exhibit marker
								CreateExhibitMarker(position);
							}
						}
						else if (landmarkOnIsland.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
						{
							// Centre of the friend's bounds, computed the same way as for
							// exhibits.
							Boundsi center = landmarkOnIsland.bounds;
							Vector3 position = (center.min + center.max).ToVector3() / 2;

							// Make sure the friend is on this same island
							if (simulator.levelLoader.serializedWorld.GetSerializedIslandIntersectingFlat(landmarkOnIsland.bounds) == serializedIsland)
							{
								// huggedFriends is keyed by island uid, so one hug on an island
								// clears that island's friend marker.
								if (!progress.profile.huggedFriends.Contains(serializedIsland.id.uid))
									CreateFriendMarker(position);
							}
						}
					}
				}

			}
			#endregion
		} // END Of Serialized Island foreach loop

		if (progress.profile.hasSeenEnding)
		{
			highestPriorityButton = null;
		}

		if (highestPriorityButton != null)
		{
			// Marks the priority button and shows it as an icon only; UpdateButtonPositions also
			// keeps it on screen.
			highestPriorityButton.isPriority = true;
			highestPriorityButton.SetIconOnly();
		}
	}

	/// <summary>
	/// Scans all landmark groups in the world and returns the first ViewCaption or Hug landmark
	/// that ContainsFlat accepts within the island's world bounds, so an island gets at most one
	/// such marker. Returns false with null when none match.
	/// </summary>
	bool GetExhibitOrFriendOnSerializedIsland(SerializedIsland serializedIsland, out Landmark landmarkOnIsland)
	{
		Boundsi transformedIslandBounds = serializedIsland.serializedLevel.TransformBounds(serializedIsland.bounds);

		foreach (LandmarkGroup landmarkGroup in Globals.simulator.world.GetLandmarkGroups())
		{
			foreach (Landmark landmark in landmarkGroup.landmarks)
			{
				if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption || landmark.interactionBehaviour == Landmark.InteractionBehaviour.Hug)
				{
					if (transformedIslandBounds.ContainsFlat(landmark.bounds))
					{
						// we found it, leave function
						landmarkOnIsland = landmark;
						return true;
					}
				}
			}
		}

		landmarkOnIsland = null;
		return false;
	}
	
	/// <summary>
	/// The click delegate captures position, so each button warps to its own cell. Adding the
	/// button to warpExitButtons is what makes it selectable and hoverable.
	/// </summary>
	private WarpModeButton CreateButton(Vector3i position, WarpModeButtonPool pool)
	{
		WarpModeButton button = pool.Get();

		button.position = position;
		button.worldPosition = position.ToVector3();
		button.transform.SetParent(transform);
		button.transform.localScale = Vector3.one;

		button.button.onClick.AddListener(delegate { OnWarpPointExitButtonClick(position); });
		button.OnPointerEnter.AddListener(OnWarpButtonPointerEnter);

		warpExitButtons.Add(button);
		return button;
	}
	
	/// <summary>
	/// Markers are drawn at two-thirds scale, get no click or hover listeners, and go into
	/// infoMarkers only.
	/// </summary>
	private WarpModeButton CreateCriticalPathMarker(Vector3 worldPosition)
	{
		WarpModeButton button = infoMarkerCriticalPathPool.Get();
		
		button.worldPosition = worldPosition;
		button.transform.SetParent(transform);
		button.transform.localScale = Vector3.one * 0.667f;

		infoMarkers.Add(button);
		return button;
	}
	
	private WarpModeButton CreateExhibitMarker(Vector3 worldPosition)
	{
		WarpModeButton button = infoMarkerExhibitPool.Get();
		
		button.worldPosition = worldPosition;
		button.transform.SetParent(transform);
		button.transform.localScale = Vector3.one * 0.667f;

		infoMarkers.Add(button);
		return button;
	}

	private WarpModeButton CreateFriendMarker(Vector3 worldPosition)
	{
		WarpModeButton button = infoMarkerFriendPool.Get();

		button.worldPosition = worldPosition;
		button.transform.SetParent(transform);
		button.transform.localScale = Vector3.one * 0.667f;

		infoMarkers.Add(button);
		return button;
	}
	#endregion

	#region Button clicking and warping
	private void OnWarpPointExitButtonClick(Vector3i position)
	{
		// A press that turned into a drag, or a two-finger gesture, is ignored so panning and
		// pinching do not trigger a warp.
		if (wasDragged)
			return;

		if (Input.touchCount >= 2)
		{
			return;
		}

		WarpTo(position);
	}

	/// <summary>
	/// Levels around the target are spawned first so the board can hold the warp point piece. If no
	/// WarpPoint is found, an error is logged and the view stays open.
	/// </summary>
	private void WarpTo(Vector3i position)
	{
		// spawn in Levels that overlap area around given warp point position 
		simulator.levelLoader.SpawnLevelsContainingFlat(position);

		// cast this position to the simulator board to retrieve the correct warp point
		WarpPoint warpPoint = simulator.board.GetPieceAt<WarpPoint>(position);

		// check that the warp point was properly casted
		if (warpPoint == null)
		{
			Debug.LogError($"Postbox not found at {position}");
			return;
		}

		// put us back into the game
		Exit(warpPoint);
	}
	#endregion

	#region Utility functions
	/// <summary>
	/// Picks the highest inverse distance, which is the nearest button in 3D. Distances of 10 and 5
	/// score 0.1 and 0.2, so the second wins. A button exactly at the position scores infinity and
	/// still wins, and an empty list returns -1.
	/// </summary>
	private int GetClosestWarpButtonIndex(Vector3 position)
	{
		int closestWarpButtonIndex = -1;
		float score, highScore = 0;

		for (int i = 0; i < warpExitButtons.Count; ++i)
		{
			score = 1f / Vector3.Distance(position, warpExitButtons[i].position.ToVector3());
			if (score > highScore)
			{
				highScore = score;
				closestWarpButtonIndex = i;
			}
		}

		return closestWarpButtonIndex;
	}

	/// <summary>
	/// Maps an overstretch to a displacement that grows more slowly and never exceeds viewSize,
	/// keeping its sign. Example: overstretch 10 with viewSize 10 gives (1 - 1/1.55)*10 ≈ 3.55.
	/// </summary>
	private static float RubberDelta(float overStretching, float viewSize)
	{
		return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
	}

	/// <summary>
	/// Measures the overlap at the world point under the viewport centre.
	/// </summary>
	private Vector3 GetOverlap()
	{
		return GetOverlap(camera.ViewportPointOnWorldPlane(new Vector2(0.5f, 0.5f)));
	}

	/// <summary>
	/// Vector from the position back to the nearest edge of the hull bounds on x and z; zero
	/// inside, with y left at 0. Example: bounds x from 0 to 100 and position.x 130 give overlap.x
	/// = -30.
	/// </summary>
	private Vector3 GetOverlap(Vector3 position)
	{
		Vector3 overlap;

		overlap = new Vector3();

		if (position.x > hull.bounds.max.x)
			overlap.x = hull.bounds.max.x - position.x;
		if (position.x < hull.bounds.min.x)
			overlap.x = hull.bounds.min.x - position.x;
		if (position.z > hull.bounds.max.z)
			overlap.z = hull.bounds.max.z - position.z;
		if (position.z < hull.bounds.min.z)
			overlap.z = hull.bounds.min.z - position.z;

		return overlap;
	}

	/// <summary>
	/// On each axis with overlap, it adds the overlap minus its rubber delta. An overlap of 10 adds
	/// 10 - 3.55 = 6.45.
	/// </summary>
	private Vector3 GetRubberOffset(Vector3 offset, Vector3 overlap)
	{
		Vector3 result = offset;
		for (int i = 0; i < 3; ++i)
			if (overlap[i] != 0)
				result[i] += overlap[i] - RubberDelta(overlap[i], 10f);
		return result;
	}
	#endregion

	#region Position calculation
	/// <summary>
	/// Projects to screen pixels and drops depth, so the button sits on the overlay canvas over its
	/// world cell.
	/// </summary>
	private void UpdatePosition(WarpModeButton warpButton)
	{
		Vector3 posInView = camera.WorldToScreenPoint(warpButton.worldPosition);
		warpButton.button.gameObject.transform.position = new Vector3(posInView.x, posInView.y, 0);
	}

	/// <summary>
	/// Projection runs for every button before clamping, because KeepOnScreen reads the position
	/// projected this frame.
	/// </summary>
	private void UpdateButtonPositions()
	{
		foreach (WarpModeButton w in warpExitButtons)
			UpdatePosition(w);

		foreach (WarpModeButton i in infoMarkers)
			UpdatePosition(i);

		// handle key warpExitButtons
		foreach (WarpModeButton warpButton in keepOnScreen)
		{
			KeepOnScreen(warpButton);
		}

		// handle highest priority (end of the critical path) button
		if (highestPriorityButton != null)
		{
			KeepOnScreen(highestPriorityButton);
		}
	}

	/// <summary>
	/// Clamps the projected position inside the parent rect in pixels (rect size times lossyScale).
	/// Margins are half a button width left and right, a quarter width at the bottom and a full
	/// width at the top.
	/// </summary>
	private void KeepOnScreen(WarpModeButton warpButton)
	{
		RectTransform parent = transform as RectTransform;
		originalPositionTempVector3 = tempVector3 = warpButton.button.transform.position;
		tempVector3.x = Mathf.Clamp(tempVector3.x, warpButton.buttonWidth * 0.5f, parent.rect.width * parent.lossyScale.x - warpButton.buttonWidth * 0.5f);
		tempVector3.y = Mathf.Clamp(tempVector3.y, warpButton.buttonWidth * 0.25f, parent.rect.height * parent.lossyScale.y - warpButton.buttonWidth);

		//! Icon should point in the direction of its marker

		//If the real button position doesnt equal the temp position (it's adjusted to screen gradient)
		if (originalPositionTempVector3 != tempVector3)
		{
			warpButton.button.transform.position = tempVector3;
			warpButton.SetRotation(GetAngleXY(originalPositionTempVector3 - tempVector3), true);
			warpButton.showPrompt = false;
		}
		else
			warpButton.SetRotation(0, true);
	}

	/// <summary>
	/// Returns degrees in [0, 360), offset a quarter turn: d = (0,-1) gives 0, (1,0) gives 90, and
	/// (0,1) gives 180.
	/// </summary>
	private float GetAngleXY(Vector3 d)
	{
		float theta = Mathf.Atan2(d.y, d.x) + Mathf.PI / 2;
		
		if (theta < 0)
			theta += 2 * Mathf.PI;
		if (theta >= Mathf.PI * 2)
			theta -= 2 * Mathf.PI;

		theta = Mathf.Rad2Deg * theta;
		
		return theta;
	}
	#endregion

	#region Drag
	public void OnInitializePotentialDrag(PointerEventData eventData)
	{

	}

	public void OnBeginDrag(PointerEventData eventData)
	{

	}

	public void OnDrag(PointerEventData eventData)
	{

	}

	public void OnEndDrag(PointerEventData eventData)
	{

	}
	
	/// <summary>
	/// Stops inertia so a new press holds the camera still.
	/// </summary>
	public void OnInitializePotentialDrag_FromScreenInput()
	{
		if (dragFinish != null)
		{
			StopCoroutine(dragFinish);
			dragFinish = null;
		}
	}

	/// <summary>
	/// Records the press in screen and world space and resets wasDragged, so a press that never
	/// moves past the threshold can still click a button.
	/// </summary>
	public void OnBeginDrag_FromScreenInput()
	{
		OnInitializePotentialDrag_FromScreenInput();

		dragStartWorldPosition = camera.ScreenPointOnWorldPlane(Input.mousePosition);
		dragVelocity = Vector3.zero;
		initialMousePosition = lastMousePosition = Input.mousePosition;
		inputState = InputState.Dragging;
		wasDragged = false;
	}

	public void OnDrag_FromScreenInput()
	{
		dragPointerPosition = Input.mousePosition;
	}

	public void OnEndDrag_FromScreenInput()
	{
		// Inertia starts from the smoothed velocity of the last drag frames; WasDragging keeps
		// UpdatePanOrDrag from overriding it until button input arrives.
		dragFinish = StartCoroutine(DragFinish(dragVelocity));

		inputState = InputState.WasDragging;
	}

	/// <summary>
	/// For 1.5 seconds it moves the camera by the velocity each frame, pulls it toward the hull,
	/// and decays the velocity by 5% per 60 Hz step, so after one second about 0.95^60 ≈ 0.046 of
	/// the start speed remains at any frame rate.
	/// </summary>
	private IEnumerator DragFinish(Vector3 dragFinishVelocity)
	{
		float elapsed = 0;
		float duration = 1.5f;

		while (elapsed < duration)
		{
			yield return null;

			offsetCamera.position += dragFinishVelocity;
			offsetCamera.position = OffsetFromHull(offsetCamera.position);
			dragFinishVelocity *= Mathf.Pow(0.95f, Time.deltaTime * 60f);

			elapsed += Time.deltaTime;
		}
		
		dragFinish = null;
	}

	/// <summary>
	/// On mobile this is a tenth of an inch in pixels times a resolution factor, for example dpi
	/// 326 with factor 1 gives 32.6 px; elsewhere it is 10 px.
	/// </summary>
	private float dragThreshold { get { return Application.isMobilePlatform ? 0.1f * Screen.dpi * Config.amountNativeResolutionWasReducediOS : 10f; } }

	/// <summary>
	/// Moves the camera opposite the pointer's world-plane motion so the ground stays under the
	/// finger, then pulls it toward the hull.
	/// </summary>
	private void UpdateDrag()
	{
		Vector3 currentMousePosition = camera.ScreenPointOnWorldPlane(Input.mousePosition);
		Vector3 lastOnPlane = camera.ScreenPointOnWorldPlane(lastMousePosition);
		lastMousePosition = Input.mousePosition;

		if ((initialMousePosition - Input.mousePosition).magnitude > dragThreshold)
			wasDragged = true;

		Vector3 diff = currentMousePosition - lastOnPlane;
		offsetCamera.position -= diff;
		offsetCamera.position = OffsetFromHull(offsetCamera.position);
		
		// A faster move replaces the velocity with -diff, because Pow(0, n) is 0 and Pow(1, n) is
		// 1. A slower move decays the old velocity by 0.9 per step and adds -diff times 0.1^steps.
		float acceleration = diff.magnitude > dragVelocity.magnitude ? 1f : 0.1f;
		dragVelocity *= Mathf.Pow(1f - acceleration, Time.deltaTime * 60f);
		dragVelocity += -diff * Mathf.Pow(acceleration, Time.deltaTime * 60f);
	}

	/// <summary>
	/// Within 25 units of the edge it moves back by overlap times overlap/25, so 10 outside moves 4
	/// and stays 6 outside. Beyond 25 it is left exactly 25 outside.
	/// </summary>
	private Vector3 OffsetFromHull(Vector3 position)
	{
		Vector3 overlap = GetOverlap(position);
		float stretchLimit = 25f;
		float stretch = overlap.magnitude / stretchLimit;
		if (stretch > 1f)
			overlap -= overlap.normalized * stretchLimit;
		else
			overlap *= stretch;
		position += overlap;

		return position;
	}
	#endregion

	#region Enter and exit
	public void Enter(WarpPoint warpPoint)
	{
		// Turning on a disabled component runs OnEnable, which rebuilds the buttons and hull
		// before the transition starts.
		enabled = true;
		playerEntered = false;
		entrance = warpPoint;

		// Starts the postbox entry; its "Entered Postbox" animation event sets playerEntered,
		// which TransitionIn waits on.
		simulator.player.GetInPostbox(simulator.player.position, simulator.player.direction);
		warpPoint.PlayerEntered(simulator.player.direction);

		currentWarpMode = this;
		StartTransitionIn();

		GameState.Set(GameState.WarpMode);

		Events.warpModeEntered?.Invoke();

		// Cleared because OnEnable may have rebuilt warpExitButtons, so an old index could point
		// at a different button.
		previouslySelectedWarpButtonIndex = -1;
		// Keyboard, gamepad, or any setup without touch gets an initial nearest-button selection;
		// touch-only starts with none.
		forceSelectionOfClosest = InputMode.HasInputMethod(InputMode.Method.Keyboard) || InputMode.HasInputMethod(InputMode.Method.Gamepad) || !InputMode.HasInputMethod(InputMode.Method.Touch);
	}

	public void Exit(WarpPoint warpPoint)
	{
		if (warpPoint == null)
			return;

		// Cleared so LateUpdate stops pinning it during the exit.
		highestPriorityButton = null;

		// Compared before entrance is cleared; TransitionOut uses the result to raise
		// playerWarpedElsewhere.
		bool travelledElsewhere = entrance != warpPoint;
		entrance = null;

		//Get a free slot to warp the player to
		exit = warpPoint;
		Vector3i direction = exit.exitDirection;
		// The landing cell is one step in front of the warp point along its exit direction.
		Vector3i exitPosition = exit.position + direction;

		List<Piece> intersectingPieces = board.GetPhysicalPiecesIntersectingFlat(new Boundsi(exitPosition, exitPosition));
		if (intersectingPieces.Count != 0)
		{
			// Sorting by top height, highest first, lands the player on the tallest piece there.
			// Tops of 3 and 5 set y to 5.
			intersectingPieces.Sort((a, b) => (b.position.y + b.height) - (a.position.y + a.height));
			Piece topPiece = intersectingPieces[0];
			exitPosition.y = topPiece.position.y + topPiece.height;
		}

		if (warpPoint.island != null && warpPoint.island.level != null && warpPoint.island.level.biome != null)
			Biomes.Current = warpPoint.island.level.biome;

		// teleport the player back and
		simulator.TeleportPlayerTo(exitPosition, direction);

		// hide the player
		simulator.player.Hide();

		// Show the island we're on next time right away
		StartCoroutine(Coroutines.RunForTimePerFrame(Globals.simulator.levelLoader.SpawnLevelsIntersectingFlatCoroutine(gameplayCamera.GetBoundsAroundIsland()), 1.0f / 30.0f));

		// Starts the fade-out; StartTransitionOut does nothing if a fade-out is already running or
		// the view is disabled.
		StartTransitionOut(travelledElsewhere);

		Events.warpModeExited?.Invoke();
		Globals.sounds.confirmDestination.Play();
	}

	private void OnAnimationEvent(string e)
	{
		// Only this event name matters; others are ignored.
		if (e == "Entered Postbox")
			playerEntered = true;
	}
	#endregion

	#region Transition from/to
	/// <summary>
	/// Stops any running transition so an in and an out never drive the camera together.
	/// </summary>
	private void StopTransition()
	{
		if (transition == null)
			return;
		StopCoroutine(transition);
		transition = null;
	}

	private void StartTransitionIn()
	{
		// State is set before the coroutine starts, so repeated calls in the same frame return
		// early.
		if (state == State.TransitioningIn || state == State.Enabled)
			return;
		state = State.TransitioningIn;
		StopTransition();
		transition = StartCoroutine(TransitionIn());
	}

	private void StartTransitionOut(bool travelledElsewhere)
	{
		if (state == State.TransitioningOut || state == State.Disabled)
			return;
		state = State.TransitioningOut;
		StopTransition();
		transition = StartCoroutine(TransitionOut(travelledElsewhere));
	}
	
	/// <summary>
	/// The first phase waits up to two seconds for the fly-in or playerEntered. The second phase
	/// animates distance, alpha and listener height along the curve. elapsed is not reset between
	/// phases, so waiting time counts against the curve's length.
	/// </summary>
	private IEnumerator TransitionIn()
	{
		Events.warpModeStartedTransitioningIn?.Invoke();

		float elapsed = 0;
		float duration = 2f;
		
		axialInputMultiplier = 0f;

		// Wait for the Fly-in animation to finish
		while (elapsed < duration)
		{
			if (playerEntered)
				break;
			yield return null;
			elapsed += Time.deltaTime;
		}

		float initialCameraDistance = offsetCamera.distance;

		targetDistance = targetDistanceBase = cameraDistance;

		if (Application.isMobilePlatform)
		{
			zoomOutLimit = targetDistanceBase * mobileZoomOutLimit;
			zoomInLimit = targetDistanceBase * mobileZoomInLimit;
		}
		else
		{
			zoomOutLimit = targetDistanceBase * desktopZoomOutLimit;
			zoomInLimit = targetDistanceBase * desktopZoomInLimit;
		}

		Transform listenerTransform = Globals.listener.transform;
		Vector3 initialListenerLocalPosition = listenerTransform.localPosition;
		Vector3 finalListenerLocalPosition = Vector3.up * listenerHeight;

		group.interactable = true;

		// The curve's last key time sets the animation length.
		duration = transitionInCurve.keys[transitionInCurve.length - 1].time;

		while (elapsed < duration)
		{
			yield return null;
			elapsed += Time.deltaTime;

			// With camera motion turned off, the transition jumps to its final values in one
			// frame.
			if (!Config.cameraMotion)
				elapsed = duration;

			float t = transitionInCurve.Evaluate(elapsed / duration);
			offsetCamera.distance = Mathf.Lerp(initialCameraDistance, cameraDistance, t);
			// Alpha ramps over (elapsed - 0.8) / (0.2*duration); with a one-second curve it starts
			// at 0.8 s and is full at 1.0 s.
			group.alpha = Mathf.Clamp01(Easing.Cubic.Out((elapsed - 0.8f) / 0.2f / duration));
			listenerTransform.localPosition = Vector3.Lerp(initialListenerLocalPosition, finalListenerLocalPosition, t);
			axialInputMultiplier = t;
		}

		axialInputMultiplier = 1f;
		transition = null;
		state = State.Enabled;

		Events.warpModeFinishedTransitioningIn?.Invoke();
	}
	
	/// <summary>
	/// Moves the camera back to the gameplay camera's position and distance, fades the overlay,
	/// lowers the listener, and lets the player out of the postbox after exitDelay, then hands
	/// control back to gameplay.
	/// </summary>
	private IEnumerator TransitionOut(bool travelledElsewhere)
	{
		Events.warpModeStartedTransitioningOut?.Invoke();

		float elapsed = 0;
		float duration = transitionOutCurve.keys[transitionOutCurve.length - 1].time;

		Vector3 initialPosition = offsetCamera.position;
		float initialDistance = offsetCamera.distance;
		
		Transform listenerTransform = Globals.listener.transform;
		Vector3 initialListenerLocalPosition = listenerTransform.localPosition;
		Vector3 finalListenerLocalPosition = Vector3.up * 0.25f;
		
		group.interactable = false;

		bool exited = false;
		while (elapsed < duration)
		{
			yield return null;
			
			elapsed += Time.deltaTime;

			if (!Config.cameraMotion)
				elapsed = duration;

			float t = transitionOutCurve.Evaluate(elapsed / duration);
			offsetCamera.position = Vector3.Lerp(initialPosition, gameplayCamera.position, t);
			offsetCamera.distance = Mathf.Lerp(initialDistance, gameplayCamera.distance, t);
			// The overlay fades out over the first fifth of the curve's length.
			group.alpha = 1f - Mathf.Clamp01(Easing.Cubic.Out(elapsed / 0.2f / duration));
			listenerTransform.localPosition = Vector3.Lerp(initialListenerLocalPosition, finalListenerLocalPosition, t);
			if (!exited && elapsed >= exitDelay)
			{
				exited = true;
				AnimateExit();
			}
		}

		// Covers curves shorter than exitDelay, so the player still leaves the postbox before exit
		// is cleared.
		if (!exited)
			AnimateExit();

		if (travelledElsewhere)
			Events.playerWarpedElsewhere?.Invoke();

		exit = null;
		transition = null;
		
		// Disabling runs OnDisable, which clears the pools and drops the cursor subscriptions.
		enabled = false;
		GameState.Set(GameState.Gameplay);
		currentWarpMode = null;
		
		Events.warpModeFinishedTransitioningOut?.Invoke();
	}

	/// <summary>
	/// Relies on exit set by Exit; it must run before TransitionOut clears exit.
	/// </summary>
	private void AnimateExit()
	{
		Vector3i direction = exit.exitDirection;

		// tell the player to leave the Postbox
		simulator.player.LeavePostbox(exit.position, simulator.player.position, direction);
		exit.PlayerExited();
	}
	#endregion

	/// <summary>
	/// Read by UpdatePanOrDrag, hover selection and closest-button selection to tell active input
	/// from input that has just stopped.
	/// </summary>
	private enum InputState
	{
		None,
		Dragging,
		WasDragging,
		Panning,
		WasPanning,
	}

	/// <summary>
	/// Guards the Start transition methods, the back button, zoom, pan and selection.
	/// </summary>
	private enum State
	{
		Disabled,
		Enabled,
		TransitioningIn,
		TransitioningOut,
	}
}
