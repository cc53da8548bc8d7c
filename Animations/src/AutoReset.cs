/*
 * Resets progress after the player has acted and then stopped pressing keys for a while, and lets
 * Escape request a reset that a second Escape confirms. Update reads the keys each frame and
 * starts or stops two coroutines: an idle countdown that ends in a reset, and a manual
 * confirmation window. Both coroutines share one background and text, so stopping either one hides
 * them. ResetProgress clears hasMovedSinceReset, which keeps the idle countdown off until the next
 * Events.playerActed.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AutoReset : MonoBehaviour {
  public SoundLibrary sounds;
  public Progress progress;
  public Resetter resetter;
  public Image background;
  public TextMeshProUGUI text;
  public float totalTime;
  public float visibleTime;
  public string resetWarning;

  public float manualResetVisibleTime;
  public string manualResetConfirmation;

  /// <summary>
  /// Handles of the running coroutines. Null means that coroutine is not running, and Update and
  /// the Stop methods use this as their state.
  /// </summary>
  IEnumerator countDown;
  IEnumerator manualResetCountDown;
  bool hasMovedSinceReset;

  void OnEnable() {
    hasMovedSinceReset = false;
    StopCountDown();
    Events.playerActed += OnPlayerActed;
  }

  void OnDisable() {
    StopCountDown();
    Events.playerActed -= OnPlayerActed;
  }

  void Update() {
    // Shift+Escape fails this test and falls into the anyKeyDown branch, which cancels both
    // countdowns. Escape during the confirmation window resets progress. Escape while the idle
    // warning is showing only cancels the warning.
    if (Input.GetKeyDown(KeyCode.Escape) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)) {
      if (manualResetCountDown != null) {
        StopCountDown();
        StopManualResetCountDown();
        ResetProgress();
      } else if (countDown != null && background.gameObject.activeSelf) {
        StopCountDown();
      } else {
        StartManualResetCountDown();
      }
    } else if (Input.anyKeyDown) {
      StopCountDown();
      StopManualResetCountDown();
    } else if (hasMovedSinceReset && !Input.anyKey && countDown == null) {
      StartCountDown();
    }
  }

  void OnPlayerActed() {
    hasMovedSinceReset = true;
  }

  void StopCountDown() {
    if (countDown != null) {
      StopCoroutine(countDown);
      countDown = null;
      background.gameObject.SetActive(false);
      text.gameObject.SetActive(false);
    }
  }

  void StopManualResetCountDown() {
    if (manualResetCountDown != null) {
      StopCoroutine(manualResetCountDown);
      manualResetCountDown = null;
      background.gameObject.SetActive(false);
      text.gameObject.SetActive(false);
    }
  }

  void StartCountDown() {
    StopCountDown();
    StartCoroutine(countDown = CountDownToReset());
  }

  void StartManualResetCountDown() {
    StopCountDown();
    StopManualResetCountDown();
    StartCoroutine(manualResetCountDown = ManualResetCountDown());
  }

  /// <summary>
  /// The silent phase counts unscaled time, so timeScale does not stretch it. With totalTime 60 and
  /// visibleTime 5, about 55 seconds pass before anything is shown.
  /// </summary>
  IEnumerator CountDownToReset() {
    float time = totalTime;
    while (time > visibleTime) {
      time -= Time.unscaledDeltaTime;
      yield return null;
    }

    // The idle warning takes the shared UI over from any open confirmation window.
    StopManualResetCountDown();
    background.gameObject.SetActive(true);
    text.gameObject.SetActive(true);

    float previousDisplayTime = float.PositiveInfinity;
    while (time > 0) {
      // Ceil gives the whole seconds left, so 4.3 shows as 5. Starting previousDisplayTime at
      // infinity makes the first pass always draw. After that, text and sound change only when the
      // number changes: 5 down to 1, one beep each.
      float displayTime = Mathf.Ceil(time);
      if (displayTime != previousDisplayTime) {
        text.text = String.Format(resetWarning, displayTime);
        sounds.resetWarningSound.Play();
        previousDisplayTime = displayTime;
      }

      time -= Time.unscaledDeltaTime;
      yield return null;
    }

    StopCountDown();
    ResetProgress();
  }

  IEnumerator ManualResetCountDown() {
    float time = manualResetVisibleTime;
    background.gameObject.SetActive(true);
    text.gameObject.SetActive(true);
    text.text = manualResetConfirmation;
    while (time > 0) {
      time -= Time.unscaledDeltaTime;
      yield return null;
    }

    StopManualResetCountDown();
  }

  void ResetProgress() {
    // Passes progress.Delete to resetter.Transition as a delegate.
    resetter.Transition(progress.Delete);
    hasMovedSinceReset = false;
  }
}
