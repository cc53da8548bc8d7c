using UnityEngine;

namespace PuzzleScript {
    // A component which can read a puzzle script level and mapping.  Its fields contains the
    // level and various options to deal with its layout.
    public class Importer : MonoBehaviour {
        // The Bindings scriptable object which determines how the objects should be represented in the world.
        public Bindings bindings;

        // All the state constant during the execution of the game.
        [System.Serializable]
        public struct State {
            /// <summary>
            /// Level rows are entered as multi-line text, one character per tile.
            /// </summary>
            [TextArea(minLines: 1, maxLines: 20)]
            public string level;

            /// <summary>
            /// The flip options mirror the level layout along the chosen axis.
            /// </summary>
            public bool flipX;
            public bool flipY;
        }

        public State state;
    }
}
