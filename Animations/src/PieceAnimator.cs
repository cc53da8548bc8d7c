/*
 * Schedules PieceAnimation objects. Each one is played at once, or held until another animation
 * finishes, until another fires a trigger (optionally for one piece), or until a returned callback
 * is called. Play subscribes to each animation's finish and trigger events. When an animation
 * finishes, OnFinish releases everything waiting on its trigger, then starts the animations
 * chained to its finish. Lists of animations whose start condition is not yet known are kept on a
 * stack, and are later assigned to a queue, played or discarded.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PieceAnimator : MonoBehaviour {
	public delegate void PieceAnimationEvent(PieceAnimation animation);
	public PieceAnimationEvent onPlay;

	/// <summary>
	/// Step shared by the running animations; it is set in Update just before onUpdate, so every
	/// listener sees the same value in a frame.
	/// </summary>
	public static float deltaTime;
	/// <summary>
	/// Cleared on enable; PieceAnimations skips impact sounds while it is set.
	/// </summary>
	public static bool finishing;

	public delegate void VoidEvent();
	public static VoidEvent onUpdate;

	public int maximumFinishIterations = 1000;

	private List<PieceAnimation> animations;
	private List<PieceAnimation> animationAncestorsToStop;
	/// <summary>
	/// Pairs of a waiting animation and the animation whose finish starts it.
	/// </summary>
	private List<PieceAnimationWithFinisher> animationsToPlayAfterAnotherFinishes;
	/// <summary>
	/// Waiting animations, each with the trigger they wait on and an optional piece filter.
	/// </summary>
	private List<PieceAnimationWithTrigger> animationsWithTriggers;

	private List<List<PieceAnimation>> animationListsAssignedWithCallback;
	/// <summary>
	/// Stack of lists being built; the last entry is the top.
	/// </summary>
	private List<List<PieceAnimation>> unassignedAnimationLists;

	/// <summary>
	/// One animation per grid cell; a later Register at the same cell replaces the earlier one.
	/// </summary>
	private Dictionary<Vector3i, PieceAnimation> animationsByPosition;

	[SerializeField] private PieceAnimationHelperPool helpers;
	[SerializeField] private SoundLibrary sounds;

	private struct PieceAnimationWithFinisher {
		public PieceAnimation animation;
		public PieceAnimation finished;

		public PieceAnimationWithFinisher(PieceAnimation animation, PieceAnimation finished) {
			this.animation = animation;
			this.finished = finished;
		}
	}

	private struct PieceAnimationWithTrigger {
		public PieceAnimation animation;
		public PieceAnimation trigger;
		public Piece piece;

		public PieceAnimationWithTrigger(PieceAnimation animation, PieceAnimation trigger, Piece piece) {
			this.animation = animation;
			this.trigger = trigger;
			this.piece = piece;
		}
	}

	public delegate List<PieceAnimation> Callback();

	void OnEnable() {
		finishing = false;

		animations = new List<PieceAnimation>();
		animationAncestorsToStop = new List<PieceAnimation>();
		animationsToPlayAfterAnotherFinishes = new List<PieceAnimationWithFinisher>();
		animationsWithTriggers = new List<PieceAnimationWithTrigger>();

		animationListsAssignedWithCallback = new List<List<PieceAnimation>>();
		unassignedAnimationLists = new List<List<PieceAnimation>>();

		animationsByPosition = new Dictionary<Vector3i, PieceAnimation>(32);
	}

	void OnDisable() {
		if (!Globals.quitting) {
			StopAll();
		}
	}

	void Update() {
		deltaTime = Time.deltaTime;

		onUpdate?.Invoke();
	}

	/// <summary>
	/// Unsubscribes first, so the finished animation raises nothing further here. Calling OnTrigger
	/// with a null piece releases every waiter on this animation's trigger, so dependants still
	/// start even if the trigger never fired.
	/// </summary>
	private void OnFinish(PieceAnimation finished) {
		finished.onFinish -= OnFinish;
		finished.onTrigger -= OnTrigger;
		finished.Unbind();

		animations.Remove(finished);

		OnTrigger(finished, null);

		// The i-- after RemoveAt keeps the entry that slides into this index from being skipped.
		for (int i = 0; i < animationsToPlayAfterAnotherFinishes.Count; i++) {
			PieceAnimationWithFinisher animationToPlayAfterAnotherFinishes = animationsToPlayAfterAnotherFinishes[i];

			if (animationToPlayAfterAnotherFinishes.finished == finished) {
				animationsToPlayAfterAnotherFinishes.RemoveAt(i);
				i--;

				PieceAnimation animation = animationToPlayAfterAnotherFinishes.animation;
				// The chained animation starts as far in as the finished one overran; for example,
				// a leftOverTime of 0.02 gives a startTime of 0.02, and a negative value is raised
				// to 0.
				animation.startTime = Mathf.Max(0.0f, finished.leftOverTime);

				Play(animation);
			}
		}
	}

	/// <summary>
	/// A waiter matches when its trigger is this one and either side has no piece or both pieces
	/// are the same. A waiter for piece A ignores a trigger for piece B, but starts on a trigger
	/// for A or for null.
	/// </summary>
	private void OnTrigger(PieceAnimation trigger, Piece piece) {
		for (int x = 0; x < animationsWithTriggers.Count; x++) {
			PieceAnimationWithTrigger animationWithTrigger = animationsWithTriggers[x];

			if (animationWithTrigger.trigger == trigger) {
				if (animationWithTrigger.piece == null || piece == null || animationWithTrigger.piece == piece) {
					animationsWithTriggers.RemoveAt(x);
					x--;

					PieceAnimation animation = animationWithTrigger.animation;

					Play(animation);
				}
			}
		}
	}

	/// <summary>
	/// Subscribes before Play, so a finish or trigger raised during Play already reaches OnFinish
	/// and OnTrigger.
	/// </summary>
	public void Play(PieceAnimation animation, float leftOverTime = 0) {
		animation.helpers = helpers;
		animation.sounds = sounds;

		animation.onFinish += OnFinish;
		animation.onTrigger += OnTrigger;

		animations.Add(animation);

		animation.Bind();
		animation.Play();

		onPlay?.Invoke(animation);
	}

	public void Play(List<PieceAnimation> animations) {
		foreach (PieceAnimation animation in animations) {
			Play(animation);
		}
	}

	/// <summary>
	/// Only records the waiter and binds; the animation joins the playing list when OnTrigger plays
	/// it.
	/// </summary>
	public void PlayOnTrigger(PieceAnimation animation, PieceAnimation trigger, Piece piece) {
		animationsWithTriggers.Add(new PieceAnimationWithTrigger(animation, trigger, piece));

		animation.Bind();
	}

	public void PlayOnTrigger(List<PieceAnimation> animations, PieceAnimation trigger, Piece piece) {
		foreach (PieceAnimation animation in animations) {
			PlayOnTrigger(animation, trigger, piece);
		}
	}

	public void PlayOnFinish(PieceAnimation animation, PieceAnimation previous) {
		animationsToPlayAfterAnotherFinishes.Add(new PieceAnimationWithFinisher(animation, previous));

		animation.Bind();
	}

	public void PlayOnFinish(List<PieceAnimation> animations, PieceAnimation previous) {
		foreach (PieceAnimation animation in animations) {
			PlayOnFinish(animation, previous);
		}
	}

	/// <summary>
	/// The returned delegate stops tracking the list for IsQueuedWithCallback, plays every
	/// animation in it and returns that same list.
	/// </summary>
	public Callback PlayOnCallback(List<PieceAnimation> animations) {
		animationListsAssignedWithCallback.Add(animations);

		return delegate() {
			animationListsAssignedWithCallback.Remove(animations);

			Play(animations);

			return animations;
		};
	}

	private void Stop(PieceAnimation animation) {
		animation.Stop();
	}

	/// <summary>
	/// Follows a waiting animation back to the animation it finally depends on, and adds that one
	/// if it is playing. Finish dependencies are checked before trigger ones. For example, if C
	/// waits on B's finish, B waits on A's trigger and A is playing, A is added once. If the chain
	/// ends at an animation that is neither playing nor queued, nothing is added.
	/// </summary>
	private void AddAnimationOrAncestorsToList(PieceAnimation animation, List<PieceAnimation> animations) {
		if (IsPlaying(animation)) {
			animations.AddOnce(animation);
		} else {
			PieceAnimation animationToFinishBeforePlaying = GetAnimationToFinishBeforePlaying(animation);

			if (animationToFinishBeforePlaying != null) {
				AddAnimationOrAncestorsToList(animationToFinishBeforePlaying, animations);
			} else {
				PieceAnimation animationToTriggerBeforePlaying = GetAnimationToTriggerBeforePlaying(animation);

				if (animationToTriggerBeforePlaying != null) {
					AddAnimationOrAncestorsToList(animationToTriggerBeforePlaying, animations);
				}
			}
		}
	}

	public void StopAll() {
		Stop(animations);
	}

	/// <summary>
	/// Removes every entry that pairs this animation with this trigger, and unbinds the animation
	/// once for each entry removed.
	/// </summary>
	public void CancelPlayOnTrigger(PieceAnimation animation, PieceAnimation trigger) {
		for (int x = 0; x < animationsWithTriggers.Count; x++) {
			PieceAnimationWithTrigger animationWithTrigger = animationsWithTriggers[x];

			if (animationWithTrigger.animation == animation && animationWithTrigger.trigger == trigger) {
				animationsWithTriggers.RemoveAt(x);
				x--;

				animation.Unbind();
			}
		}
	}

	/// <summary>
	/// Returns the trigger of the first matching waiter only.
	/// </summary>
	private PieceAnimation GetAnimationToTriggerBeforePlaying(PieceAnimation animation) {
		foreach (PieceAnimationWithTrigger waitingAnimationWithTrigger in animationsWithTriggers) {
			if (waitingAnimationWithTrigger.animation == animation) {
				return waitingAnimationWithTrigger.trigger;
			}
		}

		return null;
	}

	private PieceAnimation GetAnimationToFinishBeforePlaying(PieceAnimation animation) {
		foreach (PieceAnimationWithFinisher waitingAnimationAfterAnotherFinishes in animationsToPlayAfterAnotherFinishes) {
			if (waitingAnimationAfterAnotherFinishes.animation == animation) {
				return waitingAnimationAfterAnotherFinishes.finished;
			}
		}

		return null;
	}

	public void ClearUnassignedAnimations() {
		unassignedAnimationLists.Clear();
	}

	public void PushUnassignedAnimationList() {
		unassignedAnimationLists.Add(new List<PieceAnimation>());
	}

	/// <summary>
	/// Returns the top list without removing it; when the stack is empty, it logs an error and
	/// returns null.
	/// </summary>
	public List<PieceAnimation> PeekUnassignedAnimationList() {
		int last = unassignedAnimationLists.Count - 1;

		if (last < 0) {
			Debug.LogError("No animation list to peek");

			return null;
		}

		return unassignedAnimationLists[last];
	}

	private List<PieceAnimation> PopUnassignedAnimationList() {
		int last = unassignedAnimationLists.Count - 1;

		if (last < 0) {
			Debug.LogError("No animation list to pop");

			return null;
		}

		List<PieceAnimation> list = unassignedAnimationLists[last];

		unassignedAnimationLists.RemoveAt(last);

		return list;
	}

	public void AssignAnimationsOnTrigger(PieceAnimation trigger, Piece piece = null) {
		PlayOnTrigger(PopUnassignedAnimationList(), trigger, piece);
	}

	public void AssignAnimationsOnFinish(PieceAnimation previous) {
		PlayOnFinish(PopUnassignedAnimationList(), previous);
	}

	public Callback AssignAnimationsOnCallback() {
		return PlayOnCallback(PopUnassignedAnimationList());
	}

	/// <summary>
	/// Pops the top list and removes any finish or trigger waiters for its animations, so they
	/// never start.
	/// </summary>
	public void DiscardUnassignedAnimations() {
		List<PieceAnimation> unassignedAnimationList = PopUnassignedAnimationList();

		animationsToPlayAfterAnotherFinishes.RemoveAll(animationToPlayAfterAnotherFinishes => unassignedAnimationList.Contains(animationToPlayAfterAnotherFinishes.animation));
		animationsWithTriggers.RemoveAll(animationWithTrigger => unassignedAnimationList.Contains(animationWithTrigger.animation));
	}

	public void PlayUnassignedAnimations() {
		Play(PopUnassignedAnimationList());
	}

	/// <summary>
	/// Adds the animation to the top list, so a list must have been pushed first; it waits there
	/// until that list is assigned, played or discarded.
	/// </summary>
	public void PlayOnUnknown(PieceAnimation animation) {
		PeekUnassignedAnimationList().Add(animation);

		animation.Bind();
	}

	/// <summary>
	/// Waiters on originalTrigger now wait on updatedTrigger. Entries are structs, so each match is
	/// replaced with a new value rather than edited in place.
	/// </summary>
	public void SwapTriggers(PieceAnimation originalTrigger, PieceAnimation updatedTrigger) {
		for (int i = 0; i < animationsWithTriggers.Count; i++) {
			PieceAnimationWithTrigger animationWithTrigger = animationsWithTriggers[i];

			if (animationWithTrigger.trigger == originalTrigger) {
				animationsWithTriggers[i] = new PieceAnimationWithTrigger(animationWithTrigger.animation, updatedTrigger, animationWithTrigger.piece);
			}
		}
	}

	public bool IsPlayingAnything() {
		return animations.Count > 0;
	}

	public bool IsPlaying(PieceAnimation animation) {
		if (animation == null) {
			return false;
		}

		foreach (PieceAnimation playingAnimation in animations) {
			if (playingAnimation == animation) {
				return true;
			}
		}

		return false;
	}

	public bool IsQueuedOnTrigger(PieceAnimation animation) {
		if (animation == null) {
			return false;
		}

		return GetAnimationToTriggerBeforePlaying(animation) != null;
	}

	public bool IsQueuedOnFinish(PieceAnimation animation) {
		if (animation == null) {
			return false;
		}

		return GetAnimationToFinishBeforePlaying(animation) != null;
	}

	public bool IsQueuedWithCallback(PieceAnimation animation) {
		if (animation == null) {
			return false;
		}

		foreach (List<PieceAnimation> callbackAnimations in animationListsAssignedWithCallback) {
			if (callbackAnimations.Contains(animation)) {
				return true;
			}
		}

		return false;
	}

	public bool IsQueued(PieceAnimation animation) {
		return IsQueuedOnTrigger(animation) || IsQueuedOnFinish(animation) || IsQueuedWithCallback(animation);
	}

	public bool IsPlayingOrQueued(PieceAnimation animation) {
		return IsPlaying(animation) || IsQueued(animation);
	}

	public void Register(PieceAnimation pieceAnimation, Vector3i position) {
		animationsByPosition[position] = pieceAnimation;
	}

	/// <summary>
	/// Removes the entry only if it still points at this animation, so an animation that
	/// deregisters after another took its cell leaves the newer entry in place.
	/// </summary>
	public void Deregister(PieceAnimation pieceAnimation, Vector3i position) {
		if (animationsByPosition.ContainsKey(position) && animationsByPosition[position] == pieceAnimation) {
			animationsByPosition.Remove(position);
		}
	}

	/// <summary>
	/// Stops the registered animation, if any; this method does not remove the map entry.
	/// </summary>
	public void StopAt(Vector3i position) {
		if (animationsByPosition.TryGetValue(position, out PieceAnimation animation)) {
			animation.Stop();
		}
	}
}
