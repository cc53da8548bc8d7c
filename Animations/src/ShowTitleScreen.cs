/*
 * Plays the title-card animation once per profile when a gameplay trigger asks for it. Animation
 * events drive the game state: when the card is shown, the profile is marked, the simulator
 * history is cleared and the game enters TitleScreen; when it is hidden, Gameplay resumes. Undo,
 * redo, leaving a raft or sitting down lower the animator flag and end the camera's title journey.
 */
using UnityEngine;

public class ShowTitleScreen : MonoBehaviour
{
    public Animator animator;
    public Progress progress;

    void OnEnable()
    {
        Events.triggerEvent += OnTriggerEvent;
        Events.animationEvent += OnAnimationEvent;
        Events.undo += StopTitleScreenSequence;
        Events.redo += StopTitleScreenSequence;
        Events.playerStoppedRidingRaft += StopTitleScreenSequence;
        Events.playerStoppedRidingRaft += StopTitleScreenSequence;
        Events.playerStoppedRidingRaft += StopTitleScreenSequence;
        Events.playerSat += StopTitleScreenSequence;
    }

    void OnDisable()
    {
        Events.triggerEvent -= OnTriggerEvent;
        Events.animationEvent -= OnAnimationEvent;
        Events.undo -= StopTitleScreenSequence;
        Events.redo -= StopTitleScreenSequence;
        Events.playerStoppedRidingRaft -= StopTitleScreenSequence;
        Events.playerStoppedRidingRaft -= StopTitleScreenSequence;
        Events.playerStoppedRidingRaft -= StopTitleScreenSequence;
        Events.playerSat -= StopTitleScreenSequence;
    }

    void OnTriggerEvent(string eventName)
    {
        // Triggers outside gameplay, such as while the title screen is up, are ignored.
        if (!GameState.Is(GameState.Gameplay))
            return;

        if (eventName == "Show Title Screen")
            StartTitleScreenSequence();
    }

    private void OnAnimationEvent(string eventName)
    {
        if (eventName == "Title Screen Shown")
        {
            progress.profile.hasSeenTitleCard = true;
            Events.titleCardShown?.Invoke();
            // Clearing here means the history no longer holds steps recorded before the card was
            // shown.
            Globals.simulator.history.Clear();

            GameState.Set(GameState.TitleScreen);
            Globals.simulator.gameplayCamera.SetOriginalPlayerPositionForTitle();
        }
        else if (eventName == "Title Screen Hidden")
        {
            GameState.Set(GameState.Gameplay);
        }
    }

    void StartTitleScreenSequence()
    {
        // Once a profile has seen the card, later triggers do nothing.
        if (progress.profile.hasSeenTitleCard)
            return;

        animator.SetBool("Show", true);
    }

    void StopTitleScreenSequence()
    {
        animator.SetBool("Show", false);
        Globals.simulator.gameplayCamera.EndTitleJourney();
    }
}
