using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Trophies: AchievementUnlocker hears the game's events and unlocks them in the platform stand-in; on load it replays what the profile earned.</summary>
[Collection("Engine")]
public class AchievementTests
{
    static string Keys(string keys)
    {
        foreach (string key in keys.Split(' '))
        {
            Program.Run("key " + key);
            Program.Run("wait 1s");
        }
        return Program.Run("show");
    }

    /// <summary>Goes to the island by the host's `teleport` (the game's DebugTeleport way) and walks east over the logs in the water.</summary>
    static string WalkEastFrom(int uid, int steps)
    {
        Program.Run("teleport " + uid);
        Program.Run("wait 2s");
        return Keys(string.Join(" ", Enumerable.Repeat("RightArrow", steps)));
    }

    /// <summary>Stands south of each loaded landmark that acts as the behaviour and faces it, as the player would.</summary>
    static void FaceEach(Landmark.InteractionBehaviour behaviour)
    {
        Globals.simulator.levelLoader.SpawnAllLevels();
        foreach (Landmark landmark in Object.FindObjectsOfType<Landmark>().Where(l => l.group != null && l.interactionBehaviour == behaviour).ToList())
        {
            Globals.simulator.TeleportPlayerTo(new Vector3i(landmark.position.x, 2, landmark.position.z - 1), Vector3i.north);
            Program.Run("wait 1s");
            Keys("UpArrow");
            Program.Run("wait 3s");
            if (GameState.Is(GameState.ViewingCaption))
                Keys("DownArrow");
        }
    }

    /// <summary>The title card and the ending as their scripts (ShowTitleScreen, FerryOutro) mark and announce them.</summary>
    static void SeeTitleCardAndEnding()
    {
        Globals.simulator.progress.profile.hasSeenTitleCard = true;
        Events.titleCardShown?.Invoke();
        Globals.simulator.progress.profile.hasSeenEnding = true;
        Events.endingShown?.Invoke();
    }

    [Fact]
    public void EachDeedInPlayUnlocksItsTrophyAndShowListsIt()
    {
        Run.NewGame();
        Keys("LeftArrow LeftArrow");
        Assert.True(Globals.simulator.player.sitting);
        Program.Run("wait 11s");
        Assert.Contains("trophies: SIT_10_SECONDS", Program.Run("show"));

        string shown = WalkEastFrom(1560, 18);
        Assert.Equal(1984, Globals.simulator.island.id.uid);
        Assert.Contains("RETURN_TO_LOOSE_CHANGE_FROM_WEST, REACH_WINDMILL", shown);

        FaceEach(Landmark.InteractionBehaviour.Hug);
        Assert.True(Globals.simulator.player.GetComponent<Animator>().GetBool(AKEY.Dance_Mode));
        FaceEach(Landmark.InteractionBehaviour.ViewCaption);
        SeeTitleCardAndEnding();
        Events.playerWarpedElsewhere?.Invoke();
        Assert.Contains("trophies: SEE_TITLE_CARD, RETURN_TO_LOOSE_CHANGE_FROM_WEST, REACH_WINDMILL, SEE_ENDING, HUG_A_FRIEND, READ_EVERY_CAPTION, HUG_EVERY_FRIEND, SIT_10_SECONDS, FAST_TRAVEL", Program.Run("show"));
    }

    [Fact]
    public void ARestartWithThatSaveReplaysWhatTheProfileEarned()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        SeeTitleCardAndEnding();
        WalkEastFrom(1561, 6);
        Assert.Equal(1931, Globals.simulator.island.id.uid);
        FaceEach(Landmark.InteractionBehaviour.Hug);
        FaceEach(Landmark.InteractionBehaviour.ViewCaption);
        Events.playerWarpedElsewhere?.Invoke();
        Program.Run("quit");

        // A new process with a platform that has forgotten its trophies; only the save is left. The game loads
        // the last profile behind the main menu, so the replay shows there.
        File.Delete(Path.Combine(folder, "achievements.txt"));
        SteamworksAchievements.Reset();
        Run.ToMenu(folder);
        Assert.Contains("trophies: SEE_TITLE_CARD, RETURN_TO_LOOSE_CHANGE_FROM_WEST, SEE_ENDING, HUG_A_FRIEND, READ_EVERY_CAPTION, HUG_EVERY_FRIEND\n", Program.Run("show"));
    }

    [Fact]
    public void ComingFromTheEastOrSittingUnderTenSecondsUnlocksNothing()
    {
        Run.NewGame();
        Program.Run("teleport 1984");
        Program.Run("wait 2s");
        Keys("LeftArrow LeftArrow LeftArrow LeftArrow");
        Assert.Equal(1436, Globals.simulator.island.id.uid);
        Keys("UpArrow UpArrow UpArrow");
        Assert.True(Globals.simulator.player.sitting);
        Program.Run("wait 5s");
        Keys("DownArrow");
        Program.Run("wait 10s");
        Assert.Equal("REACH_WINDMILL", string.Join(",", ((LocalAchievementTrophySystem)SteamworksAchievements.AchievementTrophySystem).Unlocked));
    }
}
