using System;

/// <summary>
/// What one slot's "save" file holds: the slot id, the profile and the list of its archive copies.
/// </summary>
[Serializable]
public class ProfileSaveSlot
{
	public uint slotId;
	public Profiles.Profile profile = new Profiles.Profile ();
	public Archive archive = new Archive ();

	public ProfileSaveSlot ()
	{
	}

	public ProfileSaveSlot (uint slotId)
	{
		this.slotId = slotId;
		profile.slotUniqueID = slotId;
	}
}
