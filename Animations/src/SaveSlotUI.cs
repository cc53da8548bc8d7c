/*
 * Drives one save-slot row in the load menu. FillWithSaveData decides whether the slot counts as
 * active, then sets the button label, background sprite, backup button, details panel, thumbnail
 * and conflict marker to match. Start wires the load, backup and delete buttons to the public
 * events. Each event passes this slot's unique ID, except the Continue event, which passes
 * nothing.
 */
using UnityEngine;
using System;
using Metrics;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Persistence;

public class SaveSlotUI : MonoBehaviour
{
    /// <summary>
    /// This concrete [Serializable] subclass lets the uint-carrying events be saved and wired in
    /// the Inspector.
    /// </summary>
    [Serializable]
    public class MyUintEvent : UnityEvent<uint>
    {
    }

    public TextMeshProUGUI mainButtonContinueTMP;
    public TextMeshProUGUI mainButtonLoadTMP;

    public TextMeshProUGUI TMPLastPlayer;
    public TextMeshProUGUI TMPLastPlayed;
    public TextMeshProUGUI TMPTimePlayed;
    public TextMeshProUGUI TMPIslandsVisited;
    public TextMeshProUGUI TMPExhibitsDiscovered;
    public TextMeshProUGUI TMPFriendsMet;
    public Image lockedUserImage;
    public ScreenshotThumbImage thumbImage;
    public Image myBackground;
    public Sprite activeSprite;
    public Sprite inactiveSprite;
    public Button loadButton;
    public Button backupButton;

    public Button lockButton;
    public Button unlockButton;
    public Button deleteButton;
    public Image conflictAlert;

    public MyUintEvent OnBackupListClicked;

    public MyUintEvent OnLoadClicked;
    public UnityEvent OnContinueClicked;

    public MyUintEvent OnDeleteClicked;

    public SaveSlotDetails detailsPanel;

    bool isActiveSlot;
    int profileIndex;
    public bool isConflicted;
    uint slotKey;

    void Start()
    {
        loadButton.onClick.AddListener(ButtonListenerLoad);
        backupButton.onClick.AddListener(ButtonListenerBackup);
        deleteButton.onClick.AddListener(ButtonListenerDelete);
    }

    void ButtonListenerLoad()
    {
        // An active slot raises OnContinueClicked with no key, and any other slot raises
        // OnLoadClicked with its slot ID.
        if (isActiveSlot)
        {
            OnContinueClicked.Invoke();
        }
        else
        {
            OnLoadClicked.Invoke(slotKey);
        }
    }

    void ButtonListenerBackup()
    {
        OnBackupListClicked.Invoke(slotKey);
    }

    void ButtonListenerDelete()
    {
        OnDeleteClicked.Invoke(slotKey);
    }

    public void FillWithSaveData(ProfileData profileData, bool _isActiveSlot, bool _isConflicted, string conflictText, bool forceLocalImageLoad = false)
    {
        isConflicted = _isConflicted;
        slotKey = profileData.slotUniqueID;
        // A slot counts as active only if the caller marks it active, it is not conflicted and its
        // profile index is above 0. For example, a conflicted active slot shows Load, uses the
        // inactive sprite and hides the backup button.
        isActiveSlot = _isActiveSlot && !_isConflicted && profileData.index > 0;
        bool showBackupButton = isActiveSlot;
        backupButton.gameObject.SetActive(showBackupButton);

        if (isActiveSlot)
        {
            mainButtonContinueTMP.gameObject.SetActive(true);
            mainButtonLoadTMP.gameObject.SetActive(false);
            myBackground.sprite = activeSprite;
        }
        else
        {
            mainButtonContinueTMP.gameObject.SetActive(false);
            mainButtonLoadTMP.gameObject.SetActive(true);
            myBackground.sprite = inactiveSprite;
        }

        // conflictText is passed as the details panel's device-name argument, so it appears in
        // TMPDeviceName, and that line is hidden when the text is empty.
        detailsPanel.FillWithSaveData(profileData, true, conflictText);

        // An archive index of -1 selects the slot's main save.jpg, and forceReload makes it decode
        // again even if the path is unchanged.
        thumbImage.LoadImageBySlotId(profileData.slotUniqueID, -1, true, forceLocalImageLoad);
        if (conflictAlert != null)
        {
            conflictAlert.gameObject.SetActive(isConflicted);
        }
    }
}
