// Stand-in for the platform achievements service (SteamworksAchievements / IAchievementTrophySystem): keeps the unlocked trophies in memory and in <persistentDataPath>/achievements.txt. It is no store or licence check.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>The trophy system the game's AchievementTrophyManager talks to; a trophy is any enum value (AchievementTrophyManager.TrophyID).</summary>
public interface IAchievementTrophySystem
{
	bool IsTrophyUnlocked(Enum id);
	bool UnlockTrophy(Enum id);
	bool ResetAllAchievements();
}

public static class SteamworksAchievements
{
	static LocalAchievementTrophySystem system;

	/// <summary>The trophy system; made again when Application.persistentDataPath has changed.</summary>
	public static IAchievementTrophySystem AchievementTrophySystem
	{
		get
		{
			if (system == null || system.file != LocalAchievementTrophySystem.FilePath()) system = new LocalAchievementTrophySystem();
			return system;
		}
	}

	/// <summary>Forgets the loaded trophies so the next use reads the file again (for tests and a changed persistentDataPath).</summary>
	public static void Reset() { system = null; }
}

public sealed class LocalAchievementTrophySystem : IAchievementTrophySystem
{
	readonly HashSet<string> unlocked = new HashSet<string>();
	internal readonly string file = FilePath();

	internal static string FilePath() { return Path.Combine(Application.persistentDataPath, "achievements.txt"); }

	/// <summary>The trophies unlocked so far, by name.</summary>
	public IReadOnlyCollection<string> Unlocked { get { return unlocked; } }

	public LocalAchievementTrophySystem()
	{
		if (File.Exists(file))
			foreach (string line in File.ReadAllLines(file))
				if (line.Trim().Length > 0) unlocked.Add(line.Trim());
	}

	public bool IsTrophyUnlocked(Enum id) { return unlocked.Contains(id.ToString()); }

	public bool UnlockTrophy(Enum id)
	{
		if (!unlocked.Add(id.ToString())) return false;
		Save();
		return true;
	}

	public bool ResetAllAchievements()
	{
		unlocked.Clear();
		Save();
		return true;
	}

	void Save()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllLines(file, unlocked);
	}
}
