/*
 * Keeps a serializable list of per-save ProfileData summaries. SetProfile creates or refreshes the
 * entry for a live profile's save index. RemoveProfile drops an entry and deletes its save file
 * and .jpg under the persistence save directory. SortProfileList reorders the list by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;
using LightBuzz.Archiving;
using Persistence;

[Serializable]
public class Archive
{
	public List <ProfileData> profileList = new List <ProfileData> ();

	public Archive ()
	{
	}

    public void SetProfile (Profiles.Profile profile)
    {
		int profileSlot = -1;
		// An entry whose index matches saveIndex is reused. Otherwise a new entry is appended, so the
		// slot becomes Count - 1, which can differ from saveIndex when indices are skipped.
		profileSlot = profileList.FindIndex (p => p.index == profile.saveIndex);
		if (profileSlot == -1) {
			profileList.Add (new ProfileData (profile));
			profileSlot = profileList.Count - 1;
		}
		// Only the Count of each profile collection is stored, not the collection's contents.
		profileList [profileSlot].date = profile.currentTime;
		profileList [profileSlot].playtime = profile.playtime;
		profileList [profileSlot].index = profile.saveIndex;
		profileList [profileSlot].islandsVisited = profile.islandsVisitedUnique.Count;
		profileList [profileSlot].exhibitsSeen = profile.exhibitsViewed.Count;
		profileList [profileSlot].friendsMade = profile.huggedFriends.Count;
		profileList [profileSlot].currentIsland = profile.island;
		profileList [profileSlot].slotUniqueID = profile.slotUniqueID;
    }

    public void RemoveProfile (string name, bool deletePNG = false)
    {
		int index = GetProfileIndex (name, 0);
		Debug.Log ("TODO - erase all subsequent profiles with this name");
		if (index == -1)
			return;
		
		RemoveProfile (index, deletePNG);
    }

    public void RemoveProfile (int i, bool deletePNG = false)
    {
		// The path is built before RemoveAt, while the entry is still in the list; for example
		// slotUniqueID "abc" and index 2 give "abc/save_2". An out-of-range i throws from the List
		// indexer.
		string profileName = profileList [i].slotUniqueID + "/save_" + profileList [i].index;
		profileList.RemoveAt (i);
		DeleteProfileAtPath (PersistenceMapper.SaveDirectory () + "/" + profileName);
		DeleteProfileAtPath (PersistenceMapper.SaveDirectory () + "/" + profileName + ".jpg");
    }

	private void DeleteProfileAtPath (string path)
	{
		// A missing file is skipped and delete errors are swallowed, so the list entry is gone
		// even if a file stays on disk.
		if (!System.IO.File.Exists (path))
			return;
		try {
			System.IO.File.Delete (path);
		} catch (Exception) {
		}
	}

	public List <ProfileData> SortProfileList ()
    {
		// The field is replaced by a new sorted list, so references taken earlier keep the old
		// order.
		profileList = profileList.OrderBy (o => o.index).ToList ();
		return profileList;
	}

	public int GetProfileIndex (string name, int index)
    {
		Debug.Log ("TODO: Get this profile differently");
		return -1;
	}

}
