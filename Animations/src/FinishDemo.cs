/*
 * Shows a finish-demo panel through the animator's "Visible" flag when a trigger event named
 * "Finish Demo" arrives, switching the game state to FinishingDemo and focusing the menu button. A
 * load event or Shift+Escape hides the panel. The menu button hides it and passes a callback to
 * resetter.Transition that undoes the simulator history and shows the main menu.
 */
using UnityEngine;
using Animator = UnityEngine.Animator;
using Button = UnityEngine.UI.Button;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public class FinishDemo : MonoBehaviour {
    public Animator animator;
    public Progress progress;
    public Resetter resetter;

    public Button menuButton;


    void OnEnable() {
        Events.triggerEvent += OnTriggerEvent;
        Events.load += Hide;
        menuButton.onClick.AddListener(BackToMenuClicked);
    }

    void OnDisable() {
        Events.triggerEvent -= OnTriggerEvent;
        Events.load -= Hide;
        menuButton.onClick.RemoveListener(BackToMenuClicked);
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Escape alone does nothing. Hide only clears the animator flag and leaves the game
            // state at FinishingDemo.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                Hide();
            }
        }
    }


    void OnTriggerEvent(string eventName) {
        if (eventName != "Finish Demo") return;
        StartFinishDemoSequence();
    }


    private void StartFinishDemoSequence() {
        // Events that arrive while the state is already FinishingDemo return here, so the sequence
        // starts once per entry into that state.
        if(GameState.Is(GameState.FinishingDemo)) return;
        GameState.Set(GameState.FinishingDemo);

        InputMode.SetMenuSpecificValues(true);
        animator.SetBool("Visible", true);
        // Selecting the button gives keyboard and gamepad navigation a starting focus in the
        // panel.
        EventSystem.current.SetSelectedGameObject(menuButton.gameObject);
    }

    void Hide() {
        animator.SetBool("Visible", false);
    }

    public void BackToMenuClicked() {
        animator.SetBool("Visible", false);
        resetter.Transition(() => {
            Globals.simulator.history.Undo(false);
            Globals.simulator.hud.ShowMainMenu();
        });
    }
}
