/*
 * Lists the backup entries of one save slot in a scrolling list, lets the player pick one and
 * loads it. OpenSaveSlot starts DrawOutSaveSlots, which fetches the slot's archive, builds a
 * row-to-archive-index map and sizes the scroll content for every entry, but fills only the fixed
 * pool of buttons. Scrolling turns the scrollbar value into a row offset, shifts the button
 * container by whole rows and refills the pool from the map. Update follows keyboard and gamepad
 * selection, and choosing a button fills the details panel and sets the index the load button
 * restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BackupSavesMenu : MonoBehaviour
{
	public int saveSlot;

	/// <summary>
	/// Key of the save slot being browsed, passed to the loaders in OnLoadPressed and
	/// BackupLoadedCallback.
	/// </summary>
	public uint saveSlotKey;

	public Button loadButton;

	public BackupSaveButton[] saveButtons;

	public SaveSlotDetails saveDetails;

	public ScreenshotThumbImage thumbImage;

	public ScrollRect myScrollRect;

	public RectTransform buttonContainerTransform;

	public GameObject scrollUpper;

	public GameObject scrollDowner;

	public GameObject jumpToBackButton;

	public GameObject minimumHeightDragbar;

	private BackupSaveButton selectedButton;

	/// <summary>
	/// Height the scroll content would need for all entries, one buttonHeight per archive entry,
	/// not just the pooled buttons.
	/// </summary>
	private Vector2 contentSize;

	private float buttonHeight;

	/// <summary>
	/// Row offset last applied by OnScroll; Update compares it with the top and bottom limits
	/// before scrolling a sentinel into view.
	/// </summary>
	private float previousButtonOffset;

	private int inViewButtonCount;

	private Archive currentArchive;

	private int currentSelectedIndex;

	/// <summary>
	/// Set when the menu opens so that OnScroll ignores the scrollbar change caused by resetting
	/// its value to 1; Update clears it on the next frame.
	/// </summary>
	private bool justEnabled;

	private bool loadedArchiveData;

	private GameObject lastSelected;

	private Graphic scrollBarHandImage;

	private Graphic scrollBarHandMinHeightImage;

	/// <summary>
	/// Maps a list row to a position in currentArchive.profileList. It is filled from the last
	/// archive entry to the first, so row 0 shows the highest index.
	/// </summary>
	private List<short> buttonIndexToFullArchiveIndex = new List<short>(700);

	private void Start()
	{
		justEnabled = true;
		for (int i = 0; i < saveButtons.Length; i++)
		{
			saveButtons[i].backupSaveMenu = this;
		}
		myScrollRect.verticalScrollbar.onValueChanged.AddListener(OnScroll);
		loadButton.onClick.AddListener(OnLoadPressed);
	}

	public void OpenSaveSlot(uint _saveSlot)
	{
		// OpenSaveSlot must run before UpdateDragBarMinHeight, which reads both scrollbar handle
		// graphics set here.
		if (scrollBarHandImage == null) scrollBarHandImage = myScrollRect.verticalScrollbar.targetGraphic;
		scrollBarHandMinHeightImage = minimumHeightDragbar.GetComponent<Image>();
		saveSlotKey = _saveSlot;
		justEnabled = true;
		myScrollRect.verticalScrollbar.value = 1f;
		buttonContainerTransform.anchoredPosition = Vector2.zero;
		myScrollRect.content.anchoredPosition = Vector2.zero;
		lastSelected = null;
		Globals.simulator.hud.SetBackButtonNavigation(saveButtons[0].myToggle, loadButton);
		// StartCoroutine runs the coroutine up to its first yield right away, so buttonHeight is
		// already measured when the next call uses it.
		StartCoroutine(DrawOutSaveSlots());
		PlaceScrollDownerJustOutOfView();
	}

	/// <summary>
	/// Puts scrollDowner one row below the last visible button. For example, a 220 high viewport
	/// with 50 high buttons gives ceil(4.4) = 5 rows, and with the first button at -10 the sentinel
	/// goes to -250 - 10 - 11 = -271.
	/// </summary>
	private void PlaceScrollDownerJustOutOfView()
	{
		float y;
		inViewButtonCount = Mathf.CeilToInt(myScrollRect.viewport.rect.height / buttonHeight);
		if (inViewButtonCount > saveButtons.Length)
		{
			inViewButtonCount = saveButtons.Length;
		}
		y = inViewButtonCount * (0f - buttonHeight) + (saveButtons[0].transform as RectTransform).anchoredPosition.y - 11f;
		(scrollDowner.transform as RectTransform).anchoredPosition = Vector2.up * y;
	}

	private void Update()
	{
		if (justEnabled)
		{
			justEnabled = false;
		}
		// Only acts when the selected object changes, so mouse hover or a click that keeps the
		// same selection costs nothing.
		if (lastSelected != EventSystem.current.currentSelectedGameObject)
		{
			lastSelected = EventSystem.current.currentSelectedGameObject;
			if (lastSelected != null && lastSelected.transform.IsChildOf(myScrollRect.content.transform))
			{
				// Does not scroll when a sentinel is reached at the list's matching end, or when
				// the change came from a mouse click or touch, which are already on screen.
				if (!(scrollUpper == lastSelected) || !(previousButtonOffset < 0.1f))
				{
					if (!(scrollDowner == lastSelected) || !(previousButtonOffset >= (float)buttonIndexToFullArchiveIndex.Count - inViewButtonCount - 0.1f))
					{
						if (!Input.GetMouseButtonDown(0) && Input.touchCount == 0)
						{
							MoveBackupIntoView(lastSelected.transform as RectTransform);
						}
					}
				}
				// The sentinels are never left selected: reaching scrollUpper moves focus to the
				// first pooled button and reaching scrollDowner to the last visible one, capped by
				// the archive entry count once it is loaded.
				if (lastSelected == scrollUpper)
				{
					EventSystem.current.SetSelectedGameObject(saveButtons[0].gameObject);
					lastSelected = saveButtons[0].gameObject;
					Globals.simulator.hud.previousSelectedGameObject = saveButtons[0].gameObject;
				}
				else if (lastSelected == scrollDowner)
				{
					int lastRowIndex = Mathf.Min(inViewButtonCount - 1, saveButtons.Length - 1);
					if (loadedArchiveData)
					{
						lastRowIndex = Mathf.Min(lastRowIndex, currentArchive.profileList.Count - 1);
					}
					EventSystem.current.SetSelectedGameObject(saveButtons[lastRowIndex].gameObject);
					lastSelected = saveButtons[lastRowIndex].gameObject;
					Globals.simulator.hud.previousSelectedGameObject = saveButtons[lastRowIndex].gameObject;
				}
				// Under key navigation, moving focus onto a button also turns its toggle on, which
				// selects that backup.
				if (HUD.AllowKeyNavigation)
				{
					BackupSaveButton saveButton = lastSelected.GetComponent<BackupSaveButton>();
					if (saveButton != null)
					{
						saveButton.myToggle.isOn = true;
					}
				}
			}
			else if (jumpToBackButton == lastSelected)
			{
				EventSystem.current.SetSelectedGameObject(Globals.simulator.hud.menu_backButton.gameObject);
				Globals.simulator.hud.previousSelectedGameObject = Globals.simulator.hud.menu_backButton.gameObject;
			}
		}
	}

	/// <summary>
	/// Keeps a single toggle on by turning the previous one off without raising its event, then
	/// shows the new entry's details and rewires the load and back navigation to it.
	/// </summary>
	public void OnBackupSelected(BackupSaveButton saveButton)
	{
		if (selectedButton != null && selectedButton != saveButton)
		{
			selectedButton.SetIsOnWithoutEvent(isOn: false);
		}
		selectedButton = saveButton;
		currentSelectedIndex = selectedButton.ArchiveIndex;
		FillDetailsPanelFromIndex(selectedButton.SlotId, selectedButton.ArchiveIndex);
		SetupBackAndLoadNavigationFromSaveButton(selectedButton);
	}

	private void SetupBackAndLoadNavigationFromSaveButton(BackupSaveButton saveButton)
	{
		Navigation navigation = loadButton.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnLeft = saveButton.myToggle;
		navigation.selectOnUp = saveButtons[0].myToggle;
		loadButton.navigation = navigation;
		Globals.simulator.hud.SetBackButtonNavigation(saveButton.myToggle, saveButton.myToggle);
	}

	/// <summary>
	/// Indexes outside profileList are ignored and leave the panel unchanged.
	/// </summary>
	public void FillDetailsPanelFromIndex(uint slotId, int index)
	{
		Debug.Log("FillDetailsPanelFromIndex " + slotId + "," + index);
		if (index >= 0 && index < currentArchive.profileList.Count)
		{
			ProfileData pData = currentArchive.profileList[index];
			saveDetails.FillWithSaveData(pData, false, "");
			thumbImage.LoadImageBySlotId(slotId, pData.index, false, false);
		}
	}

	private void OnLoadPressed()
	{
		Globals.simulator.hud.loadMenu.loadMenuSpinner.Show(_allowBackButton: true);
		Globals.simulator.progress.autoCloseMenuOnLoad = true;
		Globals.simulator.progress.LoadFallbackProfile(saveSlotKey, currentSelectedIndex, BackupLoadedCallback);
	}

	/// <summary>
	/// On success the slot profile is loaded again by key; on failure the spinner closes and an
	/// alert is queued instead.
	/// </summary>
	private void BackupLoadedCallback(bool success)
	{
		if (success)
		{
			Globals.simulator.progress.LoadProfile(saveSlotKey);
		}
		else
		{
			Globals.simulator.hud.loadMenu.loadMenuSpinner.Hide();
			HUD.AddAlertToQueue("load_backupnotfound", null, null);
		}
	}

	/// <summary>
	/// Maps the scrollbar value (1 is the top) to whole rows. Example: content 1000, viewport 250,
	/// buttons 50, value 0.5 gives floor(750 × 0.5 / 50) = 7, so the container moves down 350 and
	/// the pool shows rows 7 onwards. Content shorter than the viewport always gives offset 0.
	/// </summary>
	public void OnScroll(float scrollAmount)
	{
		if (justEnabled)
		{
			return;
		}
		scrollAmount = Mathf.Clamp01(scrollAmount);
		if (myScrollRect.viewport.rect.height > contentSize.y)
		{
			scrollAmount = 1f;
		}
		int rowOffset = Mathf.FloorToInt((contentSize.y - myScrollRect.viewport.rect.height) * (1f - scrollAmount) / buttonHeight);
		buttonContainerTransform.anchoredPosition = Vector2.down * (rowOffset * buttonHeight);
		if (previousButtonOffset != rowOffset)
		{
			UpdateButtonDataUsingOffset(rowOffset);
			previousButtonOffset = rowOffset;
		}
	}

	/// <summary>
	/// Fills pooled button j with row offset + j. The archive index of the focused button is noted
	/// first so focus can follow that entry onto whichever button now shows it.
	/// </summary>
	private void UpdateButtonDataUsingOffset(int offset)
	{
		if (offset < 0)
		{
			offset = 0;
		}
		int rowIndex = offset;
		int count = buttonIndexToFullArchiveIndex.Count;
		int index = 0;
		BackupSaveButton backupSaveButton = null;
		int focusedArchiveIndex = -1;
		for (int i = 0; i < saveButtons.Length; i++)
		{
			if (saveButtons[i].gameObject == lastSelected)
			{
				focusedArchiveIndex = saveButtons[i].ArchiveIndex;
				break;
			}
		}
		for (int j = 0; j < saveButtons.Length; j++)
		{
			if (rowIndex < count)
			{
				index = buttonIndexToFullArchiveIndex[rowIndex];
				ProfileData pData = currentArchive.profileList[index];
				backupSaveButton = saveButtons[j];
				backupSaveButton.gameObject.SetActive(value: false);
				backupSaveButton.FillWithSaveData(pData, pData.index);
				// The toggle of the chosen backup stays on as it moves between pooled buttons, and
				// load navigation follows it.
				if (pData.index == currentSelectedIndex)
				{
					backupSaveButton.SetIsOnWithoutEvent(isOn: true);
					selectedButton = backupSaveButton;
					currentSelectedIndex = selectedButton.ArchiveIndex;
					SetupBackAndLoadNavigationFromSaveButton(selectedButton);
				}
				else
				{
					backupSaveButton.SetIsOnWithoutEvent(isOn: false);
				}
				backupSaveButton.gameObject.SetActive(value: true);
				backupSaveButton.Show();
				if (pData.index == focusedArchiveIndex)
				{
					lastSelected = backupSaveButton.gameObject;
					EventSystem.current.SetSelectedGameObject(lastSelected);
					Globals.simulator.hud.previousSelectedGameObject = lastSelected;
				}
			}
			else
			{
				// Buttons past the last row are hidden rather than left with old data.
				saveButtons[j].Hide();
			}
			rowIndex++;
		}
		if (selectedButton != null)
		{
			Globals.simulator.hud.SetBackButtonNavigation(selectedButton.myToggle, selectedButton.myToggle);
		}
		else if (backupSaveButton != null)
		{
			Globals.simulator.hud.SetBackButtonNavigation(saveButtons[0].myToggle, backupSaveButton.myToggle);
		}
	}

	private IEnumerator DrawOutSaveSlots()
	{
		loadedArchiveData = false;
		Globals.simulator.hud.loadMenu.loadMenuSpinner.Show(_allowBackButton: false);
		previousButtonOffset = 0f;
		currentSelectedIndex = 0;
		buttonIndexToFullArchiveIndex.Clear();
		// Row height is the spacing between the first two pooled buttons, so the pool needs at
		// least two.
		buttonHeight = (saveButtons[0].transform as RectTransform).localPosition.y - (saveButtons[1].transform as RectTransform).localPosition.y;
		for (int z = 0; z < saveButtons.Length; z++)
		{
			saveButtons[z].Hide();
		}
		currentSelectedIndex = 0;
		int currentButtonCount = 0;
		contentSize = myScrollRect.content.sizeDelta;
		contentSize.y = 0f;
		currentArchive = Globals.simulator.progress.profileSaveSlot.archive;
		if (currentArchive != null)
		{
			loadedArchiveData = true;
		}
		else
		{
			// Without a loaded archive, the profile is loaded through PersistenceMapper and the
			// coroutine polls every 0.1 seconds until the callback gives it the archive.
			bool waitHere = true;
			Persistence.PersistenceMapper.CreateOrLoadProfile(saveSlotKey, delegate(ProfileSaveSlot pss)
			{
				currentArchive = pss.archive;
				waitHere = false;
			}, freshCreate: false);
			while (waitHere)
			{
				yield return new WaitForSeconds(0.1f);
			}
			loadedArchiveData = true;
		}
		int count = currentArchive.profileList.Count;
		bool isFirstButton = true;
		UpdateDragBarMinHeight();
		for (int i = count - 1; i >= 0; i--)
		{
			ProfileData profileData = currentArchive.profileList[i];
			contentSize.y += buttonHeight;
			// An entry whose stored index is one past its list position is shifted down to match
			// it; other mismatches are left as they are.
			if (profileData.index != i && profileData.index == i + 1)
			{
				profileData.index--;
			}
			// Convert.ToInt16 throws OverflowException for a position above short.MaxValue.
			buttonIndexToFullArchiveIndex.Add(Convert.ToInt16(i));
			// Each entry adds to the content height, but only the first saveButtons.Length get a
			// button, one per frame, with the first one selected.
			if (saveButtons.Length > currentButtonCount)
			{
				BackupSaveButton saveButton = saveButtons[currentButtonCount];
				Globals.simulator.hud.SetBackButtonNavigation(saveButtons[currentButtonCount].myToggle, loadButton);
				saveButton.FillWithSaveData(profileData, profileData.index);
				saveButton.Show();
				currentButtonCount++;
				myScrollRect.content.sizeDelta = contentSize;
				if (isFirstButton)
				{
					saveButtons[0].SetIsOnWithoutEvent(isOn: true);
					OnBackupSelected(saveButtons[0]);
					EventSystem.current.SetSelectedGameObject(saveButtons[0].myToggle.gameObject);
					Globals.simulator.hud.previousSelectedGameObject = saveButtons[0].myToggle.gameObject;
					isFirstButton = false;
				}
				yield return null;
				UpdateDragBarMinHeight();
			}
		}
		myScrollRect.content.sizeDelta = contentSize;
		// Scrolling is enabled only when the entries are taller than the viewport.
		if (contentSize.y > myScrollRect.viewport.rect.height)
		{
			myScrollRect.vertical = true;
		}
		else
		{
			myScrollRect.vertical = false;
		}
		UpdateDragBarMinHeight();
		// Checked again after a frame so the handle size reflects the final content size.
		yield return null;
		UpdateDragBarMinHeight();
		Globals.simulator.hud.loadMenu.loadMenuSpinner.Hide();
	}

	/// <summary>
	/// When the scrollbar handle is shorter than the minimum-height graphic, that graphic is shown
	/// and used as the target instead.
	/// </summary>
	private void UpdateDragBarMinHeight()
	{
		if (myScrollRect.verticalScrollbar.handleRect.rect.height < scrollBarHandMinHeightImage.rectTransform.rect.height)
		{
			myScrollRect.verticalScrollbar.targetGraphic = scrollBarHandMinHeightImage;
			scrollBarHandImage.enabled = false;
			scrollBarHandMinHeightImage.enabled = true;
		}
		else
		{
			myScrollRect.verticalScrollbar.targetGraphic = scrollBarHandImage;
			scrollBarHandImage.enabled = true;
			scrollBarHandMinHeightImage.enabled = false;
		}
	}

	/// <summary>
	/// Finds the slot's position in the content (its own y plus the container's) and scrolls so it
	/// sits inside the viewport with a margin of 1.2 slot heights. Example: slot height 50 (margin
	/// 60) at y -400, viewport 250, content at 0: target 370 is below the view, so it becomes 370 -
	/// (250 - 60) = 180. Returns whether it scrolled.
	/// </summary>
	private bool MoveBackupIntoView(RectTransform slotRectTransform, bool force = false)
	{
		Vector2 slotPosition = slotRectTransform.localPosition;
		slotPosition.y += (slotRectTransform.parent as RectTransform).localPosition.y;
		Vector2 targetPosition = -slotPosition;
		Vector2 anchoredPosition = myScrollRect.content.anchoredPosition;
		float margin = slotRectTransform.rect.height * 1.2f;
		targetPosition.y -= margin * 0.5f;
		float scrollDelta = targetPosition.y - anchoredPosition.y;
		targetPosition.x = anchoredPosition.x;
		// A slot above the view, or force, is scrolled so that it sits at the top, never past 0.
		if (scrollDelta < -1f | force)
		{
			if (targetPosition.y < 0f)
			{
				targetPosition.y = 0f;
			}
			myScrollRect.content.anchoredPosition = targetPosition;
			return true;
		}
		// A slot below the view is scrolled so that it sits at the bottom, clamped between 0 and
		// the maximum scroll.
		if (scrollDelta + margin > myScrollRect.viewport.rect.height)
		{
			targetPosition.y -= myScrollRect.viewport.rect.height - margin;
			if (targetPosition.y < 0f)
			{
				targetPosition.y = 0f;
			}
			if (targetPosition.y > contentSize.y - myScrollRect.viewport.rect.height)
			{
				targetPosition.y = contentSize.y - myScrollRect.viewport.rect.height;
			}
			myScrollRect.content.anchoredPosition = targetPosition;
			return true;
		}
		return false;
	}
}
