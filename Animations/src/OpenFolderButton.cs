/*
 * A button that, when clicked, opens the log folder, the save folder or the active profile's save
 * subfolder in the system file browser.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenFolderButton : MonoBehaviour
{
	public enum FolderToOpen
	{
		LogFolder,
		SaveFolder,
		ActiveProfileFolder
	}

	private Button button;

	public FolderToOpen folderToOpen;

	private void Start()
	{
		button = GetComponent<Button>();
		if (button)
		{
			button.onClick.AddListener(StartSubmit);
		}
	}

	public void StartSubmit()
	{
		switch (folderToOpen)
		{
		case FolderToOpen.LogFolder:
		{
			// The log folder is the console log path up to its last '/'; if the path has no '/',
			// nothing opens.
			int length = Application.consoleLogPath.LastIndexOf('/');
			if (length != -1)
			{
				OpenInFileBrowser.Open(Application.consoleLogPath.Substring(0, length));
			}
			break;
		}
		case FolderToOpen.SaveFolder:
			OpenInFileBrowser.Open(Persistence.PersistenceMapper.SaveDirectory());
			break;
		case FolderToOpen.ActiveProfileFolder:
			// Without an active profile it falls back to the save folder.
			if (Globals.simulator.progress.IsAnActiveProfileSet())
			{
				OpenInFileBrowser.Open(Persistence.PersistenceMapper.SaveDirectory() + Globals.simulator.progress.profile.slotUniqueID + "/");
			}
			else
			{
				OpenInFileBrowser.Open(Persistence.PersistenceMapper.SaveDirectory());
			}
			break;
		}
	}
}
