/*
 * Represents a board piece whose logical state (an integer position and facing direction) is kept
 * apart from its Unity transform, with cached bounds and top cell that are refreshed whenever the
 * state's position or the transform changes. The nested change classes give undoable records for
 * creating, moving, lending and removing a piece: they write the state field directly and then
 * call SetTransformFromState to snap the transform to match. Enabling a piece adds it to the
 * static `all` list and subscribes to its transform shim's change events; disabling undoes both.
 * Subclasses widen the piece through height, positions, type and the walk, climb and fall rules.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

[SelectionBase]
public class Piece : MonoBehaviour {
	/// <summary>
	/// Holds every enabled piece: OnEnable adds and OnDisable removes, so pieces deactivated by an
	/// undone creation or a removal drop out of it.
	/// </summary>
	public static List<Piece> all = new List<Piece>();

	public float shadowRadius = 0.5f;
	public FogOcclusionState fogOcclusionState = FogOcclusionState.NotApplicable;
	
	[System.Serializable]
	public struct PieceState {
		/// <summary>
		/// A zero direction marks the state as unset, so default(PieceState) is invalid.
		/// </summary>
		public Vector3i direction;
		public Vector3i position;

		public override bool Equals(object other) {
			return other is PieceState && this == (PieceState)other;
		}

		public override int GetHashCode() {
			// Both fields that == compares feed the hash, so equal states hash alike; shifting the
			// position hash stops the XOR from being symmetric when the two field hashes trade
			// places.
			return direction.GetHashCode() ^ (position.GetHashCode() << 2);
		}

		public static bool operator !=(PieceState a, PieceState b) {
			return !(a == b);
		}

		public static bool operator ==(PieceState a, PieceState b) {
			return a.direction == b.direction && a.position == b.position;
		}
		
		public bool IsValid() {
			return direction != Vector3i.zero;
		}

		public Vector3 ToTransformPosition() {
			return position.ToVector3();
		}

		public Quaternion ToTransformRotation() {
			// The facing direction becomes the transform's forward axis, with world up as the up
			// hint.
			return Quaternion.LookRotation(
				direction.ToVector3(),
				Vector3.up
			);
		}

		public override string ToString() {
			return $"Position: {position}, Direction: {direction}";
		}
	}

	/// <summary>
	/// Undoable creation: Redo activates the object, snaps it to its state and registers it with
	/// the board, and Undo unregisters it and then deactivates it.
	/// </summary>
	public class PieceCreated : IStateChange {
		
		Board board;
		Piece piece;
		bool redraw;

		public PieceCreated(Board board, Piece piece, bool redraw=false) {
			this.board = board;
			this.piece = piece;
			this.redraw = redraw;
		}
		
		public void Redo() {
			piece.gameObject.SetActive(true);
			piece.SetTransformFromState();
			board.AddPiece(piece);

			if (redraw) {
				piece.Redraw();
				// Clearing the flag limits the Redraw to the first Redo; later redos after an undo
				// skip it.
				redraw = false;
			}
		}

		public void Undo() {
			board.RemovePiece(piece);
			piece.gameObject.SetActive(false);
		}

		public Piece GetPiece() {
			return piece;
		}
	}

	/// <summary>
	/// Undoable move or turn that swaps the whole state; it writes the backing field and so
	/// bypasses the pieceState setter's equality check.
	/// </summary>
	public class PieceStateChanged : IStateChange {
		Piece piece;
		
		protected PieceState originalState;
		protected PieceState updatedState;

		public PieceStateChanged(Piece piece, PieceState originalState, PieceState updatedState) {
            this.piece = piece;
			this.originalState = originalState;
			this.updatedState = updatedState;
		}

		public override string ToString() {
			return $"Original: {originalState}, Updated: {updatedState}";
		}

		public virtual void Redo() {
			piece.m_pieceState = updatedState;
			piece.SetTransformFromState();
		}

		public virtual void Undo() {
			piece.m_pieceState = originalState;
			piece.SetTransformFromState();
		}

		public Piece GetPiece() {
			return piece;
		}
	}
	
	/// <summary>
	/// Undoable change of borrowerId only; it moves nothing and leaves bounds and transform alone.
	/// </summary>
	public class PieceBorrowed : IStateChange {
		Piece piece;
		
		int originalBorrowerId;
		int updatedBorrowerId;

		public PieceBorrowed(Piece piece, int originalBorrowerId, int updatedBorrowerId) {
            this.piece = piece;
			this.originalBorrowerId = originalBorrowerId;
			this.updatedBorrowerId = updatedBorrowerId;
		}

		public override string ToString() {
			return $"Original: {originalBorrowerId}, Updated: {updatedBorrowerId}";
		}

		public virtual void Redo() {
			piece.borrowerId = updatedBorrowerId;
		}

		public virtual void Undo() {
			piece.borrowerId = originalBorrowerId;
		}

		public Piece GetPiece() {
			return piece;
		}
	}

	/// <summary>
	/// Mirror of PieceCreated: Redo removes and deactivates, and Undo reactivates the piece, which
	/// runs OnEnable and re-adds it to `all`, before snapping the transform and re-adding it to the
	/// board.
	/// </summary>
	public class PieceRemoved : IStateChange {
		
		Board board;
		Piece piece;

		public PieceRemoved(Board board, Piece piece) {
			this.board = board;
			this.piece = piece;
		}

		public void Redo() {
			board.RemovePiece(piece);
			piece.gameObject.SetActive(false);
		}

		public void Undo() {
			piece.gameObject.SetActive(true);
			piece.SetTransformFromState();
			board.AddPiece(piece);
		}

		public Piece GetPiece() { 
			return piece;
		}
	}

	/// <summary>
	/// Snapshot taken by StoreOriginalState and compared by HasChanged and GetResetStateChange.
	/// </summary>
	[HideInInspector]
	public PieceState originalPieceState;

	/// <summary>
	/// The nested change classes and SerializedPiece write this field directly, skipping the
	/// pieceState setter.
	/// </summary>
	[SerializeField]
	PieceState m_pieceState;

	/// <summary>
	/// Changed undoably through PieceBorrowed.
	/// </summary>
	public int borrowerId = 0;
	
	public List<PieceAnimation> animations;
	public List<Renderer> renderers;

	[HideInInspector]
	public GameObject prefab;
	
	public bool original = false;

	/// <summary>
	/// Set by Redraw and never cleared in this class.
	/// </summary>
	public bool hasDrawn { get; protected set; }

	public Board board;
	public Island island;
	public Transform container;
	public bool castsShadow;
	public bool isBakedToWorldmap;

	[NonSerialized]
	public bool dipping = false;

	bool _hidden = false;
	public bool hidden {
		get { return _hidden; }
		set { _hidden = value; }
	}

	public Biome biome {
		// Pieces without an Island parent fall back to Biomes.Default.
		get { return island != null ? island.biome : Biomes.Default; }
	}
	
	public PieceState pieceState {
		get { return m_pieceState; }
		// Bounds and top are recalculated only when the new state differs, so assigning the same
		// state costs nothing.
		set {
			if (m_pieceState != value) {
				m_pieceState = value;
				RecalculateBounds();
				RecalculateTop();
			}
		}
	}

	TransformShim transformShim = null;
	/// <summary>
	/// Hides Component.transform with a cached shim, rebuilt when it is missing or its wrapped
	/// transform is gone. Unsub before Sub keeps the change handlers from being attached twice to
	/// the same shim.
	/// </summary>
	public new TransformShim transform {
		get {
			if (transformShim == null || transformShim.t == null) {
				transformShim = (TransformShim)base.transform;
				Unsub();
				Sub();
			}
			return transformShim;
		}
	}

	public Vector3i direction {
		get { return m_pieceState.direction; }
		set {
			// In this class, bounds and top depend only on position and height, so a direction
			// change skips the recalculation.
			if (m_pieceState.direction != value) {
				m_pieceState.direction = value;
			}
		}
	}

	public Vector3i position {
		get { return m_pieceState.position; }
		set {
			if (m_pieceState.position != value) {
				m_pieceState.position = value;
				RecalculateBounds();
				RecalculateTop();
			}
		}
	}

	/// <summary>
	/// A single cell by default; pieces covering several cells override this.
	/// </summary>
	public virtual IEnumerable<Vector3i> positions {
		get {
			yield return position;
		}
	}

	/// <summary>
	/// With height 0, top equals position and the bounds cover one cell.
	/// </summary>
	public virtual int height {
		get { return 0; }
	}
	
	Vector3i pieceCachedTop;
	public Vector3i top {
		get { return pieceCachedTop; }
	}

	public virtual IEnumerable<Vector3i> tops {
		get {
			yield return top;
		}
	}

	Boundsi pieceCachedBounds;
	public virtual Boundsi bounds {
		get { return pieceCachedBounds; }
	}

	public virtual PieceType type {
		get { return PieceType.Unknown; }
	}

	public virtual bool floats {
		get { return false; }
	}

	/// <summary>
	/// Only pieces that are Land and not hidden are baked.
	/// </summary>
	public bool ShouldBakeIntoWorldmap {
		get {
			if (hidden) {
				return false;
			}

			return this is Land;
		}
	}

	[HideInInspector] public UnityEvent onAddedToBoard;
	[HideInInspector] public UnityEvent OnRemovedFromBoard;
	[HideInInspector] public UnityEvent onRedraw;
	[HideInInspector] public Vector3Event onHit;

	/// <summary>
	/// Unit vectors in the XZ plane that give the three wave directions used by GetPositionAtWater.
	/// </summary>
	static Vector3 firstDirection = new Vector3(0.2588191f, 0, 0.9659258f);
	static Vector3 secondDirection = new Vector3(0.7071067f, 0, -0.7071069f);
	static Vector3 thirdDirection = new Vector3(-0.9659259f, 0, -0.2588188f);
	/// <summary>
	/// Rounds x and z to the nearest cell, so every point in a cell bobs alike, then adds a
	/// time-varying height from nine sine waves along the three directions. Six terms have
	/// amplitude 0.005 and three have 0.01, so the sum stays within ±0.06, and after the 1.5 scale
	/// within ±0.09 units.
	/// </summary>
	public static Vector3 GetPositionAtWater(Vector3 worldPosition) {
		worldPosition = new Vector3(Mathf.Round(worldPosition.x), worldPosition.y, Mathf.Round(worldPosition.z));
		var amounts = new Vector4(Time.time / 20, Time.time, Time.time * 2, Time.time * 3);

		var firstScaled = Vector3.Scale(worldPosition, firstDirection);
		var secondScaled = Vector3.Scale(worldPosition, secondDirection);
		var thirdScaled = Vector3.Scale(worldPosition, thirdDirection);
		// Projections onto each wave direction; for example, cell (1, y, 0) gives firstSum 0.2588.
		var firstSum = firstScaled.x + firstScaled.z;
		var secondSum = secondScaled.x + secondScaled.z;
		var thirdSum = thirdScaled.x + thirdScaled.z;

		// The short waves (×4 and ×7.1) advance with amounts.w, which is 3×time; the broad waves
		// advance with amounts.z, which is 2×time.
		var difference =
			(Mathf.Sin(((firstSum * 4) + amounts.w) + 1.3f) * .005f) +
			(Mathf.Sin(((secondSum * 4) + amounts.w) + .7f) * .005f) +
			(Mathf.Sin(((thirdSum * 4) + amounts.w) + 5.1f) * .005f) +
			(Mathf.Sin(((firstSum * 7.1f) + amounts.w) + 8.3f) * .005f) +
			(Mathf.Sin(((secondSum * 7.1f) + amounts.w) + 5.1f) * .005f) +
			(Mathf.Sin(((thirdSum * 7.1f) + amounts.w) + 3.7f) * .005f) +
			(Mathf.Sin(amounts.z + firstSum + 4.3f) * .01f) +
			(Mathf.Sin(amounts.z + secondSum + 3.7f) * .01f) +
			(Mathf.Sin(amounts.z + thirdSum + 5.1f) * .01f);

		return new Vector3(worldPosition.x, worldPosition.y + (difference * 1.5f), worldPosition.z);
	}

	/// <summary>
	/// Deterministic per cell and index. Only x and z are sampled, so cells stacked in one column
	/// share values.
	/// </summary>
	public static float GetNoise(Vector3i position, int index) {
		float value = Mathf.PerlinNoise((position.x * 25.7f) + (index * 31.7f), (position.z * 50.9f) + (index * 78.7f));
		// Keeps the result below 1, so floor(value * n) stays within 0..n-1.
		if (value >= 1f)
			value = 0.9999f;
		return value;
	}

	public float GetNoise(int index) {
		return GetNoise(position, index);
	}

	/// <summary>
	/// Sorts by the dot product of position and direction, smallest first; with direction (1,0,0),
	/// a piece at x=1 comes before one at x=3. The Furthest variants reverse the comparison.
	/// </summary>
	public static void SortByClosestInDirection<P>(List<P> pieces, Vector3i direction) where P : Piece {
		pieces.Sort((P a, P b) => {
			return Vector3i.Sum(a.position * direction) - Vector3i.Sum(b.position * direction);
		});
	}

	public static void SortByClosestInDirection<P>(P[] pieces, Vector3i direction) where P : Piece {
		Array.Sort(
			pieces,
			(P a, P b) => {
				return Vector3i.Sum(a.position * direction) - Vector3i.Sum(b.position * direction);
			}
		);
	}

	public static void SortByFurthestInDirection<P>(List<P> pieces, Vector3i direction) where P : Piece {
		pieces.Sort((P a, P b) => {
			return Vector3i.Sum(b.position * direction) - Vector3i.Sum(a.position * direction);
		});
	}

	public static void SortByFurthestInDirection<P>(P[] pieces, Vector3i direction) where P : Piece {
		Array.Sort(
			pieces,
			(P a, P b) => {
				return Vector3i.Sum(b.position * direction) - Vector3i.Sum(a.position * direction);
			}
		);
	}

	/// <summary>
	/// The `true` argument also collects renderers on inactive children; container falls back to
	/// this piece's own transform.
	/// </summary>
	protected virtual void Awake() {
		animations = new List<PieceAnimation>();
		
		island = GetComponentInParent<Island>();

		renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));

		if (container == null) {
			container = transform;
		}

		RecalculateBounds();
		RecalculateTop();
	}

	protected virtual void Start() {
		RecalculateBounds();
		RecalculateTop();
	}

	/// <summary>
	/// Does nothing while no shim has been created yet; the transform getter subscribes once it
	/// builds one.
	/// </summary>
	void Sub() {
		if (transformShim != null) {
			transformShim.OnPositionChanged += OnPositionChanged;
			transformShim.OnRotationChanged += OnRotationChanged;
			transformShim.OnLocalScaleChanged += OnLocalScaleChanged;
		}
	}

	void Unsub() {
		if (transformShim != null) {
			transformShim.OnPositionChanged -= OnPositionChanged;
			transformShim.OnRotationChanged -= OnRotationChanged;
			transformShim.OnLocalScaleChanged -= OnLocalScaleChanged;
		}
	}

	/// <summary>
	/// Any move, turn or scale of the transform refreshes the cached bounds and top.
	/// </summary>
	void OnPositionChanged(Vector3 lastPosition) {
		RecalculateBounds();
		RecalculateTop();
	}
	void OnRotationChanged(Quaternion lastRotation) {
		RecalculateBounds();
		RecalculateTop();
	}
	void OnLocalScaleChanged(Vector3 lastLocalScale) {
		RecalculateBounds();
		RecalculateTop();
	}

	/// <summary>
	/// May run before the transform getter has built a shim, in which case Sub has nothing to
	/// attach to yet.
	/// </summary>
	protected virtual void OnEnable() {
		all.Add(this);
		
		Sub();
		RecalculateBounds();
		RecalculateTop();
	}

	protected virtual void OnDisable() {
		all.Remove(this);
		
		Unsub();
	}

	protected void RecalculateTop() {
		// Top is the position raised by height; position (2,1,3) with height 2 gives (2,3,3).
		pieceCachedTop = new Vector3i(position.x, position.y + height, position.z);
	}

	protected virtual void RecalculateBounds() {
		pieceCachedBounds = GetPieceBounds(m_pieceState);
		// Refreshed with the bounds, so any path that recalculates bounds also updates whether the
		// piece counts as baked.
		isBakedToWorldmap = Worldmap.IsBakedToImage(this);
	}
	
	public void Redraw() {
		hasDrawn = true;
		onRedraw.Invoke();
	}

	/// <summary>
	/// Spans from the position up height−1 cells. Heights 0 and 1 both give a single cell, and
	/// height 3 at y=1 covers y=1..3.
	/// </summary>
	public Boundsi GetPieceBounds(PieceState pieceState) {
		return new Boundsi(
			pieceState.position,
			new Vector3i(
				pieceState.position.x,
				pieceState.position.y + Mathf.Max(0, height - 1),
				pieceState.position.z
			)
		);
	}

	public virtual void StoreOriginalState() {
		originalPieceState = m_pieceState;
	}

	/// <summary>
	/// Returns null when there is nothing to reset; otherwise the change's Redo moves the piece
	/// back to its original state and its Undo returns it to the current one.
	/// </summary>
	public virtual IStateChange GetResetStateChange() {
		if (this.m_pieceState == originalPieceState) {
			return null;
		} 
		
		return new PieceStateChanged(this, this.m_pieceState, originalPieceState);
	}

	public virtual bool HasChanged() {
		return m_pieceState.position != originalPieceState.position || 
		       m_pieceState.direction != originalPieceState.direction;
	}

	public virtual Vector3 GetTransformPositionFromState() {
		return m_pieceState.ToTransformPosition();
	}

	public virtual void SetTransformFromState() {
		// Relies on Vector3i's bool conversion; it only warns and still applies the transform.
		if (!direction) {
			Debug.LogWarning("No direction set", this);
		}

		transform.position = GetTransformPositionFromState();
		transform.rotation = m_pieceState.ToTransformRotation();

		// Snapping stops any tween PieceTweener runs for this piece.
		PieceTweener.StopTween(this);
	}

	/// <summary>
	/// Animates toward the same position and rotation that SetTransformFromState would snap to.
	/// </summary>
	public virtual void TweenToTransformFromState() {
		PieceTweener.TweenTo(this, GetTransformPositionFromState(), m_pieceState.ToTransformRotation());
	}

	public Vector3i CalculateDirection() {
		return (transform.rotation * Vector3.forward).ToVector3i();
	}

	public Vector3i CalculatePosition() {
		return transform.position.ToVector3i();
	}

	/// <summary>
	/// In this class IsStandable is false, so all five movement rules below return false until a
	/// subclass makes the piece standable.
	/// </summary>
	protected bool IsACardinalDirectionAndIsStandable(Vector3i d) {
		return IsStandable() && d.IsCardinal();
	}

	public virtual bool CanClimbFrom(Vector3i d) {
		return IsACardinalDirectionAndIsStandable(d);
	}

	public virtual bool CanFallOffTo(Vector3i d) {
		return IsACardinalDirectionAndIsStandable(d);
	}

	public virtual bool CanFallOntoFrom(Vector3i d) {
		return IsACardinalDirectionAndIsStandable(d);
	}

	public virtual bool CanWalkOntoFrom(Vector3i d) {
		return IsACardinalDirectionAndIsStandable(d);
	}

	public virtual bool CanWalkOffTo(Vector3i d) {
		return IsACardinalDirectionAndIsStandable(d);
	}

	public virtual bool IsInteractable() {
		return false;
	}

	public virtual bool IsPhysical() {
		return false;
	}

	public virtual bool IsStandable() {
		return false;
	}

	public virtual bool BlocksLandDecoration() {
		return false;
	}

	public virtual bool BlocksSurroundingLandDecoration() {
		return false;
	}

	/// <summary>
	/// Reads the live transform rather than the stored state, so the result reflects an in-progress
	/// tween or a hand-placed object.
	/// </summary>
	public virtual PieceState GetPieceStateFromTransform() {
		return new PieceState {
			direction = CalculateDirection(),
			position = CalculatePosition(),
		};
	}

	/// <summary>
	/// Only prefab and pieceState are saved; instanceID and isLandPiece are runtime-only.
	/// </summary>
	[System.Serializable]
	public class SerializedPiece {
		public GameObject prefab;
		public PieceState pieceState;
		
		[NonSerialized]
		public int instanceID;
		[NonSerialized]
		public bool isLandPiece;

		public SerializedPiece(PieceState pieceState) {
			this.pieceState = pieceState;
		}

		public SerializedPiece(SerializedPiece previousSerializedPiece) {
			prefab = previousSerializedPiece.prefab;
			pieceState = previousSerializedPiece.pieceState;
			instanceID = previousSerializedPiece.instanceID;
		}

		/// <summary>
		/// Sets the state without moving the transform; SetTransformFromState snaps it afterwards.
		/// </summary>
		public void CopyPieceStateTo(Piece piece) {
			piece.m_pieceState = this.pieceState;
			piece.RecalculateBounds();
		}
	}

	/// <summary>
	/// Needs a non-null island: the transform-derived state is converted into the island's local
	/// space.
	/// </summary>
	public SerializedPiece GetSerializedPiece() {
		return new SerializedPiece(island.InverseTransformPieceState(GetPieceStateFromTransform()));
	}

	[Serializable]
	public class Vector3Event : UnityEvent<Vector3> {
	}

	/// <summary>
	/// Pieces start as NotApplicable, per the field default above.
	/// </summary>
	public enum FogOcclusionState {
		OccludedByFog = 0,
		NotOccludedByFog = 1,
		OutsideOfBounds = 2,
		NotApplicable = 3,
	}
}
