using UnityEngine;
using Xunit;

/// <summary>Warp mode: travel between the postboxes of visited islands (World.warp.json, islands 50-52).</summary>
[Collection("Engine")]
public class WarpTests
{
    static readonly Vector3i sortingOffice = new Vector3i(61, 2, 2), letterboxReef = new Vector3i(62, 2, 16), parcelPoint = new Vector3i(78, 2, 0);

    /// <summary>Starts a game, visits the three postbox islands (the last being Sorting Office) and faces its postbox from the south.</summary>
    static void VisitAndFaceSortingOfficePostbox()
    {
        Run.NewGame();
        foreach ((int uid, Vector3i at) in new[] { (52, parcelPoint), (51, letterboxReef), (50, sortingOffice) })
        {
            Globals.simulator.levelLoader.SpawnLevelContainingIsland(uid);
            Globals.simulator.TeleportPlayerTo(at, Vector3i.north);
            Program.Run("wait 2s");
        }
    }

    [Fact]
    public void EnteringAPostboxPanningToAnotherAndConfirmingPutsThePlayerBesideIt()
    {
        VisitAndFaceSortingOfficePostbox();
        Program.Run("key UpArrow");
        Program.Run("wait 3s");
        string browsing = Program.Run("show");
        Assert.Contains("state WarpMode", browsing);
        Assert.Contains("postbox Sorting Office, postbox Letterbox Reef, postbox Parcel Point", browsing);
        Assert.Contains("warp mode: selected postbox Sorting Office", browsing);
        Assert.Equal(100f, GameplayCamera.OffsetCamera.distance, 1);
        // Leaving by the postbox it entered is no warp: no FAST_TRAVEL trophy.
        Program.Run("key Backspace");
        Program.Run("wait 2s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.DoesNotContain("FAST_TRAVEL", Program.Run("show"));
        Program.Run("key LeftArrow");
        Program.Run("wait 3s");

        Program.Run("key RightArrow 30");
        Assert.Contains("warp mode: selected postbox Parcel Point", Program.Run("show"));
        Program.Run("key Return");
        Program.Run("wait 3s");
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
        VisitAndFaceSortingOfficePostbox();
        Program.Run("key UpArrow");
        Program.Run("wait 3s");
        Program.Run("key Equals 120");
        Program.Run("wait 1s");
        Assert.Equal(200f, GameplayCamera.OffsetCamera.distance, 0);
        Program.Run("key Minus 30");
        Program.Run("wait 1s");
        Assert.InRange(GameplayCamera.OffsetCamera.distance, 100f, 120f);
        float before = GameplayCamera.OffsetCamera.distance;
        Input.SetScroll(new Vector2(0, 1));
        Program.Run("wait 1s");
        Assert.Equal(before * 0.96f, GameplayCamera.OffsetCamera.distance, 0);

        Program.Run("click postbox Letterbox Reef");
        Program.Run("wait 3s");
        string reef = Program.Run("show");
        Assert.Contains("island Letterbox Reef (51)", reef);
        Assert.Contains("player at (62, 2, 16) facing >", reef);
        Assert.Contains("biome Reef", reef);

        Program.Run("key LeftArrow");
        Program.Run("wait 3s");
        Assert.Equal(GameState.WarpMode, GameState.Current);
        Program.Run("key RightArrow 30");
        Program.Run("key Backspace");
        Program.Run("wait 3s");
        string back = Program.Run("show");
        Assert.Contains("state Gameplay", back);
        Assert.Contains("player at (62, 2, 16) facing >", back);
        Assert.Contains("biome Reef", back);
    }
}
