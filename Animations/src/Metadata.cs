using System;
using System.Collections.Generic;

/// <summary>
/// The "metadata" file: one ProfileData per save slot.
/// </summary>
[Serializable]
public class Metadata
{
	public long createdTimestamp;
	public int version;
	public List<ProfileData> dataList = new List<ProfileData> ();

	public Metadata ()
	{
	}

	public Metadata (long createdTimestamp, int version)
	{
		this.createdTimestamp = createdTimestamp;
		this.version = version;
	}
}
