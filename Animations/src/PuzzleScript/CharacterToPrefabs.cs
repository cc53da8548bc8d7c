using UnityEngine;

namespace PuzzleScript {
    // One legend entry: the level character and what is placed on a tile that shows it.
    [System.Serializable]
    public class CharacterToPrefabs {
        public string character;
        public PrefabWithMessage[] prefabsWithMessages;
    }

    // A prefab to place.
    [System.Serializable]
    public class PrefabWithMessage {
        public GameObject prefab;
    }
}
