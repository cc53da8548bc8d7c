using UnityEngine;
using Xunit;

/// <summary>Warp mode: travel between the postboxes of visited islands (World.warp.json, islands 50-52).</summary>
[Collection("Engine")]
public class WarpTests
{
    /// <summary>Starts a game, visits the three postbox islands by `teleport` (the last being Sorting Office), walks to its postbox and enters it.</summary>
    static void VisitAndEnterSortingOfficePostbox()
    {
        Run.NewGame();
        foreach (string line in "teleport 52|teleport 51|teleport 50|key UpArrow|wait 20|key UpArrow|wait 2s".Split('|'))
            Program.Run(line);
    }

    [Fact]
    public void EnteringAPostboxPanningToAnotherAndConfirmingPutsThePlayerBesideIt()
    {
        VisitAndEnterSortingOfficePostbox();
        string browsing = Program.Run("show");
        Assert.Contains("state WarpMode", browsing);
        Assert.Contains("warp mode: warpExitButton Sorting Office, Letterbox Reef, Parcel Point; selected Sorting Office", browsing);
        Assert.Equal(100f, GameplayCamera.OffsetCamera.distance, 1);
        // Leaving by the postbox it entered is no warp: no FAST_TRAVEL trophy.
        Program.Run("key Backspace");
        Program.Run("wait 2s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.DoesNotContain("FAST_TRAVEL", Program.Run("show"));
        Program.Run("key LeftArrow");
        Program.Run("wait 2s");

        Program.Run("key RightArrow 30");
        Assert.Contains("; selected Parcel Point", Program.Run("show"));
        Program.Run("key Return");
        Program.Run("wait 2s");
        string after = Program.Run("show");
        Assert.Contains("state Gameplay", after);
        Assert.Contains("island Parcel Point (52)", after);
        Assert.Contains("player at (78, 2, 1) facing >", after);
        Assert.Contains("Exiting Postbox", after);
        Assert.Contains("trophies: FAST_TRAVEL\n", after);
    }

    [Fact]
    public void ZoomKeysAndWheelZoomWithinLimitsAClickTravelsAndQuitLeavesByTheEntrance()
    {
        VisitAndEnterSortingOfficePostbox();
        // Far out each frame costs more: zoom out only until the camera would pass the limit of 200 without it (220 by now).
        Program.Run("key Equals 45");
        Program.Run("wait 5");
        Assert.InRange(GameplayCamera.OffsetCamera.distance, 190f, 200f);
        Program.Run("key Minus 30");
        Program.Run("wait 1s");
        Assert.InRange(GameplayCamera.OffsetCamera.distance, 100f, 120f);
        float before = GameplayCamera.OffsetCamera.distance;
        Program.Run("scroll 1");
        Program.Run("wait 30");
        Assert.Equal(before * 0.96f, GameplayCamera.OffsetCamera.distance, 0);

        Program.Run("click warpExitButton 2");
        Program.Run("wait 3s");
        string reef = Program.Run("show");
        Assert.Contains("island Letterbox Reef (51)", reef);
        Assert.Contains("player at (62, 2, 16) facing >", reef);
        Assert.Contains("biome Reef", reef);

        Program.Run("key LeftArrow");
        Program.Run("wait 2s");
        Assert.Equal(GameState.WarpMode, GameState.Current);
        Program.Run("key RightArrow 30");
        Program.Run("key Backspace");
        Program.Run("wait 2s");
        string back = Program.Run("show");
        Assert.Contains("state Gameplay", back);
        Assert.Contains("player at (62, 2, 16) facing >", back);
        Assert.Contains("biome Reef", back);
    }
}
