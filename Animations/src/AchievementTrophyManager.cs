/*
 * Forwards achievement queries, unlocks and resets to the Steamworks trophy system, and Start
 * publishes this object as the static Instance. Start also maps each TrophyID name to its number
 * so trophies can be looked up by string. While the system is null, unlocks are skipped and
 * IsTrophyUnlocked reports true.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementTrophyManager : MonoBehaviour
{
    public enum TrophyID
    {
        PLACEHOLDER_TUTORIAL = 0,
		PLACEHOLDER_PLATINUM = 1,
		SEE_TITLE_CARD = 2,
		RETURN_TO_LOOSE_CHANGE_FROM_WEST = 3,
		REACH_WINDMILL = 4,
		SEE_ENDING = 5,
		HUG_A_FRIEND = 6,
		READ_EVERY_CAPTION = 7,
		HUG_EVERY_FRIEND = 8,
		SIT_10_SECONDS = 9,
        FAST_TRAVEL = 10,
    }
	public Dictionary<string, int> trophyNamesToID = new Dictionary<string, int>();
	// change this if you wish to enable or turn off your achievements from within the game
    public bool enableTrophies = true;

	private IAchievementTrophySystem _TophySystem;
	public static AchievementTrophyManager Instance;
	private void Start()
	{
		_TophySystem = SteamworksAchievements.AchievementTrophySystem;
		Instance = this;
		int counter = 0;
		foreach (string name in System.Enum.GetNames(typeof(TrophyID)))
		{
			// GetNames lists names in value order, and the values run 0 to 10 without gaps, so the
			// counter matches each value; for example, REACH_WINDMILL gets 4.
			trophyNamesToID[name] = counter;
			counter++;
		}
	}
	public bool IsTrophyUnlocked(TrophyID ID)
	{
		if(_TophySystem == null) return true;
		return _TophySystem.IsTrophyUnlocked(ID);
	}
	public void TriggerTrophyUnlock(TrophyID ID)
    {
		Debug.Log("Attempting to unlock trophy: " + ID);
        if (enableTrophies && _TophySystem != null)
        {
			if(_TophySystem.UnlockTrophy(ID))
			{
				Debug.Log("Unlocked trophy: " + ID);
			}
        }
		
    }
	public int GetTrophyIDByName(string trophyName)
	{
		// An unknown or case-mismatched name yields -1, and the lookup reads Instance's dictionary
		// rather than this object's.
		int id = -1;
		if(Instance.trophyNamesToID.ContainsKey(trophyName))
		{
			id = Instance.trophyNamesToID[trophyName];
		}
		return id;
	}
    public bool ResetAllAchievements()
    {
		return _TophySystem.ResetAllAchievements();
    }

    public void DebugUnlockAllAchievements()
    {
		Debug.Log("Unlocking all achievements");
        // Each unlock goes through TriggerTrophyUnlock, so enableTrophies still gates it.
        foreach (TrophyID id in System.Enum.GetValues(typeof(TrophyID)))
        {
			TriggerTrophyUnlock(id);
        }
    }
}
