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
        Globals.simulator.TeleportPlayerTo(new Vector3i(piece.position.x, 2, piece.position.z) - direction, direction);
        Program.Run("wait 1s");
        RuntimeManager.DrainLog();
        Program.Run("key " + key);
        Program.Run("wait 1s");
        return Program.Run("show");
    }

    [Fact]
    public void FacingAnExhibitShowsItsPlaqueUntilTheNextMove()
    {
        Run.NewGame();
        Landmark landmark = Object.FindObjectsOfType<Landmark>().First(l => l.group != null && l.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption);
        string shown = FaceAndPress(landmark, Vector3i.north, "UpArrow");
        Assert.True(GameState.Is(GameState.ViewingCaption), shown);
        Assert.Contains("Carousel | A machine of wooden horses", shown);
        Assert.Contains("event:/World/View Caption", shown);
        Program.Run("key DownArrow");
        Program.Run("wait 1s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.DoesNotContain("Carousel", Program.Run("show"));
    }

    [Fact]
    public void FacingAnObstacleAndPressingKicksIt()
    {
        Player.GridMovement player = Run.NewGame();
        Obstacle obstacle = Object.FindObjectsOfType<Obstacle>().First(o => o.island != null);
        string shown = FaceAndPress(obstacle, Vector3i.east, "RightArrow");
        Assert.Contains("event:/Player/Player Kick", shown);
        Assert.Equal(obstacle.position.z, player.position.z);
        Assert.Equal(obstacle.position.x - 1, player.position.x);
    }

    [Fact]
    public void HuggingAFriendRecordsItAndShowsTheOverlay()
    {
        Run.NewGame();
        int hugs = 0;
        Events.VoidEvent counted = () => hugs++;
        Events.friendHugged += counted;
        Landmark friend = Object.FindObjectsOfType<Landmark>().First(l => l.interactionBehaviour == Landmark.InteractionBehaviour.Hug);
        string shown = FaceAndPress(friend, Vector3i.north, "UpArrow");
        Events.friendHugged -= counted;
        Assert.Equal(1, hugs);
        Assert.Equal(1, Globals.simulator.progress.CountHugged());
        Assert.Contains("You made a friend!", shown);
        Assert.Contains("event:/World/Snowman Pops Out Arms", shown);
    }
}
