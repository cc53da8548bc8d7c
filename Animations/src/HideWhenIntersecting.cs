/*
 * Hides a piece's renderers while another physical piece of the configured type overlaps its
 * bounds. It rechecks on load and on each redraw of the piece, and in the editor on every late
 * update during the landmarking state.
 */
using UnityEngine;

[RequireComponent(typeof(Piece))]
public class HideWhenIntersecting : MonoBehaviour
{
	Piece piece;
	/// <summary>
	/// One query buffer shared by every instance and reused on each check.
	/// </summary>
	static Piece[] result = new Piece[1024];

	[SerializeField] PieceType type;

	void Awake()
	{
		piece = GetComponent<Piece>();
	}

	void OnEnable()
	{
		Events.load += SetVisiblityFromIntersectingState;
		if (Application.isEditor) Events.lateUpdate += SetVisiblityFromIntersectingStateIfLandmarking;
		piece.onRedraw.AddListener(SetVisiblityFromIntersectingState);
	}

	void OnDisable()
	{
		Events.load -= SetVisiblityFromIntersectingState;
		if (Application.isEditor) Events.lateUpdate -= SetVisiblityFromIntersectingStateIfLandmarking;
		piece.onRedraw.RemoveListener(SetVisiblityFromIntersectingState);
	}

	void SetVisiblityFromIntersectingState()
	{
		SetVisibility(!IsIntersectingOnBoard(Globals.simulator.board, piece.bounds));
	}

	void SetVisiblityFromIntersectingStateIfLandmarking()
	{
		if (!GameState.Is(GameState.Landmarking)) return;
		SetVisiblityFromIntersectingState();
	}

	bool IsIntersectingOnBoard(Board board, Boundsi bounds)
	{
		// A type of None never counts as intersecting, so the piece stays visible.
		if (type == PieceType.None) return false;
		var hitCount = board.GetPhysicalPiecesIntersectingNonAlloc(bounds, result);
		for (int i = 0; i < hitCount; i++)
		{
			var other = result[i];
			if (other == piece) continue;
			if (other.type == type) return true;
		}
		return false;
	}

	void SetVisibility(bool visible)
	{
		piece.hidden = !visible;
		foreach (var renderer in piece.renderers)
		{
			renderer.enabled = visible;
		}
	}
}
