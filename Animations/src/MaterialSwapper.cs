/*
 * Writes one material into, or reads materials from, a chosen slot on each of several renderers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialSwapper : MonoBehaviour
{
	[Serializable]
	public struct MaterialLocation
	{
		public Renderer renderer;

		public int index;
	}

	[UnityEngine.SerializeField]
	public MaterialLocation[] materialLocations;

	public IEnumerable<Material> GetMaterials()
	{
		MaterialLocation[] array = materialLocations;
		for (int i = 0; i < array.Length; i++)
		{
			MaterialLocation materialLocation = array[i];
			yield return materialLocation.renderer.materials[materialLocation.index];
		}
	}

	public void SetMaterial(Material material)
	{
		MaterialLocation[] array = materialLocations;
		for (int i = 0; i < array.Length; i++)
		{
			MaterialLocation materialLocation = array[i];
			// renderer.materials returns a copy of the array, so the changed array must be
			// assigned back for the swap to take effect.
			Material[] materials = materialLocation.renderer.materials;
			materials[materialLocation.index] = material;
			materialLocation.renderer.materials = materials;
		}
	}
}
