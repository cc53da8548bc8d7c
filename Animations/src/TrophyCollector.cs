/*
 * Drives the trophy collection sequence as a small state machine that advances only while the game
 * state is CollectingTrophy. Collect starts the fire animation and the player's collection. Update
 * moves to Idle once the player stops grabbing, to Pocketing on a button press or mouse release,
 * and back to gameplay once pocketing ends. A fireworks burst shows the plaque, and leaving the
 * collecting state hides it and stows the trophy under its collectible.
 */
using UnityEngine;

public class TrophyCollector : MonoBehaviour
{
    private enum State
    {
        None,
        Collecting,
        Idle,
        Pocketing,
    }

    public Animator plaqueAnimator;

    private TrophyCollectible collectible;
    /// <summary>
    /// None means no sequence is running; it is set only after pocketing completes.
    /// </summary>
    private State state;

    private void OnEnable()
    {
        Events.fireworksBurst += OnFireworksBurst;
        Events.gameStateChanged += OnGameStateChanged;
    }

    private void OnDisable()
    {
        Events.fireworksBurst -= OnFireworksBurst;
        Events.gameStateChanged -= OnGameStateChanged;
    }

    public void Collect(TrophyCollectible collectible)
    {
        // A second call while a trophy is already being collected is ignored, so the current
        // collectible is kept.
        if (GameState.Is(GameState.CollectingTrophy))
            return;

        this.collectible = collectible;
        state = State.Collecting;

        collectible.animator.Play("Fire", -1, 0.0f);
        Globals.simulator.player.CollectTrophy(collectible);
        GameState.Set(GameState.CollectingTrophy);
    }

    private void OnGameStateChanged()
    {
        // Cleanup runs only when GameState.Was reports that the previous state was
        // CollectingTrophy.
        if (!GameState.Was(GameState.CollectingTrophy))
            return;

        // The plaque is hidden here if it is still visible, so leaving the state by any route
        // closes it.
        if (plaqueAnimator.GetBool("Visible"))
        {
            plaqueAnimator.SetBool("Visible", false);
            Events.trophyPlaqueHidden?.Invoke();
        }

        collectible.trophy.transform.SetParent(collectible.transform);
        collectible.trophy.SetActive(false);
        collectible = null;
    }

    private void OnFireworksBurst()
    {
        // Bursts are ignored in None and Pocketing, so a late burst cannot reopen the plaque while
        // the trophy is being pocketed.
        if (state == State.Collecting || state == State.Idle)
        {
            ShowPlaque();
        }
    }

    private void Update()
    {
        if (!GameState.Is(GameState.CollectingTrophy))
            return;

        switch (state)
        {
            case State.Collecting:
                UpdateCollecting();
                break;
            case State.Idle:
                UpdateIdle();
                break;
            case State.Pocketing:
                UpdatePocketing();
                break;
        }
    }

    private void UpdateCollecting()
    {
        if (Globals.simulator.player.grabbingTrophy)
            return;

        state = State.Idle;
    }

    private void UpdateIdle()
    {
        // Holding any of these three buttons, or releasing the left mouse button below, starts
        // pocketing.
        if (Globals.rewired.GetButton("Cancel") || Globals.rewired.GetButton("Submit") || Globals.rewired.GetButton("Menu"))
        {
            PocketTrophy();
        }

        if (Input.GetMouseButtonUp(0))
        {
            PocketTrophy();
        }
    }

    private void UpdatePocketing()
    {
        // The sequence ends only after the player stops reporting pocketingTrophy.
        if (Globals.simulator.player.pocketingTrophy)
            return;

        state = State.None;
        GameState.Set(GameState.Gameplay);
    }

    private void ShowPlaque()
    {
        state = State.Idle;
        plaqueAnimator.SetBool("Visible", true);
        Events.trophyPlaqueShown?.Invoke();
    }

    private void PocketTrophy()
    {
        state = State.Pocketing;
        Globals.simulator.player.PocketTrophy(collectible);
        plaqueAnimator.SetBool("Visible", false);
        Events.trophyPlaqueHidden?.Invoke();
    }
}
