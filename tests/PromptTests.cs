using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PromptTests
{
    /// <summary>The texts line of `show` (the interface's visible texts), or "" when none shows.</summary>
    static string Texts()
    {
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
        Globals.simulator.TeleportPlayerTo(new Vector3i(tree.position.x - 1, 2, tree.position.z - 1), Vector3i.north);
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Assert.Contains("Chop", Texts());
        Program.Run("key RightArrow");
        Program.Run("wait 2s");
        Assert.DoesNotContain("Chop", Texts());
    }
}
