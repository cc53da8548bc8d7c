/*
 * Each time it is enabled, writes the localized "app_version" label, then Application.version and
 * the commit text from the CommitDetails resource, into the text field.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VersionNumberDisplay : MonoBehaviour
{
    public TextMeshProUGUI textfield;

    void Start()
    {
    }
    void OnEnable()
    {
        TextAsset commitMessageObj = Resources.Load<TextAsset>("CommitDetails");
        string commitMessageString = "";
        if(commitMessageObj != null)
        {
            // Line breaks are trimmed so the commit text stays on the label's line.
            commitMessageString = commitMessageObj.text.Trim(new char[] { '\r', '\n' });
        }

        // With the dyslexia font on, the version text is used as is; otherwise only the
        // version-and-commit part goes through ReverseStringIfRTL, and the localized label is left
        // alone.
        if (Config.useDyslexiaFont)
        {
            textfield.SetTextWrapped(Localization.StyleType.Label, Globals.strings.Get("app_version", Config.language) + ": " + Application.version + " - " + commitMessageString);
        } else
        {
            textfield.SetTextWrapped(Localization.StyleType.Label, Globals.strings.Get("app_version", Config.language) + ": " + ArabicSupport.ArabicFixer.ReverseStringIfRTL(Application.version + " - " + commitMessageString));
        }
    }

    void Update()
    {
    }
}
