/*
 * Picks a short or tall canopy prefab from the biome's trees for the seeded index. The base
 * spawner places it and handles a missing prefab.
 */
using UnityEngine;

public class SpawnCanopyPrefab : SpawnPrefabBase
{
	
	public enum SpawnType
	{
		Short,
		Tall
	}

	public SpawnType spawnType;

	protected override GameObject GetPrefab(Biome biome, int index)
	{
		switch (spawnType)
		{
			case SpawnType.Short:
				return biome.trees.GetShortCanopyPrefab(index);
			case SpawnType.Tall:
				return biome.trees.GetTallCanopyPrefab(index);
			default:
				return base.GetPrefab(biome, index);
		}
	}
}
