/*
 * Plays the story sequences through scripted commands, teleporting to a numbered island, pressing
 * arrow keys and waiting, then checks GameState, the profile's seen flags, the undo history and
 * which objects are active. Keys follows each arrow press with a one-second wait so that every
 * move finishes before the next starts.
 */
using UnityEngine;
using Xunit;

/// <summary>The story: the title card on the raft ride from Title Beach, the finish-demo panel, the outro ferry with its credits, and the About menu's credits.</summary>
[Collection("Engine")]
public class StoryTests
{
    static void Keys(string keys)
    {
        foreach (string key in keys.Split(' '))
        {
            Program.Run("key " + key + "Arrow");
            Program.Run("wait 1s");
        }
    }

    [Fact]
    public void RidingTheRaftOffTheTitleTriggerShowsTheTitleCardUntilTheRaftLands()
    {
        Run.NewGame();
        Program.Run("teleport 30");
        Keys("Down Down Right");
        // The walk before the trigger is undoable; riding off the title trigger clears the
        // history, so CanUndo is false afterwards.
        Assert.True(Globals.simulator.history.CanUndo());
        Keys("Up");
        Assert.Equal(GameState.TitleScreen, GameState.Current);
        Assert.True(Globals.simulator.progress.profile.hasSeenTitleCard);
        Assert.False(Globals.simulator.history.CanUndo());
        Assert.True(Object.FindObjectOfType<GameplayCamera>().title.activeInHierarchy);
        Program.Run("wait 8s");
        // The raft has landed; the card stays until the player steps off the raft.
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.True(Object.FindObjectOfType<GameplayCamera>().title.activeInHierarchy);
        Keys("Down");
        Program.Run("wait 1s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.False(Object.FindObjectOfType<GameplayCamera>().title.activeInHierarchy);
        // The raft has carried the player from island 30 to island 31.
        Assert.Equal(31, Globals.simulator.island.serializedIsland.id.uid);
        // The sound library outlives the test and the title card's music never ends by itself: stop it for the next tests.
        Globals.sounds.titleCard.Stop();
    }

    [Fact]
    public void TheFinishDemoTriggerShowsThePanelWhoseButtonUndoesToTheMenu()
    {
        Run.NewGame();
        Program.Run("teleport 31");
        Keys("Right Up");
        Assert.Equal(GameState.FinishingDemo, GameState.Current);
        Assert.Contains("finishDemo_menuButton", Program.Run("show"));
        Program.Run("click finishDemo_menuButton");
        Program.Run("wait 3s");
        Assert.Equal(GameState.Menu, GameState.Current);
        // The button undoes back to the menu: the player stands where the undo leaves them and the
        // panel is gone.
        Assert.Equal(new Vector3i(33, 2, -12), Globals.simulator.player.position);
        Assert.DoesNotContain("finishDemo_menuButton", Program.Run("show"));
    }

    [Fact]
    public void TheOutroFerrySailsToTheCreditsAndBackToTheMenuWithTheEndingSaved()
    {
        Run.NewGame();
        Program.Run("teleport 32");
        Keys("Up");
        Program.Run("key UpArrow");
        // The second UpArrow, followed by two seconds of waiting, enters the outro and sets
        // hasSeenEnding at once.
        Program.Run("wait 2s");
        Assert.Equal(GameState.Outro, GameState.Current);
        Assert.True(Globals.simulator.progress.profile.hasSeenEnding);
        Program.Run("wait 8s");
        Assert.Equal(GameState.OutroNoGameplayCamera, GameState.Current);
        // Carriage returns are stripped so "Credits\n" matches whatever line ending the report
        // uses.
        Assert.Contains("texts: Credits\n", Program.Run("show").Replace("\r", ""));
        // Fifty seconds let the credits finish and return to the menu, with the scroller destroyed
        // and island 1 loaded.
        Program.Run("wait 50s");
        Assert.Equal(GameState.Menu, GameState.Current);
        Assert.Null(Object.FindObjectOfType<CreditsScroller>());
        Assert.Equal(1, Globals.simulator.island.serializedIsland.id.uid);
        Program.Run("click mainMenu_playButton");
        Program.Run("wait 10s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        // A new Play after the ending starts at (1, 2, 0) on island 1, and the profile still has
        // the flag set.
        Assert.Equal(new Vector3i(1, 2, 0), Globals.simulator.player.position);
        Assert.True(Globals.simulator.progress.profile.hasSeenEnding);
    }

    [Fact]
    public void CreditsFromTheAboutMenuScrollFasterWhileAKeyIsHeldAndClose()
    {
        Run.ToMenu();
        Program.Run("click mainMenu_aboutButton");
        Program.Run("click about_creditsButton");
        Program.Run("wait 2s");
        CreditsScroller credits = Object.FindObjectOfType<CreditsScroller>();
        Assert.Contains("| Back | Credits", Program.Run("show"));
        float before = credits.scrollingContentRectTransform.anchoredPosition.y;
        Program.Run("wait 1s");
        // slow is the distance scrolled in the first second.
        float slow = credits.scrollingContentRectTransform.anchoredPosition.y - before;
        Program.Run("hold Space");
        Program.Run("wait 1s");
        // Subtracting both before and slow leaves only the second second's distance, with Space
        // held; e.g. slow 20 requires fast between 180 and 220.
        float fast = credits.scrollingContentRectTransform.anchoredPosition.y - before - slow;
        Assert.InRange(fast, 9 * slow, 11 * slow);
        Program.Run("wait 3s");
        Program.Run("release Space");
        // By the time Space is released the credits object is inactive and the menu is current
        // again.
        Assert.False(credits.gameObject.activeSelf);
        Assert.Equal(GameState.Menu, GameState.Current);
    }
}
