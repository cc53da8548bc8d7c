/*
 * Drives the main menu and the in-game HUD. It wires the on-screen buttons to menu and game
 * actions, shows and hides panels through Animator parameters, and switches between
 * keyboard/gamepad navigation and pointer navigation each frame. Start subscribes to global game
 * events and starts an intro coroutine that keeps the main menu hidden until a short delay and any
 * loading have finished, then fades the start overlay and shows queued alerts. Update polls
 * Rewired input to open, back out of or close menus, and keeps an EventSystem selection while key
 * navigation is on. A static queue lets any code request alerts or confirmations, which are shown
 * one at a time through the shared confirmation box while a HUD is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Localization;
using TMPro;

/// <summary>
/// Interface between the player and most on-screen (menu) stuff.
/// </summary>
public class HUD : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances. True means the menu is driven by keyboard or gamepad through an
    /// EventSystem selection; false means pointer use with no lasting selection. It is changed
    /// through SetMenuKeyNavigation, which also flips the Menu state's cursor capability.
    /// </summary>
    public static bool AllowKeyNavigation = false;

    public Resetter resetter; //Friend
    public Simulator simulator; //Friend
    public History history; //Friend
    public Progress progress; //Friend
    public CanvasGroup buttons;

    public HoldButton hud_undoHoldButton;
    public Button hud_undoButton;
    public Button hud_resetButton;
    public Button hud_menuButton;
    public Button mainMenu_playButton;
    /// <summary>
    /// Label of the play button. UpdatePlayAndLoadButtonState switches its id between the continue
    /// text and the play text.
    /// </summary>
    public Localization.LocalizeLabel manuMenu_playLocalizeLabel;
    public Button mainMenu_loadButton;
    public Button mainMenu_progressButton;
    public Button mainMenu_achievementsButton;
    public Button mainMenu_aboutButton;
    public Button mainMenu_settingsButton;
    public Button mainMenu_quitButton;
    public Button progress_resetGameButton;
    public Button menu_backButton;
    public LoadMenu loadMenu; //Friend
    public HorizontalLayoutGroup mainMenuLayoutGroup;

    /// <summary>
    /// Menu panels and HUD elements are shown through parameters of this Animator. They are set
    /// with AKEY constants or with literal trigger names such as "Main Menu".
    /// </summary>
    [SerializeField]
    private Animator animator;
    /// <summary>
    /// Overlay that IntroSequence fades out and then deactivates.
    /// </summary>
    [SerializeField]
    private CanvasGroup startTransitionGroup;

    //Menu
    private bool visible = true;
    /// <summary>
    /// The open menu. OnBackPressed and HandleInput use it to decide between going back, closing,
    /// and restoring a selection.
    /// </summary>
    [System.NonSerialized]
    public MenuType currentMenu;
    /// <summary>
    /// Last canvas sizeDelta seen by LateUpdate. Because it starts at zero, the first frame with a
    /// non-zero size raises onCanvasPixelSizeChange.
    /// </summary>
    [System.NonSerialized]
    public Vector2 previousPixelSize = Vector2.zero;
    /// <summary>
    /// Stays true until IntroSequence has finished fading the start overlay.
    /// </summary>
    private bool _isInIntroTransition = true;
    /// <summary>
    /// Lets ShowMainMenu skip the progress thumbnail on its first call.
    /// </summary>
    private bool firstMenuShow = true;

    public bool IsInIntroTransition
    {
        get { return _isInIntroTransition; }
    }

    //Navigation
    private bool autoSelectBackButtonWhenInteractable = false;
    /// <summary>
    /// Set by ShowMainMenu. Update then waits until returnToThisSelectableFromSubMenu is active and
    /// interactable, selects it or clears the selection, and clears this flag.
    /// </summary>
    private bool setSelectedWhenInteractable = false;
    /// <summary>
    /// Main menu button that opened the current sub-menu, so that coming back selects it again.
    /// ShowMainMenu resets it to the play button when the menu is entered from another state.
    /// </summary>
    private Selectable returnToThisSelectableFromSubMenu = null;
    /// <summary>
    /// Used by Update to detect selection changes and play the hover sound. CloseMenu sets it to
    /// null, so the first selection after returning to the menu makes no sound.
    /// </summary>
    [System.NonSerialized]
    public GameObject previousSelectedGameObject = null;

    public ConfirmationBox confirmationBox;
    public SaveOnCloseOverlay saveOnCloseOverlay;

    /// <summary>
    /// Raises the canvas pixel size change event.
    /// </summary>
    public delegate void OnCanvasPixelSizeChange(Vector2 newCanvasSize, float scale);
    /// <summary>
    /// Raised by LateUpdate with the new sizeDelta and the x scale of this transform.
    /// </summary>
    public OnCanvasPixelSizeChange onCanvasPixelSizeChange;

    /// <summary>
    /// Backup and LoadConflict are views inside the load menu. Going back from them returns to the
    /// slot view, not to the main menu.
    /// </summary>
    public enum MenuType
    {
        Main = 0, Load = 1, Backup = 2, Achievements = 3, About = 4, Settings = 5, LoadConflict = 6
    }

    /// <summary>
    /// Shown only on platforms that require a controller, and only while a gamepad is not an active
    /// input method.
    /// </summary>
    public GameObject controllerRequiredGameObject;
    [SerializeField]
    private CreditsScroller creditsScroller;

    //Mouse resetter
    float lockedMouseMovement = 0;

    private bool addedListenerDelegates;

    /// <summary>
    /// Static, so alerts requested before any HUD is enabled, or while the box is busy, wait here.
    /// Items are shown first in, first out.
    /// </summary>
    private static List<AlertQueueItem> AlertQueue = new List<AlertQueueItem>();
    /// <summary>
    /// isConfirmationBox chooses between a confirmation, which has OK and Cancel callbacks, and a
    /// plain alert, which has only OK.
    /// </summary>
    public struct AlertQueueItem
    {
        public string localizationString;
        public string extraStringToAppend;
        public UnityAction OK;
        public UnityAction Cancel;
        public bool isConfirmationBox;
        public AlertQueueItem(string localizationString, string extraStringToAppend, UnityAction ok, UnityAction cancel, bool isConfirmationBox)
        {
            this.localizationString = localizationString;
            this.extraStringToAppend = extraStringToAppend;
            this.OK = ok;
            this.Cancel = cancel;
            this.isConfirmationBox = isConfirmationBox;
        }
    }
    /// <summary>
    /// Queues a confirmation and tries to show it at once. It stays queued if no HUD is active or
    /// the box is already open.
    /// </summary>
    public static void AddAlertToQueue(string localizationString, UnityAction OK, UnityAction Cancel, string extraStringToAppend = null)
    {
        AlertQueue.Add(new AlertQueueItem(localizationString, extraStringToAppend, OK, Cancel, true));
        ProcessAlertQueue();
    }
    /// <summary>
    /// Queues a plain alert; its Cancel callback is stored as null.
    /// </summary>
    public static void AddAlertToQueue(string localizationString, UnityAction OK, string extraStringToAppend = null)
    {
        AlertQueue.Add(new AlertQueueItem(localizationString, extraStringToAppend, OK, null, false));
        ProcessAlertQueue();
    }
    /// <summary>
    /// Shows at most one item per call and removes it from the queue first. With two items queued
    /// and the box closed, the first call shows item one; item two waits for a later call that
    /// finds the box closed.
    /// </summary>
    public static void ProcessAlertQueue()
    {
        if (!HUDActive)
            return;
        if (AlertQueue.Count == 0)
            return;
        // The confirmation box holds one message at a time, so the next item waits while it is
        // open.
        if (Globals.simulator.hud.confirmationBox.gameObject.activeSelf)
            return;

        AlertQueueItem alert = AlertQueue[0];
        AlertQueue.RemoveAt(0);
        if (alert.isConfirmationBox == true)
        {
            // Looks up the localized text by key and appends the extra string unchanged, with no
            // separator, when it is non-empty.
            Globals.simulator.hud.ShowConfirmation(Globals.strings.Get(alert.localizationString) + (string.IsNullOrEmpty(alert.extraStringToAppend) ? "" : alert.extraStringToAppend), alert.OK, alert.Cancel);
            return;
        }
        Globals.simulator.hud.ShowAlert(Globals.strings.Get(alert.localizationString) + (string.IsNullOrEmpty(alert.extraStringToAppend) ? "" : alert.extraStringToAppend), alert.OK);
    }

    void Awake()
    {
        addedListenerDelegates = false;
        AKEY.Init();
    }

    /// <summary>
    /// Button and simulator listeners are added here and removed in OnDisable, so they exist only
    /// while the component is enabled. The global events added in Start last until destroy.
    /// </summary>
    void OnEnable()
    {
        hud_undoHoldButton.onPointerDown.AddListener(history.StartUndoing);
        hud_undoHoldButton.onPointerUp.AddListener(history.StopUndoingOrRedoing);
        hud_resetButton.onClick.AddListener(resetter.ResetIsland);
        hud_menuButton.onClick.AddListener(ShowMainMenu);
        mainMenu_playButton.onClick.AddListener(CloseMenu);
        mainMenu_loadButton.onClick.AddListener(ShowLoad);
        mainMenu_progressButton.onClick.AddListener(ShowProgress);
        mainMenu_achievementsButton.onClick.AddListener(ShowAchievements);
        mainMenu_aboutButton.onClick.AddListener(ShowAbout);
        mainMenu_settingsButton.onClick.AddListener(ShowSettings);
        mainMenu_quitButton.onClick.AddListener(QuitToDesktop);
        menu_backButton.onClick.AddListener(OnBackPressed);
        progress_resetGameButton.onClick.AddListener(ResetGame);
        simulator.onStateChange.AddListener(AutoSetButtonInteractivity);
        Events.islandCoordinatesChanged += UpdateIslandNameVisibility;
        // Hides the box on every enable, so that a box left open earlier does not hold back
        // ProcessAlertQueue.
        confirmationBox.gameObject.SetActive(false);

        // A safe area that starts more than 10 pixels above the screen bottom adds 8 pixels of
        // bottom padding to the main menu. For example, a yMin of 34 adds 8.
        if (Screen.safeArea.yMin > 10)
        {
            mainMenuLayoutGroup.padding.bottom += 8;
        }
        // From here on, queued alerts may be shown.
        HUDActive = true;
    }

    /// <summary>
    /// Runs on each input method change, but only on platforms that require a controller.
    /// </summary>
    private void AutoDisplayControllerRequiredMessage()
    {
        controllerRequiredGameObject.SetActive(!InputMode.HasInputMethod(InputMode.Method.Gamepad));
    }

    void OnDisable()
    {
        hud_undoHoldButton.onPointerDown.RemoveListener(history.StartUndoing);
        hud_undoHoldButton.onPointerUp.RemoveListener(history.StopUndoingOrRedoing);
        hud_resetButton.onClick.RemoveListener(resetter.ResetIsland);
        hud_menuButton.onClick.RemoveListener(ShowMainMenu);
        mainMenu_playButton.onClick.RemoveListener(CloseMenu);
        mainMenu_loadButton.onClick.RemoveListener(ShowLoad);
        mainMenu_progressButton.onClick.RemoveListener(ShowProgress);
        mainMenu_achievementsButton.onClick.RemoveListener(ShowAchievements);
        mainMenu_aboutButton.onClick.RemoveListener(ShowAbout);
        mainMenu_settingsButton.onClick.RemoveListener(ShowSettings);
        mainMenu_quitButton.onClick.RemoveListener(QuitToDesktop);
        menu_backButton.onClick.RemoveListener(OnBackPressed);
        progress_resetGameButton.onClick.RemoveListener(ResetGame);
        simulator.onStateChange.RemoveListener(AutoSetButtonInteractivity);
        Events.islandCoordinatesChanged -= UpdateIslandNameVisibility;
        HUDActive = false;
    }

    void OnDestroy()
    {
        // Start does not run again on a later enable, so the listeners added in Start stay
        // through a disable and are removed here, only if Start actually ran. This keeps a
        // destroy before Start from unsubscribing delegates that were never added.
        if (addedListenerDelegates)
        {
            Events.load -= AutoSetInputPromptsVisibility;
            Events.gameStateChanged -= AutoSetButtonInteractivity;
            Events.gameStateChanged -= AutoSetHUDVisibility;
            Events.gameStateChanged -= AutoSetInputRepeatDelay;
            Events.inputMethodChanged -= AutoSetInputPromptsVisibility;
            Events.raftJourneyStopped -= AutoSetInputPromptsVisibility;
            Events.playerTravelledToIsland -= CheckInputPromptsFromIslandVisit;
            Events.languageChanged -= AdjustBackButtonOnLanguageChange;
            addedListenerDelegates = false;
        }
    }

    /// <summary>
    /// Static flag that tracks whether a HUD component is enabled. ProcessAlertQueue does nothing
    /// while it is false.
    /// </summary>
    private static bool HUDActive = false;

    /// <summary>
    /// Runs once, after the first OnEnable.
    /// </summary>
    void Start()
    {
        if (Application.isMobilePlatform || Application.isConsolePlatform)
        {
            mainMenu_quitButton.gameObject.SetActive(false);
        }
        // The achievements button is always hidden, whatever the platform.
        mainMenu_achievementsButton.gameObject.SetActive(false);

        //Events
        Events.load += AutoSetInputPromptsVisibility;
        Events.gameStateChanged += AutoSetButtonInteractivity;
        Events.gameStateChanged += AutoSetHUDVisibility;
        Events.gameStateChanged += AutoSetInputRepeatDelay;
        Events.inputMethodChanged += AutoSetInputPromptsVisibility;
        Events.raftJourneyStopped += AutoSetInputPromptsVisibility;
        Events.playerTravelledToIsland += CheckInputPromptsFromIslandVisit;
        Events.languageChanged += AdjustBackButtonOnLanguageChange;

        if (InputMode.DoesPlatformRequireController())
        {
            // This listener is added only on controller-required platforms, and QuitToDesktop is
            // where it is removed.
            Events.inputMethodChanged += AutoDisplayControllerRequiredMessage;
            AutoDisplayControllerRequiredMessage();
        }
        addedListenerDelegates = true;
        
        // Starts in key navigation when a keyboard is present or no gamepad is. On a touch-only
        // device this asks for key navigation, but SetMenuKeyNavigation turns it back off because
        // neither a keyboard nor a gamepad is present.
        SetMenuKeyNavigation(InputMode.HasInputMethod(InputMode.Method.Keyboard) || !InputMode.HasInputMethod(InputMode.Method.Gamepad), false);
        // Settles any pending animator transitions before the intro begins.
        FinishTransition();
        StartCoroutine(IntroSequence());
    }

    void AdjustBackButtonOnLanguageChange()
    {
        menu_backButton.animator.SetTrigger("Normal"); //refresh the size change effect on mouseover by changing the animation state
    }

    /// <summary>
    /// Coroutine started once from Start.
    /// </summary>
    IEnumerator IntroSequence()
    {
        float delay = 0.5f;

        // Waits one frame before forcing the main menu hidden.
        yield return null;
        animator.SetBool(AKEY.Main_Menu_Visible, false);
        // Keeps the menu hidden for at least 0.5 seconds and for as long as progress is loading,
        // reapplying false each frame. If loading ends at 1.2 s, the loop exits on the following
        // frame.
        while (delay > 0f || Globals.simulator.progress.loading)
        {
            delay -= Time.deltaTime;
            yield return null;
            animator.SetBool(AKEY.Main_Menu_Visible, false);
        }

        // Shows the main menu or plays the close trigger, depending on the game state reached
        // while loading. Any other state leaves both untouched.
        if (GameState.Is(GameState.Menu))
        {
            animator.SetBool(AKEY.Main_Menu_Visible, true);
        }
        else if (GameState.Is(GameState.Gameplay))
        {
            animator.SetTrigger(AKEY.Close_Menu);
        }
        // Fades at 2 alpha per second, so a fully opaque overlay takes about half a second.
        while (startTransitionGroup.alpha > 0f)
        {
            startTransitionGroup.alpha -= Time.deltaTime * 2f;
            yield return null;
        }
        startTransitionGroup.gameObject.SetActive(false);
        _isInIntroTransition = false;
        UpdateIslandNameVisibility();

        // Shows the first alert that was queued while no HUD was active or while the box was busy.
        ProcessAlertQueue();
    }

    void Update()
    {
        // Skips all menu work while the simulator is quitting or pausing.
        if (Globals.simulator.isQuittingOrPausing)
            return;

        HandleInput();

        // With camera motion off, a speed of float.MaxValue makes each animator transition finish
        // in a single step.
        animator.speed = Config.cameraMotion ? 1f : float.MaxValue;

        if (GameState.Is(GameState.Menu))
        {
            // In key navigation, a change of selection plays the hover sound, unless the previous
            // selection was null; so the first selection is silent.
            if (AllowKeyNavigation)
            {
                if (EventSystem.current.currentSelectedGameObject != previousSelectedGameObject)
                {
                    if (previousSelectedGameObject != null)
                    {
                        simulator.sounds.hover.Play();
                    }
                    previousSelectedGameObject = EventSystem.current.currentSelectedGameObject;
                }
            }
            else
            {
                // In pointer mode the selection is cleared each frame, except for a text input
                // field, which must stay selected to receive typing.
                if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() == null)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }

            // Set by ShowAbout. It waits for the back button to become active and interactable,
            // then clears the flag and selects the button only if key navigation is on.
            if (autoSelectBackButtonWhenInteractable)
            {
                if (menu_backButton.gameObject.activeInHierarchy && menu_backButton.IsInteractable())
                {
                    autoSelectBackButtonWhenInteractable = false;
                    if (AllowKeyNavigation == true)
                        EventSystem.current.SetSelectedGameObject(menu_backButton.gameObject);
                }
            }
            else if (setSelectedWhenInteractable)
            {
                // While a confirmation box is open, the return selection waits so that it does not
                // take focus from the box.
                if (confirmationBox.gameObject.activeSelf == true)
                    return;

                if (returnToThisSelectableFromSubMenu == null)
                {
                    setSelectedWhenInteractable = false;
                    return;
                }
                // Once the remembered button is ready, it is selected. In key navigation with a
                // keyboard, or with no gamepad, it stays selected and the main buttons' hover
                // states are reset; otherwise the selection is cleared, and HandleInput restores
                // it on the next button press.
                if (returnToThisSelectableFromSubMenu.gameObject.activeInHierarchy && returnToThisSelectableFromSubMenu.IsInteractable())
                {
                    setSelectedWhenInteractable = false;
                    EventSystem.current.SetSelectedGameObject(returnToThisSelectableFromSubMenu.gameObject);
                    if (AllowKeyNavigation == true)
                    {
                        if (InputMode.HasInputMethod(InputMode.Method.Keyboard) || !InputMode.HasInputMethod(InputMode.Method.Gamepad))
                        {
                            EventSystem.current.SetSelectedGameObject(returnToThisSelectableFromSubMenu.gameObject);
                            ResetMainMenuButtonStates();
                            return;
                        }
                    }
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }
    }

    void LateUpdate()
    {
        // Compares the root RectTransform's sizeDelta each frame. A resize from 1920x1080 to
        // 1280x720 raises one event carrying the new size.
        if (previousPixelSize != (transform as RectTransform).sizeDelta)
        {
            previousPixelSize = (transform as RectTransform).sizeDelta;
            if (onCanvasPixelSizeChange != null)
            {
                onCanvasPixelSizeChange(previousPixelSize, transform.localScale.x);
            }
        }
    }

    /// <summary>
    /// Called from Update before the animator and selection work.
    /// </summary>
    private void HandleInput()
    {
        // Rewired must be initialized before its player can be read.
        if (ReInput.isReady == false)
            return;

        // Input is ignored while GameState reports a recent change, so the release that opened the
        // menu does not also act inside it.
        if (GameState.RecentlyChanged == true)
        {
            return;
        }

        if (GameState.Is(GameState.Gameplay))
        {
            if (Globals.rewired.GetButtonUp(RewiredConsts.Action.Pause))
            {
                ShowMainMenu();
            }
        }
        else if (GameState.Is(GameState.Menu))
        {
            // Pointer activity switches to pointer navigation: a held left mouse button, mouse
            // movement, or touch while in key navigation. Otherwise, releasing any button or
            // negative axis switches back to key navigation.
            if (AllowKeyNavigation && Input.touchCount > 0 || Input.GetMouseButton(0) || AutoHideCursor.mouseMoved)
            {
                AutoHideCursor.mouseMoved = false;
                SetMenuKeyNavigation(false);
            }
            else if (AllowKeyNavigation == false)
            {
                if (Globals.rewired.GetAnyButtonUp() || Globals.rewired.GetAnyNegativeButtonUp())
                {
                    SetMenuKeyNavigation(true);
                }
            }
            // Pause or cancel closes an open confirmation box first. If no box is open, it goes
            // back from a sub-menu, or closes the main menu.
            if (Globals.rewired.GetButtonUp(RewiredConsts.Action.Pause) || Globals.rewired.GetButtonUp(RewiredConsts.Action.UICancel))
            {
                if (confirmationBox.gameObject.activeSelf)
                {
                    confirmationBox.EscapePressed();
                }
                else if (currentMenu != MenuType.Main)
                {
                    //Double press protection. Without this we were closing confirmation boxes when closing dropdown menus.
                    if (TMP_Dropdown2_0_1_Fix.IsADropdownOpen)
                        return;
                    // Ignores cancel for 0.2 seconds after a dropdown closes. A dropdown closed at
                    // 10.05 s blocks back presses until 10.25 s.
                    if ((Time.realtimeSinceStartup - TMP_Dropdown2_0_1_Fix.TimeLastClosed) < .2F)
                        return;

                    OnBackPressed();
                }
                else
                {
                    CloseMenu();
                }
            }
            else if (Globals.rewired.GetAnyButtonUp() || Globals.rewired.GetAnyNegativeButtonUp())
            {
                // When nothing usable is selected, the first button press only restores a
                // selection and does not act.
                if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.activeInHierarchy == false)
                {
                    if (currentMenu == MenuType.Main)
                    {
                        // On the main menu it prefers the remembered sub-menu button and falls
                        // back to play.
                        if (returnToThisSelectableFromSubMenu != null && returnToThisSelectableFromSubMenu.IsInteractable() && returnToThisSelectableFromSubMenu.gameObject.activeInHierarchy)
                        {
                            EventSystem.current.SetSelectedGameObject(returnToThisSelectableFromSubMenu.gameObject);
                        }
                        else
                        {
                            EventSystem.current.SetSelectedGameObject(mainMenu_playButton.gameObject);
                        }
                    }
                    else
                    {
                        if (confirmationBox.gameObject.activeSelf)
                        {
                            // A confirmation box chooses its own selection.
                            confirmationBox.SetCurrentSelection();
                            return;
                        }

                        if (menu_backButton != null && menu_backButton.IsInteractable() && menu_backButton.gameObject.activeInHierarchy)
                        {
                            EventSystem.current.SetSelectedGameObject(menu_backButton.gameObject);
                        }
                        else
                        {
                            // Falls back to the last active, interactable selectable in
                            // Selectable.allSelectablesArray, scanning from the end.
                            for (int i = Selectable.allSelectablesArray.Length - 1; i >= 0; --i)
                            {
                                Selectable selectable = Selectable.allSelectablesArray[i];
                                if (selectable.isActiveAndEnabled && selectable.IsInteractable() && selectable.gameObject.activeInHierarchy)
                                {
                                    EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Automatically sets the button interactivity state.
    /// </summary>
    void AutoSetButtonInteractivity()
    {
        // Runs on each simulator state change and each game state change, so the undo and reset
        // buttons follow what history and the simulator currently allow.
        hud_undoButton.interactable = history.CanUndo();
        hud_resetButton.interactable = simulator.CanReset();
    }

    /// <summary>
    /// Sets the button visibility without changing whether or not you're allowed to have buttons visible (player preference).
    /// </summary>
    /// 
    public void SetButtonVisibility(bool visible)
    {
        // Buttons_Allowed holds the current button visibility. Input prompt visibility depends on
        // it, so the prompts are recomputed right after.
        animator.SetBool(AKEY.Buttons_Allowed, visible);
        AutoSetInputPromptsVisibility();
    }
    /// <summary>
    /// Toggles the button visibility going from true to false, false to true.
    /// </summary>
    public void ToggleButtons()
    {
        // Reads the current value back from the animator, so no separate field is needed.
        SetButtonVisibility(!animator.GetBool(AKEY.Buttons_Allowed));
    }
    void AutoSetInputPromptsVisibility()
    {
        try
        {
            // Keyboard prompts are allowed only when all of these hold: HUD buttons are hidden, a
            // profile exists, its title card hasn't been seen, it has visited more than 2 distinct
            // islands, and a keyboard is active. For example, 3 unique islands passes the island
            // test and 2 does not.
            animator.SetBool(AKEY.Input_Prompt_Allowed, !animator.GetBool(AKEY.Buttons_Allowed) && progress.profile != null && !progress.profile.hasSeenTitleCard && progress.profile.islandsVisitedUnique.Count > 2 && InputMode.HasInputMethod(InputMode.Method.Keyboard));
        }
        catch (System.Exception e)
        {
            // Any exception while reading the profile is logged, and the previous prompt value
            // stays.
            Debug.Log(e);
        }
    }
    public void ForceBackButtonState(bool active)
    {
        // Sets the back button parameter by name, outside the normal menu flow.
        animator.SetBool("Back Visible", active);
    }
    /// <summary>
    /// Lets the island-visit event, which passes an island, reuse the prompt check.
    /// </summary>
    private void CheckInputPromptsFromIslandVisit(Island island)
    {
        AutoSetInputPromptsVisibility();
    }
    public void FinishTransition()
    {
        // A 100-second step completes any pending transitions at once.
        animator.Update(100f);
    }
    public void CloseMenu()
    {
        // With an active profile, the menu returns to gameplay. Otherwise it opens the load menu
        // if there are saves, or starts a new game that closes the menu once it loads.
        if (progress.IsAnActiveProfileSet())
        {
            // HUD buttons come back only when touch is an active input method.
            SetButtonVisibility(InputMode.HasInputMethod(InputMode.Method.Touch));
            animator.SetTrigger(AKEY.Close_Menu);
            animator.SetBool(AKEY.Title_Card_Visible, false);
            animator.SetBool(AKEY.Main_Menu_Visible, false);
            confirmationBox.gameObject.SetActive(false);
            // The resume sound plays only when the game is actually leaving the menu state.
            if (GameState.Is(GameState.Menu))
            {
                simulator.sounds.returnToGameResume.Play();
            }
            GameState.Set(GameState.Gameplay);
            previousSelectedGameObject = null;
            ResetMainMenuButtonStates();
        }
        else
        {
            if (progress.HasProfilesAvailableForLoad())
            {
                simulator.sounds.forwardSelect.Play();
                ShowLoad();
            }
            else
            {
                //If the player has no save game in any slot, start a new game
                progress.autoCloseMenuOnLoad = true;
                progress.FindOrCreateProfileForNewGame();
            }
        }
    }

    /// <summary>
    /// When set, back presses are handed to it before any menu-level handling.
    /// </summary>
    [System.NonSerialized]
    public HUDSubMenuInterface currentSubMenu; //Friend
    public void OnBackPressed()
    {
        // The order matters. A busy load spinner blocks back entirely, and then a sub-menu takes
        // the press. Next, load views return to the slot view and running credits are ended. Only
        // after these does the main menu show. The back sound plays once the spinner check has
        // passed.
        if (currentMenu == MenuType.Load || currentMenu == MenuType.LoadConflict || currentMenu == MenuType.Backup)
        {
            if (loadMenu.loadMenuSpinner.IsBlockingBack() == true)
                return;
        }

        simulator.sounds.backDeselect.Play();
        if (currentSubMenu != null)
        {
            currentSubMenu.OnBackPressed();
            return;
        }

        if (currentMenu == MenuType.Backup || currentMenu == MenuType.LoadConflict)
        {
            loadMenu.OpenSlotView(false);
            return;
        }

        if (currentMenu == MenuType.About)
        {
            if (creditsScroller.gameObject.activeSelf == true)
            {
                creditsScroller.ForceEnd();
                return;
            }
        }

        ShowMainMenu();
    }

    public void ShowMainMenu()
    {
        // Each call after the first takes a progress thumbnail, for example when pausing from
        // gameplay.
        if (firstMenuShow == false)
        {
            progress.TakeThumbnail();
        }
        firstMenuShow = false;
        // A hidden cursor with key navigation off means keys or a pad were in use, so key
        // navigation is turned on before the menu opens.
        if (Cursor.visible == false && !AllowKeyNavigation)
        {
            if (InputMode.HasInputMethod(InputMode.Method.Keyboard) || InputMode.HasInputMethod(InputMode.Method.Gamepad))
            {
                SetMenuKeyNavigation(true);
            }
        }
        AutoHideCursor.mouseMoved = false;

        currentMenu = MenuType.Main;
        animator.SetTrigger("Main Menu");

        // Only entering from another state plays the pause sound, resets the return selection to
        // play and may save. Returning from a sub-menu keeps the remembered button.
        if (!GameState.Is(GameState.Menu))
        {
            Globals.sounds.optionsPause.Play();
            returnToThisSelectableFromSubMenu = mainMenu_playButton;
            GameState.Set(GameState.Menu);

            //Save when pausing to go to the menu
            if (Persistence.PersistenceMapper.hasSavedOnce && Globals.simulator.progress.HasUnsyncedChanges())
            {
                Globals.simulator.progress.Save(true, false);
            }
        }
        // Update selects the remembered button once it is interactable.
        setSelectedWhenInteractable = true;
        UpdatePlayAndLoadButtonState();
    }

    /// <summary>
    /// Each Show method fires its panel's animator trigger and remembers the opening button, so
    /// that the return selection lands on it.
    /// </summary>
    public void ShowProgress()
    {
        Globals.sounds.forwardSelect.Play();
        animator.SetTrigger("Progress");
        returnToThisSelectableFromSubMenu = mainMenu_progressButton;
        GameState.Set(GameState.Menu);
    }

    public void ShowLoad()
    {
        Globals.sounds.forwardSelect.Play();
        currentMenu = MenuType.Load;
        animator.SetTrigger("Load Game");
        returnToThisSelectableFromSubMenu = mainMenu_loadButton;
        GameState.Set(GameState.Menu);
    }

    public void ShowAchievements()
    {
        // In pointer mode a click leaves the button selected, so it is deselected here to keep it
        // from staying highlighted.
        if (!AllowKeyNavigation && (EventSystem.current.currentSelectedGameObject == mainMenu_achievementsButton.gameObject))
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Opens within 2.5 seconds of the last one are ignored. With an open at 10 s, a click at
        // 11 s is dropped and a click at 12.6 s is accepted.
        if (Time.realtimeSinceStartup - _timeAchievementsLastOpened < 2.5f)
        {
            return;
        }
        _timeAchievementsLastOpened = Time.realtimeSinceStartup;
        Globals.sounds.forwardSelect.Play();

    }
    float _timeAchievementsLastOpened = 0;

    public void ShowAbout()
    {
        Globals.sounds.forwardSelect.Play();
        currentMenu = MenuType.About;
        animator.SetTrigger("About");
        returnToThisSelectableFromSubMenu = mainMenu_aboutButton;
        // Update selects the back button once it can, and the back button uses automatic
        // navigation on this panel.
        autoSelectBackButtonWhenInteractable = true;
        SetBackButtonNavigation(null, null);
    }

    public void ShowSettings()
    {
        currentMenu = MenuType.Settings;
        returnToThisSelectableFromSubMenu = mainMenu_settingsButton;
        animator.SetTrigger("Settings");
        GameState.Set(GameState.Menu);
    }

    public void ShowCredits()
    {
        // While this object is active, a back press on About ends the credits instead of leaving
        // the panel.
        creditsScroller.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the HUD.
    /// </summary>
    public void Show()
    {
        visible = true;
        AutoSetHUDVisibility();
    }
    /// <summary>
    /// Hides the HUD.
    /// </summary>
    public void Hide()
    {
        visible = false;
        AutoSetHUDVisibility();
    }
    /// <summary>
    /// Toggles the visibility between false and true.
    /// </summary>
    public void ToggleVisibility()
    {
        visible = !visible;
        AutoSetHUDVisibility();
    }
    /// <summary>
    /// Automatically sets the visibility.
    /// </summary>
    void AutoSetHUDVisibility()
    {
        // The HUD shows only if both the local flag and the current state's VisibleHUD capability
        // allow it, so Show cannot override a state that has no HUD.
        animator.SetBool(AKEY.HUD_Allowed, visible && GameState.Has(GameState.Capabilities.VisibleHUD));
    }

    public void UpdateIslandNameVisibility()
    {
        animator.SetBool(AKEY.Island_Names_Allowed, Config.islandCoordinates);
    }

    /// <summary>
    /// Automatically sets the input reapeat delay for buttons controled by rewired (keyboard and analogue sticks)
    /// </summary>
    void AutoSetInputRepeatDelay()
    {
        // Entering the menu applies the menu repeat values, and leaving it restores the others.
        // Transitions that do not involve the menu change nothing.
        if (GameState.Is(GameState.Menu))
        {
            InputMode.SetMenuSpecificValues();
        }
        else if (GameState.Was(GameState.Menu))
        {
            InputMode.SetMenuSpecificValues(false);
        }
    }


    void UpdatePlayAndLoadButtonState()
    {
        // Continue is shown only for an active profile that is not a new game.
        if (progress.IsCurrentProfileANewGame() == false && progress.IsAnActiveProfileSet())
        {
            manuMenu_playLocalizeLabel.id = "mainmenu_continue";
        }
        else
        {
            manuMenu_playLocalizeLabel.id = "mainmenu_play";
        }
        manuMenu_playLocalizeLabel.UpdateText();

        // The load button is hidden unless there are profiles to load and one is active. If the
        // hidden button was the pending return target, play is used instead, because a hidden
        // button never becomes selectable.
        bool hasAvailableProfilesToLoad = progress.HasProfilesAvailableForLoad() && progress.IsAnActiveProfileSet();
        mainMenu_loadButton.gameObject.SetActive(hasAvailableProfilesToLoad);
        if (!hasAvailableProfilesToLoad && setSelectedWhenInteractable == true && returnToThisSelectableFromSubMenu == mainMenu_loadButton)
        {
            returnToThisSelectableFromSubMenu = mainMenu_playButton;
        }
    }

    /// <summary>
    /// Resets the progress of the game.
    /// </summary>
    public void ResetGame()
    {
        Globals.sounds.resetGame.Play();
        // Deletion runs as the resetter's transition callback, and the interactivity update and
        // menu closing follow right away.
        resetter.Transition(simulator.progress.Delete);
        AutoSetButtonInteractivity();
        CloseMenu();
    }

    private void QuitToDesktop()
    {
        Globals.sounds.quitGame.Play();
        Globals.simulator.ApplicationQuitRequest();
        if (InputMode.DoesPlatformRequireController())
        {
            // Removes the controller-required listener that Start added on such platforms.
            Events.inputMethodChanged -= AutoDisplayControllerRequiredMessage;
        }
    }

    public void ShowConfirmation(string message, UnityAction OnOK, UnityAction OnCancel)
    {
        confirmationBox.OpenConfirmation(message);
        // Null callbacks are not added as listeners.
        if (OnOK != null)
        {
            confirmationBox.OnOK.AddListener(OnOK);
        }
        if (OnCancel != null)
        {
            confirmationBox.OnCancel.AddListener(OnCancel);
        }
    }

    public void ShowAlert(string message, UnityAction OnOK = null)
    {
        confirmationBox.OpenAlert(message);
        if (OnOK != null)
        {
            confirmationBox.OnOK.AddListener(OnOK);
        }
    }

    public void SetBackButtonNavigation(Selectable upTo, Selectable rightTo)
    {
        // Navigation is a struct, so it is copied, edited and assigned back for the change to take
        // effect.
        Navigation navigation = menu_backButton.navigation;
        // Two nulls restore automatic navigation. Any non-null target switches to explicit mode
        // with only up and right set.
        if (upTo == null && rightTo == null)
        {
            navigation.mode = Navigation.Mode.Automatic;
        }
        else
        {
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = upTo;
            navigation.selectOnRight = rightTo;
        }
        menu_backButton.navigation = navigation;
    }

    public void SetMenuKeyNavigation(bool allowKeyNav, bool force = false)
    {
        // force reapplies the mode even when it is unchanged.
        if (AllowKeyNavigation == allowKeyNav && force == false)
            return;

        AllowKeyNavigation = allowKeyNav;
        if (AllowKeyNavigation == true)
        {
            // Key navigation needs a keyboard or a gamepad; without either, the request is
            // reverted to pointer mode.
            if (InputMode.HasInputMethod(InputMode.Method.Keyboard) || InputMode.HasInputMethod(InputMode.Method.Gamepad))
            {
                // Clears hover highlights under the mouse and turns off the Menu state's cursor
                // capability; ToggleCapability flips it, so it is checked first.
                ClearMouseOvers();
                if (GameState.Menu.Has(GameState.Capabilities.VisibleCursor))
                {
                    GameState.Menu.ToggleCapability(GameState.Capabilities.VisibleCursor);
                }
                if (GameState.Is(GameState.Menu))
                {
                    InputMode.SetMenuSpecificValues();
                }

            }
            else
            {
                AllowKeyNavigation = false;
            }
        }
        else
        {
            // Pointer mode turns on the cursor capability, drops the selection, and reapplies
            // hover to whatever is under the mouse while in the menu.
            if (!GameState.Menu.Has(GameState.Capabilities.VisibleCursor))
            {
                GameState.Menu.ToggleCapability(GameState.Capabilities.VisibleCursor);
            }
            EventSystem.current.SetSelectedGameObject(null);
            if (GameState.Is(GameState.Menu))
            {
                InputMode.SetMenuSpecificValues();
                ReapplyMouseOver();
            }
        }
    }

    public void ResetMainMenuButtonStates()
    {
        // Sends a pointer exit to each main menu button to clear lingering hover visuals.
        mainMenu_aboutButton.OnPointerExit(null);
        mainMenu_achievementsButton.OnPointerExit(null);
        mainMenu_loadButton.OnPointerExit(null);
        mainMenu_playButton.OnPointerExit(null);
        mainMenu_progressButton.OnPointerExit(null);
        mainMenu_quitButton.OnPointerExit(null);
        mainMenu_settingsButton.OnPointerExit(null);
    }

    //When the cursor is hidden, probably due to keyboar and nav, ensure that any hover events are turned off.
    public void ClearMouseOvers()
    {
        // Raycasts from the mouse position through every UI raycaster. Each hit that is a
        // Selectable gets a pointer exit; otherwise its parent gets one if the parent is a
        // Selectable, for example a button behind its text label.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;

        List<RaycastResult> raysastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raysastResults);
        if (raysastResults.Count > 0)
        {
            foreach (RaycastResult raycastResult in raysastResults)
            {
                var gameObject = raycastResult.gameObject;

                if(gameObject.GetComponent<Selectable>())
                {
                    gameObject.GetComponent<Selectable>().OnPointerExit(pointer);
                }
                else
                {
                    gameObject = gameObject.transform.parent.gameObject;
                    if (gameObject.GetComponent<Selectable>())
                    {
                        gameObject.GetComponent<Selectable>().OnPointerExit(pointer);
                    }
                }
            }
        }
    }

    //After a back button / OnBackPress, change back to a navigation by keyboard, reapply the colour style by the mouse. But we used to call the entire scene UI "OnEnable" to reapply...
    public void ReapplyMouseOver()
    {
        // Does the same raycast as ClearMouseOvers but sends pointer enter, which restores hover
        // visuals.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;

        List<RaycastResult> raysastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raysastResults);
        if (raysastResults.Count > 0)
        {
            foreach (RaycastResult raycastResult in raysastResults)
            {
                var gameObject = raycastResult.gameObject;

                if (gameObject.GetComponent<Selectable>())
                {
                    gameObject.GetComponent<Selectable>().OnPointerEnter(pointer);
                }
                else
                {
                    gameObject = gameObject.transform.parent.gameObject;
                    if (gameObject.GetComponent<Selectable>())
                    {
                        gameObject.GetComponent<Selectable>().OnPointerEnter(pointer);
                    }
                }
            }
        }
    }

    public static void OpenUpdateURL()
    {
        // Opens the store page through the platform's URL handler, then quits the application.
        Application.OpenURL("itms-apps://itunes.apple.com/app/apple-store/idAPP_STORE_ID?mt=8");
        Application.Quit();
    }
}
