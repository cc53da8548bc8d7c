/*
 * Streams a world's serialized levels in and out of the scene as live Level objects. Awake
 * precomputes island world bounds and land-piece flags, then puts every level in an unspawned
 * list. The public Spawn* methods pick levels by point, bounds, island id or reference and drive
 * SpawnSerializedLevelCoroutine, which calls Spawn to move a level into the spawned sets and
 * instantiate it. The DespawnLevels coroutine later returns offscreen levels to the unspawned list
 * and records their bounds, so the position-based spawn methods can find them again. Landmark
 * groups are spawned once, one per frame, from Start.
 */
using System.Collections;
using UnityEngine;

public class LoadLevels : MonoBehaviour
{
	/// <summary>
	/// Cached copy of the player preference; it stays null until first read, so PlayerPrefs is read
	/// at most once unless the setter runs first.
	/// </summary>
	private static bool? hideEditorOnlyLevels;

	public PiecePrefabs prefabs;

	public Decorator decorator;

	public Progress progress;

	public Simulator simulator;

	public World world;

	public Localization.ExhibitDescriptions exhibitDescriptions;

	public SerializedWorld serializedWorld;

	public bool despawnOffscreenLevels;

	/// <summary>
	/// Seconds of real time between despawn passes, unless forceDespawn cuts the wait short.
	/// </summary>
	public float despawnLevelsFrequency;

	/// <summary>
	/// Padding added to the camera bounds; levels intersecting the padded area stay loaded.
	/// </summary>
	public Vector3i despawnPadding;

	/// <summary>
	/// Set on low memory or from the context menu to end the current wait early and to make the
	/// pass remove levels without yielding between them.
	/// </summary>
	private bool forceDespawn;

	private float lastDespawn;

	/// <summary>
	/// Membership sets used to skip levels and islands that are already live; Spawn and
	/// DespawnLevelInternal keep them in step with spawnedLevels and the unspawned list.
	/// </summary>
	private System.Collections.Generic.HashSet<SerializedLevel> spawnedSerializedLevels;

	private System.Collections.Generic.HashSet<SerializedIsland> spawnedSerializedIslands;

	private System.Collections.Generic.HashSet<SerializedLandmarkGroup> spawnedSerializedLandmarkGroups;

	private System.Collections.Generic.List<Level> spawnedLevels;

	/// <summary>
	/// Copy of the world's level list. Spawn removes from it and DespawnLevelInternal appends back,
	/// so its order changes over a session while the serialized list is left untouched.
	/// </summary>
	private System.Collections.Generic.List<SerializedLevel> unspawnedSerializedLevels;

	private System.Collections.Generic.List<SerializedLandmarkGroup> unspawnedSerializedLandmarkGroups;

	private bool redrawing;

	/// <summary>
	/// Read lazily from PlayerPrefs, where 1 means hide and the default is 0.
	/// </summary>
	public static bool HideEditorOnlyLevels
	{
		get
		{
			if (!hideEditorOnlyLevels.HasValue)
			{
				hideEditorOnlyLevels = PlayerPrefs.GetInt("hide_editor_only_levels", 0) == 1;
			}
			return hideEditorOnlyLevels.Value;
		}
		set
		{
			bool? flag = hideEditorOnlyLevels;
			bool valueOrDefault = value;
			// Writes and saves only when the value changes or nothing was cached yet, so repeated
			// sets of the same value cost nothing.
			if (flag.GetValueOrDefault() != valueOrDefault || !flag.HasValue)
			{
				hideEditorOnlyLevels = value;
				PlayerPrefs.SetInt("hide_editor_only_levels", value ? 1 : 0);
				PlayerPrefs.Save();
			}
		}
	}

	public bool spawnedLandmarks { get; private set; }

	private void Awake()
	{
		// The editor-only count feeds only the log line below.
		int editorOnlyCount = 0;
		for (int i = 0; i < serializedWorld.serializedLevels.Count; i++)
		{
			if (serializedWorld.serializedLevels[i].editorOnly)
			{
				editorOnlyCount++;
			}
		}
		Debug.Log($"Found {serializedWorld.serializedLevels.Count} levels ({editorOnlyCount} editor-only)");
		for (int j = 0; j < serializedWorld.serializedLevels.Count; j++)
		{
			SerializedLevel serializedLevel = serializedWorld.serializedLevels[j];
			for (int k = 0; k < serializedLevel.serializedIslands.Count; k++)
			{
				SerializedIsland serializedIsland = serializedLevel.serializedIslands[k];
				serializedIsland.worldBounds = serializedIsland.bounds.OffsetBy(serializedLevel.position);
				for (int l = 0; l < serializedIsland.serializedPieces.Count; l++)
				{
					Piece.SerializedPiece serializedPiece = serializedIsland.serializedPieces[l];
					// Land pieces are recognised by prefab name, case-insensitively, so "Land" and
					// "LAND" both match.
					serializedPiece.isLandPiece = serializedPiece.prefab.name.Equals("land", System.StringComparison.OrdinalIgnoreCase);
				}
			}
		}
		spawnedLandmarks = false;
		spawnedSerializedLevels = new System.Collections.Generic.HashSet<SerializedLevel>();
		spawnedSerializedIslands = new System.Collections.Generic.HashSet<SerializedIsland>();
		spawnedSerializedLandmarkGroups = new System.Collections.Generic.HashSet<SerializedLandmarkGroup>();
		spawnedLevels = new System.Collections.Generic.List<Level>();
		unspawnedSerializedLevels = new System.Collections.Generic.List<SerializedLevel>(serializedWorld.serializedLevels);
		unspawnedSerializedLandmarkGroups = new System.Collections.Generic.List<SerializedLandmarkGroup>(serializedWorld.serializedLandmarkGroups);
	}

	private void OnEnable()
	{
		serializedWorld.onSerializedLevelCreated.AddListener(OnSerializedLevelCreated);
		// A low-memory warning only sets forceDespawn; the actual removal happens in the next
		// DespawnLevels pass.
		Application.lowMemory += DespawnOffscreenLevels;
	}

	private void OnDisable()
	{
		serializedWorld.onSerializedLevelCreated.RemoveListener(OnSerializedLevelCreated);
		Application.lowMemory -= DespawnOffscreenLevels;
	}

	private void Start()
	{
		StartCoroutine(Coroutines.RunForTimePerFrame(SpawnLandmarks(), 0.033333335f));
		StartCoroutine(DespawnLevels());
	}

	/// <summary>
	/// Levels created elsewhere are marked spawned so the reference-based spawn methods skip them;
	/// they are not added to spawnedLevels, so the despawn loop never removes them.
	/// </summary>
	private void OnSerializedLevelCreated(SerializedLevel serializedLevel)
	{
		spawnedSerializedLevels.Add(serializedLevel);
	}

	private IEnumerator SpawnLandmarks()
	{
		// Friend groups get consecutive indices 0, 1, 2 in list order, skipping non-friend and
		// null groups.
		int friendsSpawned = 0;
		foreach (SerializedLandmarkGroup item in unspawnedSerializedLandmarkGroups)
		{
			spawnedSerializedLandmarkGroups.Add(item);
			LandmarkGroup landmarkGroup = item.Spawn(simulator.world);
			// landmarkGroup may be null here, so it is checked before use.
			if (landmarkGroup != null && landmarkGroup.isFriend)
			{
				landmarkGroup.friendIndex = friendsSpawned;
				friendsSpawned++;
			}
			if (landmarkGroup != null)
			{
				landmarkGroup.Redraw();
			}
			// One group per frame; spawnedLandmarks turns true only after every group has been
			// processed and the list is cleared.
			yield return null;
		}
		unspawnedSerializedLandmarkGroups.Clear();
		spawnedLandmarks = true;
		Debug.Log($"Spawned {friendsSpawned} friends");
	}

	public void SpawnAllLevels()
	{
		if (!base.isActiveAndEnabled)
		{
			return;
		}
		int previousUnspawnedCount = unspawnedSerializedLevels.Count;
		// Spawning the entry at i can shrink the list by one or more through conjoined levels.
		// Subtracting the shrink keeps i in step: count 5 to 4 turns i from 3 to 2, and i++
		// revisits index 3. Entries that are not spawned leave the count unchanged and are passed
		// over.
		for (int i = 0; i < unspawnedSerializedLevels.Count; i++)
		{
			SerializedLevel serializedLevel = unspawnedSerializedLevels[i];
			// The count is re-read right after this call, so the loop relies on the spawn having
			// finished here.
			Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedLevel), 10000);
			i -= previousUnspawnedCount - unspawnedSerializedLevels.Count;
			previousUnspawnedCount = unspawnedSerializedLevels.Count;
		}
	}

	/// <summary>
	/// Spawns only listed levels not already in the spawned set; the list itself is not modified,
	/// so no index adjustment is needed.
	/// </summary>
	public void SpawnAllLevels(System.Collections.Generic.List<SerializedLevel> levels)
	{
		if (!base.isActiveAndEnabled)
		{
			return;
		}
		for (int i = 0; i < levels.Count; i++)
		{
			SerializedLevel serializedLevel = levels[i];
			if (!spawnedSerializedLevels.Contains(serializedLevel))
			{
				Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedLevel), 10000);
			}
		}
	}

	public bool SpawnALevel()
	{
		if (!base.isActiveAndEnabled)
		{
			return false;
		}
		if (unspawnedSerializedLevels.Count == 0)
		{
			return false;
		}
		// Takes the head of the unspawned list, which despawned levels rejoin at the tail.
		Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(unspawnedSerializedLevels[0]), 10000);
		return false;
	}

	/// <summary>
	/// maxSpawnCount 0 means no limit, because levelsSpawned is at least 1 when compared and never
	/// equals 0; with 2 the loop stops right after the second spawn. Only levels whose stored
	/// loadedBounds contain the point in the flat plane are chosen. Returns whether anything
	/// spawned.
	/// </summary>
	public bool SpawnLevelsContainingFlat(Vector3i point, int maxSpawnCount = 0)
	{
		if (!base.isActiveAndEnabled)
		{
			return false;
		}
		int levelsSpawned = 0;
		int previousUnspawnedCount = unspawnedSerializedLevels.Count;
		for (int i = 0; i < unspawnedSerializedLevels.Count; i++)
		{
			SerializedLevel serializedLevel = unspawnedSerializedLevels[i];
			if (ShouldSpawn(serializedLevel) && serializedLevel.loadedBounds.ContainsFlat(point))
			{
				Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedLevel), 10000);
				levelsSpawned++;
				if (levelsSpawned == maxSpawnCount)
				{
					break;
				}
				i -= previousUnspawnedCount - unspawnedSerializedLevels.Count;
				previousUnspawnedCount = unspawnedSerializedLevels.Count;
			}
		}
		return levelsSpawned > 0;
	}

	/// <summary>
	/// Same selection as SpawnLevelsContainingFlat, spread over frames: the inner spawn coroutine
	/// is stepped by hand and this one yields once per step. The enabled check happens inside the
	/// inner coroutine.
	/// </summary>
	public IEnumerator SpawnLevelsContainingFlatCoroutine(Vector3i point, int maxSpawnCount = 0)
	{
		int levelsSpawned = 0;
		int previousUnspawnedCount = unspawnedSerializedLevels.Count;
		for (int i = 0; i < unspawnedSerializedLevels.Count; i++)
		{
			SerializedLevel serializedLevel = unspawnedSerializedLevels[i];
			if (ShouldSpawn(serializedLevel) && serializedLevel.loadedBounds.ContainsFlat(point))
			{
				IEnumerator spawnSerializedLevel = SpawnSerializedLevelCoroutine(serializedLevel);
				while (spawnSerializedLevel.MoveNext())
				{
					yield return null;
				}
				levelsSpawned++;
				if (levelsSpawned == maxSpawnCount)
				{
					break;
				}
				i -= previousUnspawnedCount - unspawnedSerializedLevels.Count;
				previousUnspawnedCount = unspawnedSerializedLevels.Count;
			}
		}
	}

	/// <summary>
	/// Like SpawnLevelsContainingFlat, but selects levels whose loadedBounds intersect the given
	/// bounds in the flat plane.
	/// </summary>
	public bool SpawnLevelsIntersectingFlat(Boundsi bounds, int maxSpawnCount = 0)
	{
		if (!base.isActiveAndEnabled)
		{
			return false;
		}
		int levelsSpawned = 0;
		int previousUnspawnedCount = unspawnedSerializedLevels.Count;
		for (int i = 0; i < unspawnedSerializedLevels.Count; i++)
		{
			SerializedLevel serializedLevel = unspawnedSerializedLevels[i];
			if (ShouldSpawn(serializedLevel) && serializedLevel.loadedBounds.IntersectsFlat(bounds))
			{
				Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedLevel), 10000);
				levelsSpawned++;
				if (levelsSpawned == maxSpawnCount)
				{
					break;
				}
				i -= previousUnspawnedCount - unspawnedSerializedLevels.Count;
				previousUnspawnedCount = unspawnedSerializedLevels.Count;
			}
		}
		return levelsSpawned > 0;
	}

	public IEnumerator SpawnLevelsIntersectingFlatCoroutine(Boundsi bounds, int maxSpawnCount = 0)
	{
		int levelsSpawned = 0;
		int previousUnspawnedCount = unspawnedSerializedLevels.Count;
		for (int i = 0; i < unspawnedSerializedLevels.Count; i++)
		{
			SerializedLevel serializedLevel = unspawnedSerializedLevels[i];
			if (ShouldSpawn(serializedLevel) && serializedLevel.loadedBounds.IntersectsFlat(bounds))
			{
				IEnumerator spawnSerializedLevel = SpawnSerializedLevelCoroutine(serializedLevel);
				while (spawnSerializedLevel.MoveNext())
				{
					yield return null;
				}
				levelsSpawned++;
				if (levelsSpawned == maxSpawnCount)
				{
					break;
				}
				i -= previousUnspawnedCount - unspawnedSerializedLevels.Count;
				previousUnspawnedCount = unspawnedSerializedLevels.Count;
			}
		}
	}

	/// <summary>
	/// Spawns the whole level that owns the island; nothing happens for an unknown uid or an island
	/// that is already live.
	/// </summary>
	public void SpawnLevelContainingIsland(int uid)
	{
		if (!base.isActiveAndEnabled)
		{
			return;
		}
		SerializedIsland serializedIsland = serializedWorld.GetSerializedIsland(uid);
		if (!(serializedIsland == null))
		{
			if (spawnedSerializedIslands.Contains(serializedIsland))
			{
				return;
			}
			Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedIsland.serializedLevel), 10000);
		}
	}

	/// <summary>
	/// Not an iterator, so the checks run at call time. Null is returned when there is nothing to
	/// spawn, and callers must test the result before running it.
	/// </summary>
	public IEnumerator SpawnLevelContainingIslandCoroutine(int uid)
	{
		SerializedIsland serializedIsland = serializedWorld.GetSerializedIsland(uid);
		if (serializedIsland == null)
		{
			return null;
		}
		if (spawnedSerializedIslands.Contains(serializedIsland))
		{
			return null;
		}
		return SpawnSerializedLevelCoroutine(serializedIsland.serializedLevel);
	}

	/// <summary>
	/// Returns false only when the level is already in the spawned set.
	/// </summary>
	public bool SpawnSerializedLevel(SerializedLevel serializedLevel)
	{
		if (spawnedSerializedLevels.Contains(serializedLevel))
		{
			return false;
		}
		Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedLevel), 10000);
		return true;
	}

	/// <summary>
	/// Brings a level into the world and, for conjoined levels, every conjoined neighbour touching
	/// it, then finishes the new islands across frames.
	/// </summary>
	private IEnumerator SpawnSerializedLevelCoroutine(SerializedLevel serializedLevel)
	{
		if (!base.isActiveAndEnabled)
		{
			yield break;
		}
		System.Collections.Generic.List<Island> islands = world.GetIslands();
		// Islands at or past this index are treated as the ones added by this call; the code
		// relies on new islands being appended to this same list object.
		int previouslySpawnedIslandCount = islands.Count;
		Spawn(serializedLevel);
		if (serializedLevel.conjoined)
		{
			// islands.Count is re-read on each pass, so islands added by a neighbour spawned here
			// are checked too, and a chain of touching conjoined levels all spawn.
			for (int i = previouslySpawnedIslandCount; i < islands.Count; i++)
			{
				Island island = islands[i];
				// Growing by one cell makes land lying directly next to this island count as
				// touching, not only land that overlaps it.
				Boundsi bounds = island.board.CalculateLandBounds().GrowBy(Vector3i.one);
				int previouslyUnspawnedSerializedLevels = unspawnedSerializedLevels.Count;
				for (int j = 0; j < unspawnedSerializedLevels.Count; j++)
				{
					SerializedLevel conjoinedLevel = unspawnedSerializedLevels[j];
					if (!conjoinedLevel.conjoined)
					{
						continue;
					}
					bool touchesIsland = false;
					foreach (SerializedIsland serializedIsland in conjoinedLevel.serializedIslands)
					{
						if (bounds.IntersectsFlat(serializedIsland.CalculateLandBounds()))
						{
							touchesIsland = true;
							break;
						}
					}
					if (touchesIsland)
					{
						Spawn(conjoinedLevel);
						// Spawn removes conjoinedLevel from the list being walked, so the index
						// is adjusted to avoid skipping the entry that slid into its place.
						j -= previouslyUnspawnedSerializedLevels - unspawnedSerializedLevels.Count;
						previouslyUnspawnedSerializedLevels = unspawnedSerializedLevels.Count;
					}
				}
			}
		}
		// Snapshot of the count: from here on only this call's islands are handled.
		int count = islands.Count;
		for (int k = previouslySpawnedIslandCount; k < count; k++)
		{
			Island island = islands[k];
			// Progress is loaded into every new island before any island is checked for an invalid
			// state, and both steps finish before the first yield.
			progress.LoadIntoIsland(island);
		}
		for (int l = previouslySpawnedIslandCount; l < count; l++)
		{
			Island island = islands[l];
			simulator.ResetIslandIfInInvalidState(island);
		}
		yield return null;
		// Baking, redraw and the islandSpawned event are spread over frames, one island per frame.
		for (int i = previouslySpawnedIslandCount; i < count; i++)
		{
			Island island = islands[i];
			island.UpdateIsBakedToWorldmap();
			island.Redraw();
			Events.islandSpawned?.Invoke(island);
			yield return null;
		}
	}

	/// <summary>
	/// Editor-only levels are rejected here, so no spawn path creates them.
	/// </summary>
	private bool ShouldSpawn(SerializedLevel serializedLevel)
	{
		if (serializedLevel.editorOnly)
		{
			return false;
		}
		if (serializedLevel.editorOnly && HideEditorOnlyLevels)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Bookkeeping is updated before instantiation; the removal from the unspawned list is what the
	/// callers' index adjustments measure.
	/// </summary>
	private void Spawn(SerializedLevel serializedLevel)
	{
		if (!ShouldSpawn(serializedLevel))
		{
			return;
		}
		spawnedSerializedLevels.Add(serializedLevel);
		spawnedSerializedIslands.UnionWith(serializedLevel.serializedIslands);
		unspawnedSerializedLevels.Remove(serializedLevel);
		Level level = Object.Instantiate(prefabs.level);
		serializedLevel.LoadInto(level);
		spawnedLevels.Add(level);
	}

	/// <summary>
	/// Returns the cached starting island when set; otherwise finds or spawns the level holding the
	/// configured starting island and caches the result.
	/// </summary>
	public Island SpawnStartingIsland()
	{
		if (world.startingIsland)
		{
			return world.startingIsland;
		}
		if (!serializedWorld.startingSerializedIsland)
		{
			Debug.LogError("No starting island set");
			return null;
		}
		if (spawnedSerializedIslands.Contains(serializedWorld.startingSerializedIsland))
		{
			world.startingIsland = world.GetIsland(serializedWorld.startingSerializedIsland.id);
			return world.startingIsland;
		}
		Coroutines.RunUntilFinish(SpawnSerializedLevelCoroutine(serializedWorld.startingSerializedIsland.serializedLevel), 10000);
		Island island = world.GetIsland(serializedWorld.startingSerializedIsland.id);
		// An error is logged only when the lookup fails and the world has no islands at all.
		if (!island && world.GetIslands().Count == 0)
		{
			Debug.LogError("Could not spawn starting island");
			return null;
		}
		world.startingIsland = island;
		return island;
	}

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private void DespawnLevelInternal(Level level)
	{
		spawnedSerializedLevels.Remove(level.serializedLevel);
		unspawnedSerializedLevels.Add(level.serializedLevel);
		foreach (Island island in level.islands)
		{
			Events.islandDespawned?.Invoke(island);
			world.RemoveIsland(island);
			spawnedSerializedIslands.Remove(island.serializedIsland);
		}
		// Destroy takes effect at the end of the frame, so the object is deactivated first to hide
		// it at once.
		level.gameObject.SetActive(false);
		Object.Destroy(level.gameObject);
	}

	public void DespawnAllLevels()
	{
		// Walked backwards, and the list is cleared afterwards instead of removing entries one by
		// one.
		for (int i = spawnedLevels.Count - 1; i >= 0; i--)
		{
			Level level = spawnedLevels[i];
			DespawnLevelInternal(level);
		}
		spawnedLevels.Clear();
	}

	public void DespawnLevel(Level level)
	{
		spawnedLevels.Remove(level);
		DespawnLevelInternal(level);
	}

    [ContextMenu("Despawn Offscreen Levels")]
	private void DespawnOffscreenLevels()
	{
		Debug.Log("Forcing despawn");
		forceDespawn = true;
	}

	/// <summary>
	/// Runs while the component is enabled; each pass waits despawnLevelsFrequency seconds of real
	/// time or until forceDespawn is set.
	/// </summary>
	private IEnumerator DespawnLevels()
	{
		while (base.enabled)
		{
			float now = Time.realtimeSinceStartup;
			forceDespawn = false;
			while (!forceDespawn && now - lastDespawn < despawnLevelsFrequency)
			{
				yield return null;
				now = Time.realtimeSinceStartup;
			}
			lastDespawn = now;
			// Passes made outside gameplay, with the world map off or with despawning turned off
			// still reset the timer but remove nothing.
			if (!despawnOffscreenLevels || !Worldmap.IsEnabled || !GameState.Is(GameState.Gameplay))
			{
				continue;
			}
			Boundsi boundsi = GameplayCamera.MainCamera.GetBounds().GrowBy(despawnPadding);
			// Walked backwards so that RemoveAt does not shift entries not yet visited.
			for (int i = spawnedLevels.Count - 1; i >= 0; i--)
			{
				Level level = spawnedLevels[i];
				// The level holding the simulated island, and levels with running animations, are
				// kept.
				if (!(simulator.island?.level == level))
				{
					if (level.animationCount > 0)
					{
						continue;
					}
					// Union of all the level's island boards, starting from the first island.
					Boundsi bounds = level.islands[0].board.Bounds;
					for (int j = 1; j < level.islands.Count; j++)
					{
						bounds = Boundsi.Union(bounds, level.islands[j].board.BoundsRef);
					}
					if (boundsi.IntersectsFlat(bounds))
					{
						continue;
					}
					// Stored so the position-based spawn methods can find this level again once it
					// is back in the unspawned list.
					level.serializedLevel.loadedBounds = bounds;
					spawnedLevels.RemoveAt(i);
					DespawnLevelInternal(level);
					// In a normal pass one level is removed per frame; a forced pass removes them
					// all at once.
					if (!forceDespawn)
					{
						yield return null;
						if (!GameState.Is(GameState.Gameplay))
						{
							break;
						}
						// Other calls may shrink spawnedLevels during the yield, so i is clamped
						// before the loop decrements it, and the camera bounds are refreshed.
						if (i > spawnedLevels.Count)
						{
							i = spawnedLevels.Count;
						}
						boundsi = GameplayCamera.MainCamera.GetBounds().GrowBy(despawnPadding);
					}
				}
			}
		}
	}
}
