using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class AssetsTests
{
    // Keys that the scripts name themselves (alerts, load menu, version label, play button).
    static readonly string[] codeKeys =
    {
        "mainmenu_play", "mainmenu_continue", "loadmenu_deleteconfirmation", "loadmenu_localData", "loadmenu_cloudData",
        "loadmenu_lastplayed", "loadmenu_timeplayed", "loadmenu_islandsvisited", "loadmenu_exhibitsdiscovered",
        "loadmenu_friendsmade", "load_backupnotfound", "support_send_success", "app_version", "key_shift",
    };

    // Keys that ControlActionImage shows by their own one-character name, or without text.
    static readonly KeyCode[] unlabelled =
    {
        KeyCode.Return, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
        KeyCode.Minus, KeyCode.Equals, KeyCode.KeypadPlus, KeyCode.KeypadMultiply,
    };

    static IEnumerable<string> KeysToResolve()
    {
        foreach (string key in codeKeys)
            yield return key;
        foreach (Localization.Language language in Assets.Languages.All())
            yield return "language_" + language.id;
        foreach (JToken binding in JObject.Parse(Assets.Data("InputMap.json"))["keyboard"])
        {
            KeyCode key = Enum.Parse<KeyCode>((string)binding["key"]);
            if (key.ToString().Length > 1 && !unlabelled.Contains(key))
                yield return "key_" + (int)key;
        }
        foreach (ControlRemappingSO.RemapItem item in Assets.ControlRemappingSO.remapItemList)
            yield return item.localizationNameKey;
        foreach (Localization.ExhibitDescription exhibit in Assets.ExhibitDescriptions.exhibitDescriptions)
        {
            yield return exhibit.itemId;
            yield return exhibit.descriptionId;
        }
    }

    [Fact]
    public void EveryKeyTheCodeUsesResolvesInEveryLanguage()
    {
        Assert.Contains(Assets.Languages.All(), l => l.styleSheet.rtl);
        var missing = new List<string>();
        foreach (string key in KeysToResolve())
            foreach (Localization.Language language in Assets.Languages.All())
                if (Assets.Strings.Get(key, language.id) == key)
                    missing.Add(language.id + ":" + key);
        Assert.Empty(missing);
    }

    [Fact]
    public void EverySoundFieldHasASound()
    {
        SoundLibrary library = Assets.SoundLibrary;
        Assert.Empty(typeof(SoundLibrary).GetFields().Where(f => typeof(Sounds.Sound).IsAssignableFrom(f.FieldType) && f.GetValue(library) == null).Select(f => f.Name));
    }
}
