/*
 * Serializable folder path and guid with an unfiltered list of prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FolderWatchPrefabList
{
    public string path;
    public string guid;
    public List<GameObject> prefabs;
}
