/*
 * Turns tile paths into world-space waypoints and reshapes point lists. Tile-index paths can be
 * filled across gaps between non-adjacent tiles (wormholes such as tunnels and bridges), trimmed
 * of straight runs, or traced around rectangles. GenerateWaypointData turns tiles into
 * WaypointTileData records, ChooseLanes adds lane shifts to each record's offset, and
 * GeneratePositions casts rays onto each record's height plane. ChooseLanes therefore has to run
 * before GeneratePositions for its shifts to show up in the positions. Point lists can also be
 * subdivided, decimated, smoothed into curves, given corner-turn points or merged where points
 * clump, and most methods add to an optional preAlloc list and return it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	//. Helpers for the Path class
	public static class PathHelper
	{
		/// <summary>
		/// Height above each tile from which GeneratePositions casts its downward ray.
		/// </summary>
		private const int RAY_OFFSET = 1000;

		/// <summary>
		/// Sixteen lane shifts of 0.2 or 0 on x and z, read only by ChooseLanes at index
		/// (towardPrevious &lt;&lt; 2) + fromNext, clamped to 0–15.
		/// </summary>
		private static Vector3[] deltaLanes = new Vector3[] {
			new Vector3(0.2f, 0, 0),
			new Vector3(-0.2f, 0, 0.2f),
			new Vector3(-0.2f, 0, 0),
			new Vector3(-0.2f, 0, -0.2f),
			new Vector3(0.2f, 0, -0.2f),
			new Vector3(0, 0, 0.2f),
			new Vector3(-0.2f, 0, -0.2f),
			new Vector3(0, 0, -0.2f),
			new Vector3(0.2f, 0, 0),
			new Vector3(0.2f, 0, 0.2f),
			new Vector3(-0.2f, 0, 0),
			new Vector3(0.2f, 0, -0.2f),
			new Vector3(0.2f, 0, 0.2f),
			new Vector3(0, 0, 0.2f),
			new Vector3(-0.2f, 0, 0.2f),
			new Vector3(0, 0, -0.2f)
		};

		//. Helper class to convert tiles to positions using a subset of path functions
		public struct WaypointTileData
		{
			/// <summary>
			/// Tile the record stands for; GeneratePositions starts its ray above World.Pos of this
			/// tile.
			/// </summary>
			public int index;

			/// <summary>
			/// Written by GeneratePositions only when its ray hits plane; a record whose ray misses
			/// keeps whatever value it already had.
			/// </summary>
			public Vector3 position;

			/// <summary>
			/// Vertical lift toward a wormhole entrance's height from GenerateWaypointData, plus
			/// the horizontal lane shift that ChooseLanes adds.
			/// </summary>
			public Vector3 offset;

			/// <summary>
			/// Surface that the downward ray in GeneratePositions lands on, taken from
			/// GetHeightPlane.
			/// </summary>
			public Plane plane;

			/// <summary>
			/// Set from the one-way module; ChooseLanes uses it to pick turnSide instead of
			/// defaultSide.
			/// </summary>
			public bool isOneWay;

			/// <summary>
			/// Upper bound on the final y; positive infinity except for tiles inside a tunnel.
			/// </summary>
			public float maxHeight;
		}

		//. IMPLEMENTATION OPTIONS
		public enum MakePathOptions
		{
			INCLUDE_CORNERS,
			/// <summary>
			/// With this option MakePath leaves out all four rectangle corners and doesn't return
			/// to its start corner.
			/// </summary>
			DO_NOT_INCLUDE_CORNERS
		}

		/// <summary>
		/// Wherever two consecutive points lie on different tiles that both have tunnel entrances,
		/// inserts their midpoint raised by yOffset; a null module leaves path unchanged.
		/// </summary>
		[System.Obsolete]
		public static void InsertTunnelWaypoints(List<Vector3> path, float yOffset, TunnelBridgeModule tunnelBridgeModule)
		{
			if (tunnelBridgeModule == null)
			{
				return;
			}
			for (int i = 0; i < path.Count - 1; i++)
			{
				Vector3 current = path[i];
				Vector3 p = path[i + 1];
				int currentIndex = Tile.GetIndex(current);
				int nextIndex = Tile.GetIndex(p);
				if (currentIndex != nextIndex && tunnelBridgeModule.HasTunnelEntrance(currentIndex) && tunnelBridgeModule.HasTunnelEntrance(nextIndex))
				{
					path.Insert(i + 1, Vector3.Lerp(current, p, 0.5f) + Vector3.up * yOffset);
					// Steps past the inserted midpoint so that it is never paired with the point
					// after it.
					i++;
				}
			}
		}

		/// <summary>
		/// Copies paths of fewer than two points unchanged; otherwise runs iterations passes,
		/// double-buffering between two pooled lists that are both returned at the end.
		/// </summary>
		public static List<Vector3> Subdivide(List<Vector3> path, int iterations, List<Vector3> preAlloc = null)
		{
			ListPool<Vector3>.GetIfNull(ref preAlloc);
			if (path.Count < 2)
			{
				for (int i = 0; i < path.Count; i++)
				{
					preAlloc.Add(path[i]);
				}
				return preAlloc;
			}
			List<Vector3> pFrom = ListPool<Vector3>.Get();
			List<Vector3> pTo = ListPool<Vector3>.Get();
			for (int j = 0; j < path.Count; j++)
			{
				pFrom.Add(path[j]);
			}
			for (int k = 0; k < iterations; k++)
			{
				// Works on the pairs (0,1), (2,3) and so on, each pair emitting its start, its
				// midpoint and its end.
				for (int l = 0; l < pFrom.Count - 1; l += 2)
				{
					Vector3 start = pFrom[l];
					Vector3 end = pFrom[l + 1];
					pTo.Add(start);
					pTo.Add(Vector3.Lerp(start, end, 0.5f));
					pTo.Add(end);
				}
				// Clearing before the swap gives the next pass an empty output list.
				pFrom.Clear();
				List<Vector3> list = pFrom;
				pFrom = pTo;
				pTo = list;
			}
			for (int m = 0; m < pFrom.Count; m++)
			{
				preAlloc.Add(pFrom[m]);
			}
			ListPool<Vector3>.Return(pFrom);
			ListPool<Vector3>.Return(pTo);
			return preAlloc;
		}

		/// <summary>
		/// Keeps the first and last points and each interior point where the direction turns by
		/// more than angleThreshold degrees. Example: (0,0,0),(1,0,0),(2,0,0),(2,0,1) drops
		/// (1,0,0), which turns 0°, and keeps (2,0,0), which turns 90°.
		/// </summary>
		public static List<Vector3> Decimate(List<Vector3> path, List<Vector3> preAlloc = null, float angleThreshold = 1f)
		{
			ListPool<Vector3>.GetIfNull(ref preAlloc);
			if (path.Count < 3)
			{
				for (int i = 0; i < path.Count; i++)
				{
					preAlloc.Add(path[i]);
				}
				return preAlloc;
			}
			preAlloc.Add(path[0]);
			Vector3 heading = path[1] - path[0];
			for (int j = 1; j < path.Count - 1; j++)
			{
				Vector3 item = path[j];
				Vector3 normalized = (path[j + 1] - item).normalized;
				if (Mathf.Abs(Vector3.Angle(heading, normalized)) > angleThreshold)
				{
					preAlloc.Add(item);
				}
				// heading follows the latest segment, so each turn is measured only against the
				// segment before it; a long curve made of small steps, each under the threshold,
				// loses all its interior points.
				heading = normalized;
			}
			preAlloc.Add(path[path.Count - 1]);
			return preAlloc;
		}

		/// <summary>
		/// Lists the tiles under positions from startIndex on, in first-seen order and without
		/// duplicates. Each segment is sampled at 1-unit steps so that tiles between distant points
		/// are included; nothing is added when startIndex is at or past the end.
		/// </summary>
		public static List<int> Rasterize(List<Vector3> positions, List<int> preAlloc = null, int startIndex = 0)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			int positionCount = positions.Count - startIndex;
			int tile = 0;
			if (positionCount > 0)
			{
				if (positionCount == 1)
				{
					preAlloc.Add(Tile.GetIndex(positions[startIndex]));
				}
				else
				{
					HashSet<int> hashSet = HashSetPool<int>.Get();
					int lastIndex = positions.Count - 1;
					for (int i = startIndex; i < lastIndex; i++)
					{
						Vector3 start = positions[i];
						Vector3 end = positions[i + 1];
						int index = Tile.GetIndex(start);
						float magnitude = (start - end).magnitude;
						if (!hashSet.Contains(index))
						{
							preAlloc.Add(index);
							hashSet.Add(index);
						}
						// Lerp from end toward start by distance/magnitude places samples 1, 2, …
						// units from start. A segment from (0.5,0,0.5) to (3.5,0,0.5) has length 3
						// and samples x = 1.5 and 2.5; its end tile is added by the next segment
						// or by the final-position check.
						for (float distance = magnitude - 1f; distance > 0f; distance -= 1f)
						{
							tile = Tile.GetIndex(Vector3.Lerp(end, start, distance / magnitude));
							if (!hashSet.Contains(tile))
							{
								hashSet.Add(tile);
								preAlloc.Add(tile);
							}
						}
					}
					tile = Tile.GetIndex(positions[positions.Count - 1]);
					if (!hashSet.Contains(tile))
					{
						preAlloc.Add(tile);
					}
					HashSetPool<int>.Return(hashSet);
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Walks from t1 one step at a time in the direction of t2 and collects the tiles strictly
		/// between them, or t1 through t2 when includeExits is set. The walk also stops at the
		/// first tile Tile.IsValid rejects.
		/// </summary>
		public static List<int> GetTilesInbetweenWormhole(int t1, int t2, bool includeExits = false, List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			byte directionNonAdjacent = Tile.GetDirectionNonAdjacent(t1, t2);
			int tile = (!includeExits) ? Tile.Move(t1, directionNonAdjacent) : t1;
			while (Tile.IsValid(tile) && tile != t2)
			{
				preAlloc.Add(tile);
				tile = Tile.Move(tile, directionNonAdjacent);
			}
			if (includeExits)
			{
				preAlloc.Add(t2);
			}
			return preAlloc;
		}

		/// <summary>
		/// Maps each tile to the tile after it wherever two consecutive tiles aren't adjacent.
		/// Dictionary.Add throws if the same start tile already has an entry, including entries
		/// already in preAlloc.
		/// </summary>
		public static Dictionary<int, int> FindWormholes(List<int> path, Dictionary<int, int> preAlloc = null)
		{
			DictionaryPool<int, int>.GetIfNull(ref preAlloc);
			for (int i = 0; i < path.Count - 1; i++)
			{
				int start = path[i];
				int end = path[i + 1];
				if (!Tile.IsAdjacent(start, end))
				{
					preAlloc.Add(start, end);
				}
			}
			return preAlloc;
		}

		//. Will insert tiles so as to fill in wormhole gaps in a path.
		public static List<int> FillWormholes(List<int> path, List<int> preAlloc = null, bool fillBridges = true, bool fillTunnels = true, TunnelBridgeModule tbModule = null)
		{
			// Copies path and inserts the tiles crossed when stepping from a tile toward a
			// non-adjacent successor. For [a, d] with d three steps east of a, the result is a,
			// one step east, two steps east, d.
			ListPool<int>.GetIfNull(ref preAlloc);
			if (path.Count == 0)
			{
				return preAlloc;
			}
			if (path.Count == 1)
			{
				preAlloc.Add(path[0]);
				return preAlloc;
			}
			bool hasModule = tbModule != null;
			for (int i = 0; i < path.Count - 1; i++)
			{
				int item = path[i];
				int next = path[i + 1];
				preAlloc.Add(item);
				if (Tile.IsAdjacent(item, next))
				{
					continue;
				}
				// When a module is given, a gap starting at a bridge entrance stays unfilled if
				// fillBridges is off, and one starting at a tunnel entrance stays unfilled if
				// fillTunnels is off.
				if (hasModule && ((!fillBridges && tbModule.HasBridgeEntrance(item)) || (!fillTunnels && tbModule.HasTunnelEntrance(item))))
				{
					continue;
				}
				byte directionNonAdjacent = Tile.GetDirectionNonAdjacent(item, next);
				int tile = item + Tile.dir8[directionNonAdjacent];
				while (tile != next && Tile.IsValid(tile))
				{
					preAlloc.Add(tile);
					tile += Tile.dir8[directionNonAdjacent];
				}
			}
			// The loop adds path[i] only for i below the last index, so the final tile is added
			// here.
			preAlloc.Add(path[path.Count - 1]);
			return preAlloc;
		}

		/// <summary>
		/// Drops tiles in the middle of straight runs. It keeps the first and last tiles and, at
		/// each change of direction, the tiles before, at and after the bend. Five tiles heading
		/// east reduce to the first and last; A,B,C heading east then C,D,E heading north keep all
		/// five.
		/// </summary>
		public static List<int> OptimizePath(List<int> path, List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			if (path.Count < 3)
			{
				preAlloc.AddRange(path);
				return preAlloc;
			}
			preAlloc.Add(path[0]);
			for (int i = 1; i < path.Count - 1; i++)
			{
				int previous = path[i - 1];
				int middle = path[i];
				int next = path[i + 1];
				byte toMiddle = Tile.GetDirection(previous, middle);
				byte fromMiddle = Tile.GetDirection(middle, next);
				if (toMiddle == fromMiddle)
				{
					continue;
				}
				// Avoids a duplicate when previous was already added as the after-bend tile of the
				// bend just before.
				if (preAlloc[preAlloc.Count - 1] != previous)
				{
					preAlloc.Add(previous);
				}
				preAlloc.Add(middle);
				preAlloc.Add(next);
				// next was already added, so skip it as the next middle tile.
				i++;
			}
			if (preAlloc[preAlloc.Count - 1] != path[path.Count - 1])
			{
				preAlloc.Add(path[path.Count - 1]);
			}
			return preAlloc;
		}

		/// <summary>
		/// Replaces each interior waypoint where the path turns with an approach point, the corner
		/// and an exit point, editing waypoints in place. With normalizedCornerTurnDistance the
		/// distance is a fraction of each segment, so 0.1 on a 10-unit segment puts the approach
		/// point 9 units along. Otherwise it is in world units, so 0.1 puts it 9.9 units along.
		/// </summary>
		public static void InsertTurningWaypoint(List<Vector3> waypoints, float cornerTurnDistance = 0.1f, bool normalizedCornerTurnDistance = true, float smoothness = 0f)
		{
			List<Vector3> list = ListPool<Vector3>.Get();
			for (int i = 1; i < waypoints.Count - 1; i++)
			{
				Vector3 previous = waypoints[i - 1];
				Vector3 corner = waypoints[i];
				Vector3 next = waypoints[i + 1];
				Vector3 inDir = corner - previous;
				Vector3 outDir = next - corner;
				Vector3 flatIn = inDir;
				Vector3 flatOut = outDir;
				flatIn.y = 0f;
				flatOut.y = 0f;
				flatIn.Normalize();
				flatOut.Normalize();
				float inLength = inDir.magnitude;
				float outLength = outDir.magnitude;
				inDir /= inLength;
				outDir /= outLength;
				float turn = (inDir - outDir).sqrMagnitude;
				float flatTurn = (flatIn - flatOut).sqrMagnitude;
				// Written as a negated comparison so that the NaN from a zero-length segment also
				// skips the point. Only turns whose squared change of unit direction exceeds 0.01
				// get extra points.
				if (!(turn > 0.01f))
				{
					continue;
				}
				if (normalizedCornerTurnDistance)
				{
					list.Add(Vector3.Lerp(previous, corner, 1f - cornerTurnDistance));
					list.Add(corner);
					list.Add(Vector3.Lerp(corner, next, cornerTurnDistance));
				}
				else
				{
					list.Add(Vector3.Lerp(previous, corner, (inLength - cornerTurnDistance) / inLength));
					list.Add(corner);
					list.Add(Vector3.Lerp(corner, next, 1f - (outLength - cornerTurnDistance) / outLength));
				}
				// smoothness only switches curving on or off. The three points are replaced by 9
				// samples from MakeSmoothCurve at a fixed smoothness of 3, and the curve list
				// takes the place of the pooled list.
				if (flatTurn > 0.01f && smoothness > 0f)
				{
					List<Vector3> curve = ListPool<Vector3>.Get();
					MakeSmoothCurve(list, 3f, curve);
					ListPool<Vector3>.Return(list);
					list = curve;
				}
				waypoints.RemoveAt(i);
				waypoints.InsertRange(i, list);
				// Moves i to the last inserted point so the loop resumes at the original next
				// waypoint; that next corner then measures its incoming segment from the inserted
				// exit point.
				i += list.Count - 1;
				list.Clear();
			}
			ListPool<Vector3>.Return(list);
		}

		/// <summary>
		/// Projects v vertically onto its tile's height plane by casting down from 100 units above
		/// it. The tile is treated as a wormhole tile, so the network's special plane is used where
		/// one exists.
		/// </summary>
		public static Vector3 RaycastHeight(Vector3 v, ConnectivityNetwork network = null)
		{
			Plane heightPlane = GetHeightPlane(Tile.GetIndex(v), true, network);
			Ray ray = new Ray(v + Vector3.up * 100f, -Vector3.up);
			float distance = 0f;
			heightPlane.Raycast(ray, out distance);
			return ray.GetPoint(distance);
		}

		/// <summary>
		/// Repeats passes until a pass removes nothing. Each pass removes every point that lies
		/// within threshold of its successor, with height scaled by yWeight (0 ignores height).
		/// Three points a, b, c all within threshold lose a and b in one pass, leaving c; the last
		/// point is never removed.
		/// </summary>
		public static void MergeClumps(List<Vector3> waypoints, List<Quaternion> waypointOrientations = null, float threshold = 0.01f, float yWeight = 1f)
		{
			List<int> list = ListPool<int>.Get();
			bool removedAny = true;
			bool hasOrientations = waypointOrientations != null;
			while (removedAny)
			{
				for (int i = 0; i < waypoints.Count - 1; i++)
				{
					Vector3 next = waypoints[i + 1];
					Vector3 delta = waypoints[i] - next;
					delta.y *= yWeight;
					if (delta.magnitude < threshold)
					{
						list.Add(i);
					}
				}
				for (int j = 0; j < list.Count; j++)
				{
					// Indices were collected before any removal, and each removal shifts the later
					// points down by one, hence list[j] - j. Orientations are removed at the same
					// index, so they must line up with waypoints.
					waypoints.RemoveAt(list[j] - j);
					if (hasOrientations)
					{
						waypointOrientations.RemoveAt(list[j] - j);
					}
				}
				removedAny = (list.Count > 0);
				list.Clear();
			}
			ListPool<int>.Return(list);
		}

		/// <summary>
		/// Samples a Bezier curve with sourcePath as control points, using repeated linear
		/// interpolation, at pointCount × round(smoothness) evenly spaced values of t from 0 to 1.
		/// The first and last samples equal the first and last points, and smoothness below 1
		/// counts as 1. Three points at smoothness 3 give 9 samples at t = 0, 1/8, …, 1.
		/// </summary>
		public static List<Vector3> MakeSmoothCurve(List<Vector3> sourcePath, float smoothness, List<Vector3> preAlloc = null)
		{
			if (preAlloc == null)
			{
				preAlloc = ListPool<Vector3>.Get();
			}
			int pointCount = 0;
			int lastSample = 0;
			if (smoothness < 1f)
			{
				smoothness = 1f;
			}
			pointCount = sourcePath.Count;
			lastSample = pointCount * Mathf.RoundToInt(smoothness) - 1;
			for (int i = 0; i < lastSample + 1; i++)
			{
				float t = Mathf.InverseLerp(0f, lastSample, i);
				// Each sample reduces a fresh copy of the control points in place, leaving the
				// curve point in list[0].
				List<Vector3> list = new List<Vector3>(sourcePath);
				for (int level = pointCount - 1; level > 0; level--)
				{
					for (int j = 0; j < level; j++)
					{
						list[j] = (1f - t) * list[j] + t * list[j + 1];
					}
				}
				preAlloc.Add(list[0]);
			}
			return preAlloc;
		}

		public static List<Vector3> Worldspace(List<int> path, List<Vector3> preAlloc = null)
		{
			ListPool<Vector3>.GetIfNull(ref preAlloc);
			int count = path.Count;
			for (int i = 0; i < count; i++)
			{
				preAlloc.Add(World.Pos(path[i]));
			}
			return preAlloc;
		}

		/// <summary>
		/// Adds the perimeter of the tile rectangle: the bottom row left to right, the right column
		/// upward, the top row right to left, the left column downward, then the start corner
		/// again. For 0,0 to 2,2 that is nine tiles ending back at (0,0); without corners it is
		/// (1,0), (2,1), (1,2), (0,1).
		/// </summary>
		public static void MakePath(int minX, int minY, int maxX, int maxY, ICollection<int> path, MakePathOptions options = MakePathOptions.INCLUDE_CORNERS)
		{
			int startX = minX + ((options != MakePathOptions.INCLUDE_CORNERS) ? 1 : 0);
			int endX = maxX - ((options != MakePathOptions.INCLUDE_CORNERS) ? 1 : 0);
			for (int i = startX; i <= endX; i++)
			{
				path.Add(Tile.GetIndex(i, minY));
			}
			for (int j = minY + 1; j < maxY; j++)
			{
				path.Add(Tile.GetIndex(maxX, j));
			}
			for (int x = endX; x >= startX; x--)
			{
				path.Add(Tile.GetIndex(x, maxY));
			}
			for (int y = maxY - 1; y > minY; y--)
			{
				path.Add(Tile.GetIndex(minX, y));
			}
			if (options == MakePathOptions.INCLUDE_CORNERS)
			{
				path.Add(Tile.GetIndex(minX, minY));
			}
		}

		/// <summary>
		/// Uses a tunnel slope of 0.5 per tile and a maximum depth of 2 steps.
		/// </summary>
		public static List<WaypointTileData> GenerateWaypointData(List<int> tiles, ConnectivityNetwork network, TunnelBridgeModule tunnelBridgeModule, OneWayTraversabilityModule oneWayModule = null, List<WaypointTileData> preAlloc = null)
		{
			return GenerateWaypointData(tiles, network, tunnelBridgeModule, 0.5f, 2, oneWayModule, preAlloc);
		}

		/// <summary>
		/// Makes one record per tile. Where two consecutive tiles aren't adjacent, it instead makes
		/// records for the entrance, every tile in between and the exit. tunnelBridgeModule is
		/// dereferenced at each such gap, so it must be set for any path with gaps.
		/// </summary>
		public static List<WaypointTileData> GenerateWaypointData(List<int> tiles, ConnectivityNetwork network, TunnelBridgeModule tunnelBridgeModule, float tunnelSlope, int tunnelDepth, OneWayTraversabilityModule oneWayModule = null, List<WaypointTileData> preAlloc = null)
		{
			ListPool<WaypointTileData>.GetIfNull(ref preAlloc);
			for (int i = 0; i < tiles.Count; i++)
			{
				if (i < tiles.Count - 1 && !Tile.IsAdjacent(tiles[i], tiles[i + 1]))
				{
					float entranceHeight = World.Pos(tiles[i]).y;
					bool isTunnel = tunnelBridgeModule.HasTunnelEntrance(tiles[i]);
					List<int> tilesInbetweenWormhole = GetTilesInbetweenWormhole(tiles[i], tiles[i + 1], true);
					for (int j = 0; j < tilesInbetweenWormhole.Count; j++)
					{
						float heightCap = float.PositiveInfinity;
						if (isTunnel && j != 0 && j != tilesInbetweenWormhole.Count - 1)
						{
							// Tunnel interior tiles sit below the entrance by tunnelSlope for each
							// step from the nearer end, up to tunnelDepth steps. A six-tile tunnel
							// with slope 0.5 and depth 2 caps j = 1 to 4 at 0.5, 1, 1 and 0.5
							// below the entrance.
							int stepsFromEntrance = Mathf.Min(j, tilesInbetweenWormhole.Count - j - 1);
							stepsFromEntrance = Mathf.Min(stepsFromEntrance, tunnelDepth);
							heightCap = entranceHeight - tunnelSlope * stepsFromEntrance;
						}
						// Non-water tiles in the span are shifted to the entrance's height, and
						// this includes the exit tile. Water tiles get no offset and stay at their
						// plane's height.
						float heightOffset = (!World.Water.IsWater(tilesInbetweenWormhole[j])) ? (entranceHeight - World.Pos(tilesInbetweenWormhole[j]).y) : 0f;
						// The one-way flag for the whole span comes from the entrance tile.
						preAlloc.Add(new WaypointTileData
						{
							index = tilesInbetweenWormhole[j],
							plane = GetHeightPlane(tilesInbetweenWormhole[j], true, network),
							offset = Vector3.up * heightOffset,
							maxHeight = heightCap,
							isOneWay = (oneWayModule?.IsOneWayTile(tiles[i]) ?? false)
						});
					}
					ListPool<int>.Return(tilesInbetweenWormhole);
					// Skips the exit tile, which was already added as the last record of the span.
					i++;
				}
				else
				{
					preAlloc.Add(new WaypointTileData
					{
						index = tiles[i],
						plane = GetHeightPlane(tiles[i], false, network),
						offset = Vector3.zero,
						maxHeight = float.PositiveInfinity,
						isOneWay = (oneWayModule?.IsOneWayTile(tiles[i]) ?? false)
					});
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Connectivity values that IsIntersection counts as intersections.
		/// </summary>
		private static HashSet<int> intersections = new HashSet<int>
		{
			15,
			13,
			7,
			14,
			11
		};

		/// <summary>
		/// ChooseLanes uses this set, whereas ChooseParkingLane asks realityLayer.IsIntersection
		/// directly.
		/// </summary>
		public static bool IsIntersection(int tile, ConnectivityNetwork network)
		{
			return intersections.Contains((int)network.realityLayer.GetConnectivity(tile));
		}

		/// <summary>
		/// For each record, casts a ray down from 1000 units above the tile position plus offset
		/// onto the record's plane. Only the horizontal part of offset moves the hit point on the
		/// plane, so offset.y is added again afterwards and y is then capped at maxHeight.
		/// </summary>
		public static List<Vector3> GeneratePositions(List<WaypointTileData> data, List<Vector3> prealloc)
		{
			ListPool<Vector3>.GetIfNull(ref prealloc);
			Vector3 rayOffset = Vector3.up * RAY_OFFSET;
			for (int i = 0; i < data.Count; i++)
			{
				WaypointTileData value = data[i];
				Vector3 v = World.Pos(value.index) + value.offset;
				Ray ray = new Ray(v + rayOffset, Vector3.down);
				float distance = 0f;
				// A miss adds nothing to prealloc, so prealloc can end up shorter than data and
				// out of step with its indices.
				if (value.plane.Raycast(ray, out distance))
				{
					Vector3 position = ray.GetPoint(distance) + value.offset.y * Vector3.up;
					position.y = Mathf.Min(position.y, value.maxHeight);
					value.position = position;
					prealloc.Add(value.position);
				}
				// WaypointTileData is a struct, so the updated copy must be written back into the
				// list.
				data[i] = value;
			}
			return prealloc;
		}

		/// <summary>
		/// Walks the records from last to first and adds a lane shift to each offset. fromNext is
		/// the direction arriving from the next tile, and towardPrevious is the direction leaving
		/// toward the previous one. At either end both fall back to the single neighbouring
		/// segment, so data needs at least two records and more records than parkingPathLength.
		/// </summary>
		public static void ChooseLanes(List<WaypointTileData> data, ConnectivityNetwork network, DriveLaneSide defaultSide, int parkingPathLength = 1)
		{
			DriveLaneSide turnSide = defaultSide;
			DriveLaneSide previousSide = defaultSide;
			if (CanChooseBothLanesOnParkingPath(data, parkingPathLength))
			{
				turnSide = ChooseParkingLane(data, network, defaultSide);
			}
			for (int i = data.Count - 1; i >= 0; i--)
			{
				WaypointTileData value = data[i];
				byte towardPrevious = (i <= 0) ? Tile.GetDirection(data[i + 1].index, data[i].index) : Tile.GetDirection(data[i].index, data[i - 1].index);
				byte fromNext = (i >= data.Count - 1) ? Tile.GetDirection(data[i].index, data[i - 1].index) : Tile.GetDirection(data[i + 1].index, data[i].index);
				bool isIntersection = IsIntersection(value.index, network);
				// At an intersection where the path bends, the sign of the angle from the arriving
				// heading to the leaving heading sets turnSide. A non-negative angle gives
				// RIGHT_HANDED and a negative one LEFT_HANDED, and that side carries on to earlier
				// records until the next bend.
				if (isIntersection && fromNext != towardPrevious)
				{
					Vector3 from = Tile.GetRotation(fromNext) * Vector3.forward;
					Vector3 to = Tile.GetRotation(towardPrevious) * Vector3.forward;
					turnSide = ((!(Vector3.SignedAngle(from, to, Vector3.up) < 0f)) ? DriveLaneSide.RIGHT_HANDED : DriveLaneSide.LEFT_HANDED);
				}
				DriveLaneSide pLastSide = defaultSide;
				// pLastSide only matters at intersections; it takes turnSide for the first record
				// and wherever the preceding record is a one-way tile that isn't an intersection.
				if (i <= 0 || (data[i - 1].isOneWay && !IsIntersection(data[i - 1].index, network)))
				{
					pLastSide = turnSide;
				}
				bool isOneWayStretch = value.isOneWay || (isIntersection && ((i > 0 && data[i - 1].isOneWay) || (i < data.Count - 1 && data[i + 1].isOneWay)));
				// Intersections take pLastSide, one-way stretches take turnSide, and all other
				// records take defaultSide.
				DriveLaneSide side = isIntersection ? pLastSide : ((!isOneWayStretch) ? defaultSide : turnSide);
				// Inverting one of the two directions makes each side read a different table
				// entry; after the inversion, towardPrevious 1 with fromNext 3 reads entry 7.
				if (side == DriveLaneSide.RIGHT_HANDED)
				{
					towardPrevious = Tile.InvertDirection(towardPrevious);
				}
				else
				{
					fromNext = Tile.InvertDirection(fromNext);
				}
				value.offset += deltaLanes[Mathf.Clamp((towardPrevious << 2) + fromNext, 0, deltaLanes.Length - 1)];
				// When an intersection's side differs from the side of the record handled just
				// before it (index i + 1), twice the entry at (fromNext << 2) + fromNext is
				// subtracted; fromNext 2 reads entry 10.
				if (isIntersection && pLastSide != previousSide)
				{
					value.offset -= 2f * deltaLanes[Mathf.Clamp((fromNext << 2) + fromNext, 0, deltaLanes.Length - 1)];
				}
				data[i] = value;
				previousSide = side;
			}
		}

		/// <summary>
		/// For a wormhole tile whose network has a special height plane, builds that plane at the
		/// tile's placement position, optionally rotated to the slope and raised by
		/// actualCustomWaterDisplacement on land. Otherwise it returns the plane through three
		/// corners of the tile.
		/// </summary>
		public static Plane GetHeightPlane(int tile, bool isWormhole, ConnectivityNetwork network = null)
		{
			ConnectivityVisualizationSpecialHeightPlane connectivityVisualizationSpecialHeightPlane = (!isWormhole || network == null) ? null : network.realityLayer.GetSpecialHeightPlane(tile);
			if (connectivityVisualizationSpecialHeightPlane != null)
			{
				Vector3 position = World.PlacePosition(tile, out Quaternion q, connectivityVisualizationSpecialHeightPlane.rotateToSlope);
				if (!World.Water.IsWater(tile))
				{
					position += Vector3.up * connectivityVisualizationSpecialHeightPlane.actualCustomWaterDisplacement;
				}
				return connectivityVisualizationSpecialHeightPlane.GetPlane(position, q);
			}
			TileEdge.GetTileEdges(tile, out int pA, out int pB, out int pC, out int pD);
			return new Plane(TileEdge.GetWorldspace(pB), TileEdge.GetWorldspace(pA), TileEdge.GetWorldspace(pC));
		}

		/// <summary>
		/// True when the last parkingPathLength + 1 records are all one-way.
		/// </summary>
		private static bool CanChooseBothLanesOnParkingPath(List<WaypointTileData> data, int parkingPathLength)
		{
			for (int i = data.Count - 1; i >= data.Count - 1 - parkingPathLength; i--)
			{
				if (!data[i].isOneWay)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks back from the end and returns the side of the first bend at an interior
		/// intersection, computed the same way as in ChooseLanes. Reaching a non-one-way record
		/// first keeps defaultSide, but the intersection test runs before the one-way test, so a
		/// two-way intersection can still decide.
		/// </summary>
		private static DriveLaneSide ChooseParkingLane(List<WaypointTileData> data, ConnectivityNetwork network, DriveLaneSide defaultSide)
		{
			DriveLaneSide result = defaultSide;
			for (int i = data.Count - 1; i >= 0; i--)
			{
				WaypointTileData waypointTileData = data[i];
				if (network.realityLayer.IsIntersection(waypointTileData.index) && i > 0 && i < data.Count - 1)
				{
					int nextTile = data[i + 1].index;
					int previousTile = data[i - 1].index;
					byte fromNext = Tile.GetDirection(nextTile, waypointTileData.index);
					byte towardPrevious = Tile.GetDirection(waypointTileData.index, previousTile);
					if (fromNext != towardPrevious)
					{
						Vector3 from = Tile.GetRotation(fromNext) * Vector3.forward;
						Vector3 to = Tile.GetRotation(towardPrevious) * Vector3.forward;
						result = ((!(Vector3.SignedAngle(from, to, Vector3.up) < 0f)) ? DriveLaneSide.RIGHT_HANDED : DriveLaneSide.LEFT_HANDED);
						break;
					}
				}
				if (!waypointTileData.isOneWay)
				{
					break;
				}
			}
			return result;
		}
	}
}
