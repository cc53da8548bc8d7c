using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A TextMeshPro dropdown that records when any dropdown list is open or was last closed, so a
/// back press that closes a list does not also leave the menu, and that writes each option in its
/// own language. localisationStrings runs beside options: "languageId|stringId" for an option
/// shown as text, null for one shown as a sprite.
/// </summary>
public class TMP_Dropdown2_0_1_Fix : TMP_Dropdown
{
    public static bool IsADropdownOpen { get; private set; }
    public static float TimeLastClosed { get; private set; }

    public List<string> localisationStrings = new List<string>();

    int itemIndex;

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
        if (index < localisationStrings.Count && localisationStrings[index] != null)
        {
            string[] parts = localisationStrings[index].Split('|');
            Localization.Language language = Globals.languages.GetByName(parts[0]);
            text = language.styleSheet.WrapText(Localization.StyleType.Label, Globals.strings.Get(parts[1], language.id));
        }
        base.AddItemLabel(item, text);
    }
}
