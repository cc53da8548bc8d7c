/*
 * Serializable settings for one language and its text styling. A Language pairs an id and a Unity
 * system language with a culture id, a style sheet and display options. LanguageStyles holds
 * per-language font flags and one StyleTags entry per StyleType. WrapText surrounds text with the
 * open and close tags of the matching entry, and uses the dyslexia pair when the language has that
 * font and the global setting asks for it.
 */
using System;
using UnityEngine;

namespace Localization {
	[Serializable]
	public class Language {
        [SerializeField]
		string _id;
        public string id => _id;

        [SerializeField]
        SystemLanguage _systemLanguage;
        public SystemLanguage systemLanguage => _systemLanguage;



        //
        // Full localization
        //  will use language as an index into local catalogs
        [SerializeField]
        string _cultureid;
        public string cultureid => _cultureid;

        [SerializeField]
        LanguageStyles _styleSheet;
        public LanguageStyles styleSheet => _styleSheet;


        [SerializeField]
        bool _useImageToDisplayInDropdown = true;
        public bool useImageToDisplayInDropdown => _useImageToDisplayInDropdown;


		[SerializeField]
		string _specificDateFormatString = null;
		public string specificDateFormatString => _specificDateFormatString;
	}

	[System.Serializable]
	public class StyleTags {
		[SerializeField]
		[HideInInspector]
		private string name;

		public string open = "<font=\"LondrinaSolid-Regular SDF\">";
		public string close = "</font>";

		public string openDyslexic = "<font=\"OpenDyslexic3-Regular SDF\">";
		public string closeDyslexic = "</font>";

		public StyleTags( StyleType _type) {
			setNameByStyle(_type);
		}

		public void setNameByStyle(StyleType label) {
			name = label.ToString();
		}

	}
	

    [System.Serializable]
    public class LanguageStyles {
		// Manually overridden on a per language basis
		[SerializeField]
		bool _hasDyslexiaFont = true;
        public bool hasDyslexiaFont => _hasDyslexiaFont;
		[SerializeField]
		bool _rtl = false;
		public bool rtl => _rtl;
		[SerializeField]
		bool _arabicFix;
        public bool arabicFix => _arabicFix;

		/// <summary>
		/// Entries are indexed by each StyleType's integer value, so this order has to match the
		/// enum's order.
		/// </summary>
		public StyleTags[] styleTags = new StyleTags[] {
			new StyleTags(StyleType.Label),
			new StyleTags(StyleType.Title),
			new StyleTags(StyleType.PlaqueTitle),
			new StyleTags(StyleType.Plaque),
			new StyleTags(StyleType.Friend),
			new StyleTags(StyleType.MultipliedTitle),
		};

		public void WrapText (StyleType type, ref string text) {
			int t = (int)type;
			// An out-of-range type leaves the text unchanged instead of throwing.
			if (t < 0 || t >= styleTags.Length) return;
			
			StyleTags tag = styleTags[t];

			// Both tags use the same condition, so the open and close tags always come from the
			// same pair.
			text = (_hasDyslexiaFont && Config.useDyslexiaFont? tag.openDyslexic : tag.open ) + text + (_hasDyslexiaFont && Config.useDyslexiaFont ? tag.closeDyslexic : tag.close);
		}

		/// <summary>
		/// Works like the ref overload but returns the wrapped text, or the input unchanged for an
		/// out-of-range type.
		/// </summary>
		public string WrapText( StyleType type, string text) {
			int t = (int)type;
			if (t < 0 || t >= styleTags.Length) return text;

			StyleTags tag = styleTags[t];

			return (_hasDyslexiaFont && Config.useDyslexiaFont ? tag.openDyslexic : tag.open) + text + (_hasDyslexiaFont && Config.useDyslexiaFont ? tag.closeDyslexic : tag.close);
		}
    }
}
