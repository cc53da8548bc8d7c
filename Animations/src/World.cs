/*
 * Keeps the islands and landmark groups attached to one world board, and keeps a static list of
 * enabled worlds. Adding an island parents its board under the world board and links it to this
 * world; removing or disabling it reverses that. Disabling and enabling move islands between two
 * lists, and each move raises the matching event. Landmark renderers share one property block,
 * which is refilled whenever biome colours change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class World : MonoBehaviour
{
	[Serializable]
	public class IslandEvent : UnityEvent<Island>
	{
	}

	/// <summary>
	/// Worlds join in OnEnable and leave in OnDisable, so the list holds only enabled worlds.
	/// </summary>
	public static List<World> All { get; set; } = new List<World>();

	[HideInInspector]
	public IslandEvent onIslandAdded;

	[HideInInspector]
	public IslandEvent onIslandRemoved;

	public Board board;

	public Island startingIsland;

	private List<Island> islands;

	private List<Island> disabledIslands;

	private List<LandmarkGroup> landmarkGroups;

	/// <summary>
	/// Can hold renderers destroyed since they were registered, which is why the colour update
	/// skips nulls.
	/// </summary>
	private List<Renderer> landmarkRenderers;

	private MaterialPropertyBlock landmarkPropertyBlock;

	private void Awake()
	{
		islands = new List<Island>();
		disabledIslands = new List<Island>();
		landmarkGroups = new List<LandmarkGroup>();
		landmarkRenderers = new List<Renderer>();
	}

	private void OnEnable()
	{
		All.Add(this);
		// AddLandmarkGroup applies this block, so groups are expected to be added after OnEnable.
		landmarkPropertyBlock = new MaterialPropertyBlock();
		Events.biomeColorsChanged += SetLandmarkBiomeSpecificColors;
	}

	private void OnDisable()
	{
		All.Remove(this);
		Events.biomeColorsChanged -= SetLandmarkBiomeSpecificColors;
	}

	private void SetLandmarkBiomeSpecificColors()
	{
		Biomes.Properties.SyncPropertiesTo(landmarkPropertyBlock);
		foreach (Renderer landmarkRenderer in landmarkRenderers)
		{
			if (!(landmarkRenderer == null))
			{
				landmarkRenderer.SetPropertyBlock(landmarkPropertyBlock);
			}
		}
	}

	public void AddIsland(Island island)
	{
		// A repeated add is ignored, so onIslandAdded fires once. Removing the island from
		// disabledIslands keeps EnableAllIslands from adding it a second time.
		if (!islands.Contains(island))
		{
			disabledIslands.Remove(island);
			islands.Add(island);
			island.board.Parent = board;
			island.world = this;
			onIslandAdded.Invoke(island);
		}
	}

	public void RemoveIsland(Island island)
	{
		// Listeners run while the island is still parented and linked to this world. There is no
		// membership check, so any island passed in is announced and detached.
		onIslandRemoved.Invoke(island);
		island.board.Parent = null;
		island.world = null;
		islands.Remove(island);
		disabledIslands.Remove(island);
	}

	public List<Island> GetIslands()
	{
		return islands;
	}

	public IEnumerable<Island> GetIslandsIntersecting(Boundsi bounds)
	{
		foreach (Island island in islands)
		{
			if (island.board.BoundsRef.Intersects(bounds))
			{
				yield return island;
			}
		}
	}

	public IEnumerable<Island> GetIslandsIntersectingFlat(Boundsi bounds)
	{
		for (int i = 0; i < islands.Count; i++)
		{
			Island island = islands[i];
			if (island.board.BoundsRef.IntersectsFlat(bounds))
			{
				yield return island;
			}
		}
	}

	/// <summary>
	/// Counts every match but stores only as many as fit. With 5 matches and a buffer of 3 it
	/// returns 5 and fills the first 3, so a result above buffer.Length means the buffer was too
	/// small.
	/// </summary>
	public int GetIslandsIntersectingFlatNonAlloc(ref Boundsi bounds, IIsland[] buffer)
	{
		int matchCount = 0;
		int count = islands.Count;
		for (int i = 0; i < count; i++)
		{
			Island island = islands[i];
			if (island.board.BoundsRef.IntersectsFlat(bounds))
			{
				if (buffer.Length > matchCount)
				{
					buffer[matchCount] = island;
				}
				matchCount++;
			}
		}
		return matchCount;
	}

	/// <summary>
	/// Same counting rule, applied to the serialized islands of every level held by the level
	/// loader rather than to added islands.
	/// </summary>
	public int GetSerializedIslandsIntersectingFlatNonAlloc(ref Boundsi bounds, IIsland[] buffer)
	{
		int matchCount = 0;
		SerializedWorld serializedWorld = Globals.simulator.levelLoader.serializedWorld;
		int count = serializedWorld.serializedLevels.Count;
		for (int i = 0; i < count; i++)
		{
			SerializedLevel serializedLevel = serializedWorld.serializedLevels[i];
			int islandCount = serializedLevel.serializedIslands.Count;
			for (int j = 0; j < islandCount; j++)
			{
				SerializedIsland serializedIsland = serializedLevel.serializedIslands[j];
				if (serializedIsland.worldBounds.IntersectsFlat(bounds))
				{
					if (buffer.Length > matchCount)
					{
						buffer[matchCount] = serializedIsland;
					}
					matchCount++;
				}
			}
		}
		return matchCount;
	}

	public Island GetClosestIslandTo(Boundsi bounds)
	{
		float closestDistance = float.PositiveInfinity;
		// Falls back to startingIsland when no island has been added; because of the strict <, the
		// first of several equally close islands wins.
		Island result = startingIsland;
		foreach (Island island in islands)
		{
			float distance = Boundsi.DistanceFlat(island.board.BoundsRef, bounds);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				result = island;
			}
		}
		return result;
	}

	public IEnumerable<Island> GetIslandsForGroup(SerializedLevelGroup serializedLevelGroup)
	{
		foreach (Island island in islands)
		{
			if (island.level.serializedLevelGroup == serializedLevelGroup)
			{
				yield return island;
			}
		}
	}

	public Island GetIsland(int uid)
	{
		foreach (Island island in islands)
		{
			if (island.id.uid == uid)
			{
				return island;
			}
		}
		return null;
	}

	public Island GetIsland(SerializedIsland.Identifier id)
	{
		foreach (Island island in islands)
		{
			if (island.id == id)
			{
				return island;
			}
		}
		return null;
	}

	public void DisableAllIslands()
	{
		// Each island is moved into disabledIslands inside the loop, and the list is cleared only
		// afterwards because a List can't be changed while it is being enumerated.
		foreach (Island island in islands)
		{
			onIslandRemoved.Invoke(island);
			island.gameObject.SetActive(value: false);
			island.board.Parent = null;
			island.world = null;
			disabledIslands.Add(island);
		}
		islands.Clear();
	}

	public void EnableAllIslands()
	{
		// Mirror of the disable pass: each island is reattached before onIslandAdded fires, then
		// the disabled list is emptied.
		foreach (Island disabledIsland in disabledIslands)
		{
			islands.Add(disabledIsland);
			disabledIsland.gameObject.SetActive(value: true);
			disabledIsland.board.Parent = board;
			disabledIsland.world = this;
			onIslandAdded.Invoke(disabledIsland);
		}
		disabledIslands.Clear();
	}

	public void AddLandmarkGroup(LandmarkGroup landmarkGroup)
	{
		// Duplicate groups are ignored; each landmark becomes a piece on the world board and its
		// renderers get the current biome colours.
		if (!landmarkGroups.Contains(landmarkGroup))
		{
			landmarkGroups.Add(landmarkGroup);
			foreach (Landmark landmark in landmarkGroup.landmarks)
			{
				board.AddPiece(landmark);
				foreach (Renderer renderer in landmark.renderers)
				{
					landmarkRenderers.Add(renderer);
					renderer.SetPropertyBlock(landmarkPropertyBlock);
				}
			}
		}
	}

	public void RemoveLandmarkGroup(LandmarkGroup landmarkGroup)
	{
		landmarkGroups.Remove(landmarkGroup);
		foreach (Landmark landmark in landmarkGroup.landmarks)
		{
			board.RemovePiece(landmark);
			foreach (Renderer renderer in landmark.renderers)
			{
				landmarkRenderers.Remove(renderer);
			}
		}
	}

	public List<LandmarkGroup> GetLandmarkGroups()
	{
		return landmarkGroups;
	}

	public LandmarkGroup GetLandmarkGroup(string name)
	{
		foreach (LandmarkGroup landmarkGroup in landmarkGroups)
		{
			if (landmarkGroup.prefab.name == name)
			{
				return landmarkGroup;
			}
		}
		return null;
	}
}
