/*
 * Base for prefab sets tied to a folder path and guid, where each FilteredPrefabList pairs a regex
 * with prefabs.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class FolderWatchFilteredPrefabLists
{
    [System.Serializable]
    public class FilteredPrefabList
    {
        /// <summary>
        /// Not serialized; its value comes from the constructor.
        /// </summary>
        [System.NonSerialized]
        public Regex filter;
        public List<GameObject> prefabs;

        public FilteredPrefabList(Regex filter)
        {
            this.filter = filter;
        }
    }

    public string path;
    public string guid;
}
