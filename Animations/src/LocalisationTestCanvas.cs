/*
 * Test canvas for checking localized exhibit plaques: it lists exhibits in a dropdown, steps
 * through them with buttons or the bracket keys, and changes the language, dyslexia font and
 * plaque zoom settings in Config. Picking an exhibit either teleports the player beside its
 * landmark group and opens the caption viewer, or shows a description that has no landmark, while
 * two labels show the plaque's title and text. exhibitOptions runs parallel to the dropdown's
 * titles, so dropdown index i maps to option i. The updatingValues flag stops control callbacks
 * from writing back to Config while the controls are being filled from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Localization;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocalisationTestCanvas : MonoBehaviour
{
    public TMPDropDownWithLabelHighlight general_language;
    public TMPDropDownWithLabelHighlight exhibitDropdown;
    /// <summary>
    /// The size dropdown's index maps to a zoom amount through SetPlaqueZoom and back through
    /// UpdateValues.
    /// </summary>
    public TMPDropDownWithLabelHighlight general_fontsize;
    
    public Button nextExhibitButton;
    public Button prevExhibitButton;
    
    public Toggle accessibility_dyslexiaFont;
    public Toggle accessibility_biggerPlaqueText;
    
    public World world;
    public ExhibitDescriptions exhibitDescriptions;

    public Localization.LocalizeLabel testPlaqueTitle;
    public Localization.LocalizeLabel testPlaqueDesc;
    
    bool updatingValues = false;

    /// <summary>
    /// The exhibit list is built once here and again whenever the load event fires; OnDestroy
    /// unsubscribes.
    /// </summary>
    private void Start()
    {
        PopulateExhibitions();
        Events.load += PopulateExhibitions;
    }

    private void OnDestroy()
    {
        Events.load -= PopulateExhibitions;
    }

    void OnEnable()
    {
        // Controls are synced from Config before their listeners are attached.
        UpdateValues();

        Events.configChanged += UpdateValues;
        general_language.onValueChanged.AddListener(SetLanguage);
        accessibility_dyslexiaFont.onValueChanged.AddListener(SetDyslexiaFont);
        general_fontsize.onValueChanged.AddListener(SetPlaqueZoom);
        
        nextExhibitButton.onClick.AddListener(NextExhibit);
        prevExhibitButton.onClick.AddListener(PrevExhibit);
    }

    private void NextExhibit()
    {
        // Stops at the last option; setting value raises onValueChanged, which opens that exhibit.
        if (exhibitDropdown.options.Count <= exhibitDropdown.value + 1)
            return;
        
        exhibitDropdown.value++;
    }

    private void PrevExhibit()
    {
        // Stops at the first option.
        if (exhibitDropdown.value < 1)
            return;
        
        exhibitDropdown.value--;
    }

    void OnDisable()
    {
        Events.configChanged -= UpdateValues;
        general_language.onValueChanged.RemoveListener(SetLanguage);
        accessibility_dyslexiaFont.onValueChanged.RemoveListener(SetDyslexiaFont);
        general_fontsize.onValueChanged.RemoveListener(SetPlaqueZoom);
        nextExhibitButton.onClick.RemoveListener(NextExhibit);
        prevExhibitButton.onClick.RemoveListener(PrevExhibit);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightBracket))
            NextExhibit();
        else if (Input.GetKeyDown(KeyCode.LeftBracket))
            PrevExhibit();
    }

    private List<string> exhibitOptions = new List<string>();
    /// <summary>
    /// Builds the parallel title and key lists. Each ViewCaption landmark with a description adds
    /// its item id as title and group name plus position as key. When an item id repeats, a
    /// landmark whose name starts with LM_ is skipped, and any other replaces the earlier entry.
    /// </summary>
    private void PopulateExhibitions()
    {
        exhibitOptions.Clear();
        exhibitOptions.Add("_NONE_");
        
        var titles = new List<string>();
        titles.Add("_NONE_");
        
        var world_count = 0;
        foreach (var group in world.GetLandmarkGroups())
        {
            foreach (var landmark in group.landmarks)
            {
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption)
                {
                    world_count++;
                    var descriptionId = exhibitDescriptions.GetExhibitDescriptionForLandmarkGroup(landmark.group);
                    if (descriptionId != null)
                    {
                        if (titles.Contains(descriptionId.itemId))
                        {
                            Debug.Log("Already have "+descriptionId.itemId+" Lets make sure we pick the podium one");
                            if (landmark.name.StartsWith("LM_"))
                                continue;

                            var index = titles.IndexOf(descriptionId.itemId);
                            if (index != -1)
                            {
                                titles.RemoveAt(index);
                                exhibitOptions.RemoveAt(index);
                            }
                        }
                            
                        titles.Add (descriptionId.itemId);
                        exhibitOptions.Add(group.name + "_" + landmark.position);
                    }
                }
            }
        }
        
        
        var exhibitOptionsArray = exhibitOptions.ToArray();
        var titlesArray = titles.ToArray();
        // Sorting the titles array reorders the keys array with it, so each pair stays matched.
        System.Array.Sort(titlesArray, exhibitOptionsArray);
        exhibitOptions = new List<string>(exhibitOptionsArray);
        titles = new List<string>(titlesArray);
        
        // Descriptions that no landmark supplied are added after the sorted block, unsorted, with
        // an asterisk before the title and the description id as key.
        for (int i = 0; i < exhibitDescriptions.exhibitDescriptions.Count; i++)
        {
            if (!titles.Contains(exhibitDescriptions.exhibitDescriptions[i].itemId))
            {
                titles.Add("*"+exhibitDescriptions.exhibitDescriptions[i].itemId);
                exhibitOptions.Add(exhibitDescriptions.exhibitDescriptions[i].id);
            }
        }
        
        exhibitDropdown.ClearOptions();
        exhibitDropdown.AddOptions(titles);
        // Cleared before adding so repeated rebuilds register OnExhibitChanged once.
        exhibitDropdown.onValueChanged.RemoveAllListeners();
        exhibitDropdown.onValueChanged.AddListener(OnExhibitChanged);

            
        Debug.Log("Title count = "+titles.Count +" out of "+world_count);
    }

    private Coroutine openExhibitCoroutine;
    /// <summary>
    /// Resolves the chosen key first as group name plus position of a ViewCaption landmark, then as
    /// a description id. Any running open coroutine is stopped before a new one starts, so only the
    /// latest pick proceeds.
    /// </summary>
    private void OnExhibitChanged(int index)
    {
        string option = exhibitOptions[index];
        if (option == "_NONE_")
            return;

        foreach (var group in world.GetLandmarkGroups())
        {
            foreach (var landmark in group.landmarks)
            {
                if (landmark.interactionBehaviour == Landmark.InteractionBehaviour.ViewCaption
                    && group.name + "_" + landmark.position == option)
                {
                    if (openExhibitCoroutine != null)
                        StopCoroutine(openExhibitCoroutine);
                    
                    openExhibitCoroutine = StartCoroutine(MoveToExhibitAndView(group));
                    return;
                }
            }
        }

        var desc = exhibitDescriptions.GetExhibitDescription(option);
        if (desc != null)
        {
            if (openExhibitCoroutine != null)
                StopCoroutine(openExhibitCoroutine);
            
            openExhibitCoroutine = StartCoroutine(ViewExhibitWithNoLandmark(desc));
        }
            
        
    }

    /// <summary>
    /// Waits out any camera transition, hides the caption, then teleports the player facing north
    /// to the first free side of the group's position, tried south, east, west, north, falling back
    /// to south when none is free.
    /// </summary>
    IEnumerator MoveToExhibitAndView(LandmarkGroup landmarkGroup)
    {
        while (Globals.simulator.gameplayCamera.Transitioning)
            yield return null;

        Globals.simulator.captionViewer.Hide();
        
        Vector3i offset = Vector3i.zero;
        if(!Globals.simulator.IsInvalidPositionForPlayer(landmarkGroup.pieceState.position + Vector3i.south))
            offset = Vector3i.south;
        else if(!Globals.simulator.IsInvalidPositionForPlayer(landmarkGroup.pieceState.position + Vector3i.east))
            offset = Vector3i.east;
        else if(!Globals.simulator.IsInvalidPositionForPlayer(landmarkGroup.pieceState.position + Vector3i.west))
            offset = Vector3i.west;
        else if(!Globals.simulator.IsInvalidPositionForPlayer(landmarkGroup.pieceState.position + Vector3i.north))
            offset = Vector3i.north;
        else
            offset = Vector3i.south;
        
        Globals.simulator.player.TeleportTo(landmarkGroup.pieceState.position + offset, Vector3i.north);

        Island island = Globals.simulator.GetIslandBeneathPosition(landmarkGroup.pieceState.position + offset);
        if (island != null)
        {
            Globals.simulator.ResetIslandIfInInvalidState(island);
            Events.playerTravelledToIsland?.Invoke(island);
        }
        
        Globals.simulator.gameplayCamera.StartFollowingPlayer();

        // One frame passes after the camera starts following before the caption opens; the labels
        // then take the ids of the description it returns.
        yield return null;
        
        var desc = Globals.simulator.captionViewer.Show(landmarkGroup);
        if (desc != null)
        {
            testPlaqueTitle.id = desc.itemId;
            testPlaqueTitle.UpdateText();
            
            testPlaqueDesc.id = desc.descriptionId;
            testPlaqueDesc.UpdateText();

        }

        if (GameState.Is(GameState.ViewingCaption))
            Globals.simulator.player.Inspect();
        
        openExhibitCoroutine = null;
    }

    /// <summary>
    /// Sets the labels at once, before waiting, then shows the description directly with no
    /// teleport.
    /// </summary>
    IEnumerator ViewExhibitWithNoLandmark(ExhibitDescription exhibitDescription)
    {
        testPlaqueTitle.id = exhibitDescription.itemId;
        testPlaqueTitle.UpdateText();
        
        testPlaqueDesc.id = exhibitDescription.descriptionId;
        testPlaqueDesc.UpdateText();

        while (Globals.simulator.gameplayCamera.Transitioning)
            yield return null;
        
        Globals.simulator.captionViewer.Hide();

        yield return null;
        
        Globals.simulator.captionViewer.Show(exhibitDescription);
        if (GameState.Is(GameState.ViewingCaption))
            Globals.simulator.player.Inspect();
        
        openExhibitCoroutine = null;
    }
    
    /// <summary>
    /// Fills the controls from Config under the guard. Zoom below -0.1 maps to index 0; otherwise
    /// the index is round(zoom * 2) + 1, so 0 gives 1, 0.5 gives 2 and 1 gives 3.
    /// </summary>
    void UpdateValues()
    {
        if (updatingValues)
            return;
        
        updatingValues = true;
        
        GenerateLanguageList();
        
        accessibility_dyslexiaFont.isOn         = Config.useDyslexiaFont;
        if (Config.plaqueZoomAmount < -0.1f)
        {
            general_fontsize.value = 0;
        }
        else
        {
            general_fontsize.value = Mathf.RoundToInt(Config.plaqueZoomAmount*2) + 1;
        }

        updatingValues = false;
    }

    void SetDyslexiaFont(bool value)
    {
        if (updatingValues)
            return;
        
        Globals.sounds.forwardSelect.Play();
        Config.useDyslexiaFont = value;
    }

    /// <summary>
    /// Inverse of the mapping in UpdateValues, read from the dropdown rather than the argument:
    /// index 2 gives 0.5, index 1 gives 0, and index 0 computes -0.5, which is replaced by -0.2;
    /// that still maps back to index 0.
    /// </summary>
    void SetPlaqueZoom(Int32 arg0)
    {
        if (updatingValues)
            return;

        float value = ((general_fontsize.value - 1) * 0.5f);
        if (value < -0.02f)
            value = -0.2f;
        
        Globals.sounds.forwardSelect.Play();
        Config.plaqueZoomAmount = value;
    }
    
    /// <summary>
    /// Options hold language_ keys and localisationStrings pairs each id with its key; the value is
    /// set to the current language's position, which FindIndex gives as -1 if none matches.
    /// </summary>
    void GenerateLanguageList()
    {
        general_language.options.Clear();
        general_language.localisationStrings.Clear();
        foreach (var lang in Globals.languages.All())
        {
            general_language.options.Add(new TMP_Dropdown.OptionData("language_"+lang.id));
            general_language.localisationStrings.Add(lang.id + "|language_"+lang.id);
        }

        var i = Globals.languages.All().FindIndex(x => x.id == Config.languageData.id);
        general_language.value = i;
    }

    /// <summary>
    /// Passes the language id as a second argument to the lookup, and falls back to the system
    /// language's enum name when the lookup returns null.
    /// </summary>
    string GetLanguageString(Language language)
    {
        var str = Globals.strings.Get("language_" + language.id, language.id);
        if (str != null)
            return str;
        return language.systemLanguage.ToString();
    }

    void SetLanguage(Int32 value)
    {
        if (updatingValues)
            return;

        var i = (Int32)value;
        
        // The dropdown index is used directly as an index into the language list, so both must be
        // in the same order, as GenerateLanguageList builds them.
        Config.language = Globals.languages.All()[i].id;

        // The toggle is re-synced from Config under the guard so its own callback doesn't write
        // the value back.
        updatingValues = true;
        accessibility_dyslexiaFont.isOn = Config.useDyslexiaFont;
        updatingValues = false;
    }
}
