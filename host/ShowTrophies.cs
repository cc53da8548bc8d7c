using System;
using System.Linq;

/// <summary>The part of `show` about trophies: those the platform's achievement system (the stand-in) holds as unlocked.</summary>
static class ShowTrophies
{
    public static string Line()
    {
        var unlocked = ((LocalAchievementTrophySystem)SteamworksAchievements.AchievementTrophySystem).Unlocked;
        if (unlocked.Count == 0)
            return "";
        return "trophies: " + string.Join(", ", unlocked.OrderBy(n => Enum.TryParse(n, out AchievementTrophyManager.TrophyID id) ? (int)id : 99).ThenBy(n => n)) + "\n";
    }
}
