/*
 * Sets a TextMeshPro label to the localized string for its id, wrapped in its style's font tags,
 * on enable and on each language change.
 */
using UnityEngine;
using TMPro;

namespace Localization {
	public class LocalizeLabel : MonoBehaviour {
		public TextMeshProUGUI label;
		public string id;
		public StyleType styleType;

		string orig = "";

		void OnEnable() {
			Events.languageChanged += UpdateText;
			UpdateText();
		}

		void OnDisable() {
			Events.languageChanged -= UpdateText;
		}
		
		void WrapAnyway() {
			// The label's own text is remembered on the first call, so later calls reuse it
			// instead of reading text that was already wrapped.
			if( string.IsNullOrEmpty(orig)) {
				orig = label.text;
			}

			if( Config.useDyslexiaFont) {
				label.SetTextWrapped( styleType, orig, false);
			} else {
				label.SetText(orig);
			}
		}

		public void UpdateText() {
			if(string.IsNullOrEmpty(id)) {
				WrapAnyway();
				return;
			}

			string str = Globals.strings.Get(id, Config.language);

			if (str == null) {
				WrapAnyway();
				return;
			}

			label.SetTextWrapped(styleType, str, false);
		}
	}
}
