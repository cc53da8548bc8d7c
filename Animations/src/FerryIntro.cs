/*
 * Runs the opening ferry sequence as a three-state machine. The setupForIntro event spawns the
 * starting island and seats the player in playerContainer, moving to PreIntro. A switch from Menu
 * to Gameplay then plays the Intro trigger and boat sound. LeaveFerry drops the player at the
 * landmark, clears history, saves and returns to Gameplay. Load resets the state to None and hides
 * the ferry. The static instance, set by the most recently enabled component, backs Queued.
 */
using UnityEngine;

public class FerryIntro : MonoBehaviour {
    /// <summary>
    /// True only between SetupForIntro and StartIntro.
    /// </summary>
    static public bool Queued {
        get {
            return instance != null && instance.state == State.PreIntro;
        }
    }

    enum State {
        None,
        PreIntro,
        Intro,
    }

    public Animator animator;
    public Transform playerContainer;
    public Vector3i playerDestinationOffset;
    public Vector3i playerDirection;

    static private FerryIntro instance;
    State state;
    private void OnEnable() {
        instance = this;
        state = State.None;
        Events.load += OnLoad;
        Events.setupForIntro += SetupForIntro;
        Events.gameStateChanged += OnGameStateChanged;
    }

    private void OnDisable() {
        Events.load -= OnLoad;
        Events.setupForIntro -= SetupForIntro;
        Events.gameStateChanged -= OnGameStateChanged;
    }

    private void OnLoad() {
        state = State.None;
        animator.Play("Hidden");
    }

    private void OnGameStateChanged() {
        // Only the Menu-to-Gameplay transition starts the intro, and StartIntro ignores it unless
        // SetupForIntro has already moved the state to PreIntro.
        if(GameState.Is(GameState.Gameplay) && GameState.Was(GameState.Menu)) {
            StartIntro();
        }
    }

    private void SetupForIntro() {
        // Repeated setup requests are ignored until the state returns to None through Load or
        // LeaveFerry.
        if(state != State.None)
            return;
        state = State.PreIntro;
        Globals.simulator.levelLoader.SpawnStartingIsland();
        Globals.simulator.island = Globals.simulator.world.startingIsland;
        Globals.simulator.player.transform.SetParent(playerContainer);
        Globals.simulator.player.transform.localPosition = Vector3.zero;
        Globals.simulator.player.transform.localRotation = Quaternion.LookRotation(playerDirection.ToVector3());
        animator.SetTrigger("Pre Intro");
    }

    private void StartIntro() {
        if(state != State.PreIntro)
            return;
        state = State.Intro;
        GameState.Set(GameState.Intro);
        Globals.simulator.progress.profile.hasJustSeenEnding = false;
        // Re-seats the player at the container origin facing playerDirection, the same pose
        // SetupForIntro set.
        Globals.simulator.player.transform.localPosition = Vector3.zero;
        Globals.simulator.player.transform.localRotation = Quaternion.LookRotation(playerDirection.ToVector3());
        animator.SetTrigger("Intro");
        animator.ResetTrigger("Pre Intro");
        // Stopping first makes the sequence sound restart from its beginning.
        Globals.sounds.boatIntroSequence.Stop();
        Globals.sounds.boatIntroSequence.Play();
    }

    private void LeaveFerry() {
        if(state != State.Intro)
            return;
        state = State.None;
        Landmark landmark = GetComponent<Landmark>();
        // Unparenting keeps the world position, so the jump starts from where the ferry carried
        // the player.
        Globals.simulator.player.transform.SetParent(null, true);
        Globals.simulator.player.JumpOff(landmark.position + playerDestinationOffset, playerDirection);
        Globals.simulator.history.Clear();
        Globals.simulator.progress.Save(true, true);

        GameState.Set(GameState.Gameplay);
    }

    void Departed() {
    }
}
