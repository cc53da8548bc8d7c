/*
 * Serializable holder for a group of rafts, the pieces stacked on them, and whether the player is
 * included.
 */
using System.Collections.Generic;

[System.Serializable]
public class RaftGroup
{
	public List<Raft> rafts;
	public List<Piece> stack;
	public bool includesPlayer;
	
	
	public RaftGroup()
	{
		rafts = new List<Raft>();
		stack = new List<Piece>();
	}

	public RaftGroup(List<Raft> rafts, List<Piece> stack)
	{
		this.rafts = rafts;
		this.stack = stack;
	}
}
