/*
 * Runs a coffee-hut sequence as a small state machine. Pour stores the hut, sets Pouring and the
 * DrinkingCoffee game state, and starts the player's pour. A "Poured Coffee" animation event then
 * moves to Drinking and returns the game state to Gameplay. The next player action ends drinking,
 * resets the cup and clears the hut. Both event subscriptions are held only while the component is
 * enabled.
 */
using UnityEngine;
using Anigra;

public class CoffeeHutManager : MonoBehaviour
{
    CoffeeHut coffeeHut;

    enum State
    {
        None, 
        Pouring,
        Drinking
    }
    /// <summary>
    /// None means idle; active and IsActing both report any state other than None.
    /// </summary>
    State state;

    public bool active
    {
        get { return state != State.None; }
    }

    void OnEnable()
    {
        Events.animationEvent += OnAnimationEvent;
        Events.playerActed += OnPlayerActed;
    }

    void OnDisable()
    {
        Events.animationEvent -= OnAnimationEvent;
        Events.playerActed -= OnPlayerActed;
    }

    void OnAnimationEvent(string e)
    {
        if (GameState.Is(GameState.DrinkingCoffee))
        {
            // Any other animation event, or this one outside Pouring, is ignored.
            if (state == State.Pouring)
            {
                if (e == "Poured Coffee")
                {
                    state = State.Drinking;
                    Globals.simulator.sounds.playerDrinkingCoffee.Play();

                    GameState.Set(GameState.Gameplay);//shouldn't need this but just in case we get stuck
                }
            }
        }
    }

    void OnPlayerActed()
    {
        if (state == State.Drinking)
        {
            Globals.simulator.sounds.playerDrinkingCoffee.Stop();
            Globals.simulator.sounds.playerDrinkingCoffeeStop.Play();//(this may need some sort of leway if we're "undoing" a pour, but the player should never probably be able to intervene anyway)

            // Moves the particle system to the cup before emitting one particle, then reparents
            // the cup under the hut and hides it.
            coffeeHut.cupParticle.transform.position = coffeeHut.cup.transform.position;

            coffeeHut.cupParticle.Emit(1);

            coffeeHut.cup.transform.SetParent(coffeeHut.transform, false);
            coffeeHut.cup.SetActive(false);

            coffeeHut = null;
            state = State.None;

            Events.playerStoppedDrinkingCoffee?.Invoke();
        }
    }

    public void Pour(CoffeeHut coffeeHut)
    {
        // A repeated Pour while the DrinkingCoffee game state holds is ignored, so the stored hut
        // isn't replaced mid-pour.
        if (GameState.Is(GameState.DrinkingCoffee))
        {
            return;
        }

        this.coffeeHut = coffeeHut;
        this.state = State.Pouring;

        Globals.simulator.player.PourCoffee(coffeeHut.cup);//Player just calls "Play" on animation

        GameState.Set(GameState.DrinkingCoffee);

        Events.playerStartedDrinkingCoffee?.Invoke();
    }

    public bool IsPouring()
    {
        return state == State.Pouring;
    }

    public bool IsDrinking()
    {
        return state == State.Drinking;
    }

    public bool IsActing()
    {
        return state != State.None;
    }
}
