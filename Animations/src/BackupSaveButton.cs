/*
 * A list entry for one backup save: it fills its labels from a ProfileData record and shows or
 * hides itself through its CanvasGroup. When its toggle turns on, it reports itself to the owning
 * BackupSavesMenu. Turning the toggle off is refused by switching it back on without raising the
 * selection again.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class BackupSaveButton : MonoBehaviour
{
	public TextMeshProUGUI TMPLastPlayed;
	public TextMeshProUGUI TMPTimePlayed;
	public TextMeshProUGUI TMPIslandsVisited;
	public TextMeshProUGUI TMPExhibitsSeen;
	public TextMeshProUGUI TMPFriendsHugged;
	public Toggle myToggle;
	public CanvasGroup canvasGroup;
	public uint SlotId;
	public int ArchiveIndex;
	public BackupSavesMenu backupSaveMenu;

	bool ignoreToggleEvent;
	bool displayExtraDebugData;
	/// <summary>
	/// Shared by every button and created on the first fill.
	/// </summary>
	static StringBuilder sb;

	void Start()
	{
		myToggle.onValueChanged.AddListener(Toggled);
	}

	public void Show()
	{
		canvasGroup.alpha = 1.0f;
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
	}

	public void Hide()
	{
		canvasGroup.alpha = 0.0f;
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
	}

	public void SetIsOnWithoutEvent(bool isOn)
	{
		ignoreToggleEvent = true;
		myToggle.isOn = isOn;
		ignoreToggleEvent = false;
	}

	void Toggled(bool isOn)
	{
		// Set by SetIsOnWithoutEvent, so toggle changes made from code skip selection and sounds.
		if (ignoreToggleEvent)
		{
			ignoreToggleEvent = false;
			return;
		}
		if (isOn)
		{
			backupSaveMenu.OnBackupSelected(this);
			Globals.sounds.forwardSelect.Play();
		}
		else
		{
			Globals.sounds.slider.Play();
			// Keeps the entry selected, so the user can't deselect it; the ignore flag stops this
			// from selecting it a second time.
			this.SetIsOnWithoutEvent(true);
		}
	}

	void Update()
	{

	}

	public void FillWithSaveData(ProfileData profileData, int _profileDataIndex)
	{
		if (sb == null)
		{
			sb = new StringBuilder(100);
		}

		displayExtraDebugData = Input.GetKeyDown(KeyCode.Hash);

		SlotId = profileData.slotUniqueID;
		ArchiveIndex = _profileDataIndex;

		TMPLastPlayed.SetTextWrapped(Localization.StyleType.Label, LoadMenu.GetFormattedDateString(profileData.date), true);
		// Playtime is in seconds; for example, 93784 seconds shows as "1.02:03:04".
		TimeSpan t = TimeSpan.FromSeconds(profileData.playtime);
		TMPTimePlayed.SetTextWrapped(Localization.StyleType.Label, t.ToString(@"d\.hh\:mm\:ss", Config.cultureInfo), true);
		// A stored count of 0 displays as 1.
		TMPIslandsVisited.SetTextWrapped(Localization.StyleType.Label, Mathf.Max(1, profileData.islandsVisited).ToString(), true);
		TMPExhibitsSeen.SetTextWrapped(Localization.StyleType.Label, profileData.exhibitsSeen.ToString(), true);

		if (profileData.friendsMade > 0)
		{
			TMPFriendsHugged.gameObject.SetActive(true);
			TMPFriendsHugged.SetTextWrapped(Localization.StyleType.Label, profileData.friendsMade.ToString(), true);
		}
		else
		{
			TMPFriendsHugged.gameObject.SetActive(false);
		}
	}
}
