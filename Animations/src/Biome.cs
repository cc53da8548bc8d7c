using UnityEngine;

/// <summary>
/// The look and sound of a region of the world: the land and fog materials that Biomes blends
/// between, the weather, the sound set, and the prefab lists that pieces pick their art from.
/// </summary>
public class Biome : ScriptableObject
{
    public Material landMaterial;
    public Material fogMaterial;

    [Header("Weather")]
    public bool foggy;
    public bool raining;
    public bool snowing;

    public Sounds.Set soundSet;

    [Header("Prefabs")]
    public TreePrefabs trees;
    public ConjoinedTilePrefabs landTiles;
    public ConjoinedTilePrefabs grassTiles;
    public FolderWatchPrefabList obstacle2;
    public FolderWatchPrefabList obstacle4;
    public FolderWatchPrefabList obstacle6;
    public FolderWatchPrefabList obstacle2Submerged;
    public FolderWatchPrefabList obstacle4Submerged;
    public FolderWatchPrefabList obstacle6Submerged;
    public FolderWatchPrefabList raisedLand2;
    public FolderWatchPrefabList obstacleDiagonalFill;
}
