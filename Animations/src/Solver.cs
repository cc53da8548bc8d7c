/*
 * Searches the current island by driving the simulator through trial pushes of trees and logs,
 * then marks cells with coloured quads: where recorded logs meet, roll against terrain or end in
 * water, and where replayed push sequences produce a raft. solve sizes a padded grid around the
 * board and runs doMove3_exits_prep only when this island has no cached result or its islandHash
 * changed. pieceOutMap then turns the collected lists into overlay triples, and finishSolve
 * restores logging and the game state. Every trial move changes the real board and is undone
 * through History with rewindTo, so each branch rewinds to the group index it recorded before
 * moving. Overlays are cached per island uid in islandOuts with the hash they were built for, so a
 * repeat solve on an unchanged board only redraws them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class Solver : MonoBehaviour {
	public Simulator simulator;
	public History history;

	/// <summary>
	/// Set for the duration of solve and read through isRunning.
	/// </summary>
	private bool running = false;
	public bool isRunning {
		get { return running; }
	}

	[SerializeField] private LevelEditorReferences references;

	/// <summary>
	/// Maximum recursion depth of doMove3_exits, so it bounds the length of any push sequence
	/// explored; it also sizes steps and stepLength.
	/// </summary>
	public int searchDepth = 40;
	/// <summary>
	/// When true, drawOverlays shows only the Roll cells; otherwise it shows the Water and Land
	/// cells.
	/// </summary>
	public bool showRolls;

	// pathfind lines
	private int startIslandID = -1;
	/// <summary>
	/// Cached output for one island: each list holds flat (x, z, heightOffset) triples written by
	/// AddOverlay, and hash is the islandToHash value they were built for.
	/// </summary>
	private class islandOutputData
	{
		public islandHash hash;
		public List<float> xOut = new List<float>();
		public List<float> checkOut = new List<float>();
		public List<float> rollOut = new List<float>();
	}
	/// <summary>
	/// Keyed by island uid; pieceOutMap rebuilds an entry only when its hash no longer matches the
	/// board.
	/// </summary>
	private Dictionary<int, islandOutputData> islandOuts = new Dictionary<int, islandOutputData>();
	/// <summary>
	/// Quads instantiated by drawOverlays and destroyed by ClearOverlays.
	/// </summary>
	private List<GameObject> outUI = new List<GameObject>();
	/// <summary>
	/// One list per tree tried by doMove3_exits_prep, indexed by the id passed to doMove3_exits;
	/// each entry is a ground-level log seen in the search, with position.y holding the log length,
	/// not a height.
	/// </summary>
	private List<List<Piece.PieceState>> pieceOut = new List<List<Piece.PieceState>>();
	private List<List<Vector3i>> pushoffOut = new List<List<Vector3i>>();
	/// <summary>
	/// Each entry is a full push sequence (the instrList prefix plus a final tree push) that
	/// pieceOutMap replays to look for a raft; maybeRafts2 holds, in the same order, the world cell
	/// of the lying log it targets.
	/// </summary>
	private List<List<Piece.PieceState>> maybeRafts = new List<List<Piece.PieceState>>();
	private List<Coord> maybeRafts2 = new List<Coord>();
	/// <summary>
	/// World cells of empty ground beside a tall log that blocked a step in the search.
	/// </summary>
	private List<Coord> dropOff = new List<Coord>();
	/// <summary>
	/// The push being explored at each recursion depth; slot d is overwritten at depth d, so only
	/// the prefix up to the current depth is meaningful.
	/// </summary>
	private List<Piece.PieceState> instrList = new List<Piece.PieceState>();
	private int pathfindOrder = 0;

	/// <summary>
	/// Four (dx, dz) pairs for direction 0..3: +z, +x, -z, -x, matching forward, right, back, left
	/// in the searches and "URDL" in printInstrList.
	/// </summary>
	private int[] DIR = new int[]{0,1,1,0,0,-1,-1,0};
	private int stepCount = 0;
	private int[] steps;
	private int[] stepLength;
	private int totalTurns = 0;
	/// <summary>
	/// Board hashes already expanded by doMove3_exits; cleared before each tree so every tree gets
	/// its own search.
	/// </summary>
	private HashSet<islandHash> states = new HashSet<islandHash>();
	/// <summary>
	/// Board bounds padded in solve; grids are indexed by position minus min, and size gives their
	/// dimensions.
	/// </summary>
	private Vector3i min, max, size;
	private double startTime;
	/// <summary>
	/// Per local cell, the felled length of a tree standing there, (height-1)&gt;&gt;2.
	/// </summary>
	private int[,] treeMap;
	/// <summary>
	/// Per local cell, the pushes (local position and direction) whose felled tree would reach that
	/// cell.
	/// </summary>
	private List<Piece.PieceState>[,] instrMap;

	private struct Coord
	{
		public int x, z;
		public Coord(int _x, int _z) { x=_x; z=_z; }
	}
	/// <summary>
	/// Key of a board state for the visited set; as a struct of ints it compares field by field in
	/// HashSet and Equals.
	/// </summary>
	public struct islandHash
	{
		public int player;
		public int tree0, tree1, tree2, tree3, tree4, tree5, tree6, tree7;
		public islandHash(int p, int t0, int t1, int t2, int t3, int t4, int t5, int t6, int t7)
		{
			player = p;
			tree0 = t0; tree1 = t1; tree2 = t2; tree3 = t3;
			tree4 = t4; tree5 = t5; tree6 = t6; tree7 = t7;
		}
	}
	/// <summary>
	/// Set by islandToHash when it finds a raft above ground level.
	/// </summary>
	private bool foundRaft = false;
	/// <summary>
	/// History group index at the start of solve; printInstrList undoes back to it before
	/// replaying.
	/// </summary>
	private int startCount;
	private enum OverlayType
	{
		Water,
		Land,
		Roll,
	}

	private void Awake() {
	}

	public void solve()
	{
		stepCount = 0;
		steps = new int[searchDepth];
		stepLength = new int[searchDepth];

		simulator.Reset();
		startIslandID = simulator.island.id.uid;
		min = new Vector3i(simulator.island.board[0].position.x, simulator.island.board[0].position.y, simulator.island.board[0].position.z);
		max = new Vector3i(simulator.island.board[0].position.x, simulator.island.board[0].position.y, simulator.island.board[0].position.z);

		int treeSize = 0;
		// The else-if pairs hold because min and max both start at the first piece, so a
		// coordinate below min cannot also exceed max.
		for(int i = 0; i < simulator.island.board.Count; i++)
		{
			Piece p = simulator.island.board[i];
			if(p.position.x < min.x) min.x = p.position.x;
			else if(p.position.x > max.x) max.x = p.position.x;

			if(p.position.y < min.y) min.y = p.position.y;
			else if(p.position.y > max.y) max.y = p.position.y;

			if(p.position.z < min.z) min.z = p.position.z;
			else if(p.position.z > max.z) max.z = p.position.z;

			// The margin adds each tree's felled length and each log's length so a log landing
			// anywhere fits in the grid; e.g. two trees of height 9 give 2 + 2, plus 1, so
			// treeSize is 5 and x and z grow by 5 on each side.
			if(p.type == PieceType.Tree)
				treeSize += (p.height-1)>>2;
			else if(p.type == PieceType.Log)
				treeSize += ((Log)p).length;
		}
		treeSize += 1;
		min.x -= treeSize;
		min.z -= treeSize;
		max.x += treeSize;
		// The y extent grows by four times the margin, the inverse of the >>2 that turns tree
		// height into length.
		max.y += treeSize*4;
		max.z += treeSize;
		size = max-min;

		states.Add(islandToHash());
		foundRaft = false;
		totalTurns = 0;
		running = true;
		// Logging stays off during the search; SHOUT still gets its messages out.
		mute(true);
		GameState.Set(GameState.Solving);
		startTime = getTime();
		SHOUT("initiating solve...");
		states.Clear();
		pieceOut.Clear();
		pushoffOut.Clear();
		pieceOut = new List<List<Piece.PieceState>>();
		pushoffOut = new List<List<Vector3i>>();
		// Taken before any trial move so printInstrList can undo back to the starting board.
		startCount = history.GetCurrentStateChangeGroupIndex();
		instrList.Clear();
		maybeRafts.Clear();
		maybeRafts2.Clear();
		dropOff.Clear();
		maybeRafts = new List<List<Piece.PieceState>>();
		maybeRafts2 = new List<Coord>();
		dropOff = new List<Coord>();
		int thisIslandID = simulator.island.id.uid;
		// The search runs only without a matching cache; otherwise pieceOut stays empty and
		// pieceOutMap just redraws the stored overlays.
		if(!islandOuts.ContainsKey(thisIslandID) || !islandOuts[thisIslandID].hash.Equals(islandToHash()))
			doMove3_exits_prep();
		pieceOutMap();
		finishSolve();
	}
	/// <summary>
	/// Reverses the setup of solve: logging back on, a report of turns, states and elapsed seconds
	/// from getTime, and GameState back to Gameplay.
	/// </summary>
	private void finishSolve()
	{
		mute(false);
		Debug.Log(totalTurns+" steps, "+states.Count+" states in "+(float)((getTime()-startTime)/1000.0)+" seconds.");
		states.Clear();
		running = false;
		GameState.Set(GameState.Gameplay);
	}

	/// <summary>
	/// Builds overlay triples for this island from the search results, or keeps the cached ones,
	/// and then redraws. Its local grids span the physical pieces and every recorded log, padded by
	/// 1 below and 2 above, and are indexed by world coordinate minus min2.
	/// </summary>
	private void pieceOutMap()
	{
		Vector3i min2;
		Vector3i max2;

		min2 = new Vector3i();
		max2 = new Vector3i();

		IList<Piece> board = simulator.island.board.Pieces;
		// Index 0 seeds the bounds whether or not it is physical; the loop below starts at 1.
		min2 = board[0].position;
		max2 = board[0].position;
		int thisIslandID = simulator.island.id.uid;
		bool UIEnabled = !islandOuts.ContainsKey(thisIslandID);
		if(!UIEnabled)
		{
			if(!islandOuts[thisIslandID].hash.Equals(islandToHash()))
				UIEnabled = true;
		}
		else
		{
			islandOuts.Add(thisIslandID, new islandOutputData());
		}
		if(UIEnabled)
		{
			islandOuts[thisIslandID].hash = islandToHash();
			islandOuts[thisIslandID].xOut = new List<float>();
			islandOuts[thisIslandID].checkOut = new List<float>();
			islandOuts[thisIslandID].rollOut = new List<float>();

			int[,] physAll, land, roll;
			int dist;
			bool canStep;
			int[,] seen;
			int stamp;
			int[,] isLand;
			int cur, next;
			string printInstrListOut;
			int origStep;

			for(int i = 1; i < board.Count; i++)
			{
				if(board[i].IsPhysical() && board[i].type != PieceType.ShouldBeLand)
				{
					if(board[i].position.x < min2.x)
						min2.x = board[i].position.x;
					if(board[i].position.z < min2.z)
						min2.z = board[i].position.z;
					if(board[i].position.x > max2.x)
						max2.x = board[i].position.x;
					if(board[i].position.z > max2.z)
						max2.z = board[i].position.z;
				}
			}

			for(int i = 0; i < pieceOut.Count; i++)
				for(int j = 0; j < pieceOut[i].Count; j++)
				{
					if(pieceOut[i][j].position.x < min2.x)
						min2.x = pieceOut[i][j].position.x;
					if(pieceOut[i][j].position.z < min2.z)
						min2.z = pieceOut[i][j].position.z;
					int slopeX = 0, slopeZ = 0;
					// A length-2 log (position.y holds the length) covers a second cell one step
					// along its axis, so that cell must fit too.
					if(pieceOut[i][j].position.y == 2)
					{
						if(pieceOut[i][j].direction.x != 0)
							slopeX = 1;
						else
							slopeZ = 1;
					}
					if(pieceOut[i][j].position.x+slopeX > max2.x)
						max2.x = pieceOut[i][j].position.x+slopeX;
					if(pieceOut[i][j].position.z+slopeZ > max2.z)
						max2.z = pieceOut[i][j].position.z+slopeZ;
				}
			min2.x -= 1;
			min2.z -= 1;
			max2.x += 2;
			max2.z += 2;
			// From here max2 is the extent of the grid, not a world coordinate; arrays are max2+1
			// wide.
			max2 -= min2;
			physAll = new int[max2.x+1,max2.z+1];
			land = new int[max2.x+1,max2.z+1];

			// Bit i marks cells covered by a log from tree run i; logs whose direction has an x
			// component go into physAll, the rest into land.
			for(int i = 0; i < pieceOut.Count; i++)
			{
				for(int j = 0; j < pieceOut[i].Count; j++)
				{
					int ix2 = pieceOut[i][j].position.x-min2.x;
					int iz2 = pieceOut[i][j].position.z-min2.z;
					int slopeX = 0;
					int slopeZ = 0;
					if(pieceOut[i][j].position.y == 2)
					{
						if(pieceOut[i][j].direction.x != 0)
							slopeX = 1;
						else
							slopeZ = 1;
					}
					if(pieceOut[i][j].direction.x != 0)
					{
						physAll[ix2,iz2] |= 1<<i;
						physAll[ix2+slopeX,iz2+slopeZ] |= 1<<i;
					}
					else
					{
						land[ix2,iz2] |= 1<<i;
						land[ix2+slopeX,iz2+slopeZ] |= 1<<i;
					}
				}
			}
			// Board cells covered by no recorded log become -1 in physAll, the terrain marker used
			// below.
			foreach(Piece p in board)
			{
				if(!p.IsPhysical())
					continue;
				int ix2 = p.position.x-min2.x;
				int iz2 = p.position.z-min2.z;
				if(ix2 < 0 || iz2 < 0 || ix2 > max2.x || iz2 > max2.z || (physAll[ix2,iz2] | land[ix2,iz2]) != 0)
					continue;
				physAll[ix2,iz2] = -1;
			}

			// Only cells at dist 0 ever expand, so roll ends as 0 on terrain, 1 on cells
			// 4-adjacent to terrain and Int32.MaxValue elsewhere; "roll > 1" below means no
			// terrain cell touches it.
			roll = new int[max2.x+1,max2.z+1];
			for(int ix2 = 0; ix2 < max2.x+1; ix2++)
				for(int iz2 = 0; iz2 < max2.z+1; iz2++)
					if(physAll[ix2,iz2] == -1)
						roll[ix2,iz2] = 0;
					else
						roll[ix2,iz2] = Int32.MaxValue;

			dist = 0;
			canStep = true;
			while(canStep)
			{
				canStep = false;
				for(int ix2 = 0; ix2 < max2.x+1; ix2++)
					for(int iz2 = 0; iz2 < max2.z+1; iz2++)
						if(roll[ix2,iz2] == dist)
						{
							int nextDist2 = roll[ix2,iz2]+1;
							for(int dir = 0;dir<4;dir++)
							{
								int nx = ix2+DIR[dir*2];
								int nz = iz2+DIR[dir*2+1];
								if(nx >= 0 && nz >= 0 && nx < max2.x+1 && nz < max2.z+1 && roll[nx,nz] > nextDist2)
								{
									roll[nx,nz] = nextDist2;
									canStep = true;
								}
							}
						}
			}

			// A cell gets a Roll overlay when it holds an x-axis log with terrain at z±1, or a
			// z-axis log with terrain at x±1.
			for(int ix2 = 0; ix2 < max2.x+1; ix2++)
				for(int iz2 = 0; iz2 < max2.z+1; iz2++)
				{
					canStep = false;
					if(physAll[ix2,iz2] > 0)
					{
						if(iz2 > 0 && physAll[ix2,iz2-1] < 0)
							canStep = true;
						if(iz2 < max2.z && physAll[ix2,iz2+1] < 0)
							canStep = true;
					}
					if(land[ix2,iz2] > 0)
					{
						if(ix2 > 0 && physAll[ix2-1,iz2] < 0)
							canStep = true;
						if(ix2 < max2.x && physAll[ix2+1,iz2] < 0)
							canStep = true;
					}
					if(canStep)
						AddOverlay(thisIslandID, ix2+min2.x, iz2+min2.z, 0, OverlayType.Roll);
				}
			// For each recorded log, the cell just before its start and the cell just past its end
			// along its axis are compared; when one is terrain and the other is a non-terrain cell
			// with roll > 1, the latter gets a Water overlay. E.g. a length-2 log along x at local
			// (5,3) checks (4,3) and (7,3).
			for(int i = 0; i < pieceOut.Count; i++)
				for(int j = 0; j < pieceOut[i].Count; j++)
				{
					int ix2 = pieceOut[i][j].position.x-min2.x;
					int iz2 = pieceOut[i][j].position.z-min2.z;
					int dx, dz, ix3, iz3;

					dx = dz = -1;
					ix3 = iz3 = pieceOut[i][j].position.y;
					int dir = pieceOut[i][j].direction.x*pieceOut[i][j].direction.x;
					dx *= dir;
					ix3 *= dir;
					dz *= dir^1;
					iz3 *= dir^1;
					if(physAll[ix2+dx,iz2+dz] < 0 && physAll[ix2+ix3,iz2+iz3] >= 0 && roll[ix2+ix3,iz2+iz3] > 1)
						AddOverlay(thisIslandID, ix2+ix3+min2.x, iz2+iz3+min2.z, 0, OverlayType.Water);
					if(physAll[ix2+dx,iz2+dz] >= 0 && physAll[ix2+ix3,iz2+iz3] < 0 && roll[ix2+dx,iz2+dz] > 1)
						AddOverlay(thisIslandID, ix2+dx+min2.x, iz2+dz+min2.z, 0, OverlayType.Water);
				}
			// Drop-off cells get a Water overlay unless they touch terrain.
			for(int i = 0; i < dropOff.Count; i++)
			{
				if(roll[dropOff[i].x-min2.x,dropOff[i].z-min2.z] > 1)
				{
					AddOverlay(thisIslandID, dropOff[i].x, dropOff[i].z, 0, OverlayType.Water);
				}
			}

			// seen marks cells covered by logs from two different tree runs i < jx, and each
			// compared pair gets a new stamp so overlaps from different pairs stay distinct. Two
			// length-1 logs must share their cell, a length-1 and a length-2 log a start or an end
			// cell, and two length-2 logs on the same axis a start or an end cell.
			seen = new int[max2.x+1,max2.z+1];
			stamp = 0;
			for(int i = 0; i < pieceOut.Count; i++)
			{
				for(int j = 0; j < pieceOut[i].Count; j++)
				{
					int ix2 = pieceOut[i][j].position.y-1;
					int dir = pieceOut[i][j].direction.x*pieceOut[i][j].direction.x;
					int x = pieceOut[i][j].position.x;
					int z = pieceOut[i][j].position.z;
					for(int jx = i+1; jx < pieceOut.Count; jx++)
						for(int iz = 0; iz < pieceOut[jx].Count; iz++)
						{
							int ix3 = pieceOut[jx][iz].position.y-1;
							int dir2 = pieceOut[jx][iz].direction.x*pieceOut[jx][iz].direction.x;
							int x2 = pieceOut[jx][iz].position.x;
							int z2 = pieceOut[jx][iz].position.z;
							stamp += 1;
							if(ix2+ix3 == 0)
							{
								if(x == x2 && z == z2)
									seen[x-min2.x, z-min2.z] = stamp;
							}
							else if(ix2+ix3 == 1)
							{
								if(x == x2 && z == z2)
									seen[x-min2.x, z-min2.z] = stamp;
								else if(x+dir*ix2 == x2+dir2*ix3 && z+(dir^1)*ix2 == z2+(dir2^1)*ix3)
									seen[x+dir*ix2-min2.x, z+(dir^1)*ix2-min2.z] = stamp;
							}
							else if(dir == dir2)//offset, same direction
							{
								if((x == x2 && z == z2) ||
								   (x == x2+dir2*ix3 && z == z2+(dir2^1)*ix3))
									seen[x-min2.x, z-min2.z] = stamp;
								if((x+dir*ix2 == x2 && z+(dir^1)*ix2 == z2) ||
								   (x+dir*ix2 == x2+dir2*ix3 && z+(dir^1)*ix2 == z2+(dir2^1)*ix3))
									seen[x+dir*ix2-min2.x, z+(dir^1)*ix2-min2.z] = stamp;
							}
						}
				}
			}
			// Each shared cell gets a Land overlay, and each neighbour not in that same pair's
			// overlap and not touching terrain gets a Water overlay.
			for(int ix2 = 0; ix2 < max2.x+1; ix2++)
				for(int iz2 = 0; iz2 < max2.z+1; iz2++)
					if(seen[ix2,iz2] > 0)
					{
						AddOverlay(thisIslandID, ix2+min2.x, iz2+min2.z, 0, OverlayType.Land);
						for(int idir = 0; idir < 4; idir++)
						{
							int nx = ix2 + DIR[idir*2];
							int nz = iz2 + DIR[idir*2+1];
							if(nx >= 0 && nz >= 0 && nx < max2.x+1 && nz < max2.z+1 && roll[nx,nz] > 1 && seen[nx,nz] != seen[ix2,iz2])
								AddOverlay(thisIslandID, nx+min2.x, nz+min2.z, 0, OverlayType.Water);
						}
					}

			// isLand holds 1 where a replayed sequence left a raft and 2 where a raft was only
			// predicted.
			isLand = new int[max2.x+1,max2.z+1];
			origStep = history.GetCurrentStateChangeGroupIndex();
			// Each candidate is copied into instrList and replayed from the start of solve by
			// printInstrList; output ending in "[x]" means a push cell was unreachable. On success
			// the min and max cells of every raft on the board are marked, and the board is
			// rewound in both cases.
			foreach(List<Piece.PieceState> reqList in maybeRafts)
			{
				for(int i = 0; i < reqList.Count; i++)
				{
					if(i < instrList.Count)
						instrList[i] = reqList[i];
					else
						instrList.Add(reqList[i]);
				}
				printInstrListOut = printInstrList(reqList.Count);
				if(printInstrListOut[printInstrListOut.Length-2] != 'x')
				{
					SHOUT(printInstrListOut);
					foreach(Piece p in board)
					{
						if(p.type == PieceType.Raft)
						{
							isLand[p.bounds.min.x-min2.x, p.bounds.min.z-min2.z] = 1;
							isLand[p.bounds.max.x-min2.x, p.bounds.max.z-min2.z] = 1;
						}
					}
				}
				else
				{
					SHOUT(printInstrListOut + " (instructions failed)");
				}
				rewindTo(origStep);
			}
			// A predicted cell keeps the confirmed mark 1 if it already has one.
			for(int i = 0; i < maybeRafts2.Count; i++)
			{
				cur = maybeRafts2[i].x-min2.x;
				next = maybeRafts2[i].z-min2.z;
				if(isLand[cur,next] != 1)
					isLand[cur,next] = 2;
			}
			// Raft marks sit 0.25 above the other overlays.
			for(int ix2 = 0; ix2 < max2.x+1; ix2++)
				for(int iz2 = 0; iz2 < max2.z+1; iz2++)
					if(isLand[ix2,iz2] == 1)
						AddOverlay(thisIslandID, ix2+min2.x, iz2+min2.z, 0.25f, OverlayType.Land);
					else if(isLand[ix2,iz2] == 2)
					{
						AddOverlay(thisIslandID, ix2+min2.x, iz2+min2.z, 0.25f, OverlayType.Water);
					}
		}
		// Runs whether or not the cache was rebuilt, so the quads always reflect islandOuts for
		// this island and the current showRolls.
		ClearOverlays();
		drawOverlays(thisIslandID);
	}
	/// <summary>
	/// Appends one (x, z, heightOffset) triple to the list for its type; any type other than Water
	/// or Land goes to rollOut.
	/// </summary>
	private void AddOverlay(int ID, float x, float z, float heightOffset = 0, OverlayType type = OverlayType.Water)
	{
		if(type == OverlayType.Water)
		{
			islandOuts[ID].xOut.Add(x);
			islandOuts[ID].xOut.Add(z);
			islandOuts[ID].xOut.Add(heightOffset);
		}
		else if(type == OverlayType.Land)
		{
			islandOuts[ID].checkOut.Add(x);
			islandOuts[ID].checkOut.Add(z);
			islandOuts[ID].checkOut.Add(heightOffset);
		}
		else
		{
			islandOuts[ID].rollOut.Add(x);
			islandOuts[ID].rollOut.Add(z);
			islandOuts[ID].rollOut.Add(heightOffset);
		}
	}
	/// <summary>
	/// Creates one quad per stored triple at y = 0.26 plus its offset, turning the stored x, z,
	/// offset order into Vector3(x, y, z). Land quads sit a further 0.01 higher than a Water quad
	/// in the same cell.
	/// </summary>
	private void drawOverlays(int ID)
	{
		int stride = 3;

		if(showRolls == true)
		{
			for(int i = 0; i < islandOuts[ID].rollOut.Count; i += stride)
			{
				outUI.Add(Instantiate(references.quad) as GameObject);
				GameObject cur = outUI[outUI.Count-1];
				cur.transform.position = new Vector3(islandOuts[ID].rollOut[i], 0.26f+islandOuts[ID].rollOut[i+2], islandOuts[ID].rollOut[i+1]);
				cur.GetComponent<MeshRenderer>().sharedMaterial = references.shouldBeWaterMaterial;
			}
		}
		else
		{		
			for(int i = 0; i < islandOuts[ID].xOut.Count; i += stride)
			{
				outUI.Add(Instantiate(references.quad) as GameObject);
				GameObject cur = outUI[outUI.Count-1];
				cur.transform.position = new Vector3(islandOuts[ID].xOut[i], 0.26f+islandOuts[ID].xOut[i+2], islandOuts[ID].xOut[i+1]);
				cur.GetComponent<MeshRenderer>().sharedMaterial = references.shouldBeWaterMaterial;
			}
			for(int i = 0; i < islandOuts[ID].checkOut.Count; i += stride)
			{
				outUI.Add(Instantiate(references.quad) as GameObject);
				GameObject cur = outUI[outUI.Count-1];
				cur.transform.position = new Vector3(islandOuts[ID].checkOut[i], 0.26f+islandOuts[ID].checkOut[i+2]+0.01f, islandOuts[ID].checkOut[i+1]);
				cur.GetComponent<MeshRenderer>().sharedMaterial = references.shouldBeLandMaterial;
			}
		}
	}
	/// <summary>
	/// Without this before drawOverlays, quads from the previous draw would stay in the scene
	/// alongside the new ones.
	/// </summary>
	public void ClearOverlays()
	{
		for(int i = 0; i < outUI.Count; i++)
			Destroy(outUI[i]);
		outUI.Clear();
	}

	/// <summary>
	/// Grid lookup that returns 0 for any cell outside size instead of indexing out of range.
	/// </summary>
	private int treeCheck(int x, int z)
	{
		if(x < 0 || z < 0 || x >= size.x || z >= size.z)
			return 0;
		return treeMap[x, z];
	}

	private Piece.PieceState newPieceState(Vector3i pos, Vector3i dir)
	{
		return newPieceState(pos.x, pos.y, pos.z, dir.x, dir.y, dir.z);
	}
	private Piece.PieceState newPieceState(Piece.PieceState PS)
	{
		return newPieceState(PS.position.x, PS.position.y, PS.position.z, PS.direction.x, PS.direction.y, PS.direction.z);
	}
	/// <summary>
	/// Builds a new PieceState from raw components; the other two overloads delegate here.
	/// </summary>
	private Piece.PieceState newPieceState(int x, int y, int z, int dx, int dy, int dz)
	{
		Piece.PieceState ret = new Piece.PieceState();
		ret.position = new Vector3i(x, y, z);
		ret.direction = new Vector3i(dx, dy, dz);
		return ret;
	}

	/// <summary>
	/// Runs the search once per tree: every other tree becomes a stump, the player's walkable area
	/// is flooded, and each push into a tree from that area starts a doMove3_exits recursion. The
	/// board is rewound to origStep after each tree, and the loop ends once every tree position is
	/// in seen.
	/// </summary>
	private void doMove3_exits_prep()
	{
		HashSet<int> seen = new HashSet<int>();
		int origStep = history.GetCurrentStateChangeGroupIndex();
		treeMap = new int[size.x, size.z];
		for(int i = 0; i < simulator.island.board.Count; i++)
		{
			Piece p = simulator.island.board[i];
			if(p.type == PieceType.Tree) {
				treeMap[p.position.x - min.x, p.position.z - min.z] = ((p.height-1)>>2);
			}
		}
		instrMap = new List<Piece.PieceState>[size.x, size.z];
		for(int x = 0; x < size.x; x++) {
			for(int z = 0; z < size.z; z++) {
				instrMap[x, z] = new List<Piece.PieceState>();
			}
		}
		for(int i = 0; i < simulator.island.board.Count; i++)
		{
			Piece p = simulator.island.board[i];
			if(p.type == PieceType.Tree) {
				int x, z;
				x = p.position.x - min.x;
				z = p.position.z - min.z;
				// For a tree of length k, the cells 1..k away on each side are reached by pushing
				// from the opposite side; e.g. length 2 at local (10,4) lists a push from (9,4) in
				// +x at both (11,4) and (12,4). These positions are local, not world.
				for(int k = ((p.height-1)>>2); k > 0; k--) {
					instrMap[x + k, z].Add(newPieceState(x-1, 0, z,  1,0,0));
					instrMap[x - k, z].Add(newPieceState(x+1, 0, z, -1,0,0));
					instrMap[x, z + k].Add(newPieceState(x, 0, z-1, 0,0, 1));
					instrMap[x, z - k].Add(newPieceState(x, 0, z+1, 0,0,-1));
				}
			}
		}

		// for each tree stump, だみを かわりに いれる
		while(true)
		{
			List<TreeLog> trees = new List<TreeLog>();
			for(int i = 0; i < simulator.island.board.Count; i++)
			{
				Piece p = simulator.island.board[i];
				if(p.type == PieceType.Tree)
					trees.Add((TreeLog)p);
			}
			int idx;
			// Picks the first tree whose position is not yet in seen.
			for(idx = 0; idx < trees.Count; idx++)
			{
				int hash = positionToInt(trees[idx].position);
				if(!seen.Contains(hash))
				{
					seen.Add(hash);
					break;
				}
			}
			if(idx >= trees.Count)
				break;
			for(int i = 0; i < trees.Count; i++)
			{
				if(i != idx)
					simulator.ReplaceWithStump(trees[i]);
			}
			states.Clear();
			// This tree's output lists sit at index pieceOut.Count-1, passed to doMove3_exits as
			// id.
			pieceOut.Add(new List<Piece.PieceState>());
			pushoffOut.Add(new List<Vector3i>());

			// Top height per cell, with the tallest piece winning; typeMap codes 1 log, 2 tree of
			// height 5, 3 raft, 4 other tree; dirMap is 3 for a log whose height is not 2, else 2
			// when its direction has an x component and 1 otherwise.
			int[,] blockMap, typeMap, dirMap;
			blockMap = new int[size.x, size.z];
			typeMap = new int[size.x, size.z];
			dirMap = new int[size.x, size.z];
			for(int i = 0; i < simulator.island.board.Count; i++)
			{
				Piece p = simulator.island.board[i];
				if(!p.IsPhysical() || p.type == PieceType.Player)
					continue;
				int type = 0;
				if(p.type == PieceType.Log)
					type = 1;
				else if(p.type == PieceType.Tree) {
					if(p.height == 5)
						type = 2;
					else type = 4;
				} else if(p.type == PieceType.Raft)
					type = 3;
				int height = p.position.y + p.height;
				int max = p.bounds.max.x;
				int max2 = p.bounds.max.z;
				for(int x = p.bounds.min.x; x <= max; x++)
				{
					int x2 = x-min.x;
					for(int z = p.bounds.min.z; z <= max2; z++)
					{
						int z2 = z-min.z;
						if(blockMap[x2, z2] < height)
						{
							blockMap[x2, z2] = height;
							if(type != 0)
							{
								typeMap[x2, z2] = type;
								if(type == 1)
								{
									if(p.height != 2)
										dirMap[x2, z2] = 3;
									else
										dirMap[x2, z2] = p.direction.x*p.direction.x+1;
								}
							}
						}
					}
				}
			}

			// Breadth-first flood over the cells the player can walk to under canStep.
			bool[,] seenLoc = new bool[size.x, size.z];
			Queue<Coord> queue = new Queue<Coord>();
			queue.Enqueue(new Coord(simulator.player.position.x - min.x, simulator.player.position.z - min.z));
			seenLoc[simulator.player.position.x - min.x, simulator.player.position.z - min.z] = true;
			while(queue.Count > 0)
			{
				Coord cur = queue.Dequeue();
				int curHeight = blockMap[cur.x, cur.z];
				for(int dir = 0; dir < 4; dir++)
				{
					int nx = cur.x + DIR[dir*2];
					int nz = cur.z + DIR[dir*2+1];
					if(nx < 0 || nx >= size.x || nz < 0 || nz >= size.z)
						continue;
					int nextHeight = blockMap[nx, nz];
					if(canStep(curHeight, nextHeight, dirMap[cur.x, cur.z], dirMap[nx, nz], dir))
					{
						if(!seenLoc[nx, nz])
						{
							queue.Enqueue(new Coord(nx, nz));
							seenLoc[nx, nz] = true;
						}
					}
					else if(typeMap[nx, nz] == 2 || typeMap[nx, nz] == 4)
					{
						// A blocked step into a tree cell is tried as a push: the player is placed
						// on the near cell facing it, the push is applied, and doMove3_exits
						// continues at depth 1 with origin set to the tree cell, so that tree is
						// not offered again as a raft push.
						Piece.PieceState step;
						step = new Piece.PieceState();
						step.position = new Vector3i(cur.x + min.x, blockMap[cur.x, cur.z], cur.z + min.z);
						switch(dir)
						{
						case 0: step.direction = Vector3i.forward; break;
						case 1: step.direction = Vector3i.right; break;
						case 2: step.direction = Vector3i.back; break;
						case 3: step.direction = Vector3i.left; break;
						}
						if(instrList.Count <= 0)
							instrList.Add(new Piece.PieceState());
						instrList[0] = step;
						simulator.TeleportPlayerTo(step);
						int stage = history.GetCurrentStateChangeGroupIndex();
						simulator.ImmediatelyInput(step.direction, false);
						doMove3_exits(1, pieceOut.Count-1, positionToInt(cur.x+step.direction.x, 0, cur.z+step.direction.z));
						rewindTo(stage);
					}
				}
			}

			rewindTo(origStep);
		}
	}
	/// <summary>
	/// Undoes history groups until the current index equals stepNum; nothing happens when it is
	/// already at or below it.
	/// </summary>
	private void rewindTo(int stepNum)
	{
		for(int i = history.GetCurrentStateChangeGroupIndex() - stepNum; i > 0; i--)
			history.Undo(true);
	}
	/// <summary>
	/// Depth-first search over log pushes: each call rebuilds the height, type and direction grids,
	/// records raft candidates, floods the walkable area and recurses on every log the player can
	/// push. A branch stops at searchDepth, when the player's island uid differs from the start
	/// island, or on a board hash already seen for this tree.
	/// </summary>
	private void doMove3_exits(int depth=0, int id=0, int origin=0)
	{
		if(depth >= searchDepth)
			return;
		if(simulator.island.id.uid != startIslandID)
			return;
		islandHash h = islandToHash();
		if(states.Contains(h))
			return;
		states.Add(h);
		int[,] blockMap, typeMap, dirMap;
		blockMap = new int[size.x, size.z];
		typeMap = new int[size.x, size.z];
		dirMap = new int[size.x, size.z];
		for(int i = 0; i < simulator.island.board.Count; i++)
		{
			Piece p = simulator.island.board[i];
			if(!p.IsPhysical() || p.type == PieceType.Player)
				continue;
			int type = 0;
			if(p.type == PieceType.Log)
				type = 1;
			else if(p.type == PieceType.Tree) {
				if(p.height == 5)
					type = 2;
				else type = 4;
			} else if(p.type == PieceType.Raft)
				type = 3;

			// pout gives each piece its min corner and a length in position.y (1 for non-logs), so
			// it fills cells from that corner along its axis rather than its whole bounds.
			Piece.PieceState pout;
			pout = new Piece.PieceState();
			pout.position = new Vector3i(p.bounds.min.x, type == 1 ? ((Log)p).length : 1, p.bounds.min.z);
			pout.direction = new Vector3i(p.direction.x, p.direction.y, p.direction.z);
			// Logs on the ground are recorded once per tree run for pieceOutMap.
			if(type == 1 && p.position.y == 0 && !pieceOut[id].Contains(pout))
				pieceOut[id].Add(pout);
			int height = p.position.y + p.height;
			// Cells are filled from the far end back to the min corner; dir is 1 for a direction
			// with an x component, stepping along x, else along z.
			for(int i2 = pout.position.y-1; i2 >= 0; i2--)
			{
				int dir = pout.direction.x*pout.direction.x;
				int x = pout.position.x-min.x+dir*i2;
				int z = pout.position.z-min.z+(dir^1)*i2;
				if(blockMap[x, z] < height)
				{
					blockMap[x, z] = height;
					if(type != 0)
					{
						typeMap[x, z] = type;
						if(type == 1)
						{
							if(p.height != 2)
								dirMap[x, z] = 3;
							else
								dirMap[x, z] = dir+1;
							// A log cell with an empty neighbour, judged on blockMap as filled so
							// far, is recorded once in pushoffOut.
							if(blockMap[x-1, z] <= 0 || blockMap[x+1, z] <= 0 || blockMap[x, z-1] <= 0 || blockMap[x, z+1] <= 0)
							{
								Vector3i preventDuplicate = new Vector3i(x, 0, z);
								if(!pushoffOut[id].Contains(preventDuplicate))
									pushoffOut[id].Add(preventDuplicate);
							}
						}
					}
				}
			}
		}

		// Raft candidates: a cell with a lying log, plus a push from instrMap whose felled tree
		// reaches that cell along the same axis and is not the tree this run started from. The
		// candidate is the pushes so far plus that push, moved to world coordinates with y taken
		// from blockMap at the push position.
		for(int x = 0; x < size.x; x++)
			for(int z = 0; z < size.z; z++)
				if(typeMap[x, z] == 1 && dirMap[x, z] != 3)
				{
					for(int i = 0; i < instrMap[x, z].Count; i++)
					{
						int instrDir = (dirMap[x, z]==2 ? 1 : 0);
						if(instrDir == (instrMap[x, z][i].direction.x != 0 ? 1 : 0) &&
						   origin != positionToInt(instrMap[x, z][i].position+instrMap[x, z][i].direction))
						{
							int j = maybeRafts.Count;
							maybeRafts.Add(new List<Piece.PieceState>());
							for(int k = 0; k < depth; k++)
								maybeRafts[j].Add(instrList[k]);
							Vector3i adj = new Vector3i(0, blockMap[instrMap[x, z][i].position.x, instrMap[x, z][i].position.z], 0);
							maybeRafts[j].Add(newPieceState(instrMap[x, z][i].position+min+adj, instrMap[x, z][i].direction));
							maybeRafts2.Add(new Coord(x+min.x, z+min.z));
						}
					}
				}
		bool[,] seenLoc = new bool[size.x, size.z];
		Queue<Coord> queue = new Queue<Coord>();
		queue.Enqueue(new Coord(simulator.player.position.x - min.x, simulator.player.position.z - min.z));
		seenLoc[simulator.player.position.x - min.x, simulator.player.position.z - min.z] = true;
		while(queue.Count > 0)
		{
			Coord cur = queue.Dequeue();
			int curHeight = blockMap[cur.x, cur.z];
			for(int dir = 0; dir < 4; dir++)
			{
				int nx = cur.x + DIR[dir*2];
				int nz = cur.z + DIR[dir*2+1];
				if(nx < 0 || nx >= size.x || nz < 0 || nz >= size.z)
					continue;
				int nextHeight = blockMap[nx, nz];
				if(canStep(curHeight, nextHeight, dirMap[cur.x, cur.z], dirMap[nx, nz], dir))
				{
					if(!seenLoc[nx, nz])
					{
						queue.Enqueue(new Coord(nx, nz));
						seenLoc[nx, nz] = true;
					}
				}
				else
				{
					// A tall log (top above 2) beside empty ground records that ground cell as a
					// drop-off.
					if(typeMap[cur.x, cur.z] == 1 && blockMap[cur.x, cur.z] > 2 && blockMap[nx, nz] == 0)
					{
						dropOff.Add(new Coord(nx+min.x, nz+min.z));
					}
					// Blocked by a log: try pushing it, recurse one level deeper, then undo.
					if(typeMap[nx, nz] == 1)
					{
						Piece.PieceState step;
						step = new Piece.PieceState();
						step.position = new Vector3i(cur.x + min.x, blockMap[cur.x, cur.z], cur.z + min.z);
						switch(dir)
						{
						case 0: step.direction = Vector3i.forward; break;
						case 1: step.direction = Vector3i.right; break;
						case 2: step.direction = Vector3i.back; break;
						case 3: step.direction = Vector3i.left; break;
						}
						if(instrList.Count <= depth)
							instrList.Add(new Piece.PieceState());
						instrList[depth] = step;
						simulator.TeleportPlayerTo(step);
						int stage = history.GetCurrentStateChangeGroupIndex();
						simulator.ImmediatelyInput(step.direction, false);
						doMove3_exits(depth+1, id, origin);
						rewindTo(stage);
					}
				}
			}
		}
	}

	/// <summary>
	/// Replays the first len entries of instrList from the board at the start of solve and renders
	/// them as text: per push, the shortest walk to the push cell as U/R/D/L letters, then an
	/// arrow, e.g. "UUR[&gt;] L[^] ". It returns the text so far plus "[x]" once a push cell is
	/// unreachable, and leaves the board after the last push for the caller to rewind.
	/// </summary>
	private string printInstrList(int len)
	{
		for(int i = history.GetCurrentStateChangeGroupIndex() - startCount; i > 0; i--)
			history.Undo(true);
		string ret = "";
		for(int i = 0; i < len; i++)
		{
			// Same grids as the search, built over every physical piece, with landMap kept
			// alongside.
			int[,] blockMap = new int[size.x, size.z];
			bool[,] landMap = new bool[size.x, size.z];
			int[,] slopeMap = new int[size.x, size.z];
			for(int j = 0; j < simulator.island.board.Count; j++)
			{
				Piece p = simulator.island.board[j];
				if(!p.IsPhysical())
					continue;
				bool isLog = (p.type == PieceType.Log);
				bool isLand = isLog || p.type == PieceType.Raft || p.type == PieceType.Tree;

				int height = p.position.y + p.height;
				int max = p.bounds.max.x;
				int max2 = p.bounds.max.z;
				for(int x = p.bounds.min.x; x <= max; x++)
				{
					int x2 = x-min.x;
					for(int z = p.bounds.min.z; z <= max2; z++)
					{
						int z2 = z-min.z;
						if(blockMap[x2, z2] < height)
						{
							blockMap[x2, z2] = height;
							if(isLand)
							{
								landMap[x2, z2] = true;
								if(isLog)
								{
									if(p.height != 2)
										slopeMap[x2, z2] = 3;
									else
										slopeMap[x2, z2] = p.direction.x*p.direction.x+1;
								}
							}
						}
					}
				}
			}

			bool[,] seenLoc = new bool[size.x, size.z];
			Queue<Coord> queue = new Queue<Coord>();
			Queue<string> pathMade = new Queue<string>();
			queue.Enqueue(new Coord(simulator.player.position.x - min.x, simulator.player.position.z - min.z));
			pathMade.Enqueue("");
			seenLoc[simulator.player.position.x - min.x, simulator.player.position.z - min.z] = true;
			string flatpath = "";
			bool found = false;
			while(queue.Count > 0)
			{
				Coord cur = queue.Dequeue();
				flatpath = pathMade.Dequeue();
				int curHeight = blockMap[cur.x, cur.z];
				if(cur.x == instrList[i].position.x - min.x && cur.z == instrList[i].position.z - min.z)
				{
					found = true;//just need shortest path, we're recreating BFS here after all
					break;
				}
				for(int dir = 0; dir < 4; dir++)
				{
					int nx = cur.x + DIR[dir*2];
					int nz = cur.z + DIR[dir*2+1];
					if(nx < 0 || nx >= size.x || nz < 0 || nz >= size.z)
						continue;
					int nextHeight = blockMap[nx, nz];
					if(!canStep(curHeight, nextHeight, slopeMap[cur.x, cur.z], slopeMap[nx, nz], dir))
						continue;
					if(!seenLoc[nx, nz])
					{
						queue.Enqueue(new Coord(nx, nz));
						// Each queued cell carries its path string, so the string dequeued with
						// the target is a shortest walk.
						pathMade.Enqueue(flatpath + "URDL"[dir]);
						seenLoc[nx, nz] = true;
					}
				}
			}
			if(!found)
				return ret + "[x]";
			ret += flatpath;
			if(instrList[i].direction.z == 1)
				ret += "[^] ";
			else if(instrList[i].direction.z == -1)
				ret += "[v] ";
			else if(instrList[i].direction.x == 1)
				ret += "[>] ";
			else if(instrList[i].direction.x == -1)
				ret += "[<] ";
			// The player is placed on the push cell and the push applied, so the next walk is
			// planned on the resulting board.
			simulator.TeleportPlayerTo(instrList[i]);
			simulator.ImmediatelyInput(instrList[i].direction, false);
		}
		return ret;
	}
	/// <summary>
	/// Whether a step from a cell of top h1 and log code d1 to a neighbour of h2 and d2 in
	/// direction n is allowed. Empty cells (h2 0) are never entered, any step down is allowed and a
	/// climb of more than 1 is not. Codes 1 and 2 mark a lying log: on either cell, code 1 blocks
	/// odd n (±x) and code 2 blocks even n (±z) for level or upward steps; e.g. h1 1, h2 2, d2 1, n
	/// 1 is refused.
	/// </summary>
	private bool canStep(int h1, int h2, int d1, int d2, int n)
	{
		if(h2 == 0)
			return false;
		if(h2-h1 < 0)
			return true;
		if(h2-h1 > 1)
			return false;
		if((d1 & 1) == (int)(n & 1) && ((d1+1)>>1) == 1)
			return false;
		if((d2 & 1) == (int)(n & 1) && ((d2+1)>>1) == 1)
			return false;
		return true;
	}
	private int positionToInt(int x, int y, int z)
	{
		return positionToInt(new Vector3i(x,y,z));
	}
	/// <summary>
	/// Flattens a world position into an index within the padded box, x fastest, then z, then y;
	/// e.g. size (10, 6, 8) and pos-min (2, 1, 3) give 1*80 + 3*10 + 2 = 112.
	/// </summary>
	private int positionToInt(Vector3i pos)
	{
		pos -= min;
		return pos.y*size.x*size.z + pos.z*size.x + pos.x;
	}
	/// <summary>
	/// Encodes the player position and up to eight log, raft or tree pieces in board order; each
	/// packs (positionToInt+1)&lt;&lt;4, orientation o&lt;&lt;2 (2 unless height is 2, else 1 with
	/// an x direction, 0 otherwise) and its length. Sorting makes the key independent of board
	/// order, with unused slots sorted first; e.g. index 112, o 1, length 2 gives 113&lt;&lt;4 | 4
	/// | 2 = 1814.
	/// </summary>
	private islandHash islandToHash()
	{
		int count = 0;
		int[] logStates = new int[8];
		for(int i = 0; i < simulator.island.board.Count; i++)
		{
			Piece p = simulator.island.board[i];
			if(p.type == PieceType.Log || p.type == PieceType.Raft || p.type == PieceType.Tree)
			{
				// A raft off the ground sets foundRaft and ends hashing at once.
				if(p.type == PieceType.Raft && p.position.y > 0)
				{
					foundRaft = true;
					return new islandHash();
				}
				int o;
				if(p.height != 2)
					o = 2;
				else
					o = p.direction.x*p.direction.x;
				int loginfo;
				if(p.type == PieceType.Log)
					loginfo = ((Log)p).length;
				else if(p.type == PieceType.Tree)
					loginfo = ((p.height-1)>>2);
				else
					loginfo = 0;
				logStates[count] = (positionToInt(p.position)+1)<<4 | (o<<2) | loginfo;
				count++;
				if(count >= 8)
					break;
			}
		}
		System.Array.Sort(logStates);
		return new islandHash(positionToInt(simulator.player.position), logStates[0], logStates[1], logStates[2], logStates[3], logStates[4], logStates[5], logStates[6], logStates[7]);
	}

	/// <summary>
	/// Milliseconds since the Unix epoch in UTC, used for the elapsed time reported by finishSolve.
	/// </summary>
	double getTime()
	{
		double sinceEpoch = (DateTime.UtcNow - new DateTime(1970,1,1)).TotalMilliseconds;
		return sinceEpoch;
	}
	/// <summary>
	/// true turns the Unity logger off, false turns it back on.
	/// </summary>
	void mute(bool M = true)
	{
		Debug.unityLogger.logEnabled = !M;
	}
	/// <summary>
	/// Logs msg even while muted, by enabling the logger for this one call and muting again
	/// afterwards.
	/// </summary>
	void SHOUT<T>(T msg)
	{
		if(Debug.unityLogger.logEnabled)
			Debug.Log(msg);
		else
		{
			mute(false);
			Debug.Log(msg);
			mute(true);
		}
	}
}
