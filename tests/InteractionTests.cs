/*
 * Tests what happens when the player faces an interactable and presses toward it: a caption
 * plaque, an obstacle kick, a friend's hug, a villager's lines, a trophy, the coffee and popcorn
 * huts and a bench. FaceAndPress moves the player one step short of the target, lets it settle,
 * drains the audio log, presses the key and returns the show text. As a result, the sound events
 * in that text come from the press alone. Several tests then send another key and check that
 * GameState returns to Gameplay or that the interaction's state ends.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class InteractionTests
{
    /// <summary>Puts the player on the ground beside the piece, facing it, and presses towards it.</summary>
    static string FaceAndPress(Piece piece, Vector3i direction, string key)
    {
        // The player stands at height 2 on the cell at the piece's x and z minus direction, facing
        // direction, so the next step enters the piece's column. The piece's own y is not used.
        Globals.simulator.TeleportPlayerTo(new Vector3i(piece.position.x, 2, piece.position.z) - direction, direction);
        Program.Run("wait 1s");
        // The log is drained after the one-second settle and before the key, so events from the
        // teleport do not reach the returned text.
        RuntimeManager.DrainLog();
        Program.Run("key " + key);
        Program.Run("wait 1s");
        return Program.Run("show");
    }

    [Fact]
    public void FacingAnExhibitShowsItsPlaqueUntilTheNextMove()
    {
        Run.NewGame();
        // Only landmarks that have a group and ViewCaption behaviour qualify. First throws if the
        // scene has none.
        Landmark landmark = Object.FindObjectsOfType<Landmark>().First(l => l.group != null && l.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption);
        string shown = FaceAndPress(landmark, Vector3i.north, "UpArrow");
        // The show text is passed as the failure message, so a failed state check prints what the
        // screen held.
        Assert.True(GameState.Is(GameState.ViewingCaption), shown);
        Assert.Contains("Carousel | A machine of wooden horses", shown);
        Assert.Contains("event:/World/View Caption", shown);
        Assert.Contains("event:/Music/Carousel Cursed Music", shown);
        // Any move key leaves the caption state, and the music that the plaque started is reported
        // as stopped.
        Program.Run("key DownArrow");
        Program.Run("wait 1s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        shown = Program.Run("show");
        Assert.DoesNotContain("Carousel |", shown);
        Assert.Contains("stopped: event:/Music/Carousel Cursed Music", shown);
    }

    [Fact]
    public void FacingAnObstacleAndPressingKicksIt()
    {
        Player.GridMovement player = Run.NewGame();
        Obstacle obstacle = Object.FindObjectsOfType<Obstacle>().First(o => o.island != null);
        string shown = FaceAndPress(obstacle, Vector3i.east, "RightArrow");
        Assert.Contains("event:/Player/Player Kick", shown);
        // A kick does not move the player. The player stays on the obstacle's row, one x below it,
        // and the obstacle plays its east wobble.
        Assert.Equal(obstacle.position.z, player.position.z);
        Assert.Equal(obstacle.position.x - 1, player.position.x);
        Assert.True(obstacle.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Wobble E"));
    }

    [Fact]
    public void HuggingAFriendRecordsItAndShowsTheOverlay()
    {
        Run.NewGame();
        int hugs = 0;
        // The handler is kept in a variable so the same delegate can be removed. It is removed
        // before the asserts run.
        Events.VoidEvent counted = () => hugs++;
        Events.friendHugged += counted;
        Landmark friend = Object.FindObjectsOfType<Landmark>().First(l => l.interactionBehaviour == Landmark.InteractionBehaviour.Hug);
        string shown = FaceAndPress(friend, Vector3i.north, "UpArrow");
        Events.friendHugged -= counted;
        // The press must raise friendHugged exactly once and record exactly one hugged friend.
        Assert.Equal(1, hugs);
        Assert.Equal(1, Globals.simulator.progress.CountHugged());
        Assert.Contains("You made a friend!", shown);
        Assert.Contains("event:/World/Snowman Pops Out Arms", shown);
    }

    [Fact]
    public void TalkingToAVillagerShowsItsLinesUntilAKeyEndsThem()
    {
        Run.NewGame();
        // Island 90 is loaded so that a villager with an island exists for First to find.
        Program.Run("teleport 90");
        Villager crab = Object.FindObjectsOfType<Villager>().First(v => v.island != null);
        Assert.Contains("Oh! A visitor.", FaceAndPress(crab, Vector3i.north, "UpArrow"));
        Assert.Equal(GameState.Conversing, GameState.Current);
        // The first Space moves to the second line. The next Space ends the conversation and
        // returns to Gameplay.
        Program.Run("key Space");
        Program.Run("wait 1s");
        Assert.Contains("Mind the logs. They roll.", Program.Run("show"));
        Program.Run("key Space");
        Program.Run("wait 1s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.DoesNotContain("Mind the logs", Program.Run("show"));
    }

    [Fact]
    public void AKeyWhileAVillagersLineTypesShowsItAllAndEndsTheTypingSound()
    {
        Run.NewGame();
        Program.Run("teleport 90");
        Villager crab = Object.FindObjectsOfType<Villager>().First(v => v.island != null);
        FaceAndPress(crab, Vector3i.north, "UpArrow");
        Program.Run("key Space");
        // These waits have no unit, unlike the seconds used elsewhere. The second Space is meant
        // to land while the line is still typing, so the whole line shows and the typing sound
        // gets End=1.
        Program.Run("wait 6");
        Program.Run("key Space");
        Program.Run("wait 1");
        string shown = Program.Run("show");
        Assert.Contains("Mind the logs. They roll.", shown);
        Assert.Contains("event:/World/Conversing End=1", shown);
    }

    [Fact]
    public void CollectingATrophyShowsItsPlaqueUntilAKeyPocketsIt()
    {
        Run.NewGame();
        Program.Run("teleport 91");
        Landmark trophy = Object.FindObjectsOfType<Landmark>().First(l => l.interactionBehaviour == Landmark.InteractionBehaviour.TrophyCollectible);
        FaceAndPress(trophy, Vector3i.north, "UpArrow");
        Assert.Equal(GameState.CollectingTrophy, GameState.Current);
        // The plaque appears within two seconds of collecting. Return then puts the game back in
        // Gameplay and deactivates the trophy object.
        Program.Run("wait 2s");
        Assert.Contains("trophy plaque shown", Program.Run("show"));
        Program.Run("key Return");
        Program.Run("wait 2s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.DoesNotContain("trophy plaque", Program.Run("show"));
        Assert.False(trophy.GetComponent<TrophyCollectible>().trophy.activeSelf);
    }

    [Fact]
    public void HutsServeOnlyAPlayerFacingNorthAndTheNextMoveEndsTheTreat()
    {
        Run.NewGame();
        Program.Run("teleport 92");
        Landmark coffee = Object.FindObjectsOfType<Landmark>().First(l => l.interactionBehaviour == Landmark.InteractionBehaviour.CoffeeHut);
        Landmark popcorn = Object.FindObjectsOfType<Landmark>().First(l => l.interactionBehaviour == Landmark.InteractionBehaviour.PopcornHut);
        // Facing the coffee hut eastward gives no pour sound. The next call faces it northward,
        // and only that serves.
        Assert.DoesNotContain("Pour Coffee", FaceAndPress(coffee, Vector3i.east, "RightArrow"));
        Assert.Contains("event:/Player/Player Pour Coffee", FaceAndPress(coffee, Vector3i.north, "UpArrow"));
        // The wait gives the pour time to finish, so IsDrinking is true. DownArrow then ends
        // drinking and hides the cup.
        Program.Run("wait 3s");
        Assert.True(Globals.simulator.coffeeHutManager.IsDrinking());
        Program.Run("key DownArrow");
        Program.Run("wait 1s");
        Assert.False(Globals.simulator.coffeeHutManager.IsDrinking());
        Assert.False(coffee.GetComponent<CoffeeHut>().cup.activeSelf);
        Assert.Contains("event:/Player/Player Grab Popcorn", FaceAndPress(popcorn, Vector3i.north, "UpArrow"));
    }

    [Fact]
    public void ABenchSeatsAPlayerFacingItsWayUntilTheNextMove()
    {
        Player.GridMovement player = Run.NewGame();
        Program.Run("teleport 92");
        Landmark bench = Object.FindObjectsOfType<Landmark>().First(l => l.interactionBehaviour == Landmark.InteractionBehaviour.Bench);
        // The bench is approached facing south. UpArrow afterwards stands the player up and plays
        // the stand sound.
        Assert.Contains("event:/Player/Player Sit On Bench", FaceAndPress(bench, Vector3i.south, "DownArrow"));
        Assert.True(player.sittingOnBench);
        Program.Run("key UpArrow");
        Program.Run("wait 2s");
        Assert.False(player.sittingOnBench);
        Assert.Contains("event:/Player/Player Stand From Bench", Program.Run("show"));
    }
}
