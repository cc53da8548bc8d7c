using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A TextMeshPro dropdown that records when any dropdown list is open or was last closed, so a
/// back press that closes a list does not also leave the menu, and that writes each option in its
/// own language. localisationStrings runs beside options: "languageId|stringId" for an option
/// shown as text, null for one shown as a sprite. An entry with no language ("|stringId") follows
/// the chosen language, as a LocalizeLabel does, and so does the caption that shows it.
/// </summary>
public class TMP_Dropdown2_0_1_Fix : TMP_Dropdown
{
    public static bool IsADropdownOpen { get; private set; }
    public static float TimeLastClosed { get; private set; }

    public List<string> localisationStrings = new List<string>();

    int itemIndex;

    protected override void OnEnable()
    {
        base.OnEnable();
        Events.languageChanged += LocalizeOptions;
        LocalizeOptions();
    }

    protected override void OnDisable()
    {
        Events.languageChanged -= LocalizeOptions;
        base.OnDisable();
    }

    void LocalizeOptions()
    {
        for (int i = 0; i < options.Count && i < localisationStrings.Count; i++)
        {
            if (localisationStrings[i] != null && localisationStrings[i].StartsWith("|"))
            {
                options[i].text = Config.languageData.styleSheet.WrapText(Localization.StyleType.Label, Globals.strings.Get(localisationStrings[i].Substring(1), Config.language));
                captionText.isRightToLeftText = Config.languageData.styleSheet.rtl;
            }
        }
        RefreshShownValue();
    }

    public override void Show()
    {
        itemIndex = 0;
        base.Show();
    }

    protected override GameObject CreateDropdownList(GameObject template)
    {
        IsADropdownOpen = true;
        return base.CreateDropdownList(template);
    }

    protected override void DestroyDropdownList(GameObject dropdownList)
    {
        IsADropdownOpen = false;
        TimeLastClosed = Time.realtimeSinceStartup;
        base.DestroyDropdownList(dropdownList);
    }

    protected override void AddItemLabel(GameObject item, string text)
    {
        int index = itemIndex++;
        if (index < localisationStrings.Count && localisationStrings[index] != null && !localisationStrings[index].StartsWith("|"))
        {
            string[] parts = localisationStrings[index].Split('|');
            Localization.Language language = Globals.languages.GetByName(parts[0]);
            text = language.styleSheet.WrapText(Localization.StyleType.Label, Globals.strings.Get(parts[1], language.id));
        }
        base.AddItemLabel(item, text);
    }
}
