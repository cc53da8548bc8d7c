using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

/// <summary>Balancing on a log lying in the water (World.balance.json, island 120 "Log Ford").</summary>
[Collection("Engine")]
public class BalanceTests
{
    [Fact]
    public void PressingAcrossALogInTheWaterBalancesWhileItRollsThenThePlayerGoesOnAndUndoTakesTheStepBack()
    {
        Run.NewGame();
        Player.GridMovement player = Globals.simulator.player;
        Program.Run("teleport 120");
        Program.Run("wait 1s");
        for (int i = 0; i < 2; i++)
        {
            Program.Run("key RightArrow");
            Program.Run("wait 1s");
        }
        Log log = (Log)Globals.simulator.board.GetPhysicalPieceBelow(new Vector3i(93, 8, 1));
        Assert.Equal((new Vector3i(93, 2, 1), new Vector3i(93, 0, 1)), (player.position, log.position));
        int balanced = 0;
        Events.VoidEvent count = () => balanced++;
        Events.playerBalanced += count;
        RuntimeManager.DrainLog();
        // North is across the east-west log, with open water there: the player can't go, so he balances.
        Program.Run("key UpArrow");
        Events.playerBalanced -= count;
        var started = RuntimeManager.DrainLog().Where(l => l.StartsWith("start ")).ToList();
        Assert.Equal(1, balanced);
        Assert.Contains("start event:/Player/Player Balance", started);
        Assert.Contains("start event:/Player/Peek Or Balance", started);
        Assert.NotEmpty(log.animations);
        Assert.True(player.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Balance"));
        Program.Run("wait 1s");
        Assert.Empty(log.animations);
        Assert.Equal((new Vector3i(93, 0, 1), Log.LogState.Lying), (log.position, log.logState));
        Assert.Equal((new Vector3i(93, 2, 1), Vector3i.north), (player.position, player.direction));
        Program.Run("key LeftArrow");
        Program.Run("wait 1s");
        Assert.Equal(new Vector3i(92, 2, 1), player.position);
        // The balance changes only the facing, which joins the undo group of the step onto the log.
        Program.Run("key Z");
        Program.Run("wait 1s");
        Assert.Equal((new Vector3i(93, 2, 1), Vector3i.north), (player.position, player.direction));
        Program.Run("key Z");
        Program.Run("wait 1s");
        Assert.Equal((new Vector3i(92, 2, 1), Vector3i.east, new Vector3i(93, 0, 1)), (player.position, player.direction, log.position));
    }
}
