/*
 * A floating, standable raft piece that spans length cells along its direction and is two cells
 * tall. Its occupied cells, top cells, bounds and transform centre all derive from a PieceState,
 * and static overloads take an explicit length. Each redraw respawns both trunk visuals, seeded
 * from where the original logs stood on their islands as recorded by SetLogs. Adoption by an
 * island lives in adoptiveState, is changed through the RaftAdopted undo record, and counts as a
 * change in HasChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class Raft : Piece
{
	public int length = 1;
	[FormerlySerializedAs("firstLogSpawner")] public SpawnTrunkPrefab firstTrunk;
	[FormerlySerializedAs("secondLogSpawner")] public SpawnTrunkPrefab secondTrunk;
	public TrailRenderer waterTrail;

	public float onAxisTipPowerY = 0f;
	public Vector3 onAxisStandingPosition = new Vector3(0f, 0.5f, 0f);
	public Quaternion onAxisStandingRotation = Quaternion.Euler(-90f, 0f, 0f);
	public Vector3 onAxisStandingScale = Vector3.one;
	public Vector3 onAxisLyingPosition = new Vector3(0f, 0.25f, 0f);
	public Quaternion onAxisLyingRotation = Quaternion.Euler(0f, 0f, 0f);
	public Vector3 onAxisLyingScale = new Vector3(1f, 1f, 0.95f);

	public float offAxisTipPowerY = 0f;
	public Vector3 offAxisStandingPosition = new Vector3(0f, 0.5f, 0f);
	public Quaternion offAxisStandingRotation = Quaternion.Euler(-90f, 0f, 0f);
	public Vector3 offAxisStandingScale = Vector3.one;
	public Vector3 offAxisLyingPosition = new Vector3(0f, 0.25f, 0f);
	public Quaternion offAxisLyingRotation = Quaternion.Euler(0f, 0f, 0f);
	public Vector3 offAxisLyingScale = new Vector3(1f, 1f, 0.95f);

	public GameObject raftStraps;
	public Animator[] raftStrapAnimators;

	[System.Serializable]
	public struct RaftState
	{
		public SerializedIsland.Identifier firstLogIslandId;
		public SerializedIsland.Identifier secondLogIslandId;
		public PieceState firstLogOriginalPieceState;
		public PieceState secondLogOriginalPieceState;
		public PieceState firstLogLastPieceState;
		public PieceState secondLogLastPieceState;
		/// <summary>
		/// Set by SetLogs. The stored log states are local to their islands.
		/// </summary>
		public bool hasLastPieceStates;
	}

	public RaftState raftState;

	[System.Serializable]
	public struct AdoptiveState
	{
		public SerializedIsland.Identifier islandId;
		public PieceState resetPieceState;
	}

	public AdoptiveState adoptiveState;

	public override int height { get { return 2; } }
	public override IEnumerable<Vector3i> positions { get { return GetPositions(pieceState); } }
	public override IEnumerable<Vector3i> tops { get { return GetTops(pieceState); } }
	/// <summary>
	/// Cached by RecalculateBounds. The bounds property returns this value without recomputing it.
	/// </summary>
	Boundsi raftBounds;
	public override Boundsi bounds { get { return raftBounds; } }
	public override PieceType type { get { return PieceType.Raft; } }
	public override bool floats { get { return true; } }

	public override bool IsPhysical()
	{
		return true;
	}

	public override bool IsStandable()
	{
		return true;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		onRedraw.AddListener(SpawnLogs);
	}

	protected override void OnDisable()
	{
		onRedraw.RemoveListener(SpawnLogs);
	}

	protected override void RecalculateBounds()
	{
		raftBounds = GetRaftBounds(pieceState);
	}

	void SpawnLogs()
	{
		firstTrunk.SpawnPrefab(GetBiome(raftState.firstLogIslandId), GetTrunkSeedPosition(raftState.firstLogIslandId.uid, raftState.firstLogOriginalPieceState));
		secondTrunk.SpawnPrefab(GetBiome(raftState.secondLogIslandId), GetTrunkSeedPosition(raftState.secondLogIslandId.uid, raftState.secondLogOriginalPieceState));
	}

	static Biome GetBiome(SerializedIsland.Identifier id)
	{
		var island = Globals.simulator.world.GetIsland(id);
		if (island == null) return Biomes.Default;
		return island.biome;
	}

	Vector3i GetTrunkSeedPosition(int uid, PieceState logPieceState)
	{
		// A uid of 0, or an island missing from the serialized world, falls back to the raft's own
		// original position. Otherwise the island-local log state is mapped back to world space.
		if (uid == 0)
		{
			return originalPieceState.position;
		}
		var island = Globals.simulator.levelLoader.serializedWorld.GetSerializedIsland(uid);
		if (island == null) return originalPieceState.position;
		return island.TransformPieceState(logPieceState).position;
	}

	public static IEnumerable<Vector3i> GetPositions(int length, PieceState forPieceState)
	{
		int offset = 0;
		while(offset < length)
		{
			// Cells step from position along direction. Length 3 at (0,0,0) with direction (1,0,0)
			// gives (0,0,0), (1,0,0) and (2,0,0), and a length of 0 or less gives none.
			yield return forPieceState.position + forPieceState.direction * offset;
			offset++;
		}
	}

	public IEnumerable<Vector3i> GetPositions(PieceState forPieceState)
	{
		return GetPositions(length, forPieceState);
	}

	public static IEnumerable<Vector3i> GetTops(int length, PieceState forPieceState)
	{
		int offset = 0;
		while(offset < length)
		{
			// Same cells lifted by 2, matching the raft's height.
			yield return forPieceState.position + new Vector3i(0, 2, 0) + forPieceState.direction * offset;
			offset++;
		}
	}

	public IEnumerable<Vector3i> GetTops(PieceState forPieceState)
	{
		return GetTops(length, forPieceState);
	}

	public static Boundsi GetRaftBounds(int length, PieceState forPieceState)
	{
		// A single-cell raft spans its position and the cell above.
		if (length == 1) return new Boundsi(forPieceState.position, new Vector3i(forPieceState.position.x, forPieceState.position.y + 1, forPieceState.position.z));
		var top = new Vector3i(forPieceState.position.x, forPieceState.position.y + 1, forPieceState.position.z) + forPieceState.direction * Mathf.Max(0, length - 1);
		// Min and max keep the box valid for negative directions. Length 3 at (5,0,5) facing
		// (-1,0,0) gives top (3,1,5) and bounds from (3,0,5) to (5,1,5).
		var min = Vector3i.Min(forPieceState.position, top);
		var max = Vector3i.Max(forPieceState.position, top);
		return new Boundsi(min, max);
	}

	public Boundsi GetRaftBounds(PieceState forPieceState)
	{
		return GetRaftBounds(length, forPieceState);
	}

	public override Vector3 GetTransformPositionFromState()
	{
		return GetRaftTransformPosition(pieceState);
	}

	public static Vector3 GetRaftTransformPosition(int length, PieceState forPieceState)
	{
		// Centre of the span. Length 2 at (0,0,0) facing (1,0,0) gives (0.5,0,0).
		return forPieceState.position.ToVector3() + forPieceState.direction.ToVector3() * (length - 1) * 0.5f;
	}

	public Vector3 GetRaftTransformPosition(PieceState forPieceState)
	{
		return GetRaftTransformPosition(length, forPieceState);
	}

	public override PieceState GetPieceStateFromTransform()
	{
		var forward = (transform.rotation * Vector3.forward);

		// Inverse of GetRaftTransformPosition: steps back half the span along the transform's
		// forward, then converts with ToVector3i.
		var position = transform.position - forward * (length - 1) * 0.5f;

		return new PieceState
		{
			direction = forward.ToVector3i(),
			position = position.ToVector3i()
		};
	}

	public override void SetTransformFromState()
	{
		base.SetTransformFromState();
		// The container is put in its lying pose after the base places the root. The tween is then
		// stopped so a running one cannot overwrite the snap.
		container.localPosition = onAxisLyingPosition;
		container.localRotation = onAxisLyingRotation;
		container.localScale = onAxisLyingScale;
		PieceTweener.StopTween(this);
	}

	public override void TweenToTransformFromState()
	{
		PieceTweener.TweenTo(this, GetTransformPositionFromState(), pieceState.ToTransformRotation(), onAxisLyingPosition, onAxisLyingRotation, onAxisLyingScale);
	}

	public override bool HasChanged()
	{
		// A raft adopted by any island counts as changed, even when its piece state matches the
		// original.
		return base.HasChanged() || (adoptiveState.islandId != SerializedIsland.Identifier.none);
	}

	/// <summary>
	/// Undo record that swaps adoptiveState between the two values captured at construction. It
	/// touches nothing else on the raft.
	/// </summary>
	public class RaftAdopted : IStateChange
	{
		Raft raft;
		AdoptiveState previousAdoptiveState;
		AdoptiveState updatedAdoptiveState;

		public RaftAdopted(Raft raft, AdoptiveState previousAdoptiveState, AdoptiveState updatedAdoptiveState)
		{
			this.raft = raft;
			this.previousAdoptiveState = previousAdoptiveState;
			this.updatedAdoptiveState = updatedAdoptiveState;
		}

		public void Redo()
		{
			raft.adoptiveState = updatedAdoptiveState;
		}

		public void Undo()
		{
			raft.adoptiveState = previousAdoptiveState;
		}

		public Piece GetPiece()
		{
			return raft;
		}
	}

	public void SetLogs(Log firstLog, PieceState firstLogLastPieceState, Log secondLog, PieceState secondLogLastPieceState)
	{
		raftState.firstLogIslandId = firstLog.island.id;
		raftState.secondLogIslandId = secondLog.island.id;
		// Log states are stored in island-local space so GetTrunkSeedPosition can map them back
		// through the serialized island.
		raftState.firstLogOriginalPieceState = firstLog.island.InverseTransformPieceState(firstLog.originalPieceState);
		raftState.secondLogOriginalPieceState = secondLog.island.InverseTransformPieceState(secondLog.originalPieceState);
		raftState.firstLogLastPieceState = firstLog.island.InverseTransformPieceState(firstLogLastPieceState);
		raftState.secondLogLastPieceState = secondLog.island.InverseTransformPieceState(secondLogLastPieceState);
		raftState.hasLastPieceStates = true;
	}

	public void SetToEastToWestInWater()
	{
		// Water placement puts the raft at height 0. The land variants below use height 2.
		position = new Vector3i(position.x, 0, position.z);
		direction = Vector3i.west;
		SetTransformFromState();
	}

	public void SetToNorthToSouthInWater()
	{
		position = new Vector3i(position.x, 0, position.z);
		direction = Vector3i.north;
		SetTransformFromState();
	}

	public void SetToEastToWestOnLand()
	{
		position = new Vector3i(position.x, 2, position.z);
		direction = Vector3i.west;
		SetTransformFromState();
	}

	public void SetToNorthToSouthOnLand()
	{
		position = new Vector3i(position.x, 2, position.z);
		direction = Vector3i.north;
		SetTransformFromState();
	}

	public static Log GetRaftLogPrefab(Log log, int raftLength)
	{
		// A log longer than the raft is swapped for its first split prefab, for example a length-3
		// log on a length-2 raft.
		if (log.length > raftLength) return log.splitLogPrefabs[0];
		return log;
	}

	public Log GetRaftLogPrefab(Log log)
	{
		return GetRaftLogPrefab(log, length);
	}
}
