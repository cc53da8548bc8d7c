/*
 * Keeps an Image's sprite in step with the current language. On enable and on each language
 * change, the id is looked up in the global strings to get a sprite name, and that name is looked
 * up in the global sprite store.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Localization {
	public class LocalizeImage : MonoBehaviour {
        public Image image;
        public string id;

        void OnEnable()
        {
            Events.languageChanged += UpdateSprite;
            UpdateSprite();
        }

        void OnDisable()
        {
            Events.languageChanged -= UpdateSprite;
        }
        
        public void UpdateSprite()
        {
            if( string.IsNullOrEmpty(id)) return;

            string key = Globals.strings.Get( id, Config.language);
            // A result equal to the id is treated as no translation found.
            if( key == id)
            {
                Debug.LogError("Could not find localized sprite id for `" + id + "`");
                return;
            }

            Sprite sprite = Globals.sprites.Get( key);
            if( sprite == null)
            {
                Debug.LogError("Could not find localized sprite for `" + id + "` (sprite id: `" + key +"`)");
                return;
            }

            Debug.Log("Localizing image " + id + " to " + key);

            image.sprite =  sprite;
        }
	}
}
