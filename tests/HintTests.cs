/*
 * Drives the game with Program.Run text commands (key, wait, show, teleport) and checks the text
 * that show returns, to test when swipe hints, the landmark interaction prompt with its input
 * hint, and the undo and reset prompts appear. BesideExhibit sets up the landmark scene that two
 * tests share. Phone sets the mobile flag and resets input mode around a callback, then restores
 * both. Visible reads a prompt's visibility straight from a private field, because the
 * failure-prompt test checks visibility rather than shown text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Swipe hints on a phone, the interaction prompt beside a landmark with its input hint, and the islands past
/// which the failure prompts stop (TutorialPrompts' hide island ids).
/// </summary>
[Collection("Engine")]
public class HintTests
{
    /// <summary>
    /// After each key press the game gets one simulated second, so each press is acted on before
    /// the next key or check.
    /// </summary>
    static void Keys(params string[] keys)
    {
        foreach (string k in keys) { Program.Run("key " + k); Program.Run("wait 1s"); }
    }

    /// <summary>
    /// Reads a private TutorialPrompt field of the scene's TutorialPrompts by reflection, so prompt
    /// must match the field name exactly, as in "undoPrompt". A wrong name makes GetField return
    /// null, and the chained GetValue call then throws.
    /// </summary>
    static bool Visible(string prompt) => ((TutorialPrompt)typeof(TutorialPrompts).GetField(prompt, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<TutorialPrompts>())).visible;

    /// <summary>Beside the landmark on island 103 "Exhibit Point".</summary>
    static void BesideExhibit()
    {
        Globals.simulator.levelLoader.SpawnLevelContainingIsland(103);
        Globals.simulator.TeleportPlayerTo(new Vector3i(-17, 2, 60), Vector3i.north);
        // Pressing toward the landmark after the teleport is part of the setup that both tests
        // rely on before they read show.
        Keys("UpArrow");
    }

    static void Phone(System.Action run)
    {
        // The flag is set before HardReset so the input mode is chosen again as for a phone. The
        // finally block clears the flag and resets again, so later tests are back in desktop input
        // even if run throws.
        Application.isMobilePlatform = true;
        try
        {
            InputMode.HardReset();
            run();
        }
        finally
        {
            Application.isMobilePlatform = false;
            InputMode.HardReset();
        }
    }

    [Fact]
    public void OnAPhoneASwipeHintShowsOverTheLogUntilItIsPushedAndAgainAfterUndo()
    {
        Run.NewGame();
        Globals.simulator.TeleportPlayerTo(new Vector3i(1, 2, 2), Vector3i.east);
        Keys("RightArrow");
        Program.Run("wait 3s");
        // With the mobile flag off, the same spot and wait give no swipe hint, which is the
        // baseline for the phone case.
        Assert.DoesNotContain("swipe hint", Program.Run("show"));
        Phone(() =>
        {
            // Stepping left and back right in phone mode, then idling three seconds, brings up a
            // hint from (3, 2, 2) to (4, 2, 2), one cell east.
            Keys("LeftArrow", "RightArrow");
            Program.Run("wait 3s");
            Assert.Contains("swipe hint: (3, 2, 2) -> (4, 2, 2)", Program.Run("show"));
            Keys("RightArrow");
            // The push removes the hint at once, with no wait before the check.
            Assert.DoesNotContain("swipe hint", Program.Run("show"));
            // Z undoes the push, and after another idle wait the hint comes back with the same
            // cells.
            Keys("Z");
            Program.Run("wait 3s");
            Assert.Contains("swipe hint: (3, 2, 2) -> (4, 2, 2)", Program.Run("show"));
        });
    }

    [Fact]
    public void InteractionPromptNamesTheExhibitBesideItsLandmarkAndGoesWhenThePlayerLeaves()
    {
        Run.NewGame();
        BesideExhibit();
        string shown = Program.Run("show");
        Assert.Contains("Toaster", shown);
        Assert.Contains("input hint: keyboard", shown);
        // Stepping away with DownArrow removes both the exhibit name and the input hint.
        Keys("DownArrow");
        shown = Program.Run("show");
        Assert.DoesNotContain("Toaster", shown);
        Assert.DoesNotContain("input hint", shown);
    }

    [Fact]
    public void InputHintFollowsTheInputMethodGamepadFirstThenKeyboardThenTouch()
    {
        Run.NewGame();
        BesideExhibit();
        // The steps run in order: touch inside Phone, keyboard once Phone has restored the flag,
        // gamepad while a pad is connected, and keyboard again after it is disconnected.
        Phone(() =>
        {
            string shown = Program.Run("show");
            Assert.Contains("input hint: touch", shown);
            // On a phone the prompt also shows the action label after the exhibit name.
            Assert.Contains("Toaster | Read", shown);
        });
        Assert.Contains("input hint: keyboard", Program.Run("show"));
        Rewired.Joystick pad = Rewired.ReInput.ConnectGamepad();
        try
        {
            Assert.Contains("input hint: gamepad", Program.Run("show"));
        }
        finally
        {
            // The pad is disconnected in finally, so a failed assert does not leave a gamepad
            // connected for later tests in the Engine collection.
            Rewired.ReInput.DisconnectGamepad(pad.id);
        }
        Assert.Contains("input hint: keyboard", Program.Run("show"));
    }

    [Fact]
    public void FailurePromptsStopOnceThePlayerHasReachedUndoRockAndResetRock()
    {
        Run.NewGame();
        // Island 140 is visited first; after that, two moves on island 100 leave the undo prompt
        // hidden.
        Program.Run("teleport 140");
        Program.Run("teleport 100");
        Keys("RightArrow", "RightArrow");
        Program.Run("wait 2s");
        Assert.False(Visible("undoPrompt"));
        // Reset Rock not reached yet: Reset Cove still prompts.
        Program.Run("teleport 101");
        Keys("RightArrow", "RightArrow");
        Program.Run("wait 2s");
        Assert.True(Visible("resetIslandPrompt"));
        // R is pressed before leaving for island 141. The same two moves are then repeated on
        // island 101 and must no longer show the reset prompt.
        Keys("R");
        Program.Run("teleport 141");
        Program.Run("teleport 101");
        Keys("RightArrow", "RightArrow");
        Program.Run("wait 2s");
        Assert.False(Visible("resetIslandPrompt"));
        // After the repeated moves, a log is expected under (-35, 8, 67).
        Assert.Equal(PieceType.Log, Globals.simulator.board.GetPhysicalPieceBelow(new Vector3i(-35, 8, 67)).type);
    }
}
