using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the delayed keyboard/gamepad tutorial prompts and the touch-only swipe hints. Each prompt
/// has at most one pending coroutine, and a non-null coroutine field means its delay is still
/// running.
/// </summary>
public class TutorialPrompts : MonoBehaviour {
	/// <summary>
	/// One swipe hint, valid only on islandId when a piece of pieceType sits at pieceState (after
	/// island transform) facing its direction. The swipe runs from that position plus
	/// swipeStartOffset, then by swipeOffset.
	/// </summary>
	[Serializable]
	public class SwipePromptGuide {
		public int islandId;
		public PieceType pieceType;
		public Piece.PieceState pieceState;
		public Vector3i swipeStartOffset;
		public Vector3i swipeOffset;
		/// <summary>
		/// When true, the guide is skipped while the player already stands on the swipe start cell.
		/// </summary>
		public bool invalidateWhenPlayerAtSwipeStart;
		/// <summary>
		/// When true, the hint fades in over swipePromptIdleTime instead of appearing at once, and
		/// re-fades if shown again within that time.
		/// </summary>
		public bool waitForIdle;
	}

	[SerializeField] private Progress progress;
	[SerializeField] private TutorialPrompt movementPrompt;
	[SerializeField] private TutorialPrompt movementChopPrompt;
	[SerializeField] private TutorialPrompt movementRaftPrompt;
	[SerializeField] private TutorialPrompt undoPrompt;
	[SerializeField] private TutorialPrompt resetIslandPrompt;
	[SerializeField] private TutorialPrompt undoTouchPrompt;
	[SerializeField] private TutorialPrompt resetIslandTouchPrompt;
	[SerializeField] private TutorialPrompt exhibitPrompt;
	[SerializeField] private TutorialPrompt[] tutorialPrompts;
	[SerializeField] private float movementPromptDelay = 5f;
	[SerializeField] private float movementChopPromptDelay = 0.5f;
	[SerializeField] private float movementExhibitDelay = 0.25f;
	[SerializeField] private float movementRaftPromptDelay = 0.5f;
	[SerializeField] private int movementRaftIslandId;
	[SerializeField] private float driftUndoPromptDelay = 2f;
	[SerializeField] private int hideUndoPromptIslandId;
	[SerializeField] private int hideResetIslandPromptIslandId;

	[SerializeField] private SwipePromptPool swipePromptPool;
	[SerializeField] private SwipePromptGuide[] swipePromptGuides;
	[SerializeField] private float swipePromptIdleTime = 2f;

	/// <summary>
	/// Keyed by the guide object itself, so at most one pooled prompt exists per guide. Entries
	/// must be disposed before removal or the pooled object is not returned.
	/// </summary>
	Dictionary<SwipePromptGuide, GameObjectPool<SwipePrompt>.Instance> swipePromptInstances;
	/// <summary>
	/// Time of the last swipe fade-in, compared against swipePromptIdleTime to decide whether to
	/// re-fade.
	/// </summary>
	float swipePromptShownTime;

	Coroutine exhibitCoroutine;
	Coroutine movementCoroutine;
	Coroutine movementChopCoroutine;
	Coroutine movementRaftCoroutine;
	Coroutine driftUndoCoroutine;
	/// <summary>
	/// Log whose splash raised a failure prompt. While it is set, further splashes raise no new
	/// prompt, and undo keeps the prompt while this log still sits at water level.
	/// </summary>
	Log logInWater;

	#region Unity Callbacks

	private void OnEnable() {
		// Rebuilt on every enable because OnDisable clears the pool; stale entries would point at
		// instances the pool has already reclaimed.
		swipePromptInstances = new Dictionary<SwipePromptGuide, GameObjectPool<SwipePrompt>.Instance>();
		AddTutorialPromptListeners();
		AddSwipePromptListeners();
		Events.inputMethodChanged += UpdateInputMethod;
	}

	private void OnDisable() {
		// Clearing the pool and then the map drops every pooled prompt without disposing each one
		// individually.
		swipePromptPool.Clear();
		swipePromptInstances.Clear();
		RemoveTutorialPromptListeners();
		RemoveSwipePromptListeners();
		Events.inputMethodChanged -= UpdateInputMethod;
	}

	/// <summary>
	/// Runs after OnEnable so prompts that do not fit the input method present at startup are
	/// hidden once before any event arrives.
	/// </summary>
	private void Start() {
		UpdateInputMethod();
	}

	#endregion

	#region Event Listeners

	#region Tutorial Prompts

	/**
	 * Add callbacks to the game's events.
	 */
	private void AddTutorialPromptListeners() {
		// HideAllPrompts and CheckToShowMovementPrompt both hang off gameStateChanged.
		// Registration order matters: hiding stops all coroutines first, then the movement delay
		// can restart.
		Events.gameStateChanged += HideAllPrompts;
		Events.undo += HideMovementPrompts;
		Events.reset += HideMovementPrompts;
		Events.undo += CheckToHideFailurePrompts;
		Events.islandReset += CheckToHideFailurePromptsOnIslandReset;
		Events.islandVisited += HideFailurePromptOnIslandChanged;
		Events.gameStateChanged += CheckToShowMovementPrompt;
		// Hide handlers are added before the CheckToShow handlers on playerMoved, so a move first
		// cancels the old prompt and only then may schedule a new one.
		Events.playerMoved += HideMovementPrompt;
		Events.playerMoved += HideMovementChopPrompt;
		Events.playerMoved += CheckToShowMovementChopPrompt;
		Events.treeChopped += HideMovementChopPromptOnTreeChopped;
		Events.raftPushoff += HideMovementRaftPrompt;
		Events.playerMoved += CheckToShowMovementRaftPrompt;
		Events.logSplashed += CheckToShowFailurePrompt;
		Events.playerDriftedOffOnRaft += ShowDriftUndoPrompt;
		Events.undo += HideDriftUndoPrompt;
		Events.reset += HideDriftUndoPrompt;
		Events.playerMoved += HideExhibitPrompt;
		Events.playerMoved += CheckToShowExhibitPrompt;
	}

	/**
	 * Removes callbacks from the game's events.
	 */
	private void RemoveTutorialPromptListeners() {
		// Must mirror AddTutorialPromptListeners exactly. Any handler left attached would keep
		// firing on a disabled component.
		Events.gameStateChanged -= HideAllPrompts;
		Events.undo -= HideMovementPrompts;
		Events.reset -= HideMovementPrompts;
		Events.undo -= CheckToHideFailurePrompts;
		Events.islandReset -= CheckToHideFailurePromptsOnIslandReset;
		Events.islandVisited -= HideFailurePromptOnIslandChanged;
		Events.gameStateChanged -= CheckToShowMovementPrompt;
		Events.playerMoved -= HideMovementPrompt;
		Events.playerMoved -= HideMovementChopPrompt;
		Events.playerMoved -= CheckToShowMovementChopPrompt;
		Events.treeChopped -= HideMovementChopPromptOnTreeChopped;
		Events.raftPushoff -= HideMovementRaftPrompt;
		Events.playerMoved -= CheckToShowMovementRaftPrompt;
		Events.logSplashed -= CheckToShowFailurePrompt;
		Events.playerDriftedOffOnRaft -= ShowDriftUndoPrompt;
		Events.undo -= HideDriftUndoPrompt;
		Events.reset -= HideDriftUndoPrompt;
		Events.playerMoved -= HideExhibitPrompt;
		Events.playerMoved -= CheckToShowExhibitPrompt;
	}

	/**
	 * Hide movement prompts.
	 */
	private void HideMovementPrompts() {
		movementPrompt.visible = false;
		movementChopPrompt.visible = false;
		movementRaftPrompt.visible = false;
		exhibitPrompt.visible = false;
	}

	/**
	 * Hide failure prompts after an undo unless the log is still in the water.
	 */
	private void CheckToHideFailurePrompts() {
		// No log in the water. Hide failure prompts.
		if (logInWater == null) {
			HideFailurePrompts();
			return;
		}

		// Log is still in the water. Do nothing.
		if (logInWater.board != null && logInWater.position.y == 0) {
			return;
		}

		// Log is no longer in the water. Forget it and hide failure prompts.
		logInWater = null;
		HideFailurePrompts();
	}

	/**
	 * Hide failure prompts when an island is reset.
	 * @param{Island} Island that has been reset.
	 */
	private void CheckToHideFailurePromptsOnIslandReset(Island island) {
		CheckToHideFailurePrompts();
	}

	/**
	 * Hide failure prompts when the player moves to a new island.
	 * @param{Island} Island that the player has navigated to
	 */
	private void HideFailurePromptOnIslandChanged(Island island) {
		// A new island always drops the remembered log, unlike undo, which checks the log first.
		logInWater = null;
		HideFailurePrompts();
	}

	/**
	 * Hides all failure prompts
	 */
	private void HideFailurePrompts() {
		undoPrompt.visible = false;
		resetIslandPrompt.visible = false;
		undoTouchPrompt.visible = false;
		resetIslandTouchPrompt.visible = false;
	}

	#endregion

	#region Swipe Prompts

	/**
	 * Add callbacks to the game's events.
	 */
	private void AddSwipePromptListeners() {
		Events.load += AutoShowSwipePrompts;
		Events.playerMoved += AutoShowSwipePrompts;
		Events.undo += AutoShowSwipePrompts;
		Events.gameStateChanged += AutoShowSwipePrompts;
		Events.treeChopped += AutoShowSwipePromptsOnTreeChopped;
		Events.islandReset += AutoShowSwipePromptsOnIslandReset;
	}

	/**
	 * Removes callbacks from the game's events.
	 */
	private void RemoveSwipePromptListeners() {
		Events.load -= AutoShowSwipePrompts;
		Events.playerMoved -= AutoShowSwipePrompts;
		Events.undo -= AutoShowSwipePrompts;
		Events.gameStateChanged -= AutoShowSwipePrompts;
		Events.treeChopped -= AutoShowSwipePromptsOnTreeChopped;
		Events.islandReset -= AutoShowSwipePromptsOnIslandReset;
	}

	#endregion

	#endregion

	#region Show & Stop All Prompts

	/**
	 * Hides all prompts.
	 */
	private void HideAllPrompts() {
		foreach (TutorialPrompt prompt in tutorialPrompts) {
			prompt.visible = false;
		}

		// Also cancels every pending delay, so a prompt scheduled before a state change cannot pop
		// up after it.
		StopAllCoroutinesAndNullVariables();
	}

	/**
	 * Stops all coroutines and null out their respective variables.
	 */
	private void StopAllCoroutinesAndNullVariables() {
		// StopAllCoroutines leaves the Coroutine handles non-null. Without nulling them, the
		// "already running" checks would block every later prompt.
		StopAllCoroutines();
		exhibitCoroutine = null;
		movementCoroutine = null;
		movementChopCoroutine = null;
		movementRaftCoroutine = null;
		driftUndoCoroutine = null;
	}

	#endregion

	#region Movement Prompt

	/**
	 * Shows the movement prompt after waiting the configured delay time if
	 * no movement prompt coroutine is running and the player has not toppled
	 * any tree before.
	 * @see IEnumerator ShowMovementPrompt
	 */
	private void CheckToShowMovementPrompt() {
		if (!GameState.Has(GameState.Capabilities.AllowsKeyboardGamepadMovement)) {
			return;
		}

		if (!InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad)) {
			return;
		}

		// Shown only until the first tree is toppled. The null check keeps repeated state changes
		// from stacking delays.
		if (progress.profile.treesToppled == 0 && movementCoroutine == null) {
			movementCoroutine = StartCoroutine(ShowMovementPrompt());
		}
	}

	/**
	 * Waits for the configured delay time.
	 */
	IEnumerator ShowMovementPrompt() {
		// Waits on Time.time, so the delay is scaled game time. With a 5 s delay started at t=10,
		// the prompt appears on the first frame at or after t=15.
		float finish = Time.time + movementPromptDelay;
		while (Time.time < finish) {
			yield return null;
		}

		movementPrompt.visible = true;
		// Clearing the handle here lets a later event schedule the prompt again after it has been
		// hidden.
		movementCoroutine = null;
	}

	/**
	 * Hides the movement prompt and stops the movement prompt coroutine if it is running.
	 */
	private void HideMovementPrompt() {
		if (movementCoroutine != null) {
			StopCoroutine(movementCoroutine);
			movementCoroutine = null;
		}

		movementPrompt.visible = false;
	}

	#endregion

	#region Movement Chop Prompt

	/**
	 * Determines whether to show the movement chop prompt.
	 * @return{bool} Returns true if the player has never toppled a tree and
	 * there is a tree one space east of the player. Returns false otherwise.
	 */
	private bool ShouldShowMovementChopPrompt() {
		if (progress.profile.treesToppled != 0) {
			return false;
		}

		// Looks only one cell east, so the hint applies only when the tree is directly to the
		// player's east.
		if (Globals.simulator.board.GetPieceAtFlat<TreeLog>(Globals.simulator.player.position + Vector3i.east) == null) {
			return false;
		}

		return true;
	}

	/**
	 * Shows the movement chop prompt after waiting the configured delay time if
	 * no movement chop prompt coroutine is running and the player has not toppled
	 * any tree before.
	 * @see IEnumerator ShowMovementChopPrompt
	 */
	private void CheckToShowMovementChopPrompt() {
		if (!InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad)) {
			return;
		}

		if (!ShouldShowMovementChopPrompt()) {
			return;
		}

		if (movementChopCoroutine != null) {
			return;
		}

		movementChopCoroutine = StartCoroutine(ShowMovementChopPrompt());
	}

	/**
	 * Waits for the configured delay time.
	 */
	IEnumerator ShowMovementChopPrompt() {
		float finish = Time.time + movementChopPromptDelay;
		while (Time.time < finish) {
			yield return null;
		}

		movementChopPrompt.visible = true;
		movementChopCoroutine = null;
	}

	/**
	 * Hides the movement chop prompt and stops its coroutine if it is running.
	 */
	private void HideMovementChopPrompt() {
		if (movementChopCoroutine != null) {
			StopCoroutine(movementChopCoroutine);
			movementChopCoroutine = null;
		}

		movementChopPrompt.visible = false;
	}

	/**
	 * Callback to invoke when a tree is toppled on the current island.
	 * Hides the movement chop prompt if the prompt is showing.
	 * @param{TreeLog} Tree that has been toppled.
	 */
	private void HideMovementChopPromptOnTreeChopped(TreeLog tree) {
		HideMovementChopPrompt();
	}

	#endregion

	#region Movement Raft Prompt

	/**
	 * Determine whether to show the movement raft prompt.
	 * @return{bool} Returns true if the player is in the tutorial island, the
	 * island's raft is on the water level, and there is an obstacle one space
	 * north of the raft. Returns false otherwise.
	 */
	private bool ShouldShowMovementRaftPrompt() {
		// Limited to the single island set in movementRaftIslandId.
		if (Globals.simulator.island.id.uid != movementRaftIslandId) {
			return false;
		}

		Raft raft = Globals.simulator.island.board.GetPiece<Raft>();
		// y == 0 is water level. A raft that is missing or raised gives no hint.
		if (raft == null || raft.position.y != 0) {
			return false;
		}

		if (Globals.simulator.board.GetPieceAtFlat<Obstacle>(raft.position + Vector3i.north) == null) {
			return false;
		}

		return true;
	}

	/**
	 * Shows the movement raft prompt after waiting the configured delay time if
	 * no movement raft prompt coroutine is running and the player is in the tutorial
	 * island.
	 * @see IEnumerator ShowMovementRaftPrompt
	 */
	private void CheckToShowMovementRaftPrompt() {
		if (!InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad)) {
			return;
		}

		if (!ShouldShowMovementRaftPrompt()) {
			return;
		}

		if (movementRaftCoroutine != null) {
			return;
		}

		movementRaftCoroutine = StartCoroutine(ShowMovementRaftPrompt());
	}

	/**
	 * Waits for the configured delay time.
	 */
	IEnumerator ShowMovementRaftPrompt() {
		float finish = Time.time + movementRaftPromptDelay;
		while (Time.time < finish) {
			yield return null;
		}

		movementRaftPrompt.visible = true;
		movementRaftCoroutine = null;
	}

	/**
	 * Hides the movement raft prompt and stops its coroutine if it is running.
	 */
	private void HideMovementRaftPrompt() {
		if (movementRaftCoroutine != null) {
			StopCoroutine(movementRaftCoroutine);
			movementRaftCoroutine = null;
		}

		movementRaftPrompt.visible = false;
	}

	#endregion

	#region Failure Prompt

	/**
	 * Determines which, if any, failure prompt to show.
	 * @param{Log} The log that has not been successfully navigated to an island.
	 * @return{TutorialPrompt} Returns the prompt to show, or null if none applies.
	 */
	private TutorialPrompt GetFailurePromptToShow(Log log) {
		// Case 0: island does not specify failure behaviour.
		if (Globals.simulator.island.failureBehaviour == TutorialPromptFailureBehaviour.None) {
			return null;
		}

		// Case 1: the island has been visited before and the failure behaviour is to
		// suggest the player to undo. We assume the player already knows how to undo.
		if (Globals.simulator.island.failureBehaviour == TutorialPromptFailureBehaviour.PromptToUndo &&
			progress.profile.HasVisitedIsland(hideUndoPromptIslandId)) {
			return null;
		}

		// Case 2: the island has been visited before and the failure behaviour is to
		// suggest the player to reset. We assume the player already knows how to reset.
		if (Globals.simulator.island.failureBehaviour == TutorialPromptFailureBehaviour.PromptToResetIsland &&
			progress.profile.HasVisitedIsland(hideResetIslandPromptIslandId)) {
			return null;
		}

		// Case 3: the prompt won't show because there's land both ahead and behind.
		if (Globals.simulator.board.GetPieceAtFlat<Land>(log.position + log.direction) != null &&
		    Globals.simulator.board.GetPieceAtFlat<Land>(log.position - log.direction) != null) {
			return null;
		}

		// Case 4: the failure behaviour is to suggest the player to undo.
		if (Globals.simulator.island.failureBehaviour == TutorialPromptFailureBehaviour.PromptToUndo) {
			// If keyboard or gamepad is active, or not on a mobile platform, show undo prompt
			if (InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad) ||
				!Application.isMobilePlatform) {
				return undoPrompt;
			}

			// Else if touch screen is active, show undo touch prompt
			if (InputMode.HasInputMethod(InputMode.Method.Touch)) {
				return undoTouchPrompt;
			}
		}
		// Case 5: the failure behaviour is to suggest the player to reset.
		else if (Globals.simulator.island.failureBehaviour == TutorialPromptFailureBehaviour.PromptToResetIsland) {
			// If keyboard or gamepad is active, or not on a mobile platform, show reset island prompt
			if (InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad) ||
				!Application.isMobilePlatform) {
				return resetIslandPrompt;
			}

			// Else if touch screen is active, show reset island touch prompt
			if (InputMode.HasInputMethod(InputMode.Method.Touch)) {
				return resetIslandTouchPrompt;
			}
		}

		// Reached when behaviour matches but a mobile device reports neither keyboard/gamepad nor
		// touch.
		return null;
	}

	/**
	 * Callback to invoke when the player moves away from an island, but does not
	 * successfully navigate to another island.
	 * @param{Log} Log that the player has moved away from.
	 */
	private void CheckToShowFailurePrompt(Log log) {
		// Do not show failure prompt if there's one showing
		if (logInWater != null) {
			return;
		}

		// Remove other prompts
		HideAllPrompts();

		// Get failure prompt to show
		TutorialPrompt prompt = GetFailurePromptToShow(log);

		// Show prompt
		if (prompt != null) {
			// Remembered only when a prompt is actually shown; otherwise a later splash can still
			// trigger one.
			logInWater = log;
			prompt.visible = true;
		}
	}

	#endregion

	#region Drift Undo Prompt

	/**
	 * Shows the drift undo prompt after waiting the configured delay time.
	 * @see IEnumerator ShowDriftUndoPromptAfterDelay
	 */
	private void ShowDriftUndoPrompt() {
		// Skip this if the game is completing
		if (GameState.Is(GameState.FinishingDemo)) {
			return;
		}

		// The previous handle is overwritten without being stopped, so a second drift while one is
		// pending leaves two delays running.
		driftUndoCoroutine = StartCoroutine(ShowDriftUndoPromptAfterDelay());
	}

	/**
	 * Waits for the configured delay time.
	 */
	IEnumerator ShowDriftUndoPromptAfterDelay() {
		float finish = Time.time + driftUndoPromptDelay;
		while (Time.time < finish) {
			yield return null;
		}

		// Undo button prompt
		if (InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad) ||
			!Application.isMobilePlatform) {
			undoPrompt.visible = true;
		}

		// Undo touch button prompt
		if (InputMode.HasInputMethod(InputMode.Method.Touch)) {
			undoTouchPrompt.visible = true;
		}

		driftUndoCoroutine = null;
	}

	/**
	 * Stops the drift undo coroutine if it is running.
	 */
	private void HideDriftUndoPrompt() {
		// The handle is not nulled here; it is cleared only by the coroutine's own completion or
		// by StopAllCoroutinesAndNullVariables.
		if (driftUndoCoroutine != null) {
			StopCoroutine(driftUndoCoroutine);
		}
	}

	#endregion

	#region Input Mode Prompts

	/**
	 * Callback to invoke when the game input mode has changed.
	 */
	private void OnInputMethodChanged() {
		UpdateInputMethod();
	}

	/**
	 * Hide input method specific prompts depending on the current input method mode.
	 */
	private void UpdateInputMethod() {
		if (!InputMode.HasInputMethod(InputMode.Method.Touch)) {
			HideAllSwipePrompts();
		}

		// Losing keyboard and gamepad hides all tutorial prompts, including failure ones, and
		// cancels their delays.
		if (!InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad)) {
			HideAllPrompts();
		}
	}

	#endregion

	#region Swipe Prompts

	/**
	 * Shows a context-sensitive swipe prompt.
	 * Hide and remove SwipePromptGuide instances that are no longer valid.
	 */
	private void AutoShowSwipePrompts() {
		// Do not show swipe prompts if input mode is not touch
		if (!InputMode.HasInputMethod(InputMode.Method.Touch) || !Application.isMobilePlatform) {
			return;
		}

		// Get suitable guide for prompting
		SwipePromptGuide guide = GetFirstValidSwipePromptGuide();

		// Hide and remove all swipe prompts that aren't valid anymore
		foreach (SwipePromptGuide g in swipePromptGuides) {
			// Any shown guide other than the suitable one is no longer valid
			if (g != guide && swipePromptInstances.ContainsKey(g)) {
				// remove item at key g
				GameObjectPool<SwipePrompt>.Instance instance = swipePromptInstances[g];
				swipePromptInstances.Remove(g);

				// dispose the instance
				instance.Dispose();
			}
		}

		// Show the swipe prompt for the guide
		ShowSwipePrompt(guide);
	}

	/**
	 * Dispose and remove all instances of SwipePromptGuide that have been pulled from the pool.
	 */
	private void HideAllSwipePrompts() {
		// Dispose all swipe prompt instances
		foreach (var v in swipePromptInstances.Values) {
			v.Dispose();
		}

		// Remove all swipe prompt instances from map
		swipePromptInstances.Clear();
	}

	/**
	 * Shows and configures a swipe prompt instance.
	 * @param{SwipePromptGuide} Guide to show a swipe prompt for.
	 */
	private void ShowSwipePrompt(SwipePromptGuide guide) {
		if (guide == null) {
			return;
		}

		// Already shown for this guide
		if (swipePromptInstances.ContainsKey(guide)) {
			// Fade in again if waiting for idle and shown recently
			if (guide.waitForIdle && Time.time - swipePromptShownTime < swipePromptIdleTime) {
				swipePromptInstances[guide].value.FadeIn(swipePromptIdleTime);
				swipePromptShownTime = Time.time;
			}

			return;
		}

		// Pull a new swipe prompt instance from the pool
		GameObjectPool<SwipePrompt>.Instance instance = swipePromptPool.Auto();

		// Activate GameObject and set its properties
		instance.value.gameObject.SetActive(true);
		// worldPositionStays true keeps the pooled object's world placement when it is reparented.
		instance.value.transform.SetParent(transform, true);

		// Cache the instance in map
		swipePromptInstances[guide] = instance;

		// Update the start and finish 3D coordinates of the swipe prompt
		Piece.PieceState state = Globals.simulator.island.TransformPieceState(guide.pieceState);
		instance.value.start = (state.position + guide.swipeStartOffset).ToVector3();
		instance.value.finish = (state.position + guide.swipeStartOffset + guide.swipeOffset).ToVector3();

		// Fade in the swipe prompt
		instance.value.FadeIn(guide.waitForIdle ? swipePromptIdleTime : 0.0f);
		swipePromptShownTime = Time.time;
	}

	/**
	 * Callback to invoke when an island is reset.
	 * Shows a context-sensitive swipe prompt when an island is reset.
	 * @param{Island} Island that has been reset.
	 */
	private void AutoShowSwipePromptsOnIslandReset(Island island) {
		AutoShowSwipePrompts();
	}

	/**
	 * Callback to invoke when a tree is toppled on the current island.
	 * Shows a context-sensitive swipe prompt when a tree is toppled.
	 * @param{TreeLog} Tree that has been toppled.
	 */
	private void AutoShowSwipePromptsOnTreeChopped(TreeLog tree) {
		AutoShowSwipePrompts();
	}

	/**
	 * Find the first valid SwipePromptGuide instance and return it.
	 * @return{SwipePromptGuide} Returns SwipePromptGuide instance.
	 */
	private SwipePromptGuide GetFirstValidSwipePromptGuide() {
		// Skip if touch/mouse movement is not allowed
		if (!GameState.Has(GameState.Capabilities.AllowsTouchMouseMovement) || !Application.isMobilePlatform) {
			return null;
		}

		// Array order is the priority: the first guide that passes wins and the rest are never
		// shown.
		foreach (SwipePromptGuide guide in swipePromptGuides) {
			// Skip guides for other islands
			if (Globals.simulator.island.id.uid != guide.islandId) {
				continue;
			}

			Piece.PieceState state = Globals.simulator.island.TransformPieceState(guide.pieceState);
			Piece piece = Globals.simulator.island.board.GetPhysicalPieceAt(state.position);

			// Skip if there's no piece or it doesn't match the guide's type and direction
			if (piece == null || piece.type != guide.pieceType || piece.direction != state.direction) {
				continue;
			}

			// Skip if the guide is invalid while the player stands at the swipe start
			if (guide.invalidateWhenPlayerAtSwipeStart &&
				Globals.simulator.player.position == (state.position + guide.swipeStartOffset)) {
				continue;
			}

			return guide;
		}

		return null;
	}

	#endregion

	#region Exhibit Prompt

	/**
	 * Determine whether to show the exhibit prompt.
	 * @return{bool} Returns true if the player has never viewed an exhibit and
	 * there is a viewable exhibit one space north of the player. Returns false otherwise.
	 */
	private bool ShouldShowExhibitPrompt() {
		// Shown only before the first exhibit has been viewed.
		if (progress.profile.exhibitsViewed.Count != 0) {
			return false;
		}

		Landmark landmark = Globals.simulator.board.GetPieceAtFlat<Landmark>(Globals.simulator.player.position + Vector3i.north);
		if (landmark == null || landmark.interactionBehaviour != Landmark.InteractionBehaviour.ViewCaption) {
			return false;
		}

		return true;
	}

	/**
	 * Shows the exhibit prompt if no exhibit prompt coroutine is running and
	 * the player has never viewed an exhibit.
	 */
	private void CheckToShowExhibitPrompt() {
		if (!InputMode.HasInputMethod(InputMode.Method.Keyboard | InputMode.Method.Gamepad)) {
			return;
		}

		// exhibitCoroutine is only ever cleared here, never started, so this check always passes
		// and the prompt shows at once with no delay.
		if (exhibitCoroutine != null) {
			return;
		}

		if (!ShouldShowExhibitPrompt()) {
			return;
		}

		// Showing the exhibit prompt clears every other prompt and all pending delays.
		HideAllPrompts();
		exhibitPrompt.visible = true;
	}

	/**
	 * Waits for the configured delay time.
	 */
	IEnumerator ShowExhibitPrompt() {
		float finish = Time.time + movementExhibitDelay;
		while (Time.time < finish) {
			yield return null;
		}

		exhibitPrompt.visible = true;
		exhibitCoroutine = null;
	}

	/**
	 * Hides the exhibit prompt and stops its coroutine if it is running.
	 */
	private void HideExhibitPrompt() {
		if (exhibitCoroutine != null) {
			StopCoroutine(exhibitCoroutine);
			exhibitCoroutine = null;
		}

		exhibitPrompt.visible = false;
	}

	#endregion
}
