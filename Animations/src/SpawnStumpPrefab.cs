/*
 * Supplies stump prefabs to the shared prefab-spawning base class. It asks the biome's tree set
 * for a short or a tall stump at the given index and defers to the base class for any other value.
 */
using UnityEngine;

public class SpawnStumpPrefab : SpawnPrefabBase
{
    [SerializeField] private SpawnType spawnType = SpawnType.Short;

    protected override GameObject GetPrefab(Biome biome, int index)
    {
        switch (spawnType)
        {
            case SpawnType.Short:
            {
                return biome.trees.GetShortStumpPrefab(index);
            }
            case SpawnType.Tall:
            {
                return biome.trees.GetTallStumpPrefab(index);
            }
            default:
            {
                return base.GetPrefab(biome, index);
            }
        }
    }

    public enum SpawnType { Short, Tall }
}
