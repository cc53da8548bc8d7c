/*
 * Runs popcorn eating as a three-step state machine. Grab stores the hut, starts the player's grab
 * and sets the game state to EatingPopcorn. The "Took Popcorn" animation event then moves to
 * Eating and restores Gameplay. The next player action ends the sequence: it bursts a particle at
 * the bag, hides the bag back under its hut and clears the stored hut.
 */
using UnityEngine;

public class PopcornHutManager : MonoBehaviour {
    enum State {
        None,
        Grabbing,
        Eating,
    }
    private PopcornHut popcornHut;
    private State state;

    /// <summary>
    /// Matches IsActing: true while grabbing or eating.
    /// </summary>
    public bool active => state != State.None;

    void OnEnable() {
        Events.animationEvent += OnAnimationEvent;
        Events.playerActed += OnPlayerActed;
    }

    void OnDisable() {
        Events.animationEvent -= OnAnimationEvent;
        Events.playerActed -= OnPlayerActed;
    }

    void OnAnimationEvent(string e) {
        // Requiring EatingPopcorn limits this event to a grab that Grab started.
        if (GameState.Is(GameState.EatingPopcorn) && state == State.Grabbing && e == "Took Popcorn") {
            state = State.Eating;
            Globals.simulator.sounds.playerEatingPopcorn.Play();
            GameState.Set(GameState.Gameplay);
        }
    }

    void OnPlayerActed() {
        if (state == State.Eating) {
            Globals.simulator.sounds.playerEatingPopcorn.Stop();
            Globals.simulator.sounds.playerEatingPopcornStop.Play();
            popcornHut.bagParticle.transform.position = popcornHut.bag.transform.position;
            popcornHut.bagParticle.Emit(1);
            // Passing false keeps the bag's local transform values, now relative to the hut.
            popcornHut.bag.transform.SetParent(popcornHut.transform, false);
            popcornHut.bag.SetActive(false);
            popcornHut = null;
            state = State.None;
            Events.playerStoppedEatingPopcorn?.Invoke();
        }
    }

    public void Grab(PopcornHut popcornHut) {
        // A repeat call during a grab returns early and leaves the stored hut and state unchanged.
        if (GameState.Is(GameState.EatingPopcorn)) {
            return;
        }
        this.popcornHut = popcornHut;
        state = State.Grabbing;
        Globals.simulator.player.GrabPopcorn(popcornHut.bag);
        GameState.Set(GameState.EatingPopcorn);
        Events.playerStartedEatingPopcorn?.Invoke();
    }

    public bool IsGrabbing() {
        return state == State.Grabbing;
    }

    public bool IsEating() {
        return state == State.Eating;
    }

    public bool IsActing() {
        return state != State.None;
    }
}
