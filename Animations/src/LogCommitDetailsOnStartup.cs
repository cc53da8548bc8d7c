/*
 * Logs the commit hash from the CommitDetails text resource when the runtime loads; a missing
 * asset, empty text or load exception gives a fallback message.
 */
using UnityEngine;

public class LogCommitDetailsOnStartup
{
	[RuntimeInitializeOnLoadMethod]
	private static void DoIt()
	{
		try
		{
			PrintHash(Resources.Load<TextAsset>("CommitDetails").text);
		}
		catch
		{
			PrintHash(null);
		}
	}

	private static void PrintHash(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			Debug.Log((object)"git commit hash: Could not find the commit details in this build.");
		}
		else
		{
			Debug.Log((object)("git commit hash: " + text));
		}
	}
}
