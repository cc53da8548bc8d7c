using UnityEngine;

namespace PuzzleScript {
    // The mapping that decides what visuals to use at any given tile.
    // At least one must be set in the Importer component.  Additional mappings are what generally appear
    // as a legend in the original promo images/text.
    public class Bindings : ScriptableObject {
        // Mapping matching characters to any number of prefabs.
        public CharacterToPrefabs[] charactersToPrefabs;

        /// <summary>
        /// Only the first character of each binding key is compared, and the first match wins. It
        /// returns null when nothing matches, and a binding with an empty key throws.
        /// </summary>
        public PrefabWithMessage[] GetPrefabsWithMessagesForCharacter(char character) {
            foreach (var pair in charactersToPrefabs) {
                if (pair.character[0] == character) {
                    return pair.prefabsWithMessages;
                }
            }
            return null;
        }
    }
}
