/*
 * Extension that sets TextMeshPro text wrapped by the current language's style sheet, optionally
 * reversing it first, and flags right-to-left languages.
 */
using ArabicSupport;
using Localization;
using TMPro;

internal static class LocalisationExtentions
{
	public static void SetTextWrapped(this TextMeshProUGUI tmp, StyleType styleType, string text, bool autoReverseStringIfRTL = false)
	{
		if (Config.languageData.styleSheet.rtl && autoReverseStringIfRTL)
		{
			text = ArabicFixer.ReverseStringIfRTL(text);
		}
		tmp.isRightToLeftText = Config.languageData.styleSheet.rtl;
		tmp.SetText(Config.languageData.styleSheet.WrapText(styleType, text));
	}
}
