/*
 * Looks up sprites by string id in a list serialized on the asset. The search is linear and
 * returns the first entry whose id matches exactly. When no entry matches, it returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
    [CreateAssetMenu(fileName = "Sprites", menuName = "Localization.Sprites")]
    public class Sprites : ScriptableObject
    {
        [SerializeField]
        private List<SpriteWithId> sprites;

        public Sprite Get(string id)
        {
            foreach (SpriteWithId spriteWithId in this.sprites)
            {
                if (spriteWithId.id == id)
                {
                    return spriteWithId.sprite;
                }
            }
            // An unknown id gives null, so callers must handle a missing sprite.
            return null;
        }

        [System.Serializable]
        private class SpriteWithId
        {
            public string id;
            public Sprite sprite;
        }
    }
}
