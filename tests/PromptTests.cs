/*
 * Checks the tutorial prompts by driving a new game with key presses and waits, then reading
 * either the "texts:" line of `show` or a prompt's visible flag. Each test starts with Run.NewGame
 * and uses teleports to place the player. ToCove loads another island's level and steps toward its
 * log, so calling it again both moves the player and tests that leaving an island hides its
 * prompt.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PromptTests
{
    /// <summary>The texts line of `show` (the interface's visible texts), or "" when none shows.</summary>
    static string Texts()
    {
        // FirstOrDefault gives null when no line starts with "texts:", and the ?? turns that into
        // "", so DoesNotContain still passes when no text shows.
        return Program.Run("show").Split('\n').FirstOrDefault(l => l.StartsWith("texts:")) ?? "";
    }

    [Fact]
    public void MovementPromptAppearsAfterFiveSecondsAndGoesOnTheFirstMove()
    {
        Run.NewGame();
        Assert.Contains("Move", Texts());
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Assert.DoesNotContain("Move", Texts());
    }

    [Fact]
    public void ChopPromptAppearsBesideATreeToTheEastAndGoesWhenItIsChopped()
    {
        Run.NewGame();
        TreeLog tree = Object.FindObjectsOfType<TreeLog>().First(t => t.island != null && t.island.id.uid == 1);
        // For a tree at (x, z) the player starts at (x-1, z-1) facing north, so after UpArrow the
        // player stands at (x-1, z) with the tree to the east.
        Globals.simulator.TeleportPlayerTo(new Vector3i(tree.position.x - 1, 2, tree.position.z - 1), Vector3i.north);
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Assert.Contains("Chop", Texts());
        // Pushing east into the tree chops it, and the two-second wait lets the fall finish before
        // the prompt is read.
        Program.Run("key RightArrow");
        Program.Run("wait 2s");
        Assert.DoesNotContain("Chop", Texts());
    }

    static Player.GridMovement player => Globals.simulator.player;

    static void Keys(params string[] keys)
    {
        // Each key is passed whole, such as "RightArrow" or "Z", and the one-second wait lets its
        // move finish.
        foreach (string k in keys) { Program.Run("key " + k); Program.Run("wait 1s"); }
    }

    /// <summary>Teleports to the island's spawn cell (level-local (1, 1)) facing east, beside its log at (3, 1).</summary>
    static void ToCove(int levelX, int levelZ, int uid)
    {
        Globals.simulator.levelLoader.SpawnLevelContainingIsland(uid);
        // For ToCove(-40, 60, 100) the player lands at (-39, 2, 61).
        Globals.simulator.TeleportPlayerTo(new Vector3i(levelX + 1, 2, levelZ + 1), Vector3i.east);
        Keys("RightArrow");
    }

    /// <summary>
    /// Reads the private field with the given name from the scene's TutorialPrompts by reflection.
    /// A misspelled name makes GetField return null, and the call then throws.
    /// </summary>
    static bool Visible(string prompt) => ((TutorialPrompt)typeof(TutorialPrompts).GetField(prompt, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<TutorialPrompts>())).visible;

    [Fact]
    public void ASplashedLogPromptsUndoOrResetAsTheIslandAsksAndTheActionHidesIt()
    {
        // Island 1 asks for no prompt.
        Run.NewGame();
        Globals.simulator.TeleportPlayerTo(new Vector3i(2, 2, 2), Vector3i.east);
        Keys("RightArrow");
        Program.Run("wait 2s");
        Assert.False(Visible("undoPrompt") || Visible("resetIslandPrompt"));
        // Undo Cove: the undo prompt, gone when the undo brings the log back on land.
        ToCove(-40, 60, 100);
        Assert.Equal(100, Globals.simulator.island.id.uid);
        Keys("RightArrow");
        Program.Run("wait 2s");
        Assert.Contains("Undo", Texts());
        Assert.True(Visible("undoPrompt"));
        Keys("Z");
        Assert.False(Visible("undoPrompt"));
        // Reset Cove: the reset prompt, gone on the reset.
        ToCove(-40, 66, 101);
        Keys("RightArrow");
        Program.Run("wait 2s");
        Assert.Contains("Reset island", Texts());
        Keys("R");
        Program.Run("wait 2s");
        Assert.False(Visible("resetIslandPrompt"));
        // Again, then leaving the island hides it.
        Keys("RightArrow", "RightArrow");
        Program.Run("wait 2s");
        Assert.True(Visible("resetIslandPrompt"));
        ToCove(-40, 60, 100);
        Assert.False(Visible("resetIslandPrompt"));
        // On a touch-only phone the touch variant shows.
        Application.isMobilePlatform = true;
        try
        {
            // HardReset makes InputMode read the changed platform again. The finally block
            // restores both, so later tests in the collection get desktop input.
            InputMode.HardReset();
            Keys("RightArrow");
            Program.Run("wait 2s");
            Assert.True(Visible("undoTouchPrompt"));
            Assert.False(Visible("undoPrompt"));
        }
        finally
        {
            Application.isMobilePlatform = false;
            InputMode.HardReset();
        }
    }

    [Fact]
    public void RaftPromptShowsOnTheRaftIslandAndDriftingOffPromptsUndo()
    {
        Run.NewGame();
        ToCove(-26, 60, 102);
        Assert.Equal(102, Globals.simulator.island.id.uid);
        Assert.Contains("Push off", Texts());
        Raft raft = Object.FindObjectsOfType<Raft>().Single(r => r.island != null && r.island.id.uid == 2);
        Globals.simulator.TeleportPlayerTo(raft.position + new Vector3i(0, 2, 0), Vector3i.north);
        Keys("UpArrow");
        // The undo prompt only shows once the drift has played for the two-second wait.
        Assert.False(Visible("undoPrompt"));
        Program.Run("wait 2s");
        Assert.True(Visible("undoPrompt"));
    }
}
