using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns a filler toward the obstacle at obstacleOffset when both sit above y 0, neither cell
/// holds a landmark, and at least one needs a diagonal fill.
/// </summary>
public class SpawnDiagonalFill : MonoBehaviour
{
	public Obstacle piece;

	public Transform container;

	// spawn transform settings
	public Vector3i obstacleOffset;
	public Vector3 localSpawnPosition = Vector3.zero;
	public Quaternion localSpawnRotation = Quaternion.identity;
	public Vector3 localSpawnScale = Vector3.one;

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

	/// <summary>
	/// Renderers are unregistered before destroying so the piece never keeps destroyed renderers.
	/// </summary>
	void DestroyInstance()
	{
		if (instance == null) return;
		foreach (var renderer in instance.GetComponentsInChildren<Renderer>())
		{
			piece.renderers.Remove(renderer);
			renderers.Remove(renderer);
		}
		UnityEngine.Object.Destroy(instance);
		instance = null;
	}

	void AutoRedraw()
	{
		SpawnPrefab(piece.originalPieceState.position);
	}

	public void SpawnPrefab(Vector3i seedPosition)
	{
		// The old fill is always removed first, so any early return below leaves no fill.
		DestroyInstance();

		var islandBiome = piece.biome;

		// check if there is a landmark here; don't spawn there
		if (Globals.simulator.board.GetPieceAtFlat<Landmark>(piece.position) != null) return;

		// check the spawn position to have a landmark; don't spawn there
		var spawnPosition = piece.position + obstacleOffset;
		if (Globals.simulator.board.GetPieceAtFlat<Landmark>(spawnPosition) != null) return;

		// check to see if there's an obstacle, spawn there if there's no land
		var neighboringObstacle = Globals.simulator.board.GetPieceAtFlat<Obstacle>(spawnPosition);
		if (neighboringObstacle == null) return;

		// just make sure we're doing stuff at the correct height
		if (neighboringObstacle.position.y == 0) return;
		if (piece.position.y == 0) return;

		// neither obstacle requires a diagonal fill
		if (!neighboringObstacle.requiresDiagonalFill && !piece.requiresDiagonalFill) return;

		var prefabs = islandBiome.obstacleDiagonalFill.prefabs;
		if (prefabs == null || prefabs.Count == 0)
		{
			Debug.LogError("No prefabs found for diagonal fill in " + islandBiome.name);
			return;
		}

		// Example: 4 prefabs with noise 0.6 gives floor(2.4) = 2. Min keeps noise 1 from indexing
		// past the end.
		var index = Mathf.Min(prefabs.Count - 1, Mathf.FloorToInt(Mathf.Lerp(0, prefabs.Count, piece.GetNoise(0))));
		var prefab = prefabs[index];

		instance = UnityEngine.Object.Instantiate(prefab);
		instance.name = prefab.name;
		instance.transform.SetParent(container, true);
		// The world position is set after parenting, so the fill follows the piece rather than the
		// container.
		instance.transform.position = piece.transform.position + localSpawnPosition;
		instance.transform.localRotation = GetSpawnRotation(seedPosition + obstacleOffset);
		instance.transform.localScale = localSpawnScale;

		// we should NOT set flags or anything here, because that's for trees and canopies
		// instead just gather up what renderers are there and connect them to this piece for outlines and visibility

		foreach (var renderer in instance.GetComponentsInChildren<Renderer>())
		{
			piece.renderers.Add(renderer);
			renderers.Add(renderer);
		}
	}

	public void Clear()
	{
		DestroyInstance();
	}

	public Quaternion GetSpawnRotation(Vector3i? seedPosition = null)
	{
		// Yaw comes from noise channel 3 of the seed, so the same seed always gives the same turn.
		return localSpawnRotation * Quaternion.AngleAxis(360f * Piece.GetNoise(seedPosition ?? piece.originalPieceState.position, 3), Vector3.up);
	}
	
}
