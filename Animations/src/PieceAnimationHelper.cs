/*
 * Animation event target for piece animations, reached by name from clip events such as Finish,
 * Trigger, Impact, Setup and Stutter. Each event raises the matching C# event or acts on one of
 * the log or raft tweeners. On Awake, each clip of the animator gets a Finish event placed at its
 * exact end. Update tracks how far the current state has run past its end and advances the
 * stutterer. Reset clears all subscribers and tweeners so a pooled helper can be reused.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PieceAnimationHelper : MonoBehaviour {
  // ------------------------------------------------------------ Serialized

  public Animator animator;

  public LogTweener log1;
  public LogTweener log2;
  public LogTweener log3;
  public RaftTweener raft1;

  [SerializeField]
  private Stutterer stutterer;

  // --------------------------------------------------------------- Events

  public event Events.VoidEvent onFinish;
  public event Events.VoidEvent onTrigger;
  public event Events.VoidEvent onImpact;
  public event Events.VoidEvent onSetup;
  public event Events.VoidEvent onStutter;
  public event Events.VoidEvent midStutter;

  // ------------------------------------------------------------ Properties

  public float leftOverTime { get;
    private set;
  }

  /// <summary>
  /// Static, so only the first helper to wake patches the clips; every later instance skips the
  /// patch, even one with a different controller.
  /// </summary>
  private static bool addedFinishEvents;

  void Awake() {
    SetupFinishEvents();
  }

  void SetupFinishEvents() {
    if (addedFinishEvents) {
      return;
    }

    addedFinishEvents = true;

    foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips) {
      AnimationEvent[] events = clip.events;
      bool added = false;

      // Searches from the end, so only the last Finish event is moved to the clip's end.
      for (int i = events.Length - 1; i >= 0; i--) {
        AnimationEvent evt = events[i];

        if (evt.functionName == "Finish") {
          // The animator gets to the final frame 1 frame earlier, yay
          // low frame rate
          added = true;
          evt.time = clip.length;
          // clip.events returns a copy, so the edited array must be assigned back for the new time
          // to take effect.
          clip.events = events;

          break;
        }
      }

      // Clips without a Finish event get one at their end, so onFinish fires for every clip.
      if (!added) {
        clip.AddEvent(
          new AnimationEvent {
            time = clip.length,
            functionName = "Finish"
          }
        );
      }
    }
  }

  public void EnableLog2() {
    log2.enabled = true;
  }

  public void EnableLog3() {
    log3.enabled = true;
  }

  public void Log1EnteredWater() {
    PieceAnimations.LogEnteredWater(log1.log);
  }

  public void Log2EnteredWater() {
    PieceAnimations.LogEnteredWater(log2.log);
  }

  public void Log3EnteredWater() {
    PieceAnimations.LogEnteredWater(log3.log);
  }

  public void RaftEnteredWater() {
    PieceAnimations.RaftEnteredWater();
  }

  public void Finish() {
    onFinish?.Invoke();
  }

  public void Trigger() {
    onTrigger?.Invoke();
  }

  public void Impact() {
    onImpact?.Invoke();
  }

  public void Setup() {
    onSetup?.Invoke();
  }

  public void UpdateTransforms() {
    log1.UpdateLogTransforms();
    log2.UpdateLogTransforms();
    log3.UpdateLogTransforms();
    raft1.UpdateRaftTransforms();
  }

  public void Reset() {
    // Drops all subscribers so a reused helper cannot call back into the code that used it before.
    onFinish = null;
    onTrigger = null;
    onImpact = null;
    onSetup = null;
    onStutter = null;
    midStutter = null;

    log1.Reset();
    log2.Reset();
    log3.Reset();
    raft1.Reset();

    // Logs 2 and 3 stay off until the animation's EnableLog2 and EnableLog3 events turn them on.
    log2.enabled = false;
    log3.enabled = false;

    if (animator != null) {
      animator.enabled = true;

      animator.StopPlayback();

      animator.speed = 1f;
      animator.SetFloat(AKEY.speed, 1f);
    }
  }

  public void Stutter() {
    stutterer.Restart();
    onStutter?.Invoke();
  }

  public void PlaySound(Sounds.Sound sound) {
    // Sounds are suppressed while PieceAnimator is finishing.
    if (PieceAnimator.finishing) {
      return;
    }

    sound.Play();
  }

  public void StopSoundAtEndOfNextFrame(Sounds.Looping sound) {
    sound.StopAtEndOfNextFrame();
  }

  void Update() {
    AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

    // Time past the end of the current state plus this frame's delta; it is negative before the
    // end. Example: length 2, normalizedTime 1.05 and delta 0.02 give 2.1 - 2 + 0.02 = 0.12.
    leftOverTime = state.normalizedTime * state.length - state.length + Time.deltaTime;

    stutterer.Update(Time.deltaTime);

    // midStutter fires on every frame that the stutterer runs with positive speed, not just once.
    if (stutterer.running && stutterer.speed > 0f) {
      midStutter?.Invoke();
    }
  }
}
