/*
 * Keeps one global current game state, chosen from static State objects that each carry a set of
 * capability flags, and answers queries about it. States are compared by reference in Is, Was and
 * Set, so states with identical flags stay distinct. For example, Intro and DrinkingCoffee differ,
 * as do Editing and Landmarking. The instance property finds an existing GameState component, or
 * creates one on a new GameObject, the first time any static member reads it. Set records the
 * previous state and the frame of the change, then raises Events.gameStateChanged.
 */
using System.Reflection;
using UnityEngine;

public class GameState : MonoBehaviour {
    /// <summary>
    /// Each member is a distinct power of two, so combined values keep separate bits and print as
    /// joined names.
    /// </summary>
    [System.FlagsAttribute]
    public enum Capabilities {
        None                            = 0,

        AllowsKeyboardGamepadMovement   = 1,
        AllowsTouchMouseMovement        = 2,
        UsesGameplayCamera              = 4,
        VisibleHUD                      = 8,
        AllowsSounds                    = 16,
        VisibleFog                      = 32,
        VisibleCursor                   = 64,
        AllowsUndoReset                 = 128,
        AllowsInputQueuing              = 256,
        AllowsPanning                   = 512,
        AllowsParticleEffects           = 1024,
        AllowsWeather                   = 2048
    }

    [System.Serializable]
    public class State {
        /// <summary>
        /// The parameterless constructor leaves this at None (0), so Has returns false for every
        /// query on Editing or Landmarking.
        /// </summary>
        private Capabilities capabilities;

        public State() {}
        public State(Capabilities capabilities) {
            this.capabilities = capabilities;
        }


        /// <summary>
        /// State does not override equality, so this is reference identity, not a comparison of
        /// capability sets.
        /// </summary>
        public bool Is(State state) {
            return state == this;
        }

        public bool Has(Capabilities capabilities) {
            // True if any requested bit is set, not all of them. Menu.Has(VisibleCursor |
            // AllowsPanning) is true because 64 survives the mask, and Has(None) is always false
            // since 0 > 0 fails.
            return (this.capabilities & capabilities) > 0;
        }


        public void ToggleCapability(Capabilities capabilities) {
            // XOR flips each given bit on the shared static State object, so every later check of
            // that state sees the change. Toggling the same flags twice restores them.
            this.capabilities ^= capabilities;
        }


        public override string ToString() {
            // Reflects over GameState's public static fields and returns the name of the field
            // holding this exact object, such as "Menu". A State not stored in one of those fields
            // falls back to the object's type name.
            FieldInfo[] fields = typeof(GameState).GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach (FieldInfo field in fields) {
                if (this == field.GetValue(null)) return field.Name;
            }

            return base.ToString();
        }
    }


    // Standard
    public static readonly State
        Gameplay = new State(
            Capabilities.AllowsKeyboardGamepadMovement |
            Capabilities.AllowsTouchMouseMovement |
            Capabilities.UsesGameplayCamera |
            Capabilities.VisibleHUD |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsUndoReset |
            Capabilities.AllowsPanning |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        Conversing = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        WarpMode = new State(
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects),

        TitleScreen = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsUndoReset |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsPanning |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        RidingRaft = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.VisibleHUD |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsUndoReset |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsPanning |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        RidingRaftForever = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.VisibleHUD |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsUndoReset |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        ViewingCaption = new State(
            Capabilities.AllowsKeyboardGamepadMovement |
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsUndoReset |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsPanning |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        CollectingTrophy = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        DrinkingCoffee = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        EatingPopcorn = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        SittingOnBench = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        Intro = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsInputQueuing |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        Outro = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        OutroNoGameplayCamera = new State(
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        FinishingDemo = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.VisibleCursor |
            Capabilities.AllowsPanning |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        DebugTeleport = new State(
            Capabilities.AllowsSounds |
            Capabilities.VisibleCursor |
            Capabilities.AllowsParticleEffects),

        Menu = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.AllowsSounds |
            Capabilities.VisibleFog |
            Capabilities.VisibleCursor |
            Capabilities.AllowsParticleEffects |
            Capabilities.AllowsWeather),

        Loading = new State(
            Capabilities.UsesGameplayCamera |
            Capabilities.VisibleFog),

        Arranging = new State(
            Capabilities.VisibleFog);


    // Editor
    public static readonly State
        Editing = new State(),

        Landmarking = new State(),

        Testing = new State(
            Capabilities.UsesGameplayCamera),

        Solving = new State(
            Capabilities.UsesGameplayCamera);


    private static GameState instance {
        get {
            if (_instance == null) {
                // Unity's bool conversion on first is false when no GameState is found.
                GameState first = FindObjectOfType < GameState >();
                if (first) _instance = first;
                else {
                    var stateObj = new GameObject("GameState");
                    // The created object is moved to the top of the scene hierarchy.
                    stateObj.transform.SetAsFirstSibling();
                    // AddComponent runs Awake and OnEnable before _instance is assigned, so the
                    // duplicate check in OnEnable passes for this component.
                    _instance = stateObj.AddComponent<GameState>();
                }
            }

            return _instance;
        }
    }

    private static GameState _instance = null;

    private State currentState;
    private State previousState;
    private int frameStateChanged;


    public static State Current => instance.currentState;
    public static State Previous => instance.previousState;
    /// <summary>
    /// True only during the frame of the last Set that changed state, or the frame Awake ran.
    /// </summary>
    public static bool RecentlyChanged => instance.frameStateChanged == Time.frameCount;


    /// <summary>
    /// previousState stays null here, so Was returns false for every named state until the first
    /// real Set.
    /// </summary>
    void Awake() {
        currentState = Gameplay;
        frameStateChanged = Time.frameCount;
    }

    void OnEnable() {
        // Detection depends on _instance already being set. A duplicate enabled before the first
        // read of instance is not caught here.
        if (_instance != null && _instance != this) {
            enabled = false;
            Debug.LogError("Detected multiple GameState instances", this);
            return;
        }
    }


    /// <summary>
    /// Reference comparison: Is(Intro) is false while in DrinkingCoffee even though their flags
    /// match.
    /// </summary>
    public static bool Is(State state) {
        return instance.currentState == state;
    }

    public static bool Was(State state) {
        return instance.previousState == state;
    }

    /// <summary>
    /// Uses State.Has, so any one of the requested bits is enough.
    /// </summary>
    public static bool Has(Capabilities capabilities) {
        return instance.currentState.Has(capabilities);
    }


    public static void Set(State state) {
        // Setting the current state again returns early. From Gameplay, Set(Menu) makes Previous
        // Gameplay, and a second Set(Menu) leaves Previous, the change frame and the event
        // untouched.
        if (instance.currentState == state) return;

        instance.previousState = instance.currentState;
        instance.currentState = state;
        instance.frameStateChanged = Time.frameCount;

        // Raised after all fields are updated, so listeners read the new Current and Previous. The
        // null-conditional call skips the event when there are no subscribers.
        Events.gameStateChanged?.Invoke();
    }
}
