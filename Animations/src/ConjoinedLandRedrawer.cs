/*
 * Draws a land tile and a grass overlay shaped by which of the eight surrounding land pieces are
 * conjoined. Each redraw of the Land builds an 8-bit neighbour mask and rotates it to one of the
 * listed shapes. It then either gives the matching meshes to the island's mesh baker while the
 * island bakes, or takes pooled renderers and places them. Pooled instances stay in tile and grass
 * until the next redraw or destruction disposes them.
 */
using UnityEngine;

[RequireComponent(typeof(Land))]
public class ConjoinedLandRedrawer : MonoBehaviour
{
	Board board;
	Land land;

	/// <summary>
	/// Pooled instances on show. Both stay null while the island bakes, since baked meshes are not
	/// held here.
	/// </summary>
	public GameObjectPool<MeshRenderer>.Instance tile;
	public GameObjectPool<MeshRenderer>.Instance grass;

	void OnEnable()
	{
		board = Globals.simulator.board;
		land = GetComponent<Land>();

		land.onRedraw.AddListener(OnRedraw);
	}

	void OnDisable()
	{
		land.onRedraw.RemoveListener(OnRedraw);
		board = null;
		land = null;
	}

	void OnDestroy()
	{
		DespawnTile();
		DespawnGrass();
	}

	void DespawnTile()
	{
		if (tile == null) return;
		tile.Dispose();
		tile = null;
	}

	void DespawnGrass()
	{
		if (grass == null) return;
		grass.Dispose();
		grass = null;
	}

	void OnRedraw()
	{
		// Old renderers and instances go first, so a redraw never leaves the previous shape beside
		// the new one.
		land.renderers.Clear();
		DespawnTile();
		DespawnGrass();
		var (pattern, rotations) = AutoRotatePattern(GetAdjacentLandPattern());
		var formingDoughImmediately = land.island && land.island.baking;
		if (formingDoughImmediately)
		{
			FormDoughs(pattern, rotations);
		}
		else
		{
			SpawnPrefabs(pattern, rotations);
		}
	}

	int GetAdjacentLandPattern()
	{
		// Bit i is set when the neighbour at compass[i] is conjoined. Odd entries act as diagonals
		// between the cardinal bits on either side.
		var pattern = 0;
		if (ConjoinedInDirection(Vector3i.compass[0])) pattern += 1;
		if (ConjoinedInDirection(Vector3i.compass[1])) pattern += 2;
		if (ConjoinedInDirection(Vector3i.compass[2])) pattern += 4;
		if (ConjoinedInDirection(Vector3i.compass[3])) pattern += 8;
		if (ConjoinedInDirection(Vector3i.compass[4])) pattern += 16;
		if (ConjoinedInDirection(Vector3i.compass[5])) pattern += 32;
		if (ConjoinedInDirection(Vector3i.compass[6])) pattern += 64;
		if (ConjoinedInDirection(Vector3i.compass[7])) pattern += 128;
		
		// for diagonal cases, remove them if they don't have the adjacent pieces too
		if ((pattern & 2) != 0 && (pattern & (1 + 2 + 4)) != (1 + 2 + 4)) pattern -= 2;
		if ((pattern & 8) != 0 && (pattern & (4 + 8 + 16)) != (4 + 8 + 16)) pattern -= 8;
		if ((pattern & 32) != 0 && (pattern & (16 + 32 + 64)) != (16 + 32 + 64)) pattern -= 32;
		if ((pattern & 128) != 0 && (pattern & (1 + 64 + 128)) != (1 + 64 + 128)) pattern -= 128;

		// Example: conjoined neighbours at compass 0, 1 and 2 give 7 and keep the diagonal bit,
		// while only 0 and 1 give 3, which drops to 1.
		return pattern;
	}

	bool ConjoinedInDirection(Vector3i direction)
	{
		var other = board.GetPieceAt<Land>(land.position + direction);
		if (other == null) return false;
		return other.conjoined;
	}

	static (int, int) AutoRotatePattern(int pattern)
	{
		// Turns the mask one cardinal step at a time until it matches a listed shape, and returns
		// how many steps were taken. For example, only compass[4] gives 16, which becomes 4 and
		// then 1, so the result is (1, 2). After three steps the mask is returned without a
		// further check.
		if (IsPatternValid(pattern))
		{
			return (pattern, 0);
		}

		pattern = RotatePattern(pattern);

		if (IsPatternValid(pattern))
		{
			return (pattern, 1);
		}

		pattern = RotatePattern(pattern);

		if (IsPatternValid(pattern))
		{
			return (pattern, 2);
		}

		pattern = RotatePattern(pattern);

		return (pattern, 3);
	}

	static bool IsPatternValid(int pattern)
	{
		switch (pattern)
		{
			case 0:
			case 1:
			case 5:
			case 7:
			case 17:
			case 21:
			case 23:
			case 29:
			case 31:
			case 85:
			case 87:
			case 95:
			case 119:
			case 127:
			case 255:
				return true;
		}
		return false;
	}

	static int RotatePattern(int pattern)
	{
		// Moves bits 0 and 1 up to 6 and 7 and shifts the rest down two, turning the ring by two
		// compass entries. So 4 becomes 1, and 1 becomes 64.
		return ((pattern & 3) << 6) + ((pattern & 252) >> 2);
	}

	void FormDoughs(int pattern, int rotations)
	{
		var biome = (land.island != null) ? land.island.biome : Biomes.Default;
		// The shape's own rotation is combined with a facing toward compass[rotations * 2], the
		// cardinal direction that was turned into bit 0.
		var rotateBy = ConjoinedTilePrefabs.GetRotationForPattern(pattern) * Quaternion.LookRotation(Vector3i.compass[rotations * 2].ToVector3());
		SetupDough(biome.landTiles.GetPool(pattern, land.GetNoise(0)), rotateBy);
		SetupDough(biome.grassTiles.GetPool(pattern, land.GetNoise(0)), rotateBy);
	}

	void SetupDough(MeshRendererPool pool, Quaternion rotateBy)
	{
		if (pool == null) return;
		land.island.meshBaker.Add(new MeshBaker.Dough()
		{
			mesh = pool.mesh,
			position = transform.position,
			rotation = rotateBy * pool.prefab.transform.rotation,
			localScale = Vector3.one
		});
	}

	void SpawnPrefabs(int pattern, int rotations)
	{
		var biome = (land.island != null) ? land.island.biome : Biomes.Default;
		var rotateBy = ConjoinedTilePrefabs.GetRotationForPattern(pattern) * Quaternion.LookRotation(Vector3i.compass[rotations * 2].ToVector3());
		tile = SetupInstance(biome.landTiles.GetInstance(pattern, land.GetNoise(0)), rotateBy);
		grass = SetupInstance(biome.grassTiles.GetInstance(pattern, land.GetNoise(0)), rotateBy);
	}

	GameObjectPool<MeshRenderer>.Instance SetupInstance(GameObjectPool<MeshRenderer>.Instance instance, Quaternion rotateBy)
	{
		if (instance == null) return null;

		var spawnedTransform = instance.value;
		spawnedTransform.transform.localPosition = transform.position;
		spawnedTransform.transform.localRotation = rotateBy * spawnedTransform.transform.rotation;
		spawnedTransform.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

		land.renderers.Add(spawnedTransform);

		return instance;
	}
}
