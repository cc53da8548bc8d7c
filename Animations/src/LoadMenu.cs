/*
 * Drives the load screen: it lists saved profiles as slot rows, wires each row's buttons to load,
 * back up, delete or resolve a conflict, and switches between the slot list, the backup view and
 * the conflict view. Enabling the component opens the slot list and starts a coroutine that reuses
 * or instantiates one row per metadata entry, rebuilding gamepad navigation and scroll state frame
 * by frame. Update keeps the key-selected row scrolled into view and runs the deferred load once a
 * conflict resolution callback has set a flag. selectedSlotKey is shared by the delete and
 * conflict paths, so the last of them opened decides which slot is affected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ArabicSupport;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Persistence;

public class LoadMenu : MonoBehaviour
{
    /// <summary>
    /// Indices into the metadata data list that get a row; DrawOutSaveSlots adds every index in
    /// order, and the row loop reads from this list rather than from the metadata count.
    /// </summary>
    private List<int>   validDataListIndices    = new List<int>(20); 
    
    public  RectTransform    saveSlotParentTransform;
    public  SaveSlotUI       saveSlotUIPrefab;
    /// <summary>
    /// Pool of row instances reused across redraws; rows beyond those needed stay deactivated, and
    /// new ones are appended when the metadata has more entries than the pool.
    /// </summary>
    public  List<SaveSlotUI> existingSaveSlots;
    
    /// <summary>
    /// The two fixed rows of the conflict view; their load listeners are added each time that view
    /// opens and cleared when the slot view opens or the component is disabled.
    /// </summary>
    public SaveSlotUI        conflictSlotA;
    public SaveSlotUI        conflictSlotB;
    
    public ScrollRect scrollWindow;
    public Scrollbar  myScrollbar;

    /// <summary>
    /// Last selection seen by Update; reset to null on enable and disable so the first selection
    /// after reopening is treated as a change.
    /// </summary>
    private GameObject lastSelected;
    public  BackupSavesMenu  backupSaveMenu;

    public  Button              newGameButton;
    public  Button              backButton;
    public  ConfirmationBox     confirmationBox;
    
    public  GameObject          LoadScreenTitle;
    public GameObject           conflictResolutionMenu;
    public HUD hud;

    public LoadMenuSpinner loadMenuSpinner;

    /// <summary>
    /// Each time the menu is shown the list is redrawn from scratch; the new-game listener added
    /// here is removed in OnDisable so repeated enable and disable cycles don't register it twice.
    /// </summary>
    private void OnEnable()
    {
        confirmationBox.gameObject.SetActive(false);
        lastSelected = null;
        OpenSlotView(true);
        newGameButton.onClick.AddListener(OnNewSaveSlot);
    }

    private void OnDisable()
    {
        lastSelected = null;
        
        newGameButton.onClick.RemoveListener(OnNewSaveSlot);
        
        conflictResolutionMenu.SetActive(false);
        
        // The conflict listeners are lambdas, so they can only be removed by clearing all
        // listeners.
        conflictSlotA.OnLoadClicked.RemoveAllListeners();
        conflictSlotB.OnLoadClicked.RemoveAllListeners();

        loadMenuSpinner?.Reset();
    }

    /// <summary>
    /// Shows the slot list and hides the backup and conflict views. With refillSlots false the
    /// current rows are kept as they are, which is how a cancelled delete returns; with true the
    /// scrollbar is reset and the rows are rebuilt over the following frames.
    /// </summary>
    public void OpenSlotView(bool refillSlots = false)
    {
        hud.currentMenu = HUD.MenuType.Load;
        LoadScreenTitle.SetActive(true);
        backupSaveMenu.gameObject.SetActive(false);
        scrollWindow.gameObject.SetActive(true);
        conflictResolutionMenu.SetActive(false);

        if (refillSlots)
        {
            scrollWindow.verticalScrollbar.value = 0f;
            StartCoroutine(DrawOutSaveSlots());
        }
        
        hud.SetBackButtonNavigation(newGameButton, newGameButton);
        
        conflictSlotA.OnLoadClicked.RemoveAllListeners();
        conflictSlotB.OnLoadClicked.RemoveAllListeners();
        
        loadMenuSpinner?.Hide();
    }

    /// <summary>
    /// Registered on every row's backup button; hides the list and title and hands the slot key to
    /// the backup menu, and while that menu is active Update stops tracking selection.
    /// </summary>
    public void OpenBackupView(uint slotKey)
    {
        hud.currentMenu = HUD.MenuType.Backup;
        backupSaveMenu.gameObject.SetActive(true);
        scrollWindow.gameObject.SetActive(false);
        backupSaveMenu.OpenSaveSlot(slotKey);
        LoadScreenTitle.SetActive(false);
        conflictResolutionMenu.SetActive(false);
        Globals.sounds.forwardSelect.Play();
    }
    
    void Update()
    {
        // Only reacts when the selection has changed since the last frame, and not while the
        // backup list is showing.
        if (!backupSaveMenu.gameObject.activeSelf && lastSelected != EventSystem.current.currentSelectedGameObject)
        {
            lastSelected = EventSystem.current.currentSelectedGameObject;
            if (lastSelected != null)
            {
                // Scrolls only for keyboard or gamepad moves: a mouse press this frame or any
                // touch means the pointer picked the row, which is already on screen.
                if (   lastSelected.transform.IsChildOf(scrollWindow.content.transform)
                    && !Input.GetMouseButtonDown(0) 
                    && Input.touchCount == 0)
                {
                    // The selected button's grandparent is taken as the row to bring into view.
                    MoveSaveSlotIntoView(lastSelected.transform.parent.parent as RectTransform);
                }
            }
        }
        
        
        // The load after a conflict resolve runs here rather than inside the callback; the flag is
        // cleared first so it fires once.
        if (resolvedGameReadyToLoad)
        {
            resolvedGameReadyToLoad = false;
            OnLoadGame(selectedSlotKey);
            
        }
    }
    
    /// <summary>
    /// Shifts the content's anchored position so the row lies inside the viewport, and does nothing
    /// when the list isn't scrollable. The row's height is padded by 10 percent, and the row is
    /// aligned to the top edge if it is above the view or force is set, or to the bottom edge if it
    /// runs past the viewport.
    /// </summary>
    private void MoveSaveSlotIntoView(RectTransform slotRectTransform, bool force = false)
    {
        if (!scrollWindow.vertical)
        {
            return;
        }

        // Negating the row's local position gives the content offset that would bring its pivot to
        // the top edge; half the padded height is then subtracted.
        var position = -slotRectTransform.localPosition;
        var scrolled = scrollWindow.content.anchoredPosition;
        var height = slotRectTransform.rect.height * 1.1f;
        position.y -= height * 0.5f;
        var offset = position.y - scrolled.y;
        position.x = scrolled.x;
        // A negative offset means the row starts above the visible area.
        if (offset < -1 || force)
        {
            scrollWindow.content.anchoredPosition = position;
        }
        else if(offset + height > scrollWindow.viewport.rect.height)
        {
            // Example: position.y 245, scrolled 100, viewport 200, padded height 110: offset is
            // 145, 145 + 110 = 255 exceeds 200, so y becomes 245 - 90 = 155 and the row's bottom
            // meets the viewport's bottom.
            position.y -= (scrollWindow.viewport.rect.height - height);
            scrollWindow.content.anchoredPosition = position;
        }
    }
    
    
    /// <summary>
    /// Turns a twelve-digit stamp in yyMMddHHmmss form into a display string using the configured
    /// culture and pattern; anything that doesn't parse in exactly that form, including null,
    /// returns three question marks.
    /// </summary>
    public static string GetFormattedDateString(string date)
    {
        if(!DateTime.TryParseExact(date, "yyMMddHHmmss", null, DateTimeStyles.None, out DateTime dt))
            return "???";
        
        var dateResult = DateTime.ParseExact(date, "yyMMddHHmmss", null, DateTimeStyles.AdjustToUniversal);
        // For style sheets that need it the string is reshaped for Arabic display; if the fixer
        // throws, the unshaped string is returned instead.
        if (Config.languageData.styleSheet.arabicFix)
        {
            var dateString = dateResult.ToString(Config.cultureInfoDateString, Config.cultureInfo);
            try
            {
                return ArabicFixer.Fix(dateString);
            }
            catch{ }

            return dateString;
        }

        return dateResult.ToString(Config.cultureInfoDateString, Config.cultureInfo);
    }

    

    /// <summary>
    /// Coroutine that rebuilds the list one row per frame: it hides every pooled row, waits a
    /// frame, then for each metadata entry takes or instantiates a row, fills it, wires listeners
    /// and navigation, waits a frame for layout, and recomputes scrolling, selection and the
    /// new-game button's visibility. Because it yields between rows, the list's state is final only
    /// after the last iteration.
    /// </summary>
    IEnumerator DrawOutSaveSlots()
    {
        validDataListIndices.Clear();
        int existingUICount = existingSaveSlots.Count;

        // Deactivate them all until we know they are valid
        for (int i = 0; i < existingSaveSlots.Count; i++)
        {
            existingSaveSlots[i].gameObject.SetActive(false);
        }

        yield return null; // wait a frame so the layout group engine can resolve the deactivate before we compute the height of the window on activation
        
        Metadata meta = PersistenceMapper.GetMetadata();
        int dataListCount = meta.dataList.Count;
        for (int i = 0; i < dataListCount; i++)
        {
            validDataListIndices.Add(i);
        }

        var saveSlotCount    = validDataListIndices.Count;
        var mainSaveSlots    = 0;
        
        SaveSlotUI previousSaveSlotUI = null;
        SaveSlotUI currentSaveSlotUI = null;
        SaveSlotUI currentSelectedSlotUI = null;
        
        for (var i = 0; i < saveSlotCount; i++)
        {            
            var index        = validDataListIndices[i];
            var profileData  = PersistenceMapper.GetMetadata().dataList[index];

            // Marks the row whose profile is the one loaded in the simulator; that row becomes the
            // initial selection.
            var isCurrentUser = (profileData.slotUniqueID == Globals.simulator.progress.profile.slotUniqueID);
            
            // GET SAVE SLOT UI OBJECT
            if (currentSaveSlotUI != null)
            {
                // The previous row's load button is switched to automatic navigation, so only the
                // most recently added row keeps the explicit links set below.
                var slotNav = currentSaveSlotUI.loadButton.navigation;
                slotNav.mode = Navigation.Mode.Automatic;
                currentSaveSlotUI.loadButton.navigation = slotNav;
            }
            
            if (mainSaveSlots >= existingUICount)
            {
                // Pool exhausted: a new row is instantiated under the slot parent and added to the
                // pool, and the new-game button's container is moved to the end so it stays below
                // the rows.
                currentSaveSlotUI = Instantiate(saveSlotUIPrefab, saveSlotParentTransform);
                existingSaveSlots.Add(currentSaveSlotUI);
                newGameButton.transform.parent.parent.SetAsLastSibling();
            }
            else
            {
                currentSaveSlotUI = existingSaveSlots[mainSaveSlots];
            }

            // FILL IT WITH DATA
            if (currentSaveSlotUI != null)
            {
                var showSlotNumber = false;
                currentSaveSlotUI.gameObject.SetActive(true);
                currentSaveSlotUI.FillWithSaveData(profileData, isCurrentUser, showSlotNumber, "");
                
                SetupSlotUIListeners(currentSaveSlotUI);
                
                if (isCurrentUser)
                {
                    currentSelectedSlotUI = currentSaveSlotUI;
                    // set first button
                    if (HUD.AllowKeyNavigation == true)
                    {
                        EventSystem.current.SetSelectedGameObject(currentSaveSlotUI.loadButton.gameObject);
                        hud.previousSelectedGameObject = currentSaveSlotUI.loadButton.gameObject;
                    }
                }
                
                // setup ui navigation
                var nav = currentSaveSlotUI.deleteButton.navigation;
                // The links are built on a copy of the delete button's navigation but assigned to
                // the load button: left goes to backup when it is visible, up to the previous row,
                // down to new game, right to the scrollbar only when it is interactable.
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnLeft = currentSaveSlotUI.backupButton.gameObject.activeSelf ? currentSaveSlotUI.backupButton : currentSaveSlotUI.deleteButton;
                if (previousSaveSlotUI != null)
                {
                    nav.selectOnUp = previousSaveSlotUI.loadButton;
                }
                nav.selectOnDown = newGameButton;
                nav.selectOnRight = myScrollbar.interactable ? myScrollbar : null;
                currentSaveSlotUI.loadButton.navigation = nav;

                var newGameNav = newGameButton.navigation;
                newGameNav.mode = Navigation.Mode.Explicit;
                // New game links up to the latest row, so after the loop it points at the last
                // one.
                newGameNav.selectOnUp = currentSaveSlotUI.loadButton;
                newGameNav.selectOnRight = myScrollbar.interactable ? myScrollbar : null;
                newGameNav.selectOnDown = backButton;
                newGameNav.selectOnLeft = backButton;
                newGameButton.navigation = newGameNav;

                previousSaveSlotUI = currentSaveSlotUI;
            }
            else
            {
                // Reached only when the pooled entry is null; new game then falls back to
                // automatic navigation.
                var newGameNav = newGameButton.navigation;
                newGameNav.mode = Navigation.Mode.Automatic;
                newGameButton.navigation = newGameNav;
            }
            
            mainSaveSlots++;
            
            // wait a frame for the layout group to resolve and then resize the window depending on whether
            // all items fit or not.
            yield return null;
            
            // If all rows fit, scrolling is turned off and the content is offset by half the
            // viewport height; otherwise scrolling is on. This runs after every row, so the choice
            // can change as rows are added.
            if (scrollWindow.content.rect.height <= scrollWindow.viewport.rect.height)
            {
                scrollWindow.vertical = false;
                scrollWindow.content.anchoredPosition = Vector2.down * scrollWindow.viewport.rect.height * 0.5f;
            }
            else
            {
                scrollWindow.vertical = true;
            }

            // If we have a currentselected, autoscroll to it
            if (currentSelectedSlotUI != null && EventSystem.current.currentSelectedGameObject == currentSelectedSlotUI.loadButton.gameObject)
            {
                MoveSaveSlotIntoView(currentSelectedSlotUI.transform as RectTransform, true);
            }
            else if (existingSaveSlots.Count > 0)
            {
                // auto scroll to first element
                MoveSaveSlotIntoView(existingSaveSlots[0].transform as RectTransform, true);
                if (HUD.AllowKeyNavigation == true)
                {
                    EventSystem.current.SetSelectedGameObject(existingSaveSlots[0].loadButton.gameObject);
                    hud.previousSelectedGameObject = existingSaveSlots[0].loadButton.gameObject;
                }
            }

            if (meta.dataList.Count > 2)  // account for one empty and one existing user
            {
                // With more entries the new-game container is hidden and back navigation goes to
                // the current user's row; otherwise new game is shown and is the back target.
                newGameButton.transform.parent.parent.gameObject.SetActive(false);
                if (currentSelectedSlotUI != null)
                {
                    hud.SetBackButtonNavigation(currentSelectedSlotUI.loadButton, currentSelectedSlotUI.loadButton);
                }
            }
            else
            {
                newGameButton.transform.parent.parent.gameObject.SetActive(true);
                hud.SetBackButtonNavigation(newGameButton, newGameButton);
            }
        }
    }

    /// <summary>
    /// Each event is cleared before its listener is added, since pooled rows are reused on every
    /// redraw and would otherwise fire more than once. Conflicted rows open the conflict view
    /// instead of loading.
    /// </summary>
    void SetupSlotUIListeners(SaveSlotUI currentSaveSlotUI)
    {
        currentSaveSlotUI.OnBackupListClicked.RemoveAllListeners();
        currentSaveSlotUI.OnBackupListClicked.AddListener(OpenBackupView);
        
        currentSaveSlotUI.OnLoadClicked.RemoveAllListeners();
        if (currentSaveSlotUI.isConflicted)
        {
            currentSaveSlotUI.OnLoadClicked.AddListener(OpenConflictResolutionView);
        }
        else
        {
            currentSaveSlotUI.OnLoadClicked.AddListener(OnLoadGame);
        }
        
        currentSaveSlotUI.OnContinueClicked.RemoveAllListeners();
        currentSaveSlotUI.OnContinueClicked.AddListener(hud.CloseMenu);
        
        currentSaveSlotUI.OnDeleteClicked.RemoveAllListeners();
        currentSaveSlotUI.OnDeleteClicked.AddListener(OnDeleteSlotPreConfirm);
    }

    /// <summary>
    /// Key of the slot awaiting delete confirmation or conflict resolution; Update loads this key
    /// after a resolve.
    /// </summary>
    private uint    selectedSlotKey             = 0;
    /// <summary>
    /// Only stores the key and queues a confirmation alert; deletion happens in the confirm
    /// callback.
    /// </summary>
    public void OnDeleteSlotPreConfirm(uint slotKey)
    {
        selectedSlotKey = slotKey;
        HUD.AddAlertToQueue("loadmenu_deleteconfirmation", OnDeleteSlotConfirmed, OnDeleteSlotCancelled);
    }
    
    public void OnDeleteSlotConfirmed()
    {
        // The metadata changes after a delete, so the list is redrawn.
        Globals.simulator.progress.DeleteBySlotKey(selectedSlotKey);
        OpenSlotView(true);
    }
    
    public void OnDeleteSlotCancelled()
    {
        OpenSlotView(false);
    }
    
    public void OnNewSaveSlot()
    {
        // Set before the profile is found or created, then the spinner is shown.
        Globals.simulator.progress.autoCloseMenuOnLoad = true;
        Globals.simulator.progress.FindOrCreateProfileForNewGame();
        loadMenuSpinner?.Show();
    }

    /// <summary>
    /// Activated by clicking the PLAY button. We close the menu and load the sim.
    /// </summary>
    /// <param name="slotKey"></param>
    public void OnLoadGame(uint slotKey)
    {
        // Same order as a new game: the auto-close flag is set before the profile load is started.
        Globals.simulator.progress.autoCloseMenuOnLoad = true;
        Globals.simulator.progress.LoadProfile(slotKey);
        loadMenuSpinner?.Show();
    }

    #region ConflictResolution

    /// <summary>
    /// Switches to the conflict view for the given key. Slot A is labelled as local data and slot B
    /// as cloud data; each one's load listener passes its side to OnResolve, with true meaning A.
    /// </summary>
    public void OpenConflictResolutionView(uint slotKey)
    {
        selectedSlotKey = slotKey;
        hud.currentMenu = HUD.MenuType.LoadConflict;
        backupSaveMenu.gameObject.SetActive(false);
        scrollWindow.gameObject.SetActive(false);
        LoadScreenTitle.SetActive(false);
        conflictResolutionMenu.SetActive(true);
        Globals.sounds.forwardSelect.Play();

        ProfileData profileA = null;
        ProfileData profileB = null;

        conflictSlotA.OnLoadClicked.AddListener((_slotKey) => { OnResolve(_slotKey, true); });
        conflictSlotA.FillWithSaveData(profileA, false, false, Globals.strings.Get("loadmenu_localData"), true);
        conflictSlotB.OnLoadClicked.AddListener((_slotKey) => { OnResolve(_slotKey, false); });
        conflictSlotB.FillWithSaveData(profileB, false, false, Globals.strings.Get("loadmenu_cloudData"));

        hud.SetBackButtonNavigation(conflictSlotB.loadButton, conflictSlotB.loadButton);
    }

    /// <summary>
    /// Asks persistence to keep side A or B for the slot and shows the spinner; ResolveFinished is
    /// passed as the completion callback.
    /// </summary>
    public void OnResolve(uint slotKey, bool slotA)
    {
        if (slotA)
        {
            Debug.Log("Slot A was chosen");
            PersistenceMapper.ResolveConflict(slotKey, true, ResolveFinished);
        }
        else
        {
            Debug.Log("Slot B was chosen");
            PersistenceMapper.ResolveConflict(slotKey, false, ResolveFinished);
        }
        
        loadMenuSpinner?.Show();
        Debug.Log("TODO: Lock any further input");
    }

    /// <summary>
    /// Hides the spinner and sets the flag that makes the next Update load the key stored in
    /// selectedSlotKey.
    /// </summary>
    public void ResolveFinished(uint slotKey, bool success)
    {
        Debug.Log("TODO: Check ResolveFinished success "+success);
        loadMenuSpinner?.Hide();
        resolvedGameReadyToLoad = true;
    }

    #endregion

    /// <summary>
    /// Set by ResolveFinished, read and cleared by Update.
    /// </summary>
    private bool resolvedGameReadyToLoad;
}
