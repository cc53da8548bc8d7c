using System;

/// <summary>
/// The summary of a profile that the load menu and the backup list show, kept in the metadata
/// file and in each slot's archive. It is stamped with the time it was made, so the newest entry
/// is the slot saved last.
/// </summary>
[Serializable]
public class ProfileData
{
	public int index;
	public uint slotUniqueID;
	public long lastUpdatedTimestamp;
	/// <summary>
	/// UTC save time as "yyMMddHHmmss".
	/// </summary>
	public string date;
	public float playtime;
	public int islandsVisited;
	public int exhibitsSeen;
	public int friendsMade;
	public int currentIsland;
	public string lastUpdatedDevice;

	public ProfileData ()
	{
	}

	public ProfileData (Profiles.Profile profile)
	{
		index = profile.saveIndex;
		slotUniqueID = profile.slotUniqueID;
		lastUpdatedTimestamp = DateTime.UtcNow.Ticks;
		date = profile.currentTime;
		playtime = profile.playtime;
		islandsVisited = profile.islandsVisitedUnique.Count;
		exhibitsSeen = profile.exhibitsViewed.Count;
		friendsMade = profile.huggedFriends.Count;
		currentIsland = profile.island;
		lastUpdatedDevice = AppleGlobals.deviceName;
	}
}
