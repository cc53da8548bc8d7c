/*
 * Binds the general, accessibility and controls widgets of the settings screen to Config values.
 * UpdateValues copies Config and the touch input state into the widgets and rebuilds the language
 * dropdown, while the Set handlers write user changes back to Config, mostly with a confirmation
 * sound. The updatingValues flag is raised while UpdateValues writes widgets, so the
 * onValueChanged callbacks it triggers return without touching Config. Listeners live from
 * OnEnable to OnDisable, and UpdateValues also runs on each Events.configChanged. The two static
 * helpers hide or show a widget's parent while keeping explicit up/down navigation linked around
 * it, and other panels use them too.
 */
using Localization;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    /// <summary>
    /// Source of the language list; language dropdown indexes are positions in languages.All().
    /// </summary>
    [SerializeField] private Localization.Languages languages;
    [SerializeField] private Localization.Strings strings;

    public TMPDropDownWithLabelHighlight general_language;
    public Button general_unlockAllPostboxes;
    public Toggle accessibility_cameraMotion;
    public Toggle accessibility_cameraTilt;
    public Toggle controls_allowTouchContol;
    public Toggle accessibility_dyslexiaFont;
    public Toggle accessibility_gridView;
    public Toggle general_islandCoordinates;
    public TMPDropDownWithLabelHighlight general_fontsize;
    public Button general_emailsupport;

    /// <summary>
    /// True while widgets are written from Config; every handler checks it first so those writes
    /// are not echoed back.
    /// </summary>
    private bool updatingValues;

    private void OnEnable()
    {
        updatingValues = false;
        // Runs before the listeners are attached, and again on every configChanged.
        UpdateValues();
        Events.configChanged += UpdateValues;
        general_language.onValueChanged.AddListener(SetLanguage);
        general_unlockAllPostboxes.onClick.AddListener(Globals.simulator.progress.UnlockAllWarpPoints);
        accessibility_cameraTilt.onValueChanged.AddListener(SetCameraTilt);
        accessibility_cameraMotion.onValueChanged.AddListener(SetReduceMotion);
        accessibility_dyslexiaFont.onValueChanged.AddListener(SetDyslexiaFont);
        general_fontsize.onValueChanged.AddListener(SetPlaqueZoom);
        accessibility_gridView.onValueChanged.AddListener(SetGridView);
        general_islandCoordinates.onValueChanged.AddListener(SetIslandCoordinates);
        controls_allowTouchContol.onValueChanged.AddListener(SetAllowTouchControl);
    }

    private void OnDisable()
    {
        Events.configChanged -= UpdateValues;
        general_language.onValueChanged.RemoveListener(SetLanguage);
        // While the game is quitting, Globals.simulator is not touched and that listener is left
        // in place.
        if (!Globals.quitting)
        {
            general_unlockAllPostboxes.onClick.RemoveListener(Globals.simulator.progress.UnlockAllWarpPoints);
        }

        accessibility_cameraMotion.onValueChanged.RemoveListener(SetReduceMotion);
        accessibility_cameraTilt.onValueChanged.RemoveListener(SetCameraTilt);
        accessibility_dyslexiaFont.onValueChanged.RemoveListener(SetDyslexiaFont);
        general_fontsize.onValueChanged.RemoveListener(SetPlaqueZoom);
        accessibility_gridView.onValueChanged.RemoveListener(SetGridView);
        general_islandCoordinates.onValueChanged.RemoveListener(SetIslandCoordinates);
        controls_allowTouchContol.onValueChanged.RemoveListener(SetAllowTouchControl);
    }

    private void SetDyslexiaFont(bool value)
    {
        if (updatingValues)
        {
            return;
        }

        Globals.sounds.forwardSelect.Play();
        Config.useDyslexiaFont = value;
    }

    private void SetGridView(bool value)
    {
        if (updatingValues)
        {
            return;
        }

        Globals.sounds.forwardSelect.Play();
        Config.gridView = value;
    }

    private void SetIslandCoordinates(bool value)
    {
        if (updatingValues)
        {
            return;
        }

        Globals.sounds.forwardSelect.Play();
        Config.islandCoordinates = value;
    }

    private void SetPlaqueZoom(int index)
    {
        if (updatingValues)
        {
            return;
        }

        // Uses the dropdown's current value rather than the index argument: value 1 gives 0, 2
        // gives 0.5 and 3 gives 1.0, while 0 gives -0.5, which the check below replaces with -0.2.
        float fontSizeEvenStart = (general_fontsize.value - 1f) * 0.5f;
        if (fontSizeEvenStart < -0.02f)
        {
            fontSizeEvenStart = -0.2f;
        }

        Globals.sounds.forwardSelect.Play();
        Config.plaqueZoomAmount = fontSizeEvenStart;
    }

    private void SetAllowTouchControl(bool active)
    {
        if (updatingValues)
        {
            return;
        }

        // ToggleTouchInput flips the current state rather than setting it, so it runs only when
        // the requested state differs from the present one.
        if (active != InputMode.HasInputMethod(InputMode.Method.Touch))
        {
            Globals.sounds.forwardSelect.Play();
            Config.useTouchControls = active;
            InputMode.ToggleTouchInput();
            Globals.simulator.hud.SetButtonVisibility(active);
        }
    }

    public static void DisableSelectableUpdatingNavigation(Selectable mySelectable)
    {
        // Returns when the parent is missing or already hidden, so a repeated call does not relink
        // the chain again.
        if (mySelectable.transform.parent == null ||
            mySelectable.transform.parent.gameObject.activeSelf == false)
        {
            return;
        }

        // Navigation is a struct, so each neighbour's navigation is copied, edited and assigned
        // back. The down neighbour is made to point up to the up neighbour and vice versa, closing
        // the gap before the parent is hidden; the selectable's own links stay unchanged, which
        // the Enable helper relies on.
        Navigation navigation = mySelectable.navigation;
        Navigation selectOnDownNav = navigation.selectOnDown.navigation;
        selectOnDownNav.selectOnUp = mySelectable.navigation.selectOnUp;
        mySelectable.navigation.selectOnDown.navigation = selectOnDownNav;
        Navigation selectOnUpNav = navigation.selectOnUp.navigation;
        selectOnUpNav.selectOnDown = mySelectable.navigation.selectOnDown;
        mySelectable.navigation.selectOnUp.navigation = selectOnUpNav;
        mySelectable.transform.parent.gameObject.SetActive(false);
    }

    public static void EnableSelectableUpdatingNavigation(Selectable mySelectable)
    {
        // Returns when the parent is missing or already active.
        if (mySelectable.transform.parent == null ||
            mySelectable.transform.parent.gameObject.activeSelf)
        {
            return;
        }

        // Uses the selectable's own still-intact up and down links to find its neighbours and
        // point them back at it, reversing the Disable helper.
        Navigation navigation = mySelectable.navigation;
        Navigation selectOnDownNav = navigation.selectOnDown.navigation;
        selectOnDownNav.selectOnUp = mySelectable;
        mySelectable.navigation.selectOnDown.navigation = selectOnDownNav;
        Navigation selectOnUpNav = navigation.selectOnUp.navigation;
        selectOnUpNav.selectOnDown = mySelectable;
        mySelectable.navigation.selectOnUp.navigation = selectOnUpNav;
        mySelectable.transform.parent.gameObject.SetActive(true);
    }

    private void UpdateValues()
    {
        // A nested call made while a refresh is running returns at once.
        if (updatingValues)
        {
            return;
        }

        updatingValues = true;
        GenerateLanguageList();

        accessibility_cameraMotion.isOn = Config.cameraMotion;
        accessibility_cameraTilt.isOn = Config.cameraTilt;
        controls_allowTouchContol.isOn = InputMode.HasInputMethod(InputMode.Method.Touch);
        accessibility_dyslexiaFont.isOn = Config.useDyslexiaFont;
        accessibility_gridView.isOn = Config.gridView;
        general_islandCoordinates.isOn = Config.islandCoordinates;

        // Inverse of SetPlaqueZoom: -0.2, below -0.1, maps to index 0, and 0, 0.5 and 1.0 map to
        // 1, 2 and 3 through round(amount * 2) + 1.
        if (Config.plaqueZoomAmount < -0.1f)
        {
            general_fontsize.value = 0;
        }
        else
        {
            general_fontsize.value = Mathf.RoundToInt(Config.plaqueZoomAmount * 2f) + 1;
        }

        // Languages whose style sheet has no dyslexia font get the toggle forced off and hidden;
        // because updatingValues is set, Config.useDyslexiaFont itself is not changed here.
        if (Config.languageData.styleSheet.hasDyslexiaFont)
        {
            EnableSelectableUpdatingNavigation(accessibility_dyslexiaFont);
        }
        else
        {
            accessibility_dyslexiaFont.isOn = false;
            DisableSelectableUpdatingNavigation(accessibility_dyslexiaFont);
        }

        updatingValues = false;
    }

    private void GenerateLanguageList()
    {
        // options and localisationStrings are kept parallel, one entry per language in
        // languages.All() order.
        general_language.options.Clear();
        general_language.localisationStrings.Clear();

        foreach (Language language in languages.All())
        {
            // Such languages show a sprite named after the language id instead of text, and get a
            // null localisation entry.
            if (language.useImageToDisplayInDropdown)
            {
                general_language.options.Add(new TMP_Dropdown.OptionData("<margin=19><sprite name=\"Language_" + language.id + "\"></indent>"));
                general_language.localisationStrings.Add(null);
            }
            else
            {
                general_language.options.Add(new TMP_Dropdown.OptionData(Globals.strings.Get("language_" + language.id, language.id)));
                // Stores the id and the string key joined by '|'.
                general_language.localisationStrings.Add(language.id + "|" + "language_" + language.id);
            }
        }

        // FindIndex gives -1 when the configured language is not in the list. This assignment runs
        // while updatingValues is set, so SetLanguage ignores it.
        int newValue = languages.All().FindIndex(x => x.id == Config.languageData.id);
        general_language.value = newValue;

        // With the "auto" setting the caption names the language resolved into Config.languageData
        // rather than the setting itself.
        if(Config.language == "auto")
        {
            (general_language.captionText as TextMeshProUGUI).SetTextWrapped(StyleType.Label, Globals.strings.Get("language_" + Config.languageData.id, null), false);
        }
        else
        {
            (general_language.captionText as TextMeshProUGUI).SetTextWrapped(StyleType.Label, Globals.strings.Get("language_" + Config.language, null), false);
        }
    }

    private string GetLanguageString(Language language)
    {
        // The language id is passed as fallback text; the system language name is used only when
        // the lookup returns null.
        string languageName = strings.Get("language_" + language.id, language.id);
        if (languageName != null)
        {
            languageName = language.styleSheet.WrapText(StyleType.Label, languageName);
            return languageName;
        }
        else
        {
            return language.systemLanguage.ToString();
        }
    }

    private void SetLanguage(int value)
    {
        if (updatingValues)
        {
            return;
        }

        // The index is a position in languages.All(), the same order GenerateLanguageList used for
        // the options.
        Config.language = languages.All()[value].id;

        if (Config.languageData.styleSheet.hasDyslexiaFont)
        {
            EnableSelectableUpdatingNavigation(accessibility_dyslexiaFont);
        }
        else
        {
            // Raised around the forced toggle change so SetDyslexiaFont returns and leaves Config
            // untouched.
            updatingValues = true;
            accessibility_dyslexiaFont.isOn = false;
            updatingValues = false;
            DisableSelectableUpdatingNavigation(accessibility_dyslexiaFont);
        }

        (general_language.captionText as TextMeshProUGUI).SetTextWrapped(StyleType.Label, Globals.strings.Get("language_" + Config.language, null), false);
    }

    private void SetReduceMotion(bool value)
    {
        if (updatingValues)
        {
            return;
        }

        Config.cameraMotion = value;
        Globals.sounds.forwardSelect.Play();
    }

    private void SetCameraTilt(bool value)
    {
        if (updatingValues)
        {
            return;
        }

        Config.cameraTilt = value;
        Globals.sounds.forwardSelect.Play();
    }
}
