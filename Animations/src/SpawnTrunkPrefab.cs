/*
 * Supplies trunk prefabs to the shared prefab-spawning base class. It picks a short trunk, a tall
 * trunk or one of two tall split trunks from the biome's tree set; any other value defers to the
 * base class.
 */
using UnityEngine;

public class SpawnTrunkPrefab : SpawnPrefabBase
{
    public SpawnType spawnType = SpawnType.Short;

    /// <summary>
    /// index is passed straight through to the matching getter on biome.trees.
    /// </summary>
    protected override GameObject GetPrefab(Biome biome, int index)
    {
        switch (spawnType)
        {
            case SpawnType.Short:
            {
                return biome.trees.GetShortTrunkPrefab(index);
            }
            case SpawnType.Tall:
            {
                return biome.trees.GetTallTrunkPrefab(index);
            }
            case SpawnType.TallSplitA:
            {
                return biome.trees.GetTallSplitTrunkAPrefab(index);
            }
            case SpawnType.TallSplitB:
            {
                return biome.trees.GetTallSplitTrunkBPrefab(index);
            }
            default:
            {
                return base.GetPrefab(biome, index);
            }
        }
    }

    public enum SpawnType { Short, Tall, TallSplitA, TallSplitB }
}
