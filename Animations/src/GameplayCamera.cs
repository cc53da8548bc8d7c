/*
 * Drives the Unity gameplay camera. It frames the island the player last stood on, follows the
 * player on rafts, shifts across bridges and overlapping islands, and zooms for sitting, benches,
 * landmarks, drinks, menus and the outro. OnEnable subscribes the event handlers and starts a
 * coroutine that runs PanCamera and then ShiftCamera every frame. Handlers and public methods only
 * change shared fields such as islandLastVisited, islandCameraBounds, bridgeOffset,
 * followingPlayer, the panning values and cameraTransition. ShiftCamera eases the unmodified
 * position and distance toward a target, adjusts them into final values and writes them through
 * the position and distance properties, or hands over to TransitionCamera while a transition is
 * valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single scene component, reached through Instance. Its state is changed by event callbacks and
/// read once per frame by ShiftCamera.
/// </summary>
public class GameplayCamera : MonoBehaviour
{
	/// <summary>
	/// The setter frees the cursor while touch controls are on or mouse-movement panning is
	/// disabled, and locks it otherwise.
	/// </summary>
	public bool touchControlsEnabled
	{
		get => _touchControlsEnabled;
		set
		{
			_touchControlsEnabled = value;

			Cursor.lockState = (value || disableMouseMovementPanning) ? CursorLockMode.None : CursorLockMode.Locked;
		}
	}

	/// <summary>
	/// The value is always stored, but it reaches offsetCamera only in game states with the
	/// UsesGameplayCamera capability, so the stored value can differ from where the camera really
	/// is. CameraTransition starts from the stored value.
	/// </summary>
	public Vector3 position
	{
		get => _position;
		set
		{
			_position = value;

			if(GameState.Has(GameState.Capabilities.UsesGameplayCamera))
				offsetCamera.position = value;
		}
	}
	/// <summary>
	/// The getter returns the stored value without testerCameraDistance, while offsetCamera
	/// receives the sum. For example, setting 20 with a tester distance of 5 sends 25 to
	/// offsetCamera, yet the getter still returns 20.
	/// </summary>
	public float distance
	{
		get => _distance;
		set
		{
			_distance = value;

			if(GameState.Has(GameState.Capabilities.UsesGameplayCamera))
				offsetCamera.distance = value + testerCameraDistance;
		}
	}

	public bool FollowingPlayer => followingPlayer;
	/// <summary>
	/// Stays true until TransitionCamera runs out the duration or a teleport cancels the
	/// transition.
	/// </summary>
	public bool Transitioning => cameraTransition.valid;

	/// <summary>
	/// A destroyed or missing instance compares false as a Unity object, so the getter searches the
	/// scene again. OnEnable also assigns it directly.
	/// </summary>
	public static GameplayCamera Instance
	{
		get
		{
			if(!instance)
				instance = FindObjectOfType<GameplayCamera>();

			return instance;
		}
	}
	public static Camera MainCamera => Instance.camera;
	public static OffsetCamera OffsetCamera => Instance.offsetCamera;
	public static Camera ThumbnailCamera => Progress.current.thumbCam;

    private static GameplayCamera instance;
	/// <summary>
	/// Scratch array shared by every caller of GetIslandsBelowNonAlloc in this class (2&lt;&lt;10 =
	/// 2048 slots). Only the first count entries returned by each call are meaningful, so read it
	/// right after filling it.
	/// </summary>
	private static Island[] buffer = new Island[2<<10];

	private const int ShiftPanAction = RewiredConsts.Action.Pan;

	public Camera camera;
	public OffsetCamera offsetCamera;
	public LoadLevels levelLoader;
	public Simulator simulator;
	public Transform tiltContainer;

	public bool shiftWithPlayerPosition;
	public bool tiltWithPlayerPosition;
	public float cameraDistanceOutOfIsland;
	public float cameraShiftSpeed;
	public Vector3 cameraIslandPadding;
	public Vector3 cameraLandmarkGroupPadding;
	public Vector3 cameraPaddingMobileOffset;
	public Vector3 overviewCameraSize;
	public Vector3 trailerCameraOffset;
	public float testerCameraDistance;
	public float trailerCameraZoom;
	public bool pauseTransitions;
	public float shiftMultiplier;
	public float minimumShiftDistance;
	public float minimumZoomDifference;
	public float minimumTiltAngle;
	public Vector3 yawTiltMultiplier;
	public Vector3 pitchTiltMulitplier;
	public Vector3 rollTiltMultiplier;
	public float maximumYawTiltAngle;
	public float maximumPitchTiltAngle;
	public float maximumRollTiltAngle;

	public float defaultTransitionTime;
	public AnimationCurve defaultTransitionCurve;
	/// <summary>
	/// Unclamped lerp factor from the island framing toward the player, used for the sitting
	/// camera.
	/// </summary>
	[Range(0f, 1f)] public float sittingCameraIslandToPlayerFocus;
	public float sittingCameraDistanceMultiplier;
	public float standingToSittingTime;
	public AnimationCurve standingToSittingCurve;

	public float outroTransitionTime;
	public float outroTransitionDistance;
	public float outroFollowDistance;
	public AnimationCurve outroTransitionCurve;

	private bool sittingOnBench;
	private bool drinkingCoffee;
	/// <summary>
	/// Its default value has valid false, so no transition runs until StartTransition assigns a new
	/// one.
	/// </summary>
	private CameraTransition cameraTransition;

	/// <summary>
	/// The unmodified values are eased toward the island framing each frame. The final values add
	/// the sitting, bench and outro adjustments, but not the panning offset or zoom.
	/// </summary>
	private Vector3 unmodifiedCameraPosition;
	private Vector3 finalCameraPosition;
	private float unmodifiedCameraDistance;
	private float finalCameraDistance;

	private Bounds islandCameraBounds;
	private Bounds landmarkGroupCameraBounds;
	/// <summary>
	/// Used only while overviewing; when it is null, the fixed overviewCameraSize is used instead.
	/// </summary>
	private Bounds? overrideCameraBounds;
	private Island islandLastVisited;
	private bool overviewing;
	private Vector3 bridgeOffset;
	private Vector3 lastBridgeOffset;

	/// <summary>
	/// raftStarts and raftStops count push-off and stop events, and skipNextStop keeps the two
	/// counts paired when a start arrives before the previous stop.
	/// </summary>
	public bool raftStopped = true;
	private int lastFollowID = -1;
	private Island pushedFrom;
	private int raftStarts = 0;
	private int raftStops = 0;
	private bool skipNextStop = false;
	private Island targetAutoSetIsland;

	/// <summary>
	/// World-space pan offset, added to the final camera position after all framing has been
	/// decided.
	/// </summary>
	private Vector3 panningOffset;
	public bool revertOffsetToZero = false;
	private bool stickPannedOnPreviousFrame;
	private bool panningZoom;
	private bool shiftPanLockout;
	private float panningZoomLevel;

	private bool followingPlayer;
	/// <summary>
	/// Reference point for raft following. The camera moves by the player's offset from this point,
	/// with y kept at zero.
	/// </summary>
	private Vector3 originalPlayerPosition;
	private Bounds originalIslandCameraBounds;
	public float playerFollowSpeed;
	public float playerDriftFollowDistance;
	public float playerDriftTransitionTime;

	/// <summary>
	/// While set, raft following measures from anchoredPosition and ignores the player's live
	/// position. OnRaftStop sets it and OnRaftStart clears it.
	/// </summary>
	private bool useAnchoredPosition;
	private Vector3 anchoredPosition;
	private bool longRaftRide = true;
	/// <summary>
	/// Grows during a long raft ride to zoom out gradually. StartLongRaftRide resets it to 1.
	/// </summary>
	private float raftZoomMultiplier = 1f;

	public bool disableMouseMovementPanning = true;
	private bool focusOnMenu;
	private Vector3 menuCameraCenter;

	public GameObject title;
	private bool isTitleJourney;
	private Vector3 raftIntervalOffset;

	private float startCameraWidth;
	private float startCameraHeight;
	private bool _touchControlsEnabled;
	private bool isPanning;
    private Vector3 lastPosition;
	private Vector3 panSpeed;
	private Vector3 _position;
	private float _distance;

	/// <summary>
	/// mobileZoomLimit caps the pinch zoom, and desktopZoomLimit is the extra distance eased toward
	/// while the shift-pan button is held.
	/// </summary>
	private float mobileZoomLimit = 70f;
	private float desktopZoomLimit = 70f;
	private float touchZoom;
    private float touchZoomStart;
	private Vector2 touchOffsetBase;
	private Vector2 touchOffsetCurrent;
	private float titleStartTime;
	/// <summary>
	/// -1 means no title journey has ended recently. Otherwise it is the time of that end, which
	/// opens a one-second window that holds back the sitting camera.
	/// </summary>
	private float titleEndTime = -1f;

	public GameObject UndoButton;
	public GameObject ResetButton;
	public GameObject MenuButton;

	/// <summary>
	/// Handlers are subscribed before any island is applied, so events raised from here on reach
	/// this component.
	/// </summary>
	void OnEnable()
	{
		instance = this;

		Events.playerTeleportedToIsland += OnPlayerTeleportToIsland;
		Events.playerTravelledToIsland += OnPlayerWalkToIsland;
		Events.undo += OnUndo;
		Events.playerDriftedOffOnRaft += OnPlayerDriftOffOnRaft;
		Events.raftPushoff += OnRaftStart;
		Events.raftJourneyStopped += OnRaftStop;
		Events.playerSat += TransitionToSitting;
		Events.playerStood += TransitionToStanding;
		Events.playerSatOnBench += TransitionToBench;
		Events.playerStoodFromBench += TransitionFromBench;
		Events.captionShown += StartShowingLandmark;
		Events.captionHidden += StopShowingLandmark;
		Events.playerStartedDrinkingCoffee += StartCoffee;
		Events.playerStartedEatingPopcorn += StartCoffee;
		Events.playerStoppedDrinkingCoffee += StopCoffee;
		Events.playerStoppedEatingPopcorn += StopCoffee;
		Events.gameStateChanged += GameStateChanged;

		// If an island is already loaded, the camera snaps to it at once instead of easing in from
		// a stale position.
		if(simulator.island)
			OnPlayerTeleportToIsland(simulator.island);

		disableMouseMovementPanning = true;

		StartCoroutine(UpdateCamera());
	}

	/// <summary>
	/// Removes exactly the handlers added in OnEnable. The UpdateCamera loop checks enabled each
	/// frame and ends once the component is disabled.
	/// </summary>
	void OnDisable()
	{
		Events.playerTeleportedToIsland -= OnPlayerTeleportToIsland;
		Events.playerTravelledToIsland -= OnPlayerWalkToIsland;
		Events.undo -= OnUndo;
		Events.playerDriftedOffOnRaft -= OnPlayerDriftOffOnRaft;
		Events.raftPushoff -= OnRaftStart;
		Events.raftJourneyStopped -= OnRaftStop;
		Events.playerSat -= TransitionToSitting;
		Events.playerStood -= TransitionToStanding;
		Events.playerSatOnBench -= TransitionToBench;
		Events.playerStoodFromBench -= TransitionFromBench;
		Events.captionShown -= StartShowingLandmark;
		Events.captionHidden -= StopShowingLandmark;
		Events.playerStartedDrinkingCoffee -= StartCoffee;
		Events.playerStartedEatingPopcorn -= StartCoffee;
		Events.playerStoppedDrinkingCoffee -= StopCoffee;
		Events.playerStoppedEatingPopcorn -= StopCoffee;
		Events.gameStateChanged -= GameStateChanged;

		StopCoroutine(UpdateCamera());
	}

	/// <summary>
	/// Rebuilds the camera state after an undo. With exactly one island under the player, that
	/// island is framed. With several, a bridge or overlap offset is chosen instead.
	/// </summary>
	void OnUndo()
	{
		drinkingCoffee = false;

		//Very important: If no raft group below the player, they are likely on a bridge or the island they're currently reverting to IS the island below.
		int c = simulator.GetIslandsBelowNonAlloc(simulator.player.position, buffer);
		if(c==1)
		{
			// SetIsland is not forced here, so it still refuses to change while the player stands
			// over the previous island or over more than one island.
			if(buffer[0] != islandLastVisited)
				SetIsland(buffer[0]);
		}
		else if(c>1)
			AutoSetBridgeOffset(simulator.player.position);

		// Raft following is reconsidered only after at least one raft push-off. Following resumes
		// when the player stands on a raft group that touches none of the last island's platforms,
		// and stops when no raft group is under the player.
		if(raftStarts > 0)
		{
			RaftGroup raft = simulator.board.GetRaftGroupUnder(new Boundsi(simulator.player.position, simulator.player.position));
			if(raft != null)
			{
				if(!IsRaftAdjacentTo(raft, islandLastVisited))
				{
					followingPlayer = true;
					raftStopped = false;
				}
			}
			else
				followingPlayer = false;
		}
		// The anchor is moved to the player's restored grid cell, so following starts again from
		// there.
		longRaftRide = false;
		anchoredPosition = simulator.player.position.ToVector3();
	}

	/// <summary>
	/// True when any raft or any stacked piece of the group borders the island.
	/// </summary>
	private bool IsRaftAdjacentTo(RaftGroup raft, Island island)
	{
		foreach(Raft r in raft.rafts)
			if(IsBoundsAdjacentToIsland(r.bounds, island))
				return true;
		foreach(Piece p in raft.stack)
			if(IsBoundsAdjacentToIsland(p.bounds, island))
				return true;
		return false;
	}

	/// <summary>
	/// Checks the one-cell ring just outside the bounds on all four sides, corners excluded. For
	/// bounds spanning x 2..4 and z 3..5 it checks z=2 and z=6 for x 2..4, then x=1 and x=5 for z
	/// 3..5, which is 12 cells. Only the lowest platform in each cell counts, and the scan returns
	/// at the first match.
	/// </summary>
	private bool IsBoundsAdjacentToIsland(Boundsi bounds, Island island)
	{
		Vector3i position = default;
		position.z = bounds.min.z-1;
		for(position.x = bounds.min.x; position.x <= bounds.max.x; position.x++)
		{
			Piece p = simulator.board.GetLowestPlatformAt(position);
			if(p != null && p.island == island)
				return true;
		}

		position.z = bounds.max.z+1;
		for(position.x = bounds.min.x; position.x <= bounds.max.x; position.x++)
		{
			Piece p = simulator.board.GetLowestPlatformAt(position);
			if(p != null && p.island == island)
				return true;
		}

		position.x = bounds.min.x-1;
		for(position.z = bounds.min.z; position.z <= bounds.max.z; position.z++)
		{
			Piece p = simulator.board.GetLowestPlatformAt(position);
			if(p != null && p.island == island)
				return true;
		}

		position.x = bounds.max.x+1;
		for(position.z = bounds.min.z; position.z <= bounds.max.z; position.z++)
		{
			Piece p = simulator.board.GetLowestPlatformAt(position);
			if(p != null && p.island == island)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Entering the menu, unless the ferry intro is queued, sets the menu focus point from the
	/// player's screen position. Leaving the menu clears it.
	/// </summary>
	void GameStateChanged()
	{
		if(GameState.Is(GameState.Menu) && !FerryIntro.Queued)
		{
			focusOnMenu = true;
			Vector3 playerPosition = simulator.player.transform.position;
			menuCameraCenter = camera.ViewportPointOnWorldPlane(camera.WorldToViewportPoint(playerPosition) + new Vector3(0f, 0.067f, 0f), playerPosition.y);//looks better when it's not exactly centered
		}
		else if(GameState.Was(GameState.Menu))
			focusOnMenu = false;

		if(GameState.Is(GameState.Outro))
		{
			// StartTransition zeroes bridgeOffset, so the outro's leftward offset must be set
			// after it.
			StartTransition(outroTransitionCurve, outroTransitionTime);
			SetBridgeOffset(-Vector3.right * outroFollowDistance);
		}
	}

	// Updates cameras one frame after player has been updated.

	IEnumerator UpdateCamera()
	{
		// Skips the frame in which OnEnable ran.
		yield return null;

		while(enabled)
		{
			TransformCamera();
			yield return null;
		}
	}

	/// <summary>
	/// Panning runs first, so ShiftCamera uses this frame's panningOffset. Listeners of
	/// cameraUpdated then see the final camera.
	/// </summary>
	void TransformCamera()
	{
		PanCamera();
		ShiftCamera();

		Events.cameraUpdated?.Invoke();
	}

	/// <summary>
	/// Cancels any transition and following, then forces the new island. Because following was
	/// stopped just before, SetIsland recomputes the unmodified framing, and one TransformCamera
	/// applies it straight away without easing.
	/// </summary>
	void OnPlayerTeleportToIsland(Island island)
	{
		cameraTransition.valid = false;
		StopFollowingPlayer();
		SetIsland(island, true);

		if(!overviewing)//shouldn't be necessary.
		{
			bridgeOffset = Vector3.zero;
			position = unmodifiedCameraPosition;
			distance = unmodifiedCameraDistance;

			TransformCamera();
		}
	}

	/// <summary>
	/// Ignored while a submerged rock is under the player, or while the raft can reach more than
	/// one island, so the camera doesn't jump between candidates.
	/// </summary>
	void OnPlayerWalkToIsland(Island island)
	{
		if(simulator.IsSubmergedRockBelow(simulator.player.position))
			return;

		if(GetPathableIslandsFromRaft().Count > 1)
			return;

		// SetIsland clears bridgeOffset, so the offset is saved first and put back when the camera
		// is following.
		lastBridgeOffset = bridgeOffset;

		SetIsland(island);
		isTitleJourney = false;
		if(followingPlayer)
		{
			//Restore the offset cleared by SetIsland, otherwise interacting with rocks stops the flotilla travelling back to its resting spot.
			bridgeOffset = lastBridgeOffset;
			return;
		}

		// StartTransition zeroes bridgeOffset as well, so a walk to a new island recentres without
		// any bridge shift.
		StartTransition(defaultTransitionCurve, defaultTransitionTime);
	}

	/// <summary>
	/// Breadth-first search from the player's cell across cells the player can step between, using
	/// each cell's highest platform. Islands whose lowest platform matches the Birdsnest type are
	/// collected. It returns an empty list when the player isn't on a raft group, and it stops at
	/// the first dequeued cell that is 3 or more Manhattan steps from the player.
	/// </summary>
	public static List<Island> GetPathableIslandsFromRaft()
	{
		Simulator simulator = Simulator.current;
		HashSet<Vector3i> played = new HashSet<Vector3i>();
		Queue<Vector3i> queue = new Queue<Vector3i>();
		queue.Enqueue(simulator.player.position);

		List<Island> pathableIslands = new List<Island>();

		if(simulator.board.GetRaftGroupUnder(new Boundsi(simulator.player.position, simulator.player.position)) == null)
			return pathableIslands;

		while(queue.Count > 0)
		{
			Vector3i position = queue.Dequeue();
			if(Vector3i.ManhattanDistance(simulator.player.position, position) >= 3)
				break;

			Piece lowestPlatformAt = simulator.board.GetLowestPlatformAt(position);
			if(PathFinding.PathFindingInput.TypeMatch(lowestPlatformAt.type, PieceType.Birdsnest))
				pathableIslands.AddOnce(lowestPlatformAt.island);

			Piece p = simulator.board.GetHighestPlatformAt(position);
			// A cell is marked played only after it is dequeued. The queue.Contains check stops
			// the same cell from being queued twice.
			played.Add(position);

			foreach(Vector3i c in Vector3i.cardinals)
			{
				if(!played.Contains(position + c) && !queue.Contains(position + c))
				{
					Piece q = simulator.board.GetHighestPlatformAt(position + c);
					if(q != null)
						if(simulator.CanPlayerMoveBetweenPlatforms(c, p, q))
							queue.Enqueue(position + c);
				}
			}
		}
		return pathableIslands;
	}

	/// <summary>
	/// While set, AutoSetBridgeOffset skips the bridge and overlap checks and snaps only when the
	/// island under the position is this one.
	/// </summary>
	public void SetTargetIslandForAutoSet(Island island)
	{
		targetAutoSetIsland = island;
	}

	/// <summary>
	/// Checks run in order. First a bridge at the position, then a patch where islands overlap,
	/// then snapping to the island under the position when the player is off the last island, and
	/// otherwise clearing the offset. By default the offset is always applied. When
	/// forceOffscreenAsTrue is false, it is applied only when the region doesn't fit in the view
	/// shrunk by 2 units.
	/// </summary>
	public void AutoSetBridgeOffset(Vector3i position, bool forceOffscreenAsTrue = true)
	{
		Boundsi? bridgeBounds = targetAutoSetIsland == null ? PathFinding.PathFinding.BridgeBounds(position) : null;
		if(bridgeBounds != null)
		{
			// While following the player on a raft, bridge shifts are left alone.
			if(followingPlayer)
				return;

			if((forceOffscreenAsTrue) || !InBounds(bridgeBounds.Value, 2f))	//Forced most of the time because otherwise islands towards the bottom-left of the frame will not shift towards the island below on the bridge.
				SetBridgeOffset(islandLastVisited.GetBridgeOffset(bridgeBounds));
		}
		else
		{
			Boundsi? overlapBounds = targetAutoSetIsland == null ? GetOverlapBoundsAt(position) : null;
			if(overlapBounds != null)
			{
				if ((forceOffscreenAsTrue) || !InBounds(overlapBounds.Value, 2f))
					SetBridgeOffset(islandLastVisited.GetBridgeOffset(overlapBounds));
			}
			else if(!simulator.IsIslandBelow(islandLastVisited, position))
			{
				//Snap to current island.
				Island island = simulator.GetIslandBeneathPosition(position);
				if(island != null && (targetAutoSetIsland == null || targetAutoSetIsland == island))
				{
					// This may start a transition, which zeroes bridgeOffset. The offset is zeroed
					// again here anyway, because that call can return early.
					OnPlayerWalkToIsland(island);
					SetBridgeOffset(Vector3.zero);
					StopFollowingPlayer();
				}
			}
			else
			{
				//Snap to current island.
				SetBridgeOffset(Vector3.zero);
				StopFollowingPlayer();
			}
		}
	}

	/// <summary>
	/// Builds the view's footprint on the y=0 plane, recentres it on target and pulls each side in
	/// by shrink on x and z, then tests the bounds flat. For example, a footprint spanning x
	/// -10..10 with shrink 2 becomes -8..8. A width of 3 is under 2*shrink, so both edges collapse
	/// onto the midpoint.
	/// </summary>
	public bool InBounds(Boundsi bounds, float shrink = 1f, Vector3? offset = null)
	{
		Vector3 viewportMin = camera.ViewportPointOnWorldPlane(new Vector2(0f, 0f), 0f); //Bottom left corner.
		Vector3 viewportMax = camera.ViewportPointOnWorldPlane(new Vector2(1f, 1f), 0f); //Top right corner.

		Vector3 viewportCenter = camera.ViewportPointOnWorldPlane(new Vector2(0.5f, 0.5f), 0f);	//If middle of camera -> (0f, 0f, 0f)

		// Without an explicit offset, the test uses where the camera would sit to frame the
		// current island, not where it is now.
		Vector3 target = offset == null ? GetCameraPositionToShowIsland(islandCameraBounds).position : offset.Value;

		viewportMin += target - viewportCenter;
		viewportMax += target - viewportCenter;

		//For some reason the left and right sides of the frame are double to users, presumably because of incorrect calculation of the trapezium when projecting onto the plane of the player and not the camera, so I added a magic shrink here.
		if(viewportMax.x - viewportMin.x < shrink*2) //If the shrink brings the min past the max, set it so it is exactly in the middle.
			viewportMax.x = viewportMin.x = (viewportMax.x + viewportMin.x) / 2;
		else
		{
			viewportMin.x += shrink;
			viewportMax.x -= shrink;
		}

		if(viewportMax.z - viewportMin.z < shrink*2)
			viewportMax.z = viewportMin.z = (viewportMax.z + viewportMin.z) / 2;
		else
		{
			viewportMin.z += shrink;
			viewportMax.z -= shrink;
		}

		// Converting to grid coordinates can widen or narrow the edges by up to a cell.
		Boundsi viewportBounds = new Boundsi(viewportMin.ToVector3i(), viewportMax.ToVector3i());

		return viewportBounds.ContainsFlat(bounds);
	}

	/// <summary>
	/// Uses the leftmost of the undo and reset buttons' bottom-left corners, projected onto the
	/// plane at the player's height. The player's area, or the whole raft when standing on one, is
	/// grown by one cell on x and z. It returns true when that area reaches past the projected
	/// point on both x and z.
	/// </summary>
	private bool OverlappingButtons()
	{
		Vector2 Undo = GetButtonBottomLeftCorner(UndoButton);
		Vector2 Reset = GetButtonBottomLeftCorner(ResetButton);
		if (Reset.x < Undo.x)
			Undo.x = Reset.x;

		Vector3 screenPoint = camera.ViewportPointOnWorldPlane(Undo, simulator.player.position.y);

		Boundsi playerPositionBoundsInFlat;
		if (simulator.board.GetLowestPlatformAt(simulator.player.position) != null && simulator.board.GetLowestPlatformAt(simulator.player.position).type == PieceType.Raft)
			playerPositionBoundsInFlat = simulator.board.GetLowestPlatformAt(simulator.player.position).bounds;
		else
			playerPositionBoundsInFlat = new Boundsi(simulator.player.position, simulator.player.position);

		Vector3i playerPositionScreenCheck = new Vector3i(1, 0, 1);

		playerPositionBoundsInFlat.min -= playerPositionScreenCheck;
		playerPositionBoundsInFlat.max += playerPositionScreenCheck;
		return (playerPositionBoundsInFlat.max.x > screenPoint.x && playerPositionBoundsInFlat.max.z > screenPoint.z);
	}

	/// <summary>
	/// Refocuses only when the player stands over an island other than the current one. The forced
	/// SetIsland and the transition both zero bridgeOffset.
	/// </summary>
	public bool TryToFocusOnIslandFromInteraction(Island island)
	{
		if(island != islandLastVisited && simulator.IsIslandBelow(island, simulator.player.position))
		{
			SetIsland(island, true);
			StartTransition(defaultTransitionCurve, defaultTransitionTime);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null when zero or one island is below. Otherwise each cell in the union of the
	/// islands' boards gets a bitmask with bit i set when island i has a physical piece there other
	/// than logs and rafts. A flood fill from position then walks cells with two or more bits set,
	/// and the visited cells form the returned bounds.
	/// </summary>
	private Boundsi? GetOverlapBoundsAt(Vector3i position)
	{
		int count = simulator.GetIslandsBelowNonAlloc(position, buffer);
		if(count <= 1)
			return null; //If there is only 1 island below, there is no overlap.

		Boundsi overallBounds = buffer[0].board.Bounds;
		for (int i = 1; i < count; i++)
			overallBounds = Boundsi.Union(overallBounds, buffer[i].board.Bounds);

		// Array dimensions are max - min + 1 because the bounds are inclusive on both ends.
		int[,] grid = new int[overallBounds.max.x - overallBounds.min.x + 1, overallBounds.max.z - overallBounds.min.z + 1];

		for (int i = 0; i < count; i++)
		{
			Island island = buffer[i];
			for (int n = 0; n < island.board.Count; n++)
			{
				Piece piece = island.board[n];
				if(piece.IsPhysical() && piece.type != PieceType.Log && piece.type != PieceType.Raft)
					grid[piece.position.x - overallBounds.min.x, piece.position.z - overallBounds.min.z] |= (1 << i);
			}
		}

		Boundsi bounds = new Boundsi(position, position);
		// The starting cell is always included in the bounds, even when its own mask has only one
		// bit.
		int target = grid[position.x - overallBounds.min.x, position.z - overallBounds.min.z];

		var queue = new Queue<Vector3i>();
		var visited = new HashSet<Vector3i>();

		queue.Enqueue(new Vector3i(position.x - overallBounds.min.x, 0, position.z - overallBounds.min.z));

		while (queue.Count > 0)
		{
			Vector3i current = queue.Dequeue();
			visited.Add(current); //Mark as visited when dequeued, not enqueued.

			foreach (Vector3i direction in Vector3i.cardinals)
			{
				Vector3i next = current + direction;

				if (next.x < 0 || next.z < 0 ||
					next.x >= overallBounds.max.x - overallBounds.min.x + 1 ||
					next.z >= overallBounds.max.z - overallBounds.min.z + 1)
					continue;

				int value = grid[next.x, next.z];
				// value & -value isolates the lowest set bit, so the test passes only for masks
				// with several bits. 0b011 gives 1, which differs, so that cell is walked. 0b100
				// gives 0b100, which is equal, so that cell is not entered.
				if (value != 0 && value != (value & -value) && !visited.Contains(next))
					queue.Enqueue(next);
			}

			// Grid indices are turned back into board coordinates by adding the union's minimum.
			bounds.Encapsulate(current + overallBounds.min);
		}

		return bounds;
	}

	/// <summary>
	/// When not forced, nothing changes while the player still stands over the last island or over
	/// several islands. When the island changes, the bounds are refreshed and bridgeOffset is
	/// cleared. The unmodified framing is recomputed only outside overview and raft following.
	/// </summary>
	void SetIsland(Island island, bool forceFromTeleport = false)
	{
		if(!forceFromTeleport)
		{
			if(simulator.IsIslandBelow(islandLastVisited, simulator.player.position))
				return;
			else if(simulator.GetIslandsBelowCount(simulator.player.position) > 1)
				return;
		}

		islandLastVisited = island;
		islandCameraBounds = islandLastVisited.GetCameraBounds();

		//clear any potential bridge offsets when arriving at a new island
		bridgeOffset = Vector3.zero;

		if(!overviewing && !followingPlayer)
		{
			(unmodifiedCameraPosition, unmodifiedCameraDistance) = GetCameraPositionToShowIsland(islandCameraBounds);

			UpdateForPlayerPositionCameraZoom(ref unmodifiedCameraPosition, ref unmodifiedCameraDistance);
		}
	}

	/// <summary>
	/// Snaps the camera to the final values from the last ShiftCamera pass, not to freshly computed
	/// ones. It does nothing before any island has been set.
	/// </summary>
	public void FocusOnIsland()
	{
		if(islandLastVisited == null)
			return;

		SetIsland(islandLastVisited, true);
		bridgeOffset = Vector3.zero;
		position = finalCameraPosition;
		distance = finalCameraDistance;
	}

	/// <summary>
	/// Pads the bounds on each side, with z padding reduced by 0.4 and the mobile offset added on
	/// mobile platforms. It then picks the larger of the depth-based and width-based distances, so
	/// both fit. Overview replaces the size with the override bounds or overviewCameraSize. Empty
	/// bounds centre on the player at cameraDistanceOutOfIsland.
	/// </summary>
	public (Vector3 position, float distance) GetCameraPositionToShowIsland(Bounds bounds, Vector3? forcePosition = null)
	{
		Vector3 playerPosition = forcePosition ?? simulator.player.transform.position;

		Vector3 cameraPosition;
		float cameraDistance;

		if(bounds.size.magnitude != 0)
		{
			Vector3 cameraPaddingOffset = cameraIslandPadding;
			cameraPaddingOffset.z -= 0.4f;
			if (Application.isMobilePlatform)
				cameraPaddingOffset += cameraPaddingMobileOffset;

			Vector3 center = bounds.center;
			Vector3 size = bounds.size + cameraPaddingOffset * 2;

			if(overviewing)
			{
				if(overrideCameraBounds != null)
				{
					center = overrideCameraBounds.Value.center;
					size = overrideCameraBounds.Value.size;
				}
				else
					size = overviewCameraSize;
			}

			//Depending on aspect ratio and FoV, one of these vertical or horizontal fractions can be larger than the other,
			//meaning the most constraining factor differs. In our case, most aspect ratios will make the horizontal fraction more constraining.
			//See: https://answers.unity.com/questions/291864/what-determines-fieldofview.html
			//Thanks to http://stackoverflow.com/a/18155418 for explaining everything. Didn't expect this to be as complicated as it was.

			//Calculate ditance required to squeeze everything on screen both horizontally and vertically, and use whichever requires the most distance.
			float heightBasedDistance = Mathf.Sin(Mathf.Deg2Rad * 60f) * size.z / 2 / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2);
			// Worked example with a field of view of 60 (tan 30° ≈ 0.577) and aspect 1.6. A padded
			// width of 20 needs 10/0.577/1.6 ≈ 10.8, and a padded depth of 10 needs 0.866·5/0.577
			// ≈ 7.5, so the result is 10.8 times trailerCameraZoom.
			float widthBasedDistance = (size.x / 2) / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2) / camera.aspect;

			cameraDistance = Mathf.Max(heightBasedDistance, widthBasedDistance) * trailerCameraZoom;

			Vector3 deltaBecausePlayer;
			deltaBecausePlayer = Vector3.zero;

			// Shifts each axis by the player's relative offset within the bounds. With multiplier
			// 1, padding 2, bounds size 10 and the player 2.5 from the centre, the shift is
			// 1·2·0.25 = 0.5. Axes with zero size are skipped to avoid division by zero.
			if(shiftWithPlayerPosition && !overviewing)
				for(int i = 0; i < 3; i++)
					if(bounds.size[i] != 0)
						deltaBecausePlayer[i] = shiftMultiplier * cameraPaddingOffset[i] * ((playerPosition[i] - bounds.center[i]) / bounds.size[i]);

			cameraPosition = center + deltaBecausePlayer;
		}
		else
		{
			cameraPosition = playerPosition;
			cameraDistance = cameraDistanceOutOfIsland;
		}

		return (cameraPosition, cameraDistance);
	}

	/// <summary>
	/// Same method as island framing, but the landmark group's height counts as a third limit. The
	/// camera is also pulled back along z by 20% of the larger of height and depth. When the player
	/// shift is active, it assigns each axis with nonzero size and replaces that z pull.
	/// </summary>
	public (Vector3 position, float distance) GetCameraPositionToShowLandmarkGroup(Bounds bounds)
	{
		Vector3 cameraPosition;
		float cameraDistance;

		if(bounds.size.magnitude != 0)
		{
			Vector3 cameraPaddingOffset = cameraLandmarkGroupPadding;

			Vector3 center = bounds.center;
			Vector3 size = bounds.size + cameraPaddingOffset * 2;

			float tangentOfSixtyDegrees = Mathf.Sin(Mathf.Deg2Rad * 60f);
			float heightBasedDistance = tangentOfSixtyDegrees * size.y / 2 / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2);
			float zBasedDistance = tangentOfSixtyDegrees * size.z / 2 / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2);
			float widthBasedDistance = (size.x / 2) / Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2) / camera.aspect;

			cameraDistance = Mathf.Max(new[] { heightBasedDistance, zBasedDistance, widthBasedDistance }) * trailerCameraZoom;

			Vector3 deltaBecausePlayer;
			deltaBecausePlayer = Vector3.zero;

			deltaBecausePlayer.z -= Mathf.Max(size.y, size.z) * 0.2f;

			if(shiftWithPlayerPosition && !overviewing)
				for(int i = 0; i < 3; i++)
					if(bounds.size[i] != 0)
						deltaBecausePlayer[i] = shiftMultiplier * cameraPaddingOffset[i] * ((simulator.player.transform.position[i] - bounds.center[i]) / bounds.size[i]);

			cameraPosition = center + deltaBecausePlayer;
		}
		else
		{
			cameraPosition = simulator.player.transform.position;
			cameraDistance = cameraDistanceOutOfIsland;
		}

		return (cameraPosition, cameraDistance);
	}

	/// <summary>
	/// The start point is read from the position and distance properties. bridgeOffset is zeroed,
	/// so any offset meant for the transition must be set after this call.
	/// </summary>
	void StartTransition(AnimationCurve curve, float duration)
	{
		cameraTransition = new CameraTransition(this, curve, duration);
		bridgeOffset = Vector3.zero;
	}

	void ShiftCamera()
	{
		if(!islandLastVisited)
			return;

		// A title journey ends on its own 25.5 seconds after it started.
		if(isTitleJourney && Time.time - titleStartTime > 25.5f)
			EndTitleJourney();

		// When the player is sitting one second after a title journey ended, the sitting
		// transition that was held back is started and the window is closed.
		if(simulator.player.sitting && Time.time - titleEndTime > 1f && titleEndTime != -1f)
		{
			TransitionToSitting();
			titleEndTime = -1f;
		}

		(Vector3 position, float distance) target = GetCameraPositionToShowIsland(islandCameraBounds);

		bool skipTilt = false;
		// The menu moves the focus point but keeps the island's zoom. Dummy save profiles skip it.
		if(focusOnMenu && !simulator.progress.profile.isDummySave)
			target.position = menuCameraCenter;
		else if(followingPlayer && (!raftStopped || isTitleJourney))
		{
			skipTilt = true;

			target = GetCameraPositionToShowIsland(originalIslandCameraBounds);

			if(longRaftRide && Config.cameraMotion)
			{
				if (!raftStopped) //Don't zoom out when we are stopped!
				{
					// Eases the multiplier toward 1.5 × max(1, 100/distance). At distance 40 that
					// target is 3.75, and at Time.time 120 each frame moves 120/60·0.005 = 1% of
					// the remaining gap, so the zoom-out speeds up the longer the game has run.
					float change = Mathf.Max(1f, 100 / target.distance);
					raftZoomMultiplier += Time.time / 60f * (change * 1.5f - raftZoomMultiplier) * 0.005f;
				}
				target.distance *= raftZoomMultiplier;
			}

			Vector3 playerPosition = simulator.player.transform.position;
			playerPosition.y = 0;
			// While anchored, for example after the raft stops, the offset stays fixed. Otherwise
			// the anchor keeps tracking the player.
			if(useAnchoredPosition)
				playerPosition = anchoredPosition;
			else
				anchoredPosition = playerPosition;

			Vector3 offset = playerPosition - originalPlayerPosition;

			//The camera is trying to focus on a new island.
			if(simulator.hud.IsInIntroTransition)
			{
				offset = simulator.player.position.ToVector3() - originalPlayerPosition;
				offset.y = 0;
				target.position = GetCameraPositionToShowIsland(islandCameraBounds).position + offset;
			}
			//We don't need raft interval jumps when the raft isn't actually moving, because the player isn't, or the player has disabled movement in settings.
			else if(!Config.cameraMotion && !isTitleJourney)
			{
				// With camera motion off, the view jumps a whole screen at a time. When the
				// player's point, half a cell to the left, leaves the viewport on a side,
				// raftIntervalOffset moves by the screen width or height measured at raft start.
				Vector2 cameraPosition = MainCamera.WorldToViewportPoint(simulator.player.transform.position + new Vector3(-0.5f, 0f, 0f));

				if(cameraPosition.x < 0 || cameraPosition.x > 1 || cameraPosition.y < 0 || cameraPosition.y > 1)//Move to left side if it gets to the edge of the screen.
				{
					if(cameraPosition.x < 0)
						raftIntervalOffset -= new Vector3(startCameraWidth, 0f, 0f);
					if(cameraPosition.x > 1)
						raftIntervalOffset += new Vector3(startCameraWidth, 0f, 0f);
					if(cameraPosition.y < 0)
						raftIntervalOffset -= new Vector3(0f, 0f, startCameraHeight);
					if(cameraPosition.y > 1)
						raftIntervalOffset += new Vector3(0f, 0f, startCameraHeight);
				}
				target.position += raftIntervalOffset;
			}
			else
				target.position += offset;
		}

		// Added after every branch, so bridge and drift offsets also apply while following.
		target.position += bridgeOffset;

		UpdateForPlayerPositionCameraZoom(ref target.position, ref target.distance);

		// During a title journey, easing happens only toward targets with a lower z than the
		// current position. The lerp factor is capped at 0.5 per frame, for example 0.016 s ×
		// speed 5 = 0.08. The small dead zones stop tiny corrections.
		if(!isTitleJourney || unmodifiedCameraPosition.z > target.position.z)
		{
			float timeLerp = Mathf.Min(0.5f, Time.unscaledDeltaTime * cameraShiftSpeed);
			if(Vector3.Distance(unmodifiedCameraPosition, target.position) > minimumShiftDistance)
				unmodifiedCameraPosition = Vector3.Lerp(unmodifiedCameraPosition, target.position, timeLerp);
			if(Mathf.Abs(unmodifiedCameraDistance - target.distance) > minimumZoomDifference)
				unmodifiedCameraDistance = Mathf.Lerp(unmodifiedCameraDistance, target.distance, timeLerp);
		}
		// Snap straight to the target when camera motion is off
		if((!Config.cameraMotion && !isTitleJourney) || simulator.hud.IsInIntroTransition)
		{
			unmodifiedCameraPosition = target.position;
			unmodifiedCameraDistance = target.distance;
		}

		Quaternion targetRotation = Quaternion.identity;

		// Tilt needs the tilt setting, tilting enabled, no overview, a state using this camera,
		// and no raft following. Otherwise the target is no rotation, and the container eases back
		// to level.
		if(Config.cameraTilt && tiltWithPlayerPosition && !overviewing && GameState.Has(GameState.Capabilities.UsesGameplayCamera) && !skipTilt)
		{
			Bounds usedBounds = islandCameraBounds;
			targetRotation = GetTiltForCameraBoundsAtPosition(usedBounds, simulator.player.transform.position);
		}

		if(Quaternion.Angle(tiltContainer.localRotation, targetRotation) > minimumTiltAngle)
			tiltContainer.localRotation = Quaternion.Lerp(tiltContainer.localRotation, targetRotation, Time.unscaledDeltaTime * cameraShiftSpeed);

		// Landmark framing, and then drink framing, replace the eased values outright. The later
		// one wins when both apply.
		if(simulator.captionViewer.landmarkGroup != null)
			(unmodifiedCameraPosition, unmodifiedCameraDistance) = GetCameraPositionToShowLandmarkGroup(landmarkGroupCameraBounds);

		if(drinkingCoffee)
		{
			unmodifiedCameraPosition = simulator.player.transform.position + new Vector3(0f, 0f, 1f);
			unmodifiedCameraDistance = 50f;
		}

		finalCameraPosition = unmodifiedCameraPosition;
		finalCameraDistance = unmodifiedCameraDistance;

		if(simulator.player.sitting && Config.cameraMotion && !isTitleJourney)
		{
			// Sitting framing is held back for one second after a title journey ends, matching
			// TransitionToSitting.
			if(!(Time.time - titleEndTime <= 1f && titleEndTime != -1f))
			{
				finalCameraPosition = Vector3.LerpUnclamped(unmodifiedCameraPosition, simulator.player.transform.position,
					sittingCameraIslandToPlayerFocus); //This value is usually negative.

				finalCameraDistance = unmodifiedCameraDistance * sittingCameraDistanceMultiplier;
			}
		}

		if(sittingOnBench)
			finalCameraDistance = unmodifiedCameraDistance * sittingCameraDistanceMultiplier;
		// The outro distance replaces any sitting or bench distance.
		if(GameState.Is(GameState.Outro))
			finalCameraDistance = outroTransitionDistance;

		// While a transition runs, it writes the camera, and the zoom smoothing and level spawning
		// below are skipped for that frame.
		if(cameraTransition.valid)
		{
			TransitionCamera();
			return;
		}

		const int iterLimit = 3;
		// Runs about 60·deltaTime steps, at most 3. A frame time of 0.05 gives steps weighted 3, 2
		// and 1, while 0.016 gives one step weighted 1. This keeps the zoom easing roughly
		// frame-rate independent.
		for(float i = Mathf.Min(iterLimit, 60 * Time.deltaTime); i > 0; i--)
		{
			if(touchZoom != 0)
				panningZoomLevel += Mathf.Max(1, i)*(touchZoom - panningZoomLevel) * 0.05f;
			else
				panningZoomLevel += Mathf.Max(1, i) * ((panningZoom ? desktopZoomLimit : 0) - panningZoomLevel) * 0.05f;
			//0.1 comfortable in desktop, 0.2 defuly works on mobile, 0.3 too fast
		}

		if(touchZoom != 0)
			panningOffset = camera.ScreenPointOnWorldPlane(touchOffsetBase, 0.5f) - camera.ScreenPointOnWorldPlane(touchOffsetCurrent, 0.5f);//recalculate every frame for accurate depth

		position = finalCameraPosition + panningOffset;
		distance = finalCameraDistance + panningZoomLevel;

		// Levels are spawned under the camera footprint only once a profile exists, outside
		// loading and when the world map allows it.
		if(Globals.simulator.progress.profile != null && !GameState.Is(GameState.Loading) && !Worldmap.PreventLevelSpawning)
			levelLoader.SpawnLevelsIntersectingFlat(camera.GetBounds());
	}

	/// <summary>
	/// The parameter shares its name with the field and hides it, so only the passed bounds are
	/// used. x and z are divided by the larger flat size and y by the height. Each tilt axis is a
	/// weighted sum of those three values, clamped to its maximum.
	/// </summary>
	public Quaternion GetTiltForCameraBoundsAtPosition(Bounds islandCameraBounds, Vector3 position)
	{
		float flatMax = Mathf.Max(islandCameraBounds.size.x, islandCameraBounds.size.z); //Tilting is always relative to the largest size dimension.

		Vector3 normalisedPosition = new Vector3((position.x - islandCameraBounds.center.x)/flatMax, (position.y - islandCameraBounds.center.y)/islandCameraBounds.size.y, (position.z - islandCameraBounds.center.z)/flatMax);
		if (normalisedPosition.x == float.PositiveInfinity) normalisedPosition.x = 0; //This isn't meant to happen,
		if (normalisedPosition.y == float.PositiveInfinity) normalisedPosition.y = 0; //but still sometimes does
		if (normalisedPosition.z == float.PositiveInfinity) normalisedPosition.z = 0; //when in bridge ghost mode or www.

		// The vector holds pitch, yaw and roll, in the order Quaternion.Euler takes them.
		Vector3 target = new Vector3(pitchTiltMulitplier.x*normalisedPosition.x + pitchTiltMulitplier.y*normalisedPosition.y + pitchTiltMulitplier.z*normalisedPosition.z, yawTiltMultiplier.x*normalisedPosition.x + yawTiltMultiplier.y*normalisedPosition.y + yawTiltMultiplier.z*normalisedPosition.z, rollTiltMultiplier.x*normalisedPosition.x + rollTiltMultiplier.y*normalisedPosition.y + rollTiltMultiplier.z*normalisedPosition.z);
		target.x = Mathf.Clamp(target.x, -maximumPitchTiltAngle, maximumPitchTiltAngle);
		target.y = Mathf.Clamp(target.y, -maximumYawTiltAngle, maximumYawTiltAngle);
		target.z = Mathf.Clamp(target.z, -maximumRollTiltAngle, maximumRollTiltAngle);

		//Graph of 1-(1-abs(x))^2.
		target.x = Mathf.Sign(target.x) * (1 - Mathf.Pow(1 - (Mathf.Abs(target.x) / maximumPitchTiltAngle), 2)) * maximumPitchTiltAngle;
		target.y = Mathf.Sign(target.y) * (1 - Mathf.Pow(1 - (Mathf.Abs(target.y) / maximumYawTiltAngle), 2)) * maximumYawTiltAngle;
		target.z = Mathf.Sign(target.z) * (1 - Mathf.Pow(1 - (Mathf.Abs(target.z) / maximumRollTiltAngle), 2)) * maximumRollTiltAngle;

		return Quaternion.Euler(target);
	}

	/// <summary>
	/// A zoom level of 0 ends the pinch and starts easing the pan offset home. The first nonzero
	/// call records the current final distance as the base. touchZoom is (zoomLevel - 1) × base,
	/// capped only from above. With base 40, zoom 1.5 gives 20 and zoom 3 gives 80, which is capped
	/// to 70. Values below 1 zoom in.
	/// </summary>
	public void SetTouchZoom(float zoomLevel)
	{
		if (GameState.Is(GameState.WarpMode))
			return;

		if(GameState.Is(GameState.Menu))
			return;

        if (zoomLevel == 0)
        {
            revertOffsetToZero = true;
            touchZoom = 0;
            return;
        }

		if(touchZoom == 0)
			touchZoomStart = finalCameraDistance;

		touchZoom = zoomLevel * touchZoomStart - touchZoomStart;

		if(touchZoom > mobileZoomLimit)
			touchZoom = mobileZoomLimit;
	}

	/// <summary>
	/// Screen-space start of the touch pan, read by ShiftCamera while touchZoom is nonzero.
	/// </summary>
	public void SetTouchOffsetBase(Vector2 position)
	{
		touchOffsetBase = position;
	}

	/// <summary>
	/// Screen-space current touch point, compared against the base each frame.
	/// </summary>
	public void SetTouchOffsetCurrent(Vector2 position)
	{
		touchOffsetCurrent = position;
	}

	/// <summary>
	/// Paused transitions neither advance nor write the camera. Elapsed time uses scaled time. With
	/// camera motion off, the transition finishes at once. The last step writes the final values
	/// plus panning, without the zoom level, and marks the transition invalid.
	/// </summary>
	void TransitionCamera()
	{
		if(pauseTransitions)
			return;

		cameraTransition.elapsed += Time.deltaTime;

		if(!Config.cameraMotion)
			cameraTransition.elapsed = cameraTransition.duration;

		if(cameraTransition.elapsed >= cameraTransition.duration)
		{
			position = finalCameraPosition + panningOffset;
			distance = finalCameraDistance;
			levelLoader.SpawnLevelsIntersectingFlat(camera.GetBounds());
			cameraTransition.valid = false;
			return;
		}

		// For example, with a duration of 2 and 0.5 elapsed, the curve is sampled at 0.25 and
		// blends from the captured start to the current final position.
		float progress = cameraTransition.curve.Evaluate(cameraTransition.elapsed / cameraTransition.duration);
		position = Vector3.Lerp(cameraTransition.initialCameraPosition, finalCameraPosition + panningOffset, progress);
		distance = Mathf.Lerp(cameraTransition.initialCameraDistance, finalCameraDistance, progress);
		levelLoader.SpawnLevelsIntersectingFlat(camera.GetBounds());
	}

	void OnPlayerDriftOffOnRaft()
	{
		Vector3i delta = simulator.player.stagedPosition - simulator.player.position;
		// Divides the delta by the absolute value of its component sum. This gives a unit step
		// only when a single axis moved: (0,0,-2) becomes (0,0,-1). An opposite diagonal such as
		// (1,0,-1) sums to zero and is skipped.
		int sum = Mathf.Abs(Vector3i.Sum(delta));
		if(sum == 0)
			return;
		Vector3i normal = delta / sum;

		if(normal == Vector3i.zero)
			return;

		// The transition comes first because StartTransition zeroes bridgeOffset. The drift offset
		// is then the unit step times playerDriftFollowDistance.
		StartTransition(defaultTransitionCurve, playerDriftTransitionTime);
		SetBridgeOffset(normal.ToVector3() * playerDriftFollowDistance);
	}

	/// <summary>
	/// Two or more unmatched starts mean a stop was never reported, so one is synthesised and the
	/// next real stop is ignored. For example, starts 2 and stops 0 give a difference of 2, and
	/// OnRaftStop raises stops to 1. A push from a different island resets the interval jumps. The
	/// view's world size at the player's height is stored for those jumps.
	/// </summary>
	void OnRaftStart()
	{
		raftStarts++;
		if(raftStarts-raftStops >= 2)
		{
			OnRaftStop();
			skipNextStop = true;
		}
		if (pushedFrom != islandLastVisited)
			raftIntervalOffset = Vector3.zero;
		raftStopped = false;
		pushedFrom = islandLastVisited;

		startCameraWidth = camera.ViewportPointOnWorldPlane(new Vector2(1, 0), simulator.player.position.y).x - camera.ViewportPointOnWorldPlane(Vector2.zero, simulator.player.position.y).x;
		startCameraHeight = camera.ViewportPointOnWorldPlane(new Vector2(0, 1), simulator.player.position.y).z - camera.ViewportPointOnWorldPlane(Vector2.zero, simulator.player.position.y).z;

		useAnchoredPosition = false;
	}

	void OnRaftStop()
	{
		if(skipNextStop)
		{
			skipNextStop = false;
			return;
		}
		raftStops++;
		// Only a stop away from the island the raft left from ends the moving-raft framing and
		// clears the bridge offset. The anchor is set in both cases.
		if (pushedFrom != islandLastVisited)
		{
			raftStopped = true;
			bridgeOffset = Vector3.zero;
		}

		useAnchoredPosition = true;
	}

	/// <summary>
	/// Ignored with camera motion off, during a title journey, and within a second of one ending.
	/// ShiftCamera starts it once that window has passed.
	/// </summary>
	void TransitionToSitting()
	{
		if(!Config.cameraMotion)
			return;

		if(isTitleJourney || (Time.time - titleEndTime <= 1f && titleEndTime != -1f))
			return;

		StartTransition(standingToSittingCurve, standingToSittingTime);
	}

	void TransitionToStanding()
	{
		titleEndTime = -1f;
		StartTransition(defaultTransitionCurve, defaultTransitionTime);
	}

	/// <summary>
	/// Uses a fixed five-second transition with the default curve.
	/// </summary>
	public void CoffeeTransition()
	{
		StartTransition(defaultTransitionCurve, 5f);
	}

	/// <summary>
	/// The bench flag makes ShiftCamera keep the sitting distance while camera motion is off.
	/// </summary>
	void TransitionToBench()
	{
		sittingOnBench = true;
		TransitionToSitting();
	}

	void TransitionFromBench()
	{
		sittingOnBench = false;
		TransitionToStanding();
	}

	void StartShowingLandmark()
	{
		//Generic landmarks don't have a landmark group so this avoids some errors here.
		if(simulator.captionViewer.landmarkGroup == null)
			return;

		// Read by ShiftCamera each frame while the caption's landmark group stays set.
		landmarkGroupCameraBounds = simulator.captionViewer.landmarkGroup.GetCameraBounds();
		StartTransition(defaultTransitionCurve, defaultTransitionTime);
	}

	void StopShowingLandmark()
	{
		StartTransition(defaultTransitionCurve, defaultTransitionTime);
	}

	/// <summary>
	/// Drinking and eating popcorn share this flag, which makes ShiftCamera frame just above the
	/// player at distance 50.
	/// </summary>
	void StartCoffee()
	{
		drinkingCoffee = true;
	}

	void StopCoffee()
	{
		drinkingCoffee = false;
	}

	/// <summary>
	/// Leaving overview also drops any override bounds and eases the pan offset back to zero.
	/// </summary>
	public void DisableOverview()
	{
		overviewing = false;
		overrideCameraBounds = null;
		revertOffsetToZero = true;
	}

	public void EnableOverview()
	{
		overviewing = true;
	}

	public void ToggleOverview()
	{
		if (overviewing)
			DisableOverview();
		else EnableOverview();
	}

	/// <summary>
	/// Does nothing when already following for the same island id. It records the player's current
	/// position with y zeroed and the island bounds as the reference for raft offsets.
	/// islandLastVisited must already be set.
	/// </summary>
	public void StartFollowingPlayer()
	{
		if(followingPlayer && islandLastVisited.id.uid == lastFollowID)
			return;
		followingPlayer = true;
		SetOriginalPlayerPosition(simulator.player.transform.position);
		originalIslandCameraBounds = islandCameraBounds;
		lastFollowID = islandLastVisited.id.uid;
	}

	/// <summary>
	/// Stops following only when camera motion is on and the framed island hasn't changed since
	/// following began. Both the grid and rounded positions must fit in the original framing shrunk
	/// by 2. On mobile, the player must also not reach the undo and reset buttons.
	/// </summary>
	public void StopFollowingPlayerIfSameIsland()
	{
		if(Config.cameraMotion && islandCameraBounds == originalIslandCameraBounds && InBounds(new Boundsi(simulator.player.position, simulator.player.position), 2f, originalIslandCameraBounds.center))
		{
			Vector3i temp = simulator.player.transform.position.ToVector3i();
			if(InBounds(new Boundsi(temp, temp), 2f, originalIslandCameraBounds.center))
				if(!Application.isMobilePlatform || !OverlappingButtons())
					StopFollowingPlayer();
		}
	}

	/// <summary>
	/// Recording the end time opens the one-second window that delays the sitting camera.
	/// </summary>
	public void EndTitleJourney()
	{
		if (isTitleJourney) {
			titleEndTime = Time.time;
			isTitleJourney = false;
			StopFollowingPlayer();
		}
	}

	/// <summary>
	/// Returns the corner as a fraction of the screen size, the viewport units used by
	/// OverlappingButtons.
	/// </summary>
	private Vector2 GetButtonBottomLeftCorner(GameObject button)
	{
		RectTransform buttonRectTransform = button.GetComponent(typeof(RectTransform)) as RectTransform;
		Rect buttonScreenSpace = RectTransformToScreenSpace(buttonRectTransform);
		return new Vector2(buttonScreenSpace.x / Screen.width, buttonScreenSpace.y / Screen.height);
	}

	/// <summary>
	/// Starts the title journey and scales the title image to 60% of the largest size that fits the
	/// screen. It then places the title and sets originalPlayerPosition so the following camera
	/// leaves room under it. Example: with an image 800×200 on a 1920×1080 screen, x = 2.4 and y =
	/// 5.4, so the scale is 2.4 × 0.6 = 1.44.
	/// </summary>
	public void SetOriginalPlayerPositionForTitle()
	{
		isTitleJourney = true;
		titleStartTime = Time.time;

		//Title Screentext resize and scale
		Image img = title.GetComponent(typeof(Image)) as Image;
		RectTransform rt = title.GetComponent(typeof(RectTransform)) as RectTransform;
		Rect textScreenSpace = RectTransformToScreenSpace(rt);
		float textScreenRatio = (textScreenSpace.max.x - textScreenSpace.min.x) / (textScreenSpace.max.y - textScreenSpace.min.y);
		float sizeRatio = img.preferredWidth / img.preferredHeight;

		float x, y, actSizeX, actSizeY;

		// When the box is wider than the image's aspect ratio, height limits the image; otherwise
		// width does.
		if(textScreenRatio > sizeRatio)
		{
			actSizeY = textScreenSpace.max.y - textScreenSpace.min.y;
			actSizeX = actSizeY * sizeRatio;
		}
		else
		{
			actSizeX = textScreenSpace.max.x - textScreenSpace.min.x;
			actSizeY = (textScreenSpace.max.x - textScreenSpace.min.x) / sizeRatio;
		}

		 x = (Screen.width / actSizeX);
		 y = (Screen.height / actSizeY);

		float min = x < y ? x : y;
		min *= 0.6f;
		rt.localScale = new Vector3(rt.localScale.x * min, rt.localScale.y * min, rt.localScale.z * 1f);

		//Title screentext vertical position scale and pos
		Vector3 v1 = new Vector3i(0, 4, 0).ToVector3() + new Vector3(0f, 0f, 0.5f);
		float y2 = Camera.main.WorldToScreenPoint(simulator.player.transform.position + new Vector3(0f, 0f, -0.5f)).y
				- Camera.main.WorldToScreenPoint(simulator.player.transform.position + v1).y;
		if(y2 < 0)
			y2 = - y2;

		float y5 = Screen.height - y2 - (actSizeY * min);

		rt.Translate(new Vector3(0f, Screen.height - (y5/3) - (actSizeY * 0.5f * min) -textScreenSpace.center.y, 0f));

		// With camera motion on, the player is placed at the horizontal centre. Otherwise the
		// player's current viewport x is mirrored.
		float shift_value = (Config.cameraMotion) ? 0.5f : 1- MainCamera.WorldToViewportPoint(simulator.player.transform.position + new Vector3(-0.5f, 0f, 0f)).x;
		float text_pos = (y5* 2/3 + actSizeY * min + y2) / Screen.height;

		Vector3 delta = MainCamera.ViewportPointOnWorldPlane(new Vector2(0.5f, 0.5f), simulator.player.transform.position.y) - MainCamera.ViewportPointOnWorldPlane(new Vector2(shift_value, text_pos), simulator.player.transform.position.y);

		// The half-cell term and the viewport delta make the following offset, playerPosition
		// minus this point, frame the player at the computed viewport point.
		originalPlayerPosition = originalIslandCameraBounds.center + delta + new Vector3(0.5f, 0f, 0.5f);
	}

	/// <summary>
	/// Treats the transform's position as the centre of a rect whose size is scaled by lossyScale.
	/// </summary>
	Rect RectTransformToScreenSpace(RectTransform transform)
	{
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		return new Rect((Vector2) transform.position - (size * 0.5f), size);
	}

	/// <summary>
	/// y is zeroed to match the flattened player position ShiftCamera subtracts from it.
	/// </summary>
	public void SetOriginalPlayerPosition(Vector3 position)
	{
		originalPlayerPosition = position;
		originalPlayerPosition.y = 0;
	}

	/// <summary>
	/// Also ends the long-ride zoom-out, so a later ride needs StartLongRaftRide again.
	/// </summary>
	public void StopFollowingPlayer()
	{
		followingPlayer = false;
		longRaftRide = false;
	}

	public void StartLongRaftRide()
	{
		longRaftRide = true;
		raftZoomMultiplier = 1f;
	}

	public void SetBridgeOffset(Vector3 offset)
	{
		bridgeOffset = offset;
	}

	/// <summary>
	/// Input isn't read until the input system is ready. States that disallow panning hold the
	/// current offset and stop it reverting. Mouse movement pans only when enabled, at 4E-05 per
	/// axis unit.
	/// </summary>
	void PanCamera()
	{
		if(!ReInput.isReady)
			return;
		if(!GameState.Has(GameState.Capabilities.AllowsPanning))
		{
			revertOffsetToZero = false;
			return;
		}

        if (!disableMouseMovementPanning && (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0))
		{
			revertOffsetToZero = false;
			float panSpeed = 4E-05f; //dpi
			translatePanWithPadding(new Vector3(Input.GetAxis("Mouse X") * panSpeed, 0, Input.GetAxis("Mouse Y") * panSpeed));
        }

		Vector3 screenSize = camera.ViewportPointOnWorldPlane(Vector2.one, 0) - camera.ViewportPointOnWorldPlane(Vector2.zero, 0);
		panningZoom = !shiftPanLockout && Globals.rewired.GetButton(ShiftPanAction);

		if (Globals.rewired.GetButton(ShiftPanAction) && (Globals.rewired.GetAxis("Pan Horizontal") != 0 || Globals.rewired.GetAxis("Pan Vertical") != 0))
		{
			// Moves 20% of the gap each frame toward the stick times half the screen width, and
			// both axes use the width. For example, full right stick on a 30-unit-wide view aims
			// at 15, so the first step is 3.
			translatePanWithPadding((new Vector3(Globals.rewired.GetAxis("Pan Horizontal") * screenSize.x * 0.5f, 0, Globals.rewired.GetAxis("Pan Vertical") * screenSize.x * 0.5f) - panningOffset) * 0.2f);
			revertOffsetToZero = false;
			stickPannedOnPreviousFrame = true;
		}
		else if (stickPannedOnPreviousFrame)
		{
			revertOffsetToZero = true;
			stickPannedOnPreviousFrame = false;
		}

		if(revertOffsetToZero)
			panningOffset += (Vector3.zero - panningOffset) * 0.1f;
	}

	/// <summary>
	/// Clears the revert flag so an offset made by dragging stays put.
	/// </summary>
	public void StartPanning()
	{
	    lastPosition = Input.mousePosition;
        isPanning = true;
		revertOffsetToZero = false;
	}

	/// <summary>
	/// The allowed area is the view size minus a 3×4 margin, centred on the player's offset from
	/// the island centre. Each step shrinks linearly over the last 3 units before the limit. For
	/// example, a limit at 10, an offset at 8 and a move of +0.5 leave 1.5 units of room, giving a
	/// factor of 0.5 and a move of 0.25.
	/// </summary>
	void translatePanWithPadding(Vector3 move)
	{
		Vector3 screenSize = camera.ViewportPointOnWorldPlane(new Vector2(1, 1), 0) - camera.ViewportPointOnWorldPlane(new Vector2(0, 0), 0) - new Vector3(3, 0, 4);
		Vector3 playerDifference = (simulator.player.transform.position - islandCameraBounds.center);
		playerDifference.z += 0.5f;

		Bounds limits = default;
		limits.min = playerDifference - screenSize * 0.5f;
		limits.max = playerDifference + screenSize * 0.5f;

		float scaleFactorX;
		if(move.x < 0)
			scaleFactorX = panningOffset.x + move.x - limits.min.x;
		else
			scaleFactorX = limits.max.x - (panningOffset.x + move.x);

		float scaleFactorZ;
		if(move.z < 0)
			scaleFactorZ = panningOffset.z + move.z - limits.min.z;
		else
			scaleFactorZ = limits.max.z - (panningOffset.z + move.z);

		float padding = 3f;
		scaleFactorX = Mathf.Clamp(scaleFactorX, 0f, padding) / padding;
		scaleFactorZ = Mathf.Clamp(scaleFactorZ, 0f, padding) / padding;
		panningOffset.x += move.x * scaleFactorX;
		panningOffset.z += move.z * scaleFactorZ;
	}

	/// <summary>
	/// Clamps the offset to the same area as translatePanWithPadding, snapping fully in one call.
	/// When reverting, it instead eases 10% toward zero unless transitions are paused, and it
	/// leaves the offset alone while following.
	/// </summary>
	void LimitPanningOffset()
	{
		// Make sure islands don't pan off screen
		Vector3 screenSize = camera.ViewportPointOnWorldPlane(new Vector2(1, 1), 0) - camera.ViewportPointOnWorldPlane(new Vector2(0, 0), 0) - new Vector3(3, 0, 4);
		Vector3 playerDiff = (simulator.player.transform.position - islandCameraBounds.center);
		Vector3 clampedOffset = new Vector3(Mathf.Clamp(panningOffset.x, playerDiff.x - screenSize.x * 0.5f, playerDiff.x + screenSize.x * 0.5f), 0, Mathf.Clamp(panningOffset.z, playerDiff.z + 0.5f- screenSize.z * 0.5f, playerDiff.z  + 0.5f + screenSize.z * 0.5f));
		if(revertOffsetToZero)
		{
			if(!pauseTransitions)
				panningOffset += (Vector3.zero - panningOffset) * 0.1f;
		}
		else if(!followingPlayer)
			panningOffset += (clampedOffset - panningOffset) * 1f;
	}

	/// <summary>
	/// The island's per-axis weights turn the player's offset from the bounds centre into a curve
	/// input of 0.5 at the centre. The curve mixes the distance divisor between 1 and the zoom
	/// value. Example: weights (1,0,0), width 20, player at the centre, curve(0.5) = 1 and zoom 2
	/// give a divisor of 2, halving the distance and shifting x by 10 × 0.5 = 5.
	/// </summary>
	void UpdateForPlayerPositionCameraZoom(ref Vector3 cameraPosition, ref float cameraDistance)
	{
		PlayerPositionCameraZoom ppcz = islandLastVisited?.playerPositionCameraZoom;

		if(ppcz != null && ppcz.enabled)
		{
			Vector3 playerDiff = simulator.player.transform.position - islandCameraBounds.center;
			Vector3 normalisedPosition = new Vector3(playerDiff.x * ppcz.axis.x / islandCameraBounds.size.x, playerDiff.y * ppcz.axis.y / islandCameraBounds.size.y, playerDiff.z * ppcz.axis.z / islandCameraBounds.size.z);
			float x = normalisedPosition.x + normalisedPosition.y + normalisedPosition.z + 0.5f;

			float targetDistance = Mathf.LerpUnclamped(1, ppcz.zoom, ppcz.curve.Evaluate(x));

			cameraDistance /= targetDistance;

			// Offset as if the camera has just zoomed into the desired offset
			Vector3 axisBoundsSize = new Vector3(ppcz.axis.x * islandCameraBounds.size.x, ppcz.axis.y * islandCameraBounds.size.y, ppcz.axis.z * islandCameraBounds.size.z);
			cameraPosition += axisBoundsSize * 0.5f * (1- 1/targetDistance);
		}
	}

	/// <summary>
	/// Moves the camera to the island framing with no tilt, reads the footprint and restores
	/// everything before returning. It writes offsetCamera directly, so the stored position,
	/// distance and tester offset are left untouched.
	/// </summary>
	public Boundsi GetBoundsAroundIsland()
	{
		Quaternion oldRotation = tiltContainer.localRotation;
		Vector3 oldPosition = offsetCamera.position;
		float oldDistance = offsetCamera.distance;

		(Vector3 position, float distance) target = GetCameraPositionToShowIsland(islandCameraBounds);
		tiltContainer.localRotation = Quaternion.identity;
		offsetCamera.position = target.position;
		offsetCamera.distance = target.distance;

		Boundsi bounds = camera.GetBounds();

		// Restore camera
		tiltContainer.localRotation = oldRotation;
		offsetCamera.position = oldPosition;
		offsetCamera.distance = oldDistance;
		return bounds;
	}

    /// <summary>
    /// Padding is in viewport fractions, so 0.1 accepts x and y from -0.1 to 1.1.
    /// </summary>
    public static bool IsOnScreen(Vector3 position, float padding = 0)
    {
        // Converts target position from world space to viewport space.
        var viewportPoint = MainCamera.WorldToViewportPoint(position);

        // Checks if target is within the viewport bounds.
        bool isOnScreen = viewportPoint.x > -padding && viewportPoint.x < 1 + padding && viewportPoint.y > -padding && viewportPoint.y < 1 + padding;

        return isOnScreen;
    }

	/// <summary>
	/// Per-island settings read by UpdateForPlayerPositionCameraZoom.
	/// </summary>
	[Serializable]
	public class PlayerPositionCameraZoom
	{
		public bool enabled;
		public Vector3 axis;
		public AnimationCurve curve;
		public float zoom;
	}

	/// <summary>
	/// Mutable struct held by value in a field, so its fields are updated in place on that field.
	/// </summary>
	struct CameraTransition
	{
		public static CameraTransition None;

		public bool valid;
		public AnimationCurve curve;
		public float duration;
		public float elapsed;

		public Vector3 initialCameraPosition;
		public float initialCameraDistance;

		/// <summary>
		/// Captures the camera's current stored position and distance, so the blend starts from
		/// where the camera was, even in the middle of another transition.
		/// </summary>
		public CameraTransition(GameplayCamera gameplayCamera, AnimationCurve curve, float duration)
		{
			this.curve = curve;
			this.duration = duration;

			// Copy current camera state
			initialCameraPosition = gameplayCamera.position;
			initialCameraDistance = gameplayCamera.distance;
			elapsed = 0f;

			valid = true;
		}
	}
}
