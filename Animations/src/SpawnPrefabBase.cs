/*
 * Base spawner that puts one prefab under a container for a piece, picking and rotating it from
 * noise seeded by a position. Subclasses choose the prefab in GetPrefab. Spawned renderers get the
 * configured shadow and static settings and are registered on the piece. They are removed again
 * before every respawn or clear.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using System.Collections.Generic;

public class SpawnPrefabBase : MonoBehaviour
{
	public Piece piece;
	[SerializeField] bool autoRedraw = true;
	[SerializeField] bool randomizeRotationAroundUpAxis = true;
	[FormerlySerializedAs("prefabSpawnTransformParent")] public Transform container;
	
	// spawn transform settings
	[FormerlySerializedAs("prefabSpawnLocalPosition")] public Vector3 localSpawnPosition = Vector3.zero;
	[FormerlySerializedAs("prefabSpawnLocalRotation")] public Quaternion localSpawnRotation = Quaternion.identity;
	public Vector3 localSpawnScale = Vector3.one;
	public bool markAsStatic;

	public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
	public bool receiveShadows = true;
	
	public GameObject instance { get; protected set; }

	public List<Renderer> renderers;

	void Awake()
	{
		renderers = new List<Renderer>();
	}

	void OnEnable()
	{
		piece.onRedraw.AddListener(AutoRedraw);
	}

	void OnDisable()
	{
		piece.onRedraw.RemoveListener(AutoRedraw);
	}

	void DestroyInstance()
	{
		if (instance == null) return;
		foreach(var renderer in instance.GetComponentsInChildren<Renderer>())
		{
			piece.renderers.Remove(renderer);
			renderers.Remove(renderer);
		}
		UnityEngine.Object.Destroy(instance);
		instance = null;
	}

	void AutoRedraw()
	{
		if (!autoRedraw) return;
		// Seeded by the original piece state's position rather than the current one.
		SpawnPrefab(piece.biome, piece.originalPieceState.position);
	}


	public void SpawnPrefab(Biome biome, Vector3i seedPosition)
	{
		DestroyInstance();
		var index = GetPrefabIndex(seedPosition);
		var prefab = GetPrefab(biome, index);
		// A biome without a match falls back to the default biome with the same index before
		// giving up.
		if (prefab == null)
		{
			Debug.LogWarning("No prefab to spawn, trying default biome");
			prefab = GetPrefab(Biomes.Default, index);
		}
		if (prefab == null)
		{
			Debug.LogError("No prefab to spawn");
			return;
		}
		instance = UnityEngine.Object.Instantiate(prefab);
		instance.name = prefab.name;
		// The local position, rotation and scale set next replace whatever world pose parenting
		// kept.
		instance.transform.SetParent(container, true);
		instance.transform.localPosition = localSpawnPosition;
		instance.transform.localRotation = GetSpawnRotation(seedPosition);
		instance.transform.localScale = localSpawnScale;

		// we should NOT set flags or anything here, because that's for trees and canopies
		// instead just gather up what renderers are there and connect them to this piece for outlines and visibility

		foreach (var renderer in instance.GetComponentsInChildren<Renderer>())
		{
			piece.renderers.Add(renderer);
			renderers.Add(renderer);

			renderer.shadowCastingMode = shadowCastingMode;
			renderer.receiveShadows = receiveShadows;
			renderer.gameObject.isStatic = markAsStatic;
		}
	}

	public void Clear()
	{
		DestroyInstance();
	}

	public static int GetPrefabIndex(Vector3i seedPosition)
	{
		// Noise channel 45, scaled by 10000 and floored. Noise 0.12345 gives index 1234, which
		// GetPrefab receives unchanged.
		return Mathf.FloorToInt(Piece.GetNoise(seedPosition, 45) * 10000f);
	}

	public Quaternion GetSpawnRotation(Vector3i? seedPosition = null)
	{
		if (randomizeRotationAroundUpAxis)
		{
			// Noise channel 3 picks the yaw. Noise 0.25 gives a 90-degree turn about up, composed
			// inside localSpawnRotation.
			return localSpawnRotation * Quaternion.AngleAxis(360f * Piece.GetNoise(seedPosition ?? piece.originalPieceState.position, 3), Vector3.up);
		}
		return localSpawnRotation;
	}

	protected virtual GameObject GetPrefab(Biome biome, int index)
	{
		// The base picks nothing, so SpawnPrefab logs an error unless a subclass overrides this.
		return null;
	}
}
