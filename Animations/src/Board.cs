/*
 * Keeps a tree of boards and answers grid queries over their pieces. Each board indexes its pieces
 * by type in a PiecesCollection and keeps the physical ones in a second list. Pieces arrive
 * through Awake's import of the transform's children or through AddPiece, and leave through
 * RemovePiece or RemoveAllPieces, which keep both lists and each piece's board field in step.
 * Queries scan this board's own pieces first and then its children, often skipping a child whose
 * cached bounds fail a containment or overlap test, so those bounds must be refreshed after pieces
 * change. Some queries recurse through every level of children; others read only direct children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Every member that touches allPieces, physicalPieces or children needs Awake to have run first,
/// since those collections are created only there.
/// </summary>
public class Board : MonoBehaviour
{
	/// <summary>
	/// Concrete subclass of UnityEvent&lt;Piece&gt;, marked Serializable so onAdded and onRemoved
	/// can be stored as serialized fields.
	/// </summary>
	[Serializable]
	public class PieceEvent : UnityEvent<Piece>
	{
	}

	/// <summary>
	/// Starting capacities for physicalPieces, allPieces and children, read only when Awake builds
	/// those collections.
	/// </summary>
	[SerializeField]
	private int initialPhysicalPieceCount = 128;

	[SerializeField]
	private int initialPieceCount = 128;

	[SerializeField]
	private int initialChildrenCount = 8;

	/// <summary>
	/// Subset of allPieces holding pieces for which IsPhysical was true when they were added;
	/// AddPiece and RemovePiece keep it in step with allPieces.
	/// </summary>
	public UnsortedArray<Piece> physicalPieces;

	/// <summary>
	/// Every piece on this board. Get(type) and Get&lt;P&gt;() hand out per-type arrays by
	/// reference, and the typed queries cast their entries to P, so each array must hold only
	/// pieces of its type.
	/// </summary>
	private PiecesCollection allPieces;

	/// <summary>
	/// Direct child boards only; AddChild and RemoveChild keep this list and each child's parent
	/// field matching.
	/// </summary>
	private UnsortedArray<Board> children;

	/// <summary>
	/// Written only by AddChild and RemoveChild, never by the Parent setter itself.
	/// </summary>
	private Board parent;

	/// <summary>
	/// Cached box that parents test before scanning this board. Only RecalculateBounds,
	/// SetInfiniteBounds and writes through BoundsRef change it, so adding, removing or moving a
	/// piece leaves it stale until one of them runs.
	/// </summary>
	private Boundsi bounds;

	[HideInInspector]
	public PieceEvent onAdded;

	[HideInInspector]
	public PieceEvent onRemoved;

	public Boundsi Bounds => bounds;

	/// <summary>
	/// Returns the field by reference, so a caller can edit the cached bounds in place without
	/// going through RecalculateBounds.
	/// </summary>
	public ref Boundsi BoundsRef => ref bounds;

	public Board Parent
	{
		get
		{
			return parent;
		}
		set
		{
			// Unity's bool conversion treats a destroyed Board the same as null here.
			if (value)
			{
				// AddChild writes the parent field and detaches this board from any earlier
				// parent, so the setter never stores value itself.
				value.AddChild(this);
			}
			else if (parent)
			{
				// Assigning null to a board that has no parent does nothing.
				parent.RemoveChild(this);
			}
		}
	}

	/// <summary>
	/// A reference into the collection, so assigning Count changes the stored count directly.
	/// </summary>
	public ref int Count => ref allPieces.Count;

	public ref Piece this[int index] => ref allPieces[index];

	public PiecesCollection Pieces => allPieces;

	private void Awake()
	{
		// All three collections must exist before ImportFrom runs, because it registers pieces
		// through AddPiece.
		allPieces = new PiecesCollection(initialPieceCount);
		physicalPieces = new UnsortedArray<Piece>(initialPhysicalPieceCount);
		children = new UnsortedArray<Board>(initialChildrenCount);
		// Imports every Piece found under this object's transform except players, then computes
		// bounds once.
		ImportFrom(base.transform);
	}

	private void OnDestroy()
	{
		// Detaches from the parent so its children list stops holding this destroyed board.
		Parent = null;
	}

	public void AddChild(Board board)
	{
		// Null, self-parenting and making this board's current parent into its child all throw;
		// the last would leave each board as the other's parent.
		if (!board)
		{
			throw new Exception("Tried to add a null reference child to Board");
		}
		if (parent == board)
		{
			throw new Exception("Two-way parent relationship is not allowed");
		}
		if (board == this)
		{
			throw new Exception("Cannot parent Board to itself");
		}
		// Re-adding an existing child is a no-op, so this path never puts the same board into
		// children twice. A board that belongs to another parent is removed from that parent
		// first.
		if (board.parent != this)
		{
			if (board.parent != null)
			{
				board.parent.RemoveChild(board);
			}
			board.parent = this;
			children.Add(board);
		}
	}

	public void RemoveChild(Board board)
	{
		if (!board)
		{
			throw new Exception("Tried to remove a null reference child from Board");
		}
		// Only a direct child can be removed; anything else throws rather than being ignored.
		if (board.parent != this)
		{
			throw new Exception("Tried to remove a board that wasn't parented to this Board");
		}
		board.parent = null;
		children.Remove(board);
	}

	public void RecalculateBounds()
	{
		// An empty board gets default bounds, the same value SetInfiniteBounds starts from before
		// widening.
		if (allPieces.Length == 0)
		{
			bounds = default(Boundsi);
			return;
		}
		// Seeding from the first piece and folding Boundsi.Union over the rest keeps the default
		// value out of the union.
		bounds = allPieces[0].bounds;
		for (int i = 1; i < allPieces.Length; i++)
		{
			bounds = Boundsi.Union(bounds, allPieces[i].bounds);
		}
	}

	public Boundsi CalculateLandBounds()
	{
		// Same fold as RecalculateBounds, but over Land pieces only and without touching the
		// cached field; a board with no Land returns default.
		UnsortedArray<Piece> piecesArray = GetPiecesArray<Land>();
		if (piecesArray.Length == 0)
		{
			return default(Boundsi);
		}
		Boundsi result = piecesArray[0].bounds;
		for (int i = 1; i < piecesArray.Length; i++)
		{
			result = Boundsi.Union(result, piecesArray[i].bounds);
		}
		return result;
	}

	/// <summary>
	/// Spans the whole int range on every axis, for a board whose extent should not narrow the
	/// bounds checks its parent runs before scanning it.
	/// </summary>
	public void SetInfiniteBounds()
	{
		bounds = default(Boundsi);
		bounds.min = new Vector3i(int.MinValue, int.MinValue, int.MinValue);
		bounds.max = new Vector3i(int.MaxValue, int.MaxValue, int.MaxValue);
	}

	public void ImportPiece(Piece piece)
	{
		// Records the piece's current state as its original before registering it.
		piece.StoreOriginalState();
		AddPiece(piece);
	}

	public void ImportFrom(ICollection<Piece> pieceCollection)
	{
		foreach (Piece piece in pieceCollection)
		{
			// Players are never imported, so this path adds none to the board.
			if (piece.type != PieceType.Player)
			{
				ImportPiece(piece);
			}
		}
		// Bounds are rebuilt once after the whole batch rather than once per piece.
		RecalculateBounds();
	}

	public void ImportFrom(Transform transform)
	{
		// With the default argument, GetComponentsInChildren includes the transform's own object
		// and skips inactive objects.
		ImportFrom(transform.GetComponentsInChildren<Piece>());
	}

	public void ImportFrom(Component component)
	{
		ImportFrom(component.transform);
	}

	public void ImportFrom(GameObject gameObject)
	{
		ImportFrom(gameObject.transform);
	}

	private GameObject CreateGameObject(GameObject prefab)
	{
		// The instance is parented under this board's transform but not registered, so whoever
		// calls CreatePiece or CreateLog must pass the clone to AddPiece or ImportPiece.
		GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
		gameObject.transform.parent = base.transform;
		return gameObject;
	}

	public P CreatePiece<P>(P piece) where P : Piece
	{
		P clone = CreateGameObject(piece.gameObject).GetComponent<P>();
		// prefab records the object the clone was made from.
		clone.prefab = piece.gameObject;
		return clone;
	}

	public P CreatePiece<P>(P piece, Vector3i position, Vector3i direction) where P : Piece
	{
		// Logical state is set first, the transform is synced from it, and only then is that state
		// stored as the original, so the stored original is the requested placement.
		P clone = CreatePiece(piece);
		clone.position = position;
		clone.direction = direction;
		clone.SetTransformFromState();
		clone.StoreOriginalState();
		return clone;
	}

	public Log CreateLog(Log log, Vector3i position, Vector3i direction, bool standing)
	{
		Log clone = CreatePiece(log);
		clone.position = position;
		clone.direction = direction;
		// standing is set before the transform sync, so it takes part in both the transform and
		// the stored original.
		clone.standing = standing;
		clone.SetTransformFromState();
		clone.StoreOriginalState();
		return clone;
	}

	public void AddPiece(Piece piece)
	{
		// Adding a piece already on this board does nothing and raises no events. Bounds are not
		// updated here.
		if (!allPieces.Contains(piece))
		{
			piece.board = this;
			allPieces.Add(piece);
			// Physical membership is decided once, at add time.
			if (piece.IsPhysical())
			{
				physicalPieces.Add(piece);
			}
			piece.onAddedToBoard.Invoke();
			onAdded?.Invoke(piece);
		}
	}

	public void RemovePiece(Piece piece)
	{
		// A piece on no board is ignored, and one on another board is handed to that board, so
		// this can be called on any board.
		if (piece.board == null)
		{
			return;
		}
		if (piece.board != this)
		{
			piece.board.RemovePiece(piece);
			return;
		}
		// The piece's own event fires first, while it is still registered and its board field
		// still set; the board's onRemoved fires last, after the field is cleared.
		piece.OnRemovedFromBoard.Invoke();
		allPieces.Remove(piece);
		if (piece.IsPhysical())
		{
			physicalPieces.Remove(piece);
		}
		piece.board = null;
		onRemoved?.Invoke(piece);
	}

	/// <summary>
	/// Empties the board before a re-import; no events are raised.
	/// </summary>
	public void RemoveAllPieces()
	{
		// Clearing each back-reference means a later RemovePiece on one of these pieces returns at
		// once.
		for (int i = 0; i < allPieces.Count; i++)
		{
			allPieces[i].board = null;
		}
		allPieces.Clear();
		physicalPieces.Clear();
	}

	public Piece GetRaftPieceContainingPosition(bool includeChildren, Vector3i position)
	{
		// Returns the first Raft whose bounds pass ContainsFlat at position, looking on this board
		// first. Children are searched only when includeChildren is set, without any test on the
		// child's own bounds, and only one level deep.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<Raft>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.ContainsFlat(position))
			{
				return piece;
			}
		}
		if (includeChildren)
		{
			int childCount = children.Length;
			for (int j = 0; j < childCount; j++)
			{
				UnsortedArray<Piece> childPiecesArray = children[j].GetPiecesArray<Raft>();
				pieceCount = childPiecesArray.Length;
				for (int i = 0; i < pieceCount; i++)
				{
					Piece childPiece = childPiecesArray[i];
					if (childPiece.bounds.ContainsFlat(position))
					{
						return childPiece;
					}
				}
			}
		}
		return null;
	}

	public Piece GetPiece(PieceType type)
	{
		// First piece of the type on this board; otherwise the search goes depth-first through the
		// children, so grandchildren are reached too. Returns null when nothing matches.
		UnsortedArray<Piece> piecesArray = GetPiecesArray(type);
		if (piecesArray.Length > 0)
		{
			return piecesArray[0];
		}
		int childCount = children.Length;
		for (int i = 0; i < childCount; i++)
		{
			Piece piece = children[i].GetPiece(type);
			if (piece)
			{
				return piece;
			}
		}
		return null;
	}

	public P GetPiece<P>() where P : Piece
	{
		// The cast to P depends on the per-type array holding only P instances.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		if (piecesArray.Length > 0)
		{
			return (P)piecesArray[0];
		}
		int childCount = children.Length;
		for (int i = 0; i < childCount; i++)
		{
			P piece = children[i].GetPiece<P>();
			if (piece)
			{
				return piece;
			}
		}
		return null;
	}

	public ref UnsortedArray<Piece> GetPiecesArray(PieceType pieceType)
	{
		// Returned by reference, so the caller reads and can change the collection's stored
		// per-type array.
		return ref allPieces.Get(pieceType);
	}

	public ref UnsortedArray<Piece> GetPiecesArray<P>() where P : Piece
	{
		return ref allPieces.Get<P>();
	}

	public ref UnsortedArray<Piece> GetPiecesArray(Type type)
	{
		return ref allPieces.Get(type);
	}

	public List<P> GetPieces<P>() where P : Piece
	{
		// Gathers the P pieces of this board and its direct children; grandchildren are left out
		// because FillMyPiecesIntoList does not recurse.
		List<P> list = new List<P>();
		FillMyPiecesIntoList(list);
		int childCount = children.Length;
		for (int i = 0; i < childCount; i++)
		{
			children[i].FillMyPiecesIntoList(list);
		}
		return list;
	}

	private void FillMyPiecesIntoList<P>(List<P> result) where P : Piece
	{
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			result.Add((P)piecesArray[i]);
		}
	}

	public List<Piece> GetPiecesAboveOrBelow(Vector3i p)
	{
		List<Piece> result = new List<Piece>();
		// Pieces are matched with ContainsFlat on their bounds, and a direct child is scanned only
		// when its own bounds pass the same test; there is no duplicate check.
		GetPiecesAboveOrBelow(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.ContainsFlat(p))
			{
				board.GetPiecesAboveOrBelow(p, result);
			}
		}
		return result;
	}

	public void GetPiecesAboveOrBelow(Vector3i p, List<Piece> result)
	{
		for (int i = 0; i < allPieces.Length; i++)
		{
			Piece piece = allPieces[i];
			if (piece.bounds.ContainsFlat(p))
			{
				result.Add(piece);
			}
		}
	}

	public Piece GetPieceAtFlat(Vector3i position)
	{
		// Scans the raw backing array up to Length. Pieces match with ContainsFlat, but a child is
		// entered only when its bounds pass the full Contains test at position; the first hit
		// wins, own pieces before children.
		ref Piece[] all = ref allPieces.All;
		int length = allPieces.Length;
		int childCount = children.Length;
		int childPieceCount;
		for (int i = 0; i < length; i++)
		{
			Piece piece = all[i];
			if (piece.bounds.ContainsFlat(position))
			{
				return piece;
			}
		}
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (board.bounds.Contains(position))
			{
				ref Piece[] childPieces = ref board.allPieces.All;
				childPieceCount = board.allPieces.Length;
				for (int i = 0; i < childPieceCount; i++)
				{
					Piece childPiece = childPieces[i];
					if (childPiece.bounds.ContainsFlat(position))
					{
						return childPiece;
					}
				}
			}
		}
		return null;
	}

	public P GetPieceAtFlat<P>(Vector3i position) where P : Piece
	{
		// Typed form of GetPieceAtFlat, with the same ContainsFlat test on pieces and Contains
		// test on child boards.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		int childCount = children.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.ContainsFlat(position))
			{
				return (P)piece;
			}
		}
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (board.bounds.Contains(position))
			{
				ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
				pieceCount = childPiecesArray.Length;
				for (int i = 0; i < pieceCount; i++)
				{
					Piece childPiece = childPiecesArray[i];
					if (childPiece.bounds.ContainsFlat(position))
					{
						return (P)childPiece;
					}
				}
			}
		}
		return null;
	}

	public Piece GetPhysicalPieceAtFlat(Vector3i p)
	{
		// Works like GetPieceAtFlat but over physicalPieces, and here the child filter is
		// ContainsFlat.
		int count = physicalPieces.Count;
		for (int i = 0; i < count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.ContainsFlat(p))
			{
				return piece;
			}
		}
		count = children.Length;
		for (int j = 0; j < count; j++)
		{
			Board board = children[j];
			if (!board.bounds.ContainsFlat(p))
			{
				continue;
			}
			int childPieceCount = board.physicalPieces.Count;
			for (int i = 0; i < childPieceCount; i++)
			{
				Piece childPiece = board.physicalPieces[i];
				if (childPiece.bounds.ContainsFlat(p))
				{
					return childPiece;
				}
			}
		}
		return null;
	}

	public Piece GetPhysicalPieceAt(Vector3i p)
	{
		// Matches a physical piece whose bounds pass IsDirectlyAbove(p). A child whose bounds
		// contain p is searched by recursion, so the search descends through every level whose
		// bounds hold p.
		int count = physicalPieces.Count;
		for (int i = 0; i < count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.IsDirectlyAbove(p))
			{
				return piece;
			}
		}
		count = children.Length;
		for (int j = 0; j < count; j++)
		{
			Board board = children[j];
			if (board.bounds.Contains(p))
			{
				Piece physicalPieceAt = board.GetPhysicalPieceAt(p);
				if (physicalPieceAt)
				{
					return physicalPieceAt;
				}
			}
		}
		return null;
	}

	public P GetPieceAt<P>(Vector3i p) where P : Piece
	{
		// Same recursive search as GetPhysicalPieceAt over pieces of type P, including
		// non-physical ones.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.IsDirectlyAbove(p))
			{
				return (P)piece;
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (board.bounds.Contains(p))
			{
				P pieceAt = board.GetPieceAt<P>(p);
				if (pieceAt)
				{
					return pieceAt;
				}
			}
		}
		return null;
	}

	public List<Piece> GetPiecesAt(Vector3i p)
	{
		// Collects every IsDirectlyAbove match on this board and on direct children whose bounds
		// contain p. The list overload scans only its own board, so nothing deeper is reached, and
		// nothing is de-duplicated.
		List<Piece> result = new List<Piece>();
		GetPiecesAt(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.Contains(p))
			{
				board.GetPiecesAt(p, result);
			}
		}
		return result;
	}

	public void GetPiecesAt(Vector3i p, List<Piece> result)
	{
		for (int i = 0; i < allPieces.Length; i++)
		{
			Piece piece = allPieces[i];
			if (piece.bounds.IsDirectlyAbove(p))
			{
				result.Add(piece);
			}
		}
	}

	public List<P> GetPiecesAt<P>(Vector3i p) where P : Piece
	{
		List<P> result = new List<P>();
		GetPiecesAt(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.Contains(p))
			{
				board.GetPiecesAt(p, result);
			}
		}
		return result;
	}

	public void GetPiecesAt<P>(Vector3i p, List<P> result) where P : Piece
	{
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.IsDirectlyAbove(p))
			{
				result.Add((P)piece);
			}
		}
	}

	public Piece GetPieceAdjacentTo(Vector3i p)
	{
		// Adjacency is measured from p to each piece's position, not to its bounds. A child is
		// searched, recursively, when its bounds contain any of p + north, east, south or west.
		for (int i = 0; i < allPieces.Length; i++)
		{
			Piece piece = allPieces[i];
			if ((piece.position - p).IsCardinal())
			{
				return piece;
			}
		}
		for (int j = 0; j < children.Length; j++)
		{
			Board board = children[j];
			if (board.bounds.Contains(p + Vector3i.north) || board.bounds.Contains(p + Vector3i.east) || board.bounds.Contains(p + Vector3i.south) || board.bounds.Contains(p + Vector3i.west))
			{
				Piece pieceAdjacentTo = board.GetPieceAdjacentTo(p);
				if (pieceAdjacentTo)
				{
					return pieceAdjacentTo;
				}
			}
		}
		return null;
	}

	public P GetPieceAdjacentTo<P>(Vector3i p) where P : Piece
	{
		// Typed form of GetPieceAdjacentTo with the same position-based test and the same
		// recursive child search.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if ((piece.position - p).IsCardinal())
			{
				return (P)piece;
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (board.bounds.Contains(p + Vector3i.north) || board.bounds.Contains(p + Vector3i.east) || board.bounds.Contains(p + Vector3i.south) || board.bounds.Contains(p + Vector3i.west))
			{
				P pieceAdjacentTo = board.GetPieceAdjacentTo<P>(p);
				if (pieceAdjacentTo)
				{
					return pieceAdjacentTo;
				}
			}
		}
		return null;
	}

	public P GetPieceAdjacentToFlat<P>(Vector3i p) where P : Piece
	{
		// Differs from GetPieceAdjacentTo<P> in two places: the offset passes through AtWater
		// before the IsCardinal test, and child bounds are tested with ContainsFlat.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			Vector3i offset = piece.position - p;
			offset = offset.AtWater();
			if (offset.IsCardinal())
			{
				return (P)piece;
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (board.bounds.ContainsFlat(p + Vector3i.north) || board.bounds.ContainsFlat(p + Vector3i.east) || board.bounds.ContainsFlat(p + Vector3i.south) || board.bounds.ContainsFlat(p + Vector3i.west))
			{
				P pieceAdjacentToFlat = board.GetPieceAdjacentToFlat<P>(p);
				if (pieceAdjacentToFlat)
				{
					return pieceAdjacentToFlat;
				}
			}
		}
		return null;
	}

	public List<Piece> GetPiecesAdjacentTo(Vector3i p)
	{
		// Own matches plus those of direct children whose bounds contain a neighbour of p; the
		// list overload does not recurse, and there is no duplicate check.
		List<Piece> result = new List<Piece>();
		GetPiecesAdjacentTo(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.Contains(p + Vector3i.north) || board.bounds.Contains(p + Vector3i.east) || board.bounds.Contains(p + Vector3i.south) || board.bounds.Contains(p + Vector3i.west))
			{
				board.GetPiecesAdjacentTo(p, result);
			}
		}
		return result;
	}

	public void GetPiecesAdjacentTo(Vector3i p, List<Piece> result)
	{
		for (int i = 0; i < allPieces.Length; i++)
		{
			Piece piece = allPieces[i];
			if ((piece.position - p).IsCardinal())
			{
				result.Add(piece);
			}
		}
	}

	public List<P> GetPiecesAdjacentTo<P>(Vector3i p) where P : Piece
	{
		List<P> result = new List<P>();
		GetPiecesAdjacentTo(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.Contains(p + Vector3i.north) || board.bounds.Contains(p + Vector3i.east) || board.bounds.Contains(p + Vector3i.south) || board.bounds.Contains(p + Vector3i.west))
			{
				board.GetPiecesAdjacentTo(p, result);
			}
		}
		return result;
	}

	public void GetPiecesAdjacentTo<P>(Vector3i p, List<P> result) where P : Piece
	{
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if ((piece.position - p).IsCardinal())
			{
				result.Add((P)piece);
			}
		}
	}

	public Piece GetPhysicalPieceBelow(Vector3i p)
	{
		// Probes downward from p.y and stops above 0; for p.y = 3 it tries y = 3, 2 and 1 and
		// returns the first physical piece found directly beneath a probe. A p.y of 0 or less
		// returns null without probing.
		for (int i = 0; i < p.y; i++)
		{
			Vector3i vp = new Vector3i(p.x, p.y - i, p.z);
			Piece physicalPieceDirectlyBeneath = GetPhysicalPieceDirectlyBeneath(vp);
			if (physicalPieceDirectlyBeneath)
			{
				return physicalPieceDirectlyBeneath;
			}
		}
		return null;
	}

	public List<Piece> GetPhysicalPiecesBelow(Boundsi b)
	{
		List<Piece> list = new List<Piece>();
		// Sweeps b's x/z footprint one layer at a time from b.min.y down to 1 and stops after the
		// first layer with any hit, so only the nearest layer's pieces are returned. For b.min.y =
		// 4 the layers are 4, 3, 2 and 1.
		for (int i = 0; i < b.min.y; i++)
		{
			for (int j = b.min.x; j <= b.max.x; j++)
			{
				for (int k = b.min.z; k <= b.max.z; k++)
				{
					Vector3i vp = new Vector3i(j, b.min.y - i, k);
					Piece physicalPieceDirectlyBeneath = GetPhysicalPieceDirectlyBeneath(vp);
					if (physicalPieceDirectlyBeneath)
					{
						list.AddOnce(physicalPieceDirectlyBeneath);
					}
				}
			}
			if (list.Count != 0)
			{
				break;
			}
		}
		return list;
	}

	public List<Piece> GetPhysicalPiecesDirectlyBeneath(Boundsi b)
	{
		List<Piece> list = new List<Piece>();
		// A single layer at b.min.y, over the footprint inclusive of both ends on x and z.
		for (int i = b.min.x; i <= b.max.x; i++)
		{
			for (int j = b.min.z; j <= b.max.z; j++)
			{
				Vector3i vp = new Vector3i(i, b.min.y, j);
				Piece physicalPieceDirectlyBeneath = GetPhysicalPieceDirectlyBeneath(vp);
				if (physicalPieceDirectlyBeneath)
				{
					list.AddOnce(physicalPieceDirectlyBeneath);
				}
			}
		}
		return list;
	}

	public Piece GetPhysicalPieceDirectlyBeneath(Vector3i search)
	{
		// Children must pass ContainsFlat on their bounds and are scanned one level deep, without
		// recursion.
		int count = physicalPieces.Count;
		for (int i = 0; i < count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.IsDirectlyBelow(search))
			{
				return piece;
			}
		}
		count = children.Length;
		for (int j = 0; j < count; j++)
		{
			Board board = children[j];
			if (!board.bounds.ContainsFlat(search))
			{
				continue;
			}
			int childPieceCount = board.physicalPieces.Count;
			for (int i = 0; i < childPieceCount; i++)
			{
				Piece childPiece = board.physicalPieces[i];
				if (childPiece.bounds.IsDirectlyBelow(search))
				{
					return childPiece;
				}
			}
		}
		return null;
	}

	public Piece GetHighestPlatformAt(Vector3i p)
	{
		// A piece's top is taken as position.y + height. Because highestTop starts at 0 and the
		// test is strict, a piece whose top is 0 or below is never returned, and on equal tops the
		// first scanned wins, own pieces before children. Children are scanned one level deep with
		// no bounds test.
		int highestTop = 0;
		Piece result = null;
		int count = physicalPieces.Count;
		for (int i = 0; i < count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.ContainsFlat(p) && piece.position.y + piece.height > highestTop)
			{
				highestTop = piece.position.y + piece.height;
				result = piece;
			}
		}
		count = children.Length;
		for (int j = 0; j < count; j++)
		{
			Board board = children[j];
			int childPieceCount = board.physicalPieces.Count;
			for (int i = 0; i < childPieceCount; i++)
			{
				Piece childPiece = board.physicalPieces[i];
				if (childPiece.bounds.ContainsFlat(p) && childPiece.position.y + childPiece.height > highestTop)
				{
					highestTop = childPiece.position.y + childPiece.height;
					result = childPiece;
				}
			}
		}
		return result;
	}

	public Piece GetLowestPlatformAt(Vector3i p)
	{
		// Smallest position.y among physical pieces whose bounds pass ContainsFlat(p). Ties keep
		// the first scanned, own pieces before children, and children are not filtered by their
		// bounds.
		int lowestBase = int.MaxValue;
		Piece result = null;
		int count = physicalPieces.Count;
		for (int i = 0; i < count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.ContainsFlat(p) && piece.position.y < lowestBase)
			{
				lowestBase = piece.position.y;
				result = piece;
			}
		}
		count = children.Length;
		for (int j = 0; j < count; j++)
		{
			Board board = children[j];
			int childPieceCount = board.physicalPieces.Count;
			for (int i = 0; i < childPieceCount; i++)
			{
				Piece childPiece = board.physicalPieces[i];
				if (childPiece.bounds.ContainsFlat(p) && childPiece.position.y < lowestBase)
				{
					lowestBase = childPiece.position.y;
					result = childPiece;
				}
			}
		}
		return result;
	}

	public Piece GetPieceBelow(Vector3i p, List<Piece> pieces)
	{
		// Walks the pieces in list order and probes each from p.y down to 0 inclusive, so the
		// first listed piece with any hit wins, whatever its height. With p.y = 6, if pieces[0]
		// matches only at y 0 and pieces[1] at y 5, pieces[0] is returned.
		int count = pieces.Count;
		for (int i = 0; i < count; i++)
		{
			for (int j = 0; j <= p.y; j++)
			{
				Vector3i vp = new Vector3i(p.x, p.y - j, p.z);
				Piece piece = pieces[i];
				if (piece.bounds.IsDirectlyBelow(vp))
				{
					return piece;
				}
			}
		}
		return null;
	}

	public P GetPieceBelow<P>(Vector3i p) where P : Piece
	{
		// Own pieces follow the same list-order rule. For each child, a probe height is tried only
		// if the child's bounds pass ContainsFlat there. Probes include y = 0, unlike
		// GetPhysicalPieceBelow.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			for (int j = 0; j <= p.y; j++)
			{
				Vector3i vp = new Vector3i(p.x, p.y - j, p.z);
				Piece piece = piecesArray[i];
				if (piece.bounds.IsDirectlyBelow(vp))
				{
					return (P)piece;
				}
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			for (int i = 0; i <= p.y; i++)
			{
				Vector3i vector3i = new Vector3i(p.x, p.y - i, p.z);
				if (!board.bounds.ContainsFlat(vector3i))
				{
					continue;
				}
				ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
				pieceCount = childPiecesArray.Length;
				for (int k = 0; k < pieceCount; k++)
				{
					Piece childPiece = childPiecesArray[k];
					if (childPiece.bounds.IsDirectlyBelow(vector3i))
					{
						return (P)childPiece;
					}
				}
			}
		}
		return null;
	}

	public List<P> GetPiecesBelow<P>(Boundsi b) where P : Piece
	{
		List<P> list = new List<P>();
		// Same layer-by-layer sweep as GetPhysicalPiecesBelow over pieces of type P, non-physical
		// ones included.
		for (int i = 0; i < b.min.y; i++)
		{
			for (int j = b.min.x; j <= b.max.x; j++)
			{
				for (int k = b.min.z; k <= b.max.z; k++)
				{
					Vector3i vp = new Vector3i(j, b.min.y - i, k);
					P pieceDirectlyBeneath = GetPieceDirectlyBeneath<P>(vp);
					if (pieceDirectlyBeneath)
					{
						list.AddOnce(pieceDirectlyBeneath);
					}
				}
			}
			if (list.Count != 0)
			{
				break;
			}
		}
		return list;
	}

	private P GetPieceDirectlyBeneath<P>(Vector3i search) where P : Piece
	{
		// Typed form of GetPhysicalPieceDirectlyBeneath: own pieces, then direct children whose
		// bounds pass ContainsFlat.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.IsDirectlyBelow(search))
			{
				return (P)piece;
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (!board.bounds.ContainsFlat(search))
			{
				continue;
			}
			ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
			pieceCount = childPiecesArray.Length;
			for (int k = 0; k < pieceCount; k++)
			{
				Piece childPiece = childPiecesArray[k];
				if (childPiece.bounds.IsDirectlyBelow(search))
				{
					return (P)childPiece;
				}
			}
		}
		return null;
	}

	public Piece GetPhysicalPieceIntersecting(Vector3i p, int maximumDrop, PieceType type)
	{
		// Probes maximumDrop layers downward from p.y. A piece matches a probe at y when
		// position.y < y <= top.y and ContainsFlat passes, so a piece with position.y 0 and top.y
		// 2 matches at y 2 and 1 but not 0. At each layer own pieces come before children, so a
		// child hit higher up beats an own hit lower down. A maximumDrop of 0 or less returns
		// null.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray(type);
		int pieceCount = piecesArray.Length;
		int childCount = children.Length;
		for (int i = 0; i < maximumDrop; i++)
		{
			Vector3i p2 = new Vector3i(p.x, p.y - i, p.z);
			int childPieceCount;
			for (int j = 0; j < pieceCount; j++)
			{
				Piece piece = piecesArray[j];
				// Pieces of the requested type that are not physical are skipped.
				if (piece.IsPhysical() && piece.top.y >= p2.y && piece.position.y < p2.y && piece.bounds.ContainsFlat(p2))
				{
					return piece;
				}
			}
			for (int k = 0; k < childCount; k++)
			{
				Board board = children[k];
				// Children are filtered with ContainsFlat at the starting p, not at the lowered
				// probe p2.
				if (!board.bounds.ContainsFlat(p))
				{
					continue;
				}
				ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray(type);
				childPieceCount = childPiecesArray.Length;
				for (int j = 0; j < childPieceCount; j++)
				{
					Piece childPiece = childPiecesArray[j];
					if (childPiece.IsPhysical() && childPiece.top.y >= p2.y && childPiece.position.y < p2.y && childPiece.bounds.ContainsFlat(p2))
					{
						return childPiece;
					}
				}
			}
		}
		return null;
	}

	public Piece GetPhysicalPieceIntersecting(Vector3i p, int maximumDrop)
	{
		// Same downward probe, over physicalPieces instead of a per-type array.
		for (int i = 0; i < maximumDrop; i++)
		{
			Vector3i p2 = new Vector3i(p.x, p.y - i, p.z);
			int count = physicalPieces.Count;
			for (int j = 0; j < count; j++)
			{
				Piece piece = physicalPieces[j];
				if (piece.top.y >= p2.y && piece.position.y < p2.y && piece.bounds.ContainsFlat(p2))
				{
					return piece;
				}
			}
			count = children.Length;
			for (int k = 0; k < count; k++)
			{
				Board board = children[k];
				if (!board.bounds.ContainsFlat(p))
				{
					continue;
				}
				int childPieceCount = board.physicalPieces.Count;
				for (int j = 0; j < childPieceCount; j++)
				{
					Piece childPiece = board.physicalPieces[j];
					if (childPiece.top.y >= p2.y && childPiece.position.y < p2.y && childPiece.bounds.ContainsFlat(p2))
					{
						return childPiece;
					}
				}
			}
		}
		return null;
	}

	public P GetPieceIntersecting<P>(Vector3i p, int maximumDrop) where P : Piece
	{
		// Same probe over pieces of type P, with no IsPhysical filter.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < maximumDrop; i++)
		{
			Vector3i p2 = new Vector3i(p.x, p.y - i, p.z);
			int childCount;
			for (int j = 0; j < pieceCount; j++)
			{
				Piece piece = piecesArray[j];
				if (piece.top.y >= p2.y && piece.position.y < p2.y && piece.bounds.ContainsFlat(p2))
				{
					return (P)piece;
				}
			}
			childCount = children.Length;
			for (int k = 0; k < childCount; k++)
			{
				Board board = children[k];
				if (!board.bounds.ContainsFlat(p))
				{
					continue;
				}
				ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
				int childPieceCount = childPiecesArray.Length;
				for (int j = 0; j < childPieceCount; j++)
				{
					Piece childPiece = childPiecesArray[j];
					if (childPiece.top.y >= p2.y && childPiece.position.y < p2.y && childPiece.bounds.ContainsFlat(p2))
					{
						return (P)childPiece;
					}
				}
			}
		}
		return null;
	}

	public Piece GetPhysicalPieceCloseTo(Vector3i p, Vector3i direction, int maximumDistance, int maximumDrop)
	{
		// Runs the downward probe at maximumDistance points along direction, starting at distance
		// 0, and returns the nearest hit. With direction (1,0,0) and maximumDistance 3 it tests p,
		// p+(1,0,0) and p+(2,0,0).
		for (int i = 0; i < maximumDistance; i++)
		{
			Vector3i p2 = p + direction * i;
			Piece physicalPieceIntersecting = GetPhysicalPieceIntersecting(p2, maximumDrop);
			if (physicalPieceIntersecting)
			{
				return physicalPieceIntersecting;
			}
		}
		return null;
	}

	public List<Piece> GetPhysicalPiecesIntersecting(Boundsi b)
	{
		List<Piece> list = new List<Piece>();
		GetPhysicalPiecesIntersecting(b, list);
		return list;
	}

	public void GetPhysicalPiecesIntersecting(Boundsi b, List<Piece> result)
	{
		// Appends through AddOnce without clearing result: own physical pieces first, then those
		// of direct children whose bounds intersect b.
		for (int i = 0; i < physicalPieces.Count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.Intersects(b))
			{
				result.AddOnce(piece);
			}
		}
		for (int j = 0; j < children.Length; j++)
		{
			Board board = children[j];
			if (!board.bounds.Intersects(b))
			{
				continue;
			}
			for (int k = 0; k < board.physicalPieces.Count; k++)
			{
				Piece childPiece = board.physicalPieces[k];
				if (childPiece.bounds.Intersects(b))
				{
					result.AddOnce(childPiece);
				}
			}
		}
	}

	public int GetPhysicalPiecesIntersectingNonAlloc(Boundsi b, Piece[] result)
	{
		// Writes matches into result from index 0 and returns how many were written, stopping as
		// soon as the array is full. Slots past the returned count keep whatever they held before.
		// Children whose bounds miss b are skipped, one level deep.
		int found = 0;
		for (int i = 0; i < physicalPieces.Count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.Intersects(b))
			{
				result[found++] = piece;
				if (found == result.Length)
				{
					return found;
				}
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (!board.bounds.Intersects(b))
			{
				continue;
			}
			for (int k = 0; k < board.physicalPieces.Count; k++)
			{
				Piece childPiece = board.physicalPieces[k];
				if (childPiece.bounds.Intersects(b))
				{
					result[found++] = childPiece;
					if (found == result.Length)
					{
						return found;
					}
				}
			}
		}
		return found;
	}

	/// <summary>
	/// Same early stop when the buffer fills; the caller must pass a buffer with at least one slot,
	/// because found is only checked after a write.
	/// </summary>
	public int GetPiecesIntersectingNonAlloc<P>(Boundsi b, P[] buffer) where P : Piece
	{
		int found = 0;
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.Intersects(b))
			{
				buffer[found++] = (P)piece;
				if (found == buffer.Length)
				{
					return found;
				}
			}
		}
		for (int j = 0; j < children.Length; j++)
		{
			Board board = children[j];
			if (!board.bounds.Intersects(b))
			{
				continue;
			}
			ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
			pieceCount = childPiecesArray.Length;
			for (int k = 0; k < pieceCount; k++)
			{
				Piece childPiece = childPiecesArray[k];
				if (childPiece.bounds.Intersects(b))
				{
					buffer[found++] = (P)childPiece;
					if (found == buffer.Length)
					{
						return found;
					}
				}
			}
		}
		return found;
	}

	public List<P> GetPiecesIntersecting<P>(Boundsi b) where P : Piece
	{
		// Uses plain Add, not AddOnce, and scans only direct children whose bounds intersect b.
		List<P> list = new List<P>();
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.Intersects(b))
			{
				list.Add((P)piece);
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (!board.bounds.Intersects(b))
			{
				continue;
			}
			ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
			pieceCount = childPiecesArray.Length;
			for (int k = 0; k < pieceCount; k++)
			{
				Piece childPiece = childPiecesArray[k];
				if (childPiece.bounds.Intersects(b))
				{
					list.Add((P)childPiece);
				}
			}
		}
		return list;
	}

	public List<Piece> GetPhysicalPiecesIntersectingFlat(Boundsi b)
	{
		List<Piece> list = new List<Piece>();
		GetPhysicalPiecesIntersectingFlat(b, list);
		return list;
	}

	public void GetPhysicalPiecesIntersectingFlat(Boundsi b, List<Piece> result)
	{
		// Appends with plain Add, testing with IntersectsFlat on both pieces and child bounds.
		for (int i = 0; i < physicalPieces.Count; i++)
		{
			Piece piece = physicalPieces[i];
			if (piece.bounds.IntersectsFlat(b))
			{
				result.Add(piece);
			}
		}
		for (int j = 0; j < children.Length; j++)
		{
			Board board = children[j];
			if (!board.bounds.IntersectsFlat(b))
			{
				continue;
			}
			for (int k = 0; k < board.physicalPieces.Count; k++)
			{
				Piece childPiece = board.physicalPieces[k];
				if (childPiece.bounds.IntersectsFlat(b))
				{
					result.Add(childPiece);
				}
			}
		}
	}

	public List<P> GetPiecesIntersectingFlat<P>(Boundsi b) where P : Piece
	{
		List<P> list = new List<P>();
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Piece piece = piecesArray[i];
			if (piece.bounds.IntersectsFlat(b))
			{
				list.Add((P)piece);
			}
		}
		int childCount = children.Length;
		for (int j = 0; j < childCount; j++)
		{
			Board board = children[j];
			if (!board.bounds.IntersectsFlat(b))
			{
				continue;
			}
			ref UnsortedArray<Piece> childPiecesArray = ref board.GetPiecesArray<P>();
			pieceCount = childPiecesArray.Length;
			for (int k = 0; k < pieceCount; k++)
			{
				Piece childPiece = childPiecesArray[k];
				if (childPiece.bounds.IntersectsFlat(b))
				{
					list.Add((P)childPiece);
				}
			}
		}
		return list;
	}

	public void GetPhysicalPiecesOnscreen(List<Piece> onscreen)
	{
		// Own physical pieces are each tested with IsPieceOnscreen. A child's pieces are tested
		// only when the child's bounds pass IntersectsFlat against the camera's GetBounds result
		// grown by GrowBy. Results are appended; onscreen is not cleared.
		for (int i = 0; i < physicalPieces.Count; i++)
		{
			Piece piece = physicalPieces[i];
			if (IsPieceOnscreen(piece))
			{
				onscreen.Add(piece);
			}
		}
		// This local named bounds hides the board's bounds field for the rest of the method.
		Boundsi bounds = GameplayCamera.MainCamera.GetBounds().GrowBy(Vector3i.one * 2);
		for (int j = 0; j < children.Length; j++)
		{
			Board board = children[j];
			for (int k = 0; k < board.physicalPieces.Count; k++)
			{
				if (!bounds.IntersectsFlat(board.BoundsRef))
				{
					continue;
				}
				Piece childPiece = board.physicalPieces[k];
				if (IsPieceOnscreen(childPiece))
				{
					onscreen.Add(childPiece);
				}
			}
		}
	}

	private bool IsPieceOnscreen(Piece piece)
	{
		// Projects two opposite corners of each footprint cell, half a unit either side of the
		// cell centre in x and z, into viewport space at both the top and base heights. Viewport
		// coordinates run from 0 to 1 across the view, so a cell counts when its projected span
		// overlaps that range on both axes. Assigning to Vector2 drops the depth component, so
		// distance from the camera plays no part.
		int topY = piece.top.y;
		int baseY = piece.position.y;
		Camera mainCamera = GameplayCamera.MainCamera;
		for (int i = piece.bounds.min.x; i <= piece.bounds.max.x; i++)
		{
			for (int j = piece.bounds.min.z; j <= piece.bounds.max.z; j++)
			{
				Vector2 maxCorner = mainCamera.WorldToViewportPoint(new Vector3(i + 0.5f, topY, j + 0.5f));
				Vector2 minCorner = mainCamera.WorldToViewportPoint(new Vector3(i - 0.5f, topY, j - 0.5f));
				if (maxCorner.x >= 0f && minCorner.x <= 1f && maxCorner.y >= 0f && minCorner.y <= 1f)
				{
					return true;
				}
				maxCorner = mainCamera.WorldToViewportPoint(new Vector3(i + 0.5f, baseY, j + 0.5f));
				minCorner = mainCamera.WorldToViewportPoint(new Vector3(i - 0.5f, baseY, j - 0.5f));
				if (maxCorner.x >= 0f && minCorner.x <= 1f && maxCorner.y >= 0f && minCorner.y <= 1f)
				{
					return true;
				}
			}
		}
		return false;
	}

	public List<Piece> GetPhysicalPiecesOnTopOf(Boundsi b)
	{
		List<Piece> list = new List<Piece>();
		// Probes only the layer just above b: for b spanning y 0..1 every footprint cell is tested
		// at y 2 with GetPhysicalPieceAt.
		int y = b.max.y + 1;
		for (int i = b.min.x; i <= b.max.x; i++)
		{
			for (int j = b.min.z; j <= b.max.z; j++)
			{
				Vector3i p = new Vector3i(i, y, j);
				Piece physicalPieceAt = GetPhysicalPieceAt(p);
				if (physicalPieceAt)
				{
					list.AddOnce(physicalPieceAt);
				}
			}
		}
		return list;
	}

	public List<P> GetPiecesOnTopOf<P>(Boundsi b) where P : Piece
	{
		List<P> list = new List<P>();
		// Typed form of GetPhysicalPiecesOnTopOf, probing y = b.max.y + 1 with GetPieceAt<P>.
		int y = b.max.y + 1;
		for (int i = b.min.x; i <= b.max.x; i++)
		{
			for (int j = b.min.z; j <= b.max.z; j++)
			{
				Vector3i p = new Vector3i(i, y, j);
				P pieceAt = GetPieceAt<P>(p);
				if (pieceAt)
				{
					list.AddOnce(pieceAt);
				}
			}
		}
		return list;
	}

	public List<Piece> GetPhysicalPiecesStackedOn(Boundsi b)
	{
		List<Piece> list = new List<Piece>();
		GetPhysicalPiecesStackedOn(b, list);
		return list;
	}

	public void GetPhysicalPiecesStackedOn(Boundsi b, List<Piece> result)
	{
		// Each piece found on b is added and then used as the new base, so result collects the
		// whole stack resting on b, depth-first. Checking Contains before recursing stops any
		// piece from being expanded twice, which also ends the recursion when pieces overlap one
		// another.
		int y = b.max.y + 1;
		for (int i = b.min.x; i <= b.max.x; i++)
		{
			for (int j = b.min.z; j <= b.max.z; j++)
			{
				Vector3i p = new Vector3i(i, y, j);
				Piece physicalPieceAt = GetPhysicalPieceAt(p);
				if (physicalPieceAt && !result.Contains(physicalPieceAt))
				{
					result.AddOnce(physicalPieceAt);
					GetPhysicalPiecesStackedOn(physicalPieceAt.bounds, result);
				}
			}
		}
	}

	public RaftGroup GetRaftGroupUnder(Boundsi bounds)
	{
		RaftGroup raftGroup = new RaftGroup();
		// Returns null when the walk meets a piece that blocks the group or when no raft at height
		// 0 was collected.
		if (!AddToRaftGroupAround(bounds, raftGroup))
		{
			return null;
		}
		if (raftGroup.rafts.Count == 0)
		{
			return null;
		}
		return raftGroup;
	}

	public RaftGroup GetRaftGroupAttachedTo(Piece piece)
	{
		RaftGroup raftGroup = new RaftGroup();
		// The starting piece is seeded into stack, and into rafts when it is a raft at height 0,
		// so the walk never picks it up again.
		if (piece.type == PieceType.Raft && piece.position.y == 0)
		{
			raftGroup.rafts.Add(piece as Raft);
		}
		raftGroup.stack.Add(piece);
		if (!AddToRaftGroupAround(piece.bounds, raftGroup))
		{
			return null;
		}
		if (raftGroup.rafts.Count == 0)
		{
			return null;
		}
		return raftGroup;
	}

	private bool AddToRaftGroupAround(Boundsi b, RaftGroup raftGroup)
	{
		// Depth-first walk that grows raftGroup.stack outward from b. A physical piece not yet in
		// the stack whose footprint overlaps b joins when it sits on the layer just above b (min.y
		// == b.max.y + 1) or just below it (max.y == b.min.y - 1), and the walk continues from its
		// bounds. For b spanning y 1..1 those layers are y 2 and y 0.
		for (int i = 0; i < allPieces.Length; i++)
		{
			Piece piece = allPieces[i];
			if (raftGroup.stack.Contains(piece) || !piece.IsPhysical())
			{
				continue;
			}
			Boundsi bounds = piece.bounds;
			if (!bounds.IntersectsFlat(b))
			{
				continue;
			}
			if (bounds.min.y == b.max.y + 1)
			{
				raftGroup.stack.Add(piece);
				if (!AddToRaftGroupAround(bounds, raftGroup))
				{
					// A false from any nested call is passed straight up, leaving raftGroup partly
					// filled; both public callers then return null.
					return false;
				}
			}
			if (bounds.max.y != b.min.y - 1)
			{
				continue;
			}
			// Reaching here means the piece lies directly under b, and only a Player, Log or Raft
			// may support the group.
			if (piece.type != PieceType.Player && piece.type != PieceType.Log && piece.type != PieceType.Raft)
			{
				return false;
			}
			// Only rafts at height 0 count as the group's rafts; higher rafts join the stack only.
			if (piece.type == PieceType.Raft && piece.position.y == 0)
			{
				raftGroup.rafts.Add(piece as Raft);
			}
			raftGroup.stack.Add(piece);
			if (!AddToRaftGroupAround(bounds, raftGroup))
			{
				return false;
			}
		}
		// Direct children whose bounds overlap b are walked with the same rules, read through
		// their public Count and indexer.
		for (int j = 0; j < children.Length; j++)
		{
			Board board = children[j];
			if (!board.bounds.IntersectsFlat(b))
			{
				continue;
			}
			for (int k = 0; k < board.Count; k++)
			{
				Piece childPiece = board[k];
				if (raftGroup.stack.Contains(childPiece) || !childPiece.IsPhysical())
				{
					continue;
				}
				Boundsi childBounds = childPiece.bounds;
				if (!childBounds.IntersectsFlat(b))
				{
					continue;
				}
				if (childBounds.min.y == b.max.y + 1)
				{
					raftGroup.stack.Add(childPiece);
					if (!AddToRaftGroupAround(childBounds, raftGroup))
					{
						return false;
					}
				}
				if (childBounds.max.y != b.min.y - 1)
				{
					continue;
				}
				if (childPiece.type != PieceType.Player && childPiece.type != PieceType.Log && childPiece.type != PieceType.Raft)
				{
					return false;
				}
				if (childPiece.type == PieceType.Raft && childPiece.position.y == 0)
				{
					raftGroup.rafts.Add(childPiece as Raft);
				}
				// On child boards a log at height 0 beneath b also fails the walk; this board's
				// own pieces are not checked for it.
				if (childPiece.type == PieceType.Log && childPiece.position.y == 0)
				{
					return false;
				}
				raftGroup.stack.Add(childPiece);
				if (!AddToRaftGroupAround(childBounds, raftGroup))
				{
					return false;
				}
			}
		}
		return true;
	}

	public List<Vector3i> GetDirectionsAdjacentTo(Vector3i p)
	{
		// Distinct cardinal offsets from p to piece positions, gathered from this board and from
		// direct children whose bounds contain a neighbour of p; the list overload does not
		// recurse.
		List<Vector3i> result = new List<Vector3i>();
		GetDirectionsAdjacentTo(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.Contains(p + Vector3i.north) || board.bounds.Contains(p + Vector3i.east) || board.bounds.Contains(p + Vector3i.south) || board.bounds.Contains(p + Vector3i.west))
			{
				board.GetDirectionsAdjacentTo(p, result);
			}
		}
		return result;
	}

	public void GetDirectionsAdjacentTo(Vector3i p, List<Vector3i> result)
	{
		for (int i = 0; i < allPieces.Length; i++)
		{
			Vector3i direction = allPieces[i].position - p;
			// The Contains check keeps each direction once even when several pieces share it.
			if (direction.IsCardinal() && !result.Contains(direction))
			{
				result.Add(direction);
			}
		}
	}

	public List<Vector3i> GetDirectionsAdjacentTo<P>(Vector3i p) where P : Piece
	{
		List<Vector3i> result = new List<Vector3i>();
		GetDirectionsAdjacentTo<P>(p, result);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.Contains(p + Vector3i.north) || board.bounds.Contains(p + Vector3i.east) || board.bounds.Contains(p + Vector3i.south) || board.bounds.Contains(p + Vector3i.west))
			{
				board.GetDirectionsAdjacentTo<P>(p, result);
			}
		}
		return result;
	}

	public void GetDirectionsAdjacentTo<P>(Vector3i p, List<Vector3i> result) where P : Piece
	{
		// Appends every match, so a direction repeats when several P pieces give the same offset.
		ref UnsortedArray<Piece> piecesArray = ref GetPiecesArray<P>();
		int pieceCount = piecesArray.Length;
		for (int i = 0; i < pieceCount; i++)
		{
			Vector3i direction = piecesArray[i].position - p;
			if (direction.IsCardinal())
			{
				result.Add(direction);
			}
		}
	}

	public List<P> GetTopPieces<P>() where P : Piece
	{
		// Starts from GetPieces (this board and direct children) and drops each piece that has
		// another overlapping its footprint whose min.y is at or above its max.y.
		List<P> pieces = GetPieces<P>();
		int count = pieces.Count;
		for (int i = 0; i < count; i++)
		{
			Boundsi bounds = pieces[i].bounds;
			for (int j = 0; j < count; j++)
			{
				if (i != j)
				{
					Boundsi otherBounds = pieces[j].bounds;
					if (bounds.IntersectsFlat(otherBounds) && bounds.max.y <= otherBounds.min.y)
					{
						// Removing in place and stepping i back rechecks the element that slid
						// into slot i, and a removed piece can no longer hide others. With A and B
						// sharing a footprint and both spanning y 0..0, A is dropped because 0 <=
						// 0, and B then has no partner left and stays.
						pieces.RemoveAt(i);
						i--;
						count--;
						break;
					}
				}
			}
		}
		return pieces;
	}

	public List<Piece> GetPhysicalPiecesSurrounding(Vector3i p)
	{
		List<Piece> list = new List<Piece>();
		// Physical pieces whose position lies a cardinal or intercardinal step from p; a direct
		// child is scanned only when its bounds, grown by GrowBy(Vector3i.one), contain p.
		GetPhysicalPiecesSurrounding(p, list);
		for (int i = 0; i < children.Length; i++)
		{
			Board board = children[i];
			if (board.bounds.GrowBy(Vector3i.one).Contains(p))
			{
				board.GetPhysicalPiecesSurrounding(p, list);
			}
		}
		return list;
	}

	private void GetPhysicalPiecesSurrounding(Vector3i p, List<Piece> result)
	{
		for (int i = 0; i < allPieces.Length; i++)
		{
			Piece piece = allPieces[i];
			if (piece.IsPhysical() && (piece.position - p).IsCardinalOrIntercardinal())
			{
				result.Add(piece);
			}
		}
	}

	public bool IsReachable(Vector3i start, Vector3i end, Piece platformUnderStart)
	{
		// Depth-first flood fill over land tops. An end above the start fails at once, and an end
		// in the start's column succeeds at once; every other cell is settled by the search below.
		if (end.y > start.y)
		{
			return false;
		}
		if (start.x == end.x && start.z == end.z)
		{
			return true;
		}
		Stack<Vector3i> stack = new Stack<Vector3i>();
		HashSet<Vector3i> visited = new HashSet<Vector3i>();
		Raft raft = platformUnderStart as Raft;
		// For a two-long raft under the start, the seeds are the six cells bordering raft.top and
		// raft.top + rotated north, using the raft's direction; otherwise the seeds are the four
		// neighbours of start.
		if (raft != null && raft.length == 2)
		{
			Vector3i rotatedNorth = Vector3i.Rotate(Vector3i.north, raft.direction);
			Vector3i rotatedSouth = Vector3i.Rotate(Vector3i.south, raft.direction);
			Vector3i rotatedEast = Vector3i.Rotate(Vector3i.east, raft.direction);
			Vector3i rotatedWest = Vector3i.Rotate(Vector3i.west, raft.direction);
			stack.Push(raft.top + rotatedSouth);
			stack.Push(raft.top + rotatedEast);
			stack.Push(raft.top + rotatedWest);
			stack.Push(raft.top + rotatedNorth + rotatedNorth);
			stack.Push(raft.top + rotatedEast + rotatedNorth);
			stack.Push(raft.top + rotatedWest + rotatedNorth);
		}
		else
		{
			stack.Push(start + Vector3i.north);
			stack.Push(start + Vector3i.east);
			stack.Push(start + Vector3i.south);
			stack.Push(start + Vector3i.west);
		}
		// Land from this board and its direct children only; ToList copies the array through LINQ.
		List<Piece> landPieces = GetPiecesArray<Land>().ToList();
		int childCount = children.Length;
		for (int k = 0; k < childCount; k++)
		{
			landPieces.AddRange(children[k].GetPiecesArray<Land>());
		}
		int count = landPieces.Count;
		while (stack.Count != 0)
		{
			// A cell already visited is skipped, and the end is matched before the cell is marked.
			Vector3i cell = stack.Pop();
			if (visited.Contains(cell))
			{
				continue;
			}
			if (cell == end)
			{
				return true;
			}
			visited.Add(cell);
			Piece piece = null;
			for (int l = 0; l < count; l++)
			{
				// Takes the first land piece in list order that lies directly below the cell at
				// any height from cell.y down to 0, not necessarily the highest one; with no land
				// the cell is a dead end.
				for (int m = 0; m <= cell.y; m++)
				{
					Vector3i vp = new Vector3i(cell.x, cell.y - m, cell.z);
					Piece candidate = landPieces[l];
					if (candidate.bounds.IsDirectlyBelow(vp))
					{
						piece = candidate;
						break;
					}
				}
				if (piece != null)
				{
					break;
				}
			}
			if (piece == null)
			{
				continue;
			}
			// The walk moves onto the land's surface, position.y + height, so neighbours pushed
			// from here take that height.
			Vector3i landTop = new Vector3i(cell.x, piece.position.y + piece.height, cell.z);
			if (landTop == end)
			{
				return true;
			}
			// A physical piece standing on the land top stops expansion from that cell, though the
			// top was still compared with end first.
			Piece physicalPieceAt = GetPhysicalPieceAt(landTop);
			visited.Add(landTop);
			if (!physicalPieceAt)
			{
				stack.Push(landTop + Vector3i.north);
				stack.Push(landTop + Vector3i.east);
				stack.Push(landTop + Vector3i.south);
				stack.Push(landTop + Vector3i.west);
			}
		}
		return false;
	}

	public Vector3i GetTopBelow(Vector3i position)
	{
		// Returns the top of the first physical piece found by GetPhysicalPieceBelow, which never
		// probes y 0; when none is found the position's AtWater value is returned.
		Piece physicalPieceBelow = GetPhysicalPieceBelow(position);
		if (physicalPieceBelow == null)
		{
			return position.AtWater();
		}
		return new Vector3i(position.x, physicalPieceBelow.top.y, position.z);
	}
}
