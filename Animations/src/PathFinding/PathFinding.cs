/*
 * Finds walking routes and reachable regions over the board's platforms using a best-first search
 * ordered by a SortedSet of Cell values. Route runs a self-contained A* search on each call.
 * RouteWithLeftovers and MakeLeftovers keep cells, open and closed in static fields, so a later
 * call can reuse or continue an earlier exploration; Reset must run before the first of those
 * calls, since only Reset creates the collections. BridgeBounds and ConnectedIslands reuse the
 * same cell machinery as flood fills that stop at Land, and CanReachLandFrom searches jump
 * sequences toward another island's land. UnravelRoute turns the parent links stored in cells into
 * the returned list of positions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace PathFinding {
	public static class PathFinding {
		/// <summary>
		/// A search node holds a position (with y set to the top of the platform under it), the
		/// position it was reached from, the step direction and that platform. In the routing
		/// searches, heuristic is (distanceFromStart + estimatedDistanceToFinish) * 10 plus small
		/// penalties, and it is the main ordering key.
		/// </summary>
		private struct Cell {
			public int heuristic;
			public int distanceFromStart;
			public int estimatedDistanceToFinish;
			public Vector3i parent;
			public Vector3i position;
			public Vector3i direction;
			public Piece platform;

			/// <summary>
			/// Returns a copy retargeted to finish: estimatedDistanceToFinish becomes the x/z
			/// Manhattan distance to finish, and heuristic shifts by ten times the change in that
			/// estimate. Example: old estimate 4, heuristic 75, new estimate 7 gives heuristic 75 +
			/// 30 = 105. Any climb or rock penalty already in heuristic carries over.
			/// </summary>
			public Cell SetHeuristicTo(Vector3i finish) {
				int distanceFromStart = this.distanceFromStart;
				int estimatedDistanceToFinish = this.estimatedDistanceToFinish;
				int newEstimated = Mathf.Abs(this.position.x - finish.x) + Mathf.Abs(this.position.z - finish.z);
				int heuristic = this.heuristic;
				Vector3i parent = this.parent;
				Vector3i position = this.position;
				Vector3i direction = this.direction;
				Piece platform = this.platform;
				return new Cell {
					distanceFromStart = distanceFromStart,
					estimatedDistanceToFinish = newEstimated,
					heuristic = heuristic + (newEstimated - estimatedDistanceToFinish) * 10,
					parent = parent,
					position = position,
					direction = direction,
					platform = platform
				};
			}

			/// <summary>
			/// Orders every open set. SortedSet treats a comparison of 0 as a duplicate and ignores
			/// the Add, so after heuristic and distanceFromStart this comparer breaks ties on
			/// position, direction and platform, letting distinct cells with equal cost coexist.
			/// Among equal heuristics, the smaller distanceFromStart comes first.
			/// </summary>
			public class CompareByEstimatedTotalDistance : Comparer<Cell> {
				public override int Compare(Cell x, Cell y) {
					int comparison = Comparer<int>.Default.Compare(x.heuristic, y.heuristic);
					if (comparison != 0) return comparison;
					comparison = Comparer<int>.Default.Compare(x.distanceFromStart, y.distanceFromStart);
					if (comparison != 0) return comparison;
					comparison = Comparer<int>.Default.Compare(x.position.GetHashCode(), y.position.GetHashCode());
					if (comparison != 0) return comparison;
					comparison = Comparer<int>.Default.Compare(x.direction.GetHashCode(), y.direction.GetHashCode());
					if (comparison != 0) return comparison;
					return x.platform.GetInstanceID() - y.platform.GetInstanceID();
				}
			}
		}
		/// <summary>
		/// Default iteration cap for RouteWithLeftovers when -1 is passed, and the fixed cap for
		/// Route, BridgeBounds and ConnectedIslands.
		/// </summary>
		private const int MAX_ROUTE_ITERATIONS = 1000;
		/// <summary>
		/// Longest chain UnravelRoute will follow before giving up with null.
		/// </summary>
		private const int MAX_ROUTE_LENGTH = 1000;
		/// <summary>
		/// Default time budget in seconds, measured against Time.realtimeSinceStartup.
		/// </summary>
		private const float MAX_ROUTE_TIME = 0.5f;

		/// <summary>
		/// cells maps each AtWater key to the latest cell stored for it and holds the parent links.
		/// open holds cells awaiting expansion. closed holds expanded (position, arrival direction)
		/// pairs, so a tile can still be expanded again when it is entered from another direction.
		/// </summary>
		private static Dictionary<Vector3i, Cell> cells;
		private static SortedSet<Cell> open;
		private static HashSet<(Vector3i position, Vector3i direction)> closed;

		/// <summary>
		/// freshPath makes the next RouteWithLeftovers call seed the start cell; iterations counts
		/// expansions across calls until Reset.
		/// </summary>
		private static bool freshPath = true;
		private static int iterations = 0;
		/// <summary>
		/// Discards all stored exploration and restarts the expansion count, so the next
		/// RouteWithLeftovers call seeds a new start cell.
		/// </summary>
		public static void Reset() {
			cells = new Dictionary<Vector3i, Cell>();
			open = new SortedSet<Cell>(new Cell.CompareByEstimatedTotalDistance());
			closed = new HashSet<(Vector3i position, Vector3i direction)>();
			iterations = 0;
			freshPath = true;
		}

		/// <summary>
		/// Expands from start with no target (aimless, with finish equal to start), filling the
		/// shared cells and open set for later calls to reuse; the result is discarded.
		/// </summary>
		public static void MakeLeftovers(Vector3i start, float maxTimeAllowed = -1, int maxIterationsAllowed = -1) {
			RouteWithLeftovers(start, start, null, false, maxTimeAllowed, maxIterationsAllowed, true);
		}

		/// <param name="strict">Strict means destination must be an exact match rather than just adjacent.</param>
		/// <param name="timeLimit">Pass -1 for the default.</param>
		/// <param name="iterationLimit">Pass -1 for the default.</param>
		/// <param name="aimless">Aimless means don't bother searching for a good answer.
		/// No answer: just add to leftovers.</param>
		public static List<Vector3i> RouteWithLeftovers(Vector3i start, Vector3i finish, List<Vector3i> route = null, bool strict = false, float timeLimit = -1, int iterationLimit = -1, bool aimless = false) {
			Simulator simulator = Globals.simulator;
			Board board = simulator.board;
			if (timeLimit == -1)
				timeLimit = MAX_ROUTE_TIME;
			if (iterationLimit == -1)
				iterationLimit = MAX_ROUTE_ITERATIONS;
			if(route != null)
				route.Clear();
			// start == finish is accepted only when aimless, which is how MakeLeftovers calls
			// this.
			if(start == finish && !aimless)
				return null;
			// In non-strict mode, a finish one cardinal step away counts as already reached, so
			// there is no route to build.
			if(!strict && (start - finish).AtWater().IsCardinal())
				return null;
			if (!board.GetPhysicalPieceAtFlat(start))
				return null;
			if (!board.GetPhysicalPieceAtFlat(finish))
				return null;
			Piece platform = board.GetPhysicalPieceBelow(start);
			if (!platform)
				return null;

			float startTime = Time.realtimeSinceStartup;
			// The first call after Reset seeds the open set with the start cell; later calls skip
			// seeding and build on whatever earlier calls left.
			if (freshPath) {
				cells[start.AtWater()] = new Cell {
					parent = start.AtWater(),
					position = start,
					platform = platform
				};
				open.Add(cells[start.AtWater()]);
				freshPath = false;
			} else {
				// An earlier exploration may already hold the answer: strict needs a cell at
				// finish's key, and non-strict needs any cell one cardinal step from finish, with
				// finish then appended to the route. UnravelRoute follows parent links until it
				// reaches this call's start.
				if(strict && cells.ContainsKey(finish.AtWater()))
					return UnravelRoute(start.AtWater(), finish.AtWater(), cells, route);

				if (!strict) {
					foreach (Cell cell in cells.Values) {
						if ((cell.position - finish).AtWater().IsCardinal())
							return UnravelRoute(start.AtWater(), cell.position.AtWater(), cells, route, finish);
					}
				}

				// Every stored cell is retargeted to the new finish and the open set is rebuilt,
				// because SortedSet cannot re-sort entries whose keys changed. The keys are copied
				// to a list because assigning into the dictionary while enumerating its own keys
				// would invalidate the enumerator.
				List<Vector3i> keys = new List<Vector3i>(cells.Keys);
				for (int i = keys.Count - 1; i >= 0; i--) {
					cells[keys[i]] = cells[keys[i]].SetHeuristicTo(finish);
				}
				SortedSet<Cell> newOpen = new SortedSet<Cell>(new Cell.CompareByEstimatedTotalDistance());
				foreach (Cell cell in open) {
					newOpen.Add(cell.SetHeuristicTo(finish));
				}
				open = newOpen;
			}

			while(open.Count != 0) {
				// Exceeding the time budget returns null but leaves open, cells and closed in
				// place, so the next call resumes where this one stopped.
				if (timeLimit > 0 && Time.realtimeSinceStartup - startTime > timeLimit) {
					return null;
				}

				Cell current = open.Min;
				int currentSize = open.Count;
				open.Remove(current);
				// Remove locates the element through the comparer; if the count is unchanged, the
				// log reports it.
				if (open.Count == currentSize) {
					Debug.LogError("First element was not removed");
				}

				closed.Add((current.position.AtWater(), current.direction));

				// When a neighbour satisfies the target, the return waits until all four
				// directions are processed, so their cells are stored first.
				bool foundAimlessGoal = false;
				Vector3i aimlessGoal = new Vector3i();

				foreach(Vector3i dir in Vector3i.cardinals) {
					Vector3i newPosition = current.position + dir;
					if(closed.Contains((newPosition.AtWater(), dir)))
						continue;

					// Searches downward from two units above the neighbour for a platform;
					// newPosition then takes that platform's top y.
					Piece newPlatform = board.GetPhysicalPieceBelow(newPosition + Vector3i.up * 2);
					if (!newPlatform) {
						continue;
					}
					newPosition.y = newPlatform.top.y;

					// The search never steps back onto the start tile.
					if(newPosition == start) {
						continue;
					}

					if (current.platform == newPlatform || simulator.CanPlayerMoveBetweenPlatforms(dir, current.platform, newPlatform)) {
						// The goal test runs before the warp-point and headroom checks below.
						// Strict needs the neighbour's AtWater key to equal finish's; non-strict
						// accepts a neighbour one cardinal step from finish and later appends
						// finish itself.
						if (!foundAimlessGoal && !aimless) {
							if (strict) {
								if (newPosition.AtWater() == finish.AtWater()) {
									foundAimlessGoal = true;
									aimlessGoal = finish;
								}
							} else {
								if ((newPosition - finish).AtWater().IsCardinal()) {
									foundAimlessGoal = true;
									aimlessGoal = newPosition;
								}
							}
						}
						if (newPlatform.type == PieceType.WarpPoint && newPosition == newPlatform.top) {
							// WarpPoints are a weird nested piece type where when you're on top of them you're not actually
							// standing on them but instead on the Land underneath.
							continue;
						}
						// Skips tiles where a piece occupies the space spanning the player's
						// height above the platform top.
						if (board.GetPhysicalPieceIntersecting(newPosition + Vector3i.up * simulator.player.height, simulator.player.height)) {
							continue;
						}

						// Example cost: distance from start 3 and estimate 4 give 70. Stepping up
						// adds 5 and a Rock or Obstacle platform adds 1, so a climb onto a rock
						// scores 76, and flat ground wins among equal-length paths.
						int newEstimated = Mathf.Abs(newPosition.x - finish.x) + Mathf.Abs(newPosition.z - finish.z);
						// A new cell is stored when the key is unseen, or when the stored cell's
						// estimate is smaller than the new one; otherwise the existing cell and
						// its parent link stay.
						if ((!cells.ContainsKey(newPosition.AtWater()) || cells[newPosition.AtWater()].estimatedDistanceToFinish < newEstimated)) {
							int newDistanceFromStart = current.distanceFromStart + 1;
							int newTotalDistance = newDistanceFromStart + newEstimated;
							int newHeuristic = newTotalDistance * 10 + (newPosition.y > current.position.y ? 5 : 0);
							if (newPlatform.type == PieceType.Rock || newPlatform.type == PieceType.Obstacle) {
								newHeuristic += 1;
							}
							Cell newCell = new Cell {
								distanceFromStart = newDistanceFromStart,
								estimatedDistanceToFinish = newEstimated,
								heuristic = newHeuristic,
								parent = current.position,
								position = newPosition,
								direction = dir,
								platform = newPlatform
							};
							open.Add(newCell);
							// cells keeps the latest cell for the key, which is what UnravelRoute
							// follows; an older copy for the same key may remain in open.
							cells[newPosition.AtWater()] = newCell;
						}
					}
				}

				// Returns only when the goal's key is present in cells, since UnravelRoute starts
				// its walk from that entry.
				if(foundAimlessGoal && cells.ContainsKey(aimlessGoal.AtWater())) {
					if (strict)
						return UnravelRoute(start.AtWater(), aimlessGoal.AtWater(), cells, route);
					else
						return UnravelRoute(start.AtWater(), aimlessGoal.AtWater(), cells, route, finish);
				}

				// iterations is static and post-incremented. With the default limit 1000 and a
				// fresh Reset, the check fails while the old value is 0 to 1000 and returns null
				// on the 1002nd expansion since Reset. Aimless runs stop without logging.
				if(iterations++ > iterationLimit) {
					if(!aimless) {
						Debug.LogError($"Abandoning route finding: iterated {iterations} times");
					}
					return null;
				}
			}

			// The open set emptied: every reachable cell was expanded without meeting the target.
			return null;
		}

		public static List<Vector3i> Route(Vector3i start, Vector3i finish, List<Vector3i> route = null, bool strict = false) {
			// Uses its own collections on each call, with no time limit and a fixed iteration cap.
			// strict only changes how the neighbour's platform is found, because the goal test
			// here always requires an exact AtWater match with finish.
			Simulator simulator = Globals.simulator;
			Board board = simulator.board;
			if(route != null)
				route.Clear();

			if(start == finish)
				return null;
			if(!board.GetPhysicalPieceAtFlat(start))
				return null;
			if(!board.GetPhysicalPieceAtFlat(finish))
				return null;
			Piece platform = board.GetPhysicalPieceBelow(start);
			if(!platform)
				return null;

			Dictionary<Vector3i, Cell> cells = new Dictionary<Vector3i, Cell>();
			SortedSet<Cell> open = new SortedSet<Cell>(new Cell.CompareByEstimatedTotalDistance());
			HashSet<(Vector3i position, Vector3i direction)> closed = new HashSet<(Vector3i position, Vector3i direction)>();

			Cell startCell = new Cell {
				parent = start.AtWater(),
				position = start,
				platform = platform
			};
			cells[start.AtWater()] = startCell;
			open.Add(startCell);

			int iterations = 0;
			while(open.Count != 0) {
				Cell current = open.Min;
				int currentSize = open.Count;
				open.Remove(current);
				if (open.Count == currentSize) {
					Debug.LogError("First element was not removed");
				}

				closed.Add((current.position.AtWater(), current.direction));

				foreach(Vector3i dir in Vector3i.cardinals) {
					Vector3i newPosition = current.position + dir;
					if(closed.Contains((newPosition.AtWater(), dir)))
						continue;

					Piece newPlatform;
					if (strict) {
						// strict takes the highest platform at the neighbour; otherwise it takes
						// the physical piece below one unit above it.
						newPlatform = board.GetHighestPlatformAt(newPosition);
					} else {
						newPlatform = board.GetPhysicalPieceBelow(newPosition + Vector3i.up);
					}
					if (!newPlatform) {
						continue;
					}
					newPosition.y = newPlatform.top.y;

					if(newPosition == start) {
						continue;
					}

					if (current.platform == newPlatform || simulator.CanPlayerMoveBetweenPlatforms(dir, current.platform, newPlatform)) {
						// Reaching finish stores a final cell holding only distance, parent,
						// position, direction and platform, and returns at once, before the
						// warp-point and headroom checks.
						if(newPosition.AtWater() == finish.AtWater()) {
							cells[newPosition.AtWater()] = new Cell {
								distanceFromStart = current.distanceFromStart + 1,
								parent = current.position,
								position = newPosition,
								direction = dir,
								platform = newPlatform
							};
							return UnravelRoute(start.AtWater(), finish.AtWater(), cells, route);
						}
						if (newPlatform.type == PieceType.WarpPoint && newPosition == newPlatform.top) {
							// WarpPoints are a weird nested piece type where when you're on top of them you're not actually
							// standing on them but instead on the Land underneath.
							continue;
						}
						if (board.GetPhysicalPieceIntersecting(newPosition + Vector3i.up * simulator.player.height, simulator.player.height)) {
							continue;
						}

						// Uses the same cost formula as RouteWithLeftovers: ten per step of
						// distance plus estimate, plus 5 for climbing and 1 for Rock or Obstacle.
						int newDistanceFromStart = current.distanceFromStart + 1;
						int newEstimated = Mathf.Abs(newPosition.x - finish.x) + Mathf.Abs(newPosition.z - finish.z);
						int newTotalDistance = newDistanceFromStart + newEstimated;
						int newHeuristic = newTotalDistance * 10 + (newPosition.y > current.position.y ? 5 : 0);
						if (newPlatform.type == PieceType.Rock || newPlatform.type == PieceType.Obstacle) {
							newHeuristic += 1;
						}
						if(!cells.ContainsKey(newPosition.AtWater()) || cells[newPosition.AtWater()].estimatedDistanceToFinish < newEstimated) {
							Cell newCell = new Cell {
								distanceFromStart = newDistanceFromStart,
								estimatedDistanceToFinish = newEstimated,
								heuristic = newHeuristic,
								parent = current.position,
								position = newPosition,
								direction = dir,
								platform = newPlatform
							};
							open.Add(newCell);
							cells[newPosition.AtWater()] = newCell;
						}
					}
				}

				// Post-increment again, so this gives up on the 1002nd expansion and returns null.
				if(iterations++ > MAX_ROUTE_ITERATIONS) {
					Debug.LogError($"Abandoning route finding: iterated {iterations} times");
					return null;
				}
			}

			return null;
		}

		private static List<Vector3i> UnravelRoute(Vector3i start, Vector3i finish, Dictionary<Vector3i, Cell> cells, List<Vector3i> route = null, Vector3i? append = null) {
			// Walks parent links back from finish until reaching start, inserting each cell's
			// stored position at the front. The list therefore runs from the first step to finish
			// and excludes start. Example: start S, cell A with parent S, cell B with parent A,
			// and finish B give [A, B]. append adds one extra final position, such as the finish
			// of a non-strict route. The caller's list is reused when given.
			if(route == null)
				route = new List<Vector3i>();

			Vector3i position = finish;
			while(position != start) {
				Cell cell = cells[position.AtWater()];
				route.Insert(0, cell.position);
				position = cell.parent;
				// A chain longer than MAX_ROUTE_LENGTH returns null, and a list passed in may then
				// hold partial entries.
				if(route.Count > MAX_ROUTE_LENGTH) {
					Debug.LogError($"Abandoning route finding: route was over {MAX_ROUTE_LENGTH} tiles long");
					return null;
				}
			}
			if(append != null)
				route.Add(append.GetValueOrDefault());
			return route;
		}

		public static Boundsi? BridgeBounds(Vector3i start) {
			// Flood-fills across the non-Land platforms reachable from start, unioning the bounds
			// of each expanded cell's platform. Tiles above Land are never entered, but if any
			// such Land belongs to the simulator's island, the union is returned; otherwise the
			// result is null. Cells carry no costs, so only the comparer's tie-breakers set the
			// visiting order.
			Simulator simulator = Globals.simulator;
			Board board = simulator.board;
			Piece initialLand = board.GetPieceBelow<Land>(start);
			// A start that is already over Land returns null.
			if (initialLand) {
				return null;
			}
			Piece platform = board.GetPhysicalPieceBelow(start);
			if (!platform)
				return null;

			Dictionary<Vector3i, Cell> cells = new Dictionary<Vector3i, Cell>();
			SortedSet<Cell> open = new SortedSet<Cell>(new Cell.CompareByEstimatedTotalDistance());
			HashSet<(Vector3i position, Vector3i direction)> closed = new HashSet<(Vector3i position, Vector3i direction)>();

			Cell startCell = new Cell {
				parent = start.AtWater(),
				position = start,
				platform = platform
			};
			cells[start.AtWater()] = startCell;
			open.Add(startCell);

			int iterations = 0;
			Boundsi bounds = platform.bounds;
			bool connectsToIsland = false;
			while (open.Count != 0) {
				Cell current = open.Min;
				int currentSize = open.Count;
				open.Remove(current);
				if (open.Count == currentSize) {
					Debug.LogError("First element was not removed");
				}

				closed.Add((current.position.AtWater(), current.direction));

				bounds = Boundsi.Union(bounds, current.platform.bounds);
				foreach (Vector3i dir in Vector3i.cardinals) {
					Vector3i newPosition = current.position + dir;
					if (closed.Contains((newPosition.AtWater(), dir)))
						continue;

					Land land = board.GetPieceBelow<Land>(newPosition + Vector3i.up);
					// A Land neighbour ends the fill in that direction, after noting whether it
					// belongs to the current island.
					if (land) {
						if(land.island == simulator.island) {
							connectsToIsland = true;
						}
						continue;
					}
					Piece newPlatform = board.GetPhysicalPieceBelow(newPosition + Vector3i.up);
					if (!newPlatform) {
						continue;
					}
					newPosition.y = newPlatform.top.y;

					if (newPosition == start) {
						continue;
					}

					if (current.platform == newPlatform || simulator.CanPlayerMoveBetweenPlatforms(dir, current.platform, newPlatform)) {
						// Each key is stored at most once; there is no cost comparison here.
						if (!cells.ContainsKey(newPosition.AtWater())) {
							Cell newCell = new Cell {
								parent = current.position,
								position = newPosition,
								direction = dir,
								platform = newPlatform
							};
							open.Add(newCell);
							cells[newPosition.AtWater()] = newCell;
						}
					}
				}

				// Hitting the cap returns null even if the island was already reached.
				if (iterations++ > MAX_ROUTE_ITERATIONS) {
					Debug.LogError($"Abandoning route finding: iterated {iterations} times");
					return null;
				}
			}

			return connectsToIsland ? bounds : (Boundsi?)null;
		}

		/// <summary>start is in terms of the vertical (y) coordinate of platform tops.
		/// start must already be on a platform.
		/// Assumes (hopes) you can get anywhere on the island from other tiles of land.</summary>
		public static List<Island> ConnectedIslands(Vector3i start) {
			// Flood-fills non-Land platforms from start and collects, through AddOnce, the island
			// of each walkable Land tile found next to them. Land tiles are recorded but never
			// expanded. Hitting the iteration cap returns the islands found so far rather than
			// null.
			Simulator simulator = Globals.simulator;
			Board board = simulator.board;
			Piece initialLand = board.GetPieceBelow<Land>(start);
			if (initialLand) {
				return null;
			}
			Piece platform = board.GetPhysicalPieceBelow(start);
			if (!platform)
				return null;

			Dictionary<Vector3i, Cell> cells = new Dictionary<Vector3i, Cell>();
			SortedSet<Cell> open = new SortedSet<Cell>(new Cell.CompareByEstimatedTotalDistance());
			HashSet<(Vector3i position, Vector3i direction)> closed = new HashSet<(Vector3i position, Vector3i direction)>();

			Cell startCell = new Cell {
				parent = start.AtWater(),
				position = start,
				platform = platform
			};
			cells[start.AtWater()] = startCell;
			open.Add(startCell);

			int iterations = 0;
			List<Island> toReturn = new List<Island>();
			while (open.Count != 0) {
				Cell current = open.Min;
				int currentSize = open.Count;
				open.Remove(current);
				if (open.Count == currentSize) {
					Debug.LogError("First element was not removed");
				}

				closed.Add((current.position.AtWater(), current.direction));

				foreach (Vector3i dir in Vector3i.cardinals) {
					Vector3i newPosition = current.position + dir;
					if (closed.Contains((newPosition.AtWater(), dir)))
						continue;

					Piece newPlatform = board.GetPhysicalPieceBelow(newPosition + Vector3i.up);
					if (!newPlatform) {
						continue;
					}
					newPosition.y = newPlatform.top.y;

					if (newPosition == start) {
						continue;
					}

					if(current.platform == newPlatform || simulator.CanPlayerMoveBetweenPlatforms(dir, current.platform, newPlatform)) {
						// Headroom is checked before the Land test, so a blocked Land tile does
						// not add its island.
						if (board.GetPhysicalPieceIntersecting(newPosition + Vector3i.up * simulator.player.height, simulator.player.height)) {
							continue;
						}
						Land newLand = board.GetPieceBelow<Land>(newPosition + Vector3i.up);
						if (newLand) {
							toReturn.AddOnce(newLand.island);
						} else if (!cells.ContainsKey(newPosition.AtWater())) {
							Cell newCell = new Cell {
								parent = current.position,
								position = newPosition,
								direction = dir,
								platform = newPlatform
							};
							open.Add(newCell);
							cells[newPosition.AtWater()] = newCell;
						}
					}
				}

				if (iterations++ > MAX_ROUTE_ITERATIONS) {
					Debug.LogError($"Abandoning route finding: iterated {iterations} times");
					return toReturn;
				}
			}

			return toReturn;

		}

		public static bool CanReachLandFrom(Island island, Vector3i start, PieceType allowedPieceTypes = PieceType.Unknown) {
			// Searches for a move sequence from start onto island's land, guided toward the centre
			// of its land bounds. Success means landing on bare land, or on a piece whose type
			// shares a flag with allowedPieceTypes under bitwise AND.
			if (island == null)
				return false;
			Simulator simulator = Globals.simulator;
			Board board = simulator.board;
			Piece platform = board.GetPhysicalPieceBelow(start);
			if (!platform)
				return false;

			Boundsi bounds = island.board.CalculateLandBounds();
			// Integer centre of the land bounds: min x 2 and max x 7 give x 4. The y of 0 is never
			// used, since only x and z enter the distances.
			Vector3i center = new Vector3i((bounds.min.x + bounds.max.x) / 2, 0, (bounds.min.z + bounds.max.z) / 2);

			HashSet<(Vector3i, Vector3i)> visited = new HashSet<(Vector3i, Vector3i)>();
			SortedSet<Cell> container = new SortedSet<Cell>(new Cell.CompareByEstimatedTotalDistance());

			// Seeds one cell per direction the start platform lets the player walk off. Each
			// seed's heuristic is only the Manhattan distance from that first step to the centre,
			// with distanceFromStart 0.
			if (platform.CanWalkOffTo(Vector3i.north)) {
				container.Add(new Cell {
					platform = platform,
					parent = start,
					position = start + Vector3i.north,
					direction = Vector3i.north,
					heuristic = Mathf.Abs(start.x - center.x) + Mathf.Abs(start.z + 1 - center.z),
				});
			}
			if(platform.CanWalkOffTo(Vector3i.east)) {
				container.Add(new Cell {
					platform = platform,
					parent = start,
					position = start + Vector3i.east,
					direction = Vector3i.east,
					heuristic = Mathf.Abs(start.x + 1 - center.x) + Mathf.Abs(start.z - center.z),
				});
			}
			if(platform.CanWalkOffTo(Vector3i.south)) {
				container.Add(new Cell {
					platform = platform,
					parent = start,
					position = start + Vector3i.south,
					direction = Vector3i.south,
					heuristic = Mathf.Abs(start.x - center.x) + Mathf.Abs(start.z - 1 - center.z),
				});
			}
			if (platform.CanWalkOffTo(Vector3i.west)) {
				container.Add(new Cell {
					platform = platform,
					parent = start,
					position = start + Vector3i.west,
					direction = Vector3i.west,
					heuristic = Mathf.Abs(start.x - 1 - center.x) + Mathf.Abs(start.z - center.z),
				});
			}

			while (container.Count != 0) {
				Cell current = container.Min;
				container.Remove(current);
				Piece curPlatform = current.platform;
				Vector3i parent = current.parent;
				Vector3i position = current.position;
				Vector3i direction = current.direction;


				// Repeats of the same (parent, direction) are dropped; cells are marked visited
				// when popped, not when pushed.
				if (visited.Contains((parent, direction)))
					continue;
				visited.Add((parent, direction));

				// The piece below one unit above the position is where the move would land, and
				// the move must be allowed from the current cell's platform.
				Piece newJumpPlatform = board.GetPhysicalPieceBelow(position + Vector3i.up);
				if (!simulator.CanPlayerMoveBetweenPlatforms(direction, curPlatform, newJumpPlatform)) {
					continue;
				}

				Land newLand;
				// Land comes from the jump platform when it is Land of this island; otherwise
				// island.board is asked for Land below position.
				if (newJumpPlatform.type == PieceType.Land && newJumpPlatform.island == island) {
					newLand = newJumpPlatform as Land;
				} else {
					newLand = island.board.GetPieceBelow<Land>(position);
				}
				if(newLand == null) {
					continue;
				}
				// underPosition is the Land's top surface: Land at y 2 with height 1 gives y 3.
				Vector3i underPosition = new Vector3i(position.x, newLand.position.y + newLand.height, position.z);
				Piece newPlatform;
				// The jump platform is used if its position y equals that top; otherwise the
				// physical piece at underPosition on the main board is used.
				if(newJumpPlatform.position.y == underPosition.y) {
					newPlatform = newJumpPlatform;
				} else {
					newPlatform = board.GetPhysicalPieceAt(underPosition);
				}
				// Succeeds when nothing stands on the Land top, or when the piece there has a type
				// flag in allowedPieceTypes.
				if (!newPlatform || (newPlatform.type & allowedPieceTypes) != 0) {
					return true;
				}

				// In the middle of a jump
				if(newPlatform) {
					// Continues past the blocking piece in the three directions other than
					// straight back. Each new cell costs distanceFromStart + Manhattan distance to
					// the centre, unscaled unlike the routing searches, and carries the jump
					// platform as its platform.
					if(direction != Vector3i.south) {
						Vector3i newPosition = position + Vector3i.north;
						int newDistanceFromStart = current.distanceFromStart + 1;
						int newEstimated = Mathf.Abs(newPosition.x - center.x) + Mathf.Abs(newPosition.z - center.z);
						int newHeuristic = newDistanceFromStart + newEstimated;
						container.Add(new Cell {
							platform = newJumpPlatform,
							parent = position,
							position = newPosition,
							direction = Vector3i.north,
							distanceFromStart = newDistanceFromStart,
							heuristic = newHeuristic
						});
					}
					if (direction != Vector3i.west) {
						Vector3i newPosition = position + Vector3i.east;
						int newDistanceFromStart = current.distanceFromStart + 1;
						int newEstimated = Mathf.Abs(newPosition.x - center.x) + Mathf.Abs(newPosition.z - center.z);
						int newHeuristic = newDistanceFromStart + newEstimated;
						container.Add(new Cell {
							platform = newJumpPlatform,
							parent = position,
							position = newPosition,
							direction = Vector3i.east,
							distanceFromStart = newDistanceFromStart,
							heuristic = newHeuristic
						});
					}
					if (direction != Vector3i.north) {
						Vector3i newPosition = position + Vector3i.south;
						int newDistanceFromStart = current.distanceFromStart + 1;
						int newEstimated = Mathf.Abs(newPosition.x - center.x) + Mathf.Abs(newPosition.z - center.z);
						int newHeuristic = newDistanceFromStart + newEstimated;
						container.Add(new Cell {
							platform = newJumpPlatform,
							parent = position,
							position = newPosition,
							direction = Vector3i.south,
							distanceFromStart = newDistanceFromStart,
							heuristic = newHeuristic
						});
					}
					if (direction != Vector3i.east) {
						Vector3i newPosition = position + Vector3i.west;
						int newDistanceFromStart = current.distanceFromStart + 1;
						int newEstimated = Mathf.Abs(newPosition.x - center.x) + Mathf.Abs(newPosition.z - center.z);
						int newHeuristic = newDistanceFromStart + newEstimated;
						container.Add(new Cell {
							platform = newJumpPlatform,
							parent = position,
							position = newPosition,
							direction = Vector3i.west,
							distanceFromStart = newDistanceFromStart,
							heuristic = newHeuristic
						});
					}
					continue;
				}

			}

			// The queue emptied without any landing, so the land cannot be reached from start.
			return false;
		}
	}
}
