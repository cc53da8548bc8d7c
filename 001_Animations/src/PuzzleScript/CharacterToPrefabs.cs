using UnityEngine;

namespace PuzzleScript {
    // One legend entry: the level character and what is placed on a tile that shows it.
    [System.Serializable]
    public class CharacterToPrefabs {
        public string character;
        public PrefabWithMessage[] prefabsWithMessages;
    }

    // A prefab to place, and the message sent to it once placed.
    [System.Serializable]
    public class PrefabWithMessage {
        public GameObject prefab;
        public string message;
    }
}
