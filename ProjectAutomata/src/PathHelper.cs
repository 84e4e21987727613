using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	//. Helpers for the Path class
	public static class PathHelper
	{
		/// <summary>
		/// Used nowhere in the code shown; GeneratePositions casts from a literal 1000 units above
		/// instead.
		/// </summary>
		private const int RAY_OFFSET = 1000;

		/// <summary>
		/// Lane offsets indexed by (direction &lt;&lt; 2) + direction2, giving sixteen entries for
		/// two 2-bit directions; indices are clamped so larger direction values reuse the last
		/// entry.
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
			public int index;

			public Vector3 position;

			public Vector3 offset;

			public Plane plane;

			public bool isOneWay;

			public float maxHeight;
		}

		//. IMPLEMENTATION OPTIONS
		public enum MakePathOptions
		{
			INCLUDE_CORNERS,
			DO_NOT_INCLUDE_CORNERS
		}

		[System.Obsolete]
		public static void InsertTunnelWaypoints(List<Vector3> path, float yOffset, TunnelBridgeModule tunnelBridgeModule)
		{
			if (tunnelBridgeModule == null)
			{
				return;
			}
			for (int i = 0; i < path.Count - 1; i++)
			{
				Vector3 vector = path[i];
				Vector3 p = path[i + 1];
				int pIndex = Tile.GetIndex(vector);
				int pIndex2 = Tile.GetIndex(p);
				if (pIndex != pIndex2 && tunnelBridgeModule.HasTunnelEntrance(pIndex) && tunnelBridgeModule.HasTunnelEntrance(pIndex2))
				{
					path.Insert(i + 1, Vector3.Lerp(vector, p, 0.5f) + Vector3.up * yOffset);
					i++;
				}
			}
		}

		/// <summary>
		/// Each iteration pairs points (0,1), (2,3)... and emits start, midpoint, end, so an odd
		/// trailing point is dropped. Example: 4 points give 6 after one pass.
		/// </summary>
		public static List<Vector3> Subdivide(List<Vector3> path, int iterations, List<Vector3> preAlloc = null)
		{
			// Results are appended to preAlloc, never cleared, so callers may chain several
			// helpers into one list.
			ListPool<Vector3>.GetIfNull(ref preAlloc);
			// Zero or one point cannot be subdivided; the input is copied through unchanged.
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
				for (int l = 0; l < pFrom.Count - 1; l += 2)
				{
					Vector3 vector = pFrom[l];
					Vector3 vector2 = pFrom[l + 1];
					pTo.Add(vector);
					pTo.Add(Vector3.Lerp(vector, vector2, 0.5f));
					pTo.Add(vector2);
				}
				// Swap the two pooled buffers so the next pass reads what this one wrote, without
				// allocating.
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
		/// Keeps the endpoints and every interior point where heading turns by more than
		/// angleThreshold degrees; straight runs collapse to their ends.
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
			// First segment direction is left unnormalized; Vector3.Angle does not depend on
			// length.
			Vector3 vector = path[1] - path[0];
			for (int j = 1; j < path.Count - 1; j++)
			{
				Vector3 item = path[j];
				Vector3 normalized = (path[j + 1] - item).normalized;
				bool flag = Mathf.Abs(Vector3.Angle(vector, normalized)) > angleThreshold;
				if (flag)
				{
					preAlloc.Add(item);
				}
				vector = normalized;
			}
			preAlloc.Add(path[path.Count - 1]);
			return preAlloc;
		}

		/// <summary>
		/// Turns consecutive positions into the ordered, de-duplicated tile indices they cross,
		/// sampling every world unit along each segment.
		/// </summary>
		public static List<int> Rasterize(List<Vector3> positions, List<int> preAlloc = null, int startIndex = 0)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			int num = positions.Count - startIndex;
			int num2 = 0;
			if (num > 0)
			{
				if (num == 1)
				{
					preAlloc.Add(Tile.GetIndex(positions[startIndex]));
				}
				else
				{
					HashSet<int> hashSet = HashSetPool<int>.Get();
					int num3 = positions.Count - 1;
					for (int i = startIndex; i < num3; i++)
					{
						Vector3 vector = positions[i];
						Vector3 vector2 = positions[i + 1];
						int index = Tile.GetIndex(vector);
						float magnitude = (vector - vector2).magnitude;
						if (!hashSet.Contains(index))
						{
							preAlloc.Add(index);
							hashSet.Add(index);
						}
						// Samples step back from the far end in 1-unit steps. Example: a 3.5 long
						// segment samples at t = 2.5/3.5, 1.5/3.5, 0.5/3.5.
						for (float num4 = magnitude - 1f; num4 > 0f; num4 -= 1f)
						{
							num2 = Tile.GetIndex(Vector3.Lerp(vector2, vector, num4 / magnitude));
							if (!hashSet.Contains(num2))
							{
								hashSet.Add(num2);
								preAlloc.Add(num2);
							}
						}
					}
					// The last position is never a segment start, so its tile is added here.
					num2 = Tile.GetIndex(positions[positions.Count - 1]);
					if (!hashSet.Contains(num2))
					{
						preAlloc.Add(num2);
					}
					HashSetPool<int>.Return(hashSet);
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Walks tiles in a straight line between two non-adjacent tiles; with includeExits both
		/// ends are included, otherwise neither is.
		/// </summary>
		public static List<int> GetTilesInbetweenWormhole(int t1, int t2, bool includeExits = false, List<int> preAlloc = null)
		{
			ListPool<int>.GetIfNull(ref preAlloc);
			byte directionNonAdjacent = Tile.GetDirectionNonAdjacent(t1, t2);
			int num = (!includeExits) ? Tile.Move(t1, directionNonAdjacent) : t1;
			// Stops on an invalid tile so a misaligned pair cannot walk off the map forever.
			while (Tile.IsValid(num) && num != t2)
			{
				preAlloc.Add(num);
				num = Tile.Move(num, directionNonAdjacent);
			}
			if (includeExits)
			{
				preAlloc.Add(t2);
			}
			return preAlloc;
		}

		public static Dictionary<int, int> FindWormholes(List<int> path, Dictionary<int, int> preAlloc = null)
		{
			DictionaryPool<int, int>.GetIfNull(ref preAlloc);
			for (int i = 0; i < path.Count - 1; i++)
			{
				int num = path[i];
				int num2 = path[i + 1];
				if (!Tile.IsAdjacent(num, num2))
				{
					// Dictionary.Add throws if the same start tile opens two gaps in one path.
					preAlloc.Add(num, num2);
				}
			}
			return preAlloc;
		}

		//. Will insert tiles so as to fill in wormhole gaps in a path.
		public static List<int> FillWormholes(List<int> path, List<int> preAlloc = null, bool fillBridges = true, bool fillTunnels = true, TunnelBridgeModule tbModule = null)
		{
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
			bool flag = tbModule != null;
			for (int i = 0; i < path.Count - 1; i++)
			{
				int item = path[i];
				int num = path[i + 1];
				preAlloc.Add(item);
				if (Tile.IsAdjacent(item, num))
				{
					continue;
				}
				// Gaps starting at a bridge or tunnel entrance are left open when that kind is not
				// to be filled.
				if (flag && ((!fillBridges && tbModule.HasBridgeEntrance(item)) || (!fillTunnels && tbModule.HasTunnelEntrance(item))))
				{
					continue;
				}
				byte directionNonAdjacent = Tile.GetDirectionNonAdjacent(item, num);
				int num2 = item + Tile.dir8[directionNonAdjacent];
				while (num2 != num && Tile.IsValid(num2))
				{
					preAlloc.Add(num2);
					num2 += Tile.dir8[directionNonAdjacent];
				}
			}
			preAlloc.Add(path[path.Count - 1]);
			return preAlloc;
		}

		/// <summary>
		/// Drops interior tiles on straight runs, keeping only tiles around each direction change
		/// plus both ends.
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
				int pTile = path[i - 1];
				int pTile2 = path[i];
				int pTile3 = path[i + 1];
				byte direction = Tile.GetDirection(pTile, pTile2);
				byte direction2 = Tile.GetDirection(pTile2, pTile3);
				if (direction == direction2)
				{
					continue;
				}
				// Avoid duplicating the previous turn's end tile when two turns are back to back.
				if (preAlloc[preAlloc.Count - 1] != pTile)
				{
					preAlloc.Add(pTile);
				}
				preAlloc.Add(pTile2);
				preAlloc.Add(pTile3);
				// pTile3 was already added, so skip it as the next middle tile.
				i++;
			}
			if (preAlloc[preAlloc.Count - 1] != path[path.Count - 1])
			{
				preAlloc.Add(path[path.Count - 1]);
			}
			return preAlloc;
		}

		/// <summary>
		/// Replaces each corner waypoint with points just before and after it so vehicles turn
		/// before reaching the corner; straight joins are left alone.
		/// </summary>
		public static void InsertTurningWaypoint(List<Vector3> waypoints, float cornerTurnDistance = 0.1f, bool normalizedCornerTurnDistance = true, float smoothness = 0f)
		{
			List<Vector3> list = ListPool<Vector3>.Get();
			for (int i = 1; i < waypoints.Count - 1; i++)
			{
				Vector3 vector = waypoints[i - 1];
				Vector3 vector2 = waypoints[i];
				Vector3 vector3 = waypoints[i + 1];
				Vector3 v = vector2 - vector;
				Vector3 v2 = vector3 - vector2;
				Vector3 v3 = v;
				Vector3 v4 = v2;
				v3.y = 0f;
				v4.y = 0f;
				v3.Normalize();
				v4.Normalize();
				float magnitude = v.magnitude;
				float magnitude2 = v2.magnitude;
				// Full 3D directions include slope, so a change of gradient alone also counts as a
				// corner.
				v /= magnitude;
				v2 /= magnitude2;
				float sqrMagnitude = (v - v2).sqrMagnitude;
				float sqrMagnitude2 = (v3 - v4).sqrMagnitude;
				// Under 0.01 squared difference the direction is treated as unchanged and no turn
				// points are added.
				if (!(sqrMagnitude > 0.01f))
				{
					continue;
				}
				if (normalizedCornerTurnDistance)
				{
					list.Add(Vector3.Lerp(vector, vector2, 1f - cornerTurnDistance));
					list.Add(vector2);
					list.Add(Vector3.Lerp(vector2, vector3, cornerTurnDistance));
				}
				else
				{
					list.Add(Vector3.Lerp(vector, vector2, (magnitude - cornerTurnDistance) / magnitude));
					list.Add(vector2);
					list.Add(Vector3.Lerp(vector2, vector3, 1f - (magnitude2 - cornerTurnDistance) / magnitude2));
				}
				// Only corners that also turn in the horizontal plane are curved; pure slope
				// changes keep the three sharp points.
				if (sqrMagnitude2 > 0.01f && smoothness > 0f)
				{
					List<Vector3> list2 = ListPool<Vector3>.Get();
					MakeSmoothCurve(list, 3f, list2);
					ListPool<Vector3>.Return(list);
					list = list2;
				}
				waypoints.RemoveAt(i);
				waypoints.InsertRange(i, list);
				// Skip the inserted points so the next corner is measured against original
				// neighbours.
				i += list.Count - 1;
				list.Clear();
			}
			ListPool<Vector3>.Return(list);
		}

		/// <summary>
		/// Projects a point vertically onto its tile's height plane, starting the ray 100 units
		/// above.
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
		/// Repeatedly removes the earlier of any two consecutive waypoints closer than threshold
		/// until none remain; yWeight scales how much height difference counts.
		/// </summary>
		public static void MergeClumps(List<Vector3> waypoints, List<Quaternion> waypointOrientations = null, float threshold = 0.01f, float yWeight = 1f)
		{
			List<int> list = ListPool<int>.Get();
			bool flag = true;
			bool flag2 = waypointOrientations != null;
			while (flag)
			{
				for (int i = 0; i < waypoints.Count - 1; i++)
				{
					Vector3 b = waypoints[i + 1];
					Vector3 vector = waypoints[i] - b;
					vector.y *= yWeight;
					if (vector.magnitude < threshold)
					{
						list.Add(i);
					}
				}
				for (int j = 0; j < list.Count; j++)
				{
					// Indices were recorded ascending, so each earlier removal shifts later ones
					// down by one.
					waypoints.RemoveAt(list[j] - j);
					if (flag2)
					{
						waypointOrientations.RemoveAt(list[j] - j);
					}
				}
				flag = (list.Count > 0);
				list.Clear();
			}
			ListPool<int>.Return(list);
		}

		/// <summary>
		/// Evaluates a Bezier curve through all source points by de Casteljau; sample count is
		/// points × round(smoothness). Example: 3 points at smoothness 3 give 9 samples.
		/// </summary>
		public static List<Vector3> MakeSmoothCurve(List<Vector3> sourcePath, float smoothness, List<Vector3> preAlloc = null)
		{
			if (preAlloc == null)
			{
				preAlloc = ListPool<Vector3>.Get();
			}
			int num = 0;
			int num2 = 0;
			if (smoothness < 1f)
			{
				smoothness = 1f;
			}
			num = sourcePath.Count;
			num2 = num * Mathf.RoundToInt(smoothness) - 1;
			for (int i = 0; i < num2 + 1; i++)
			{
				float t = Mathf.InverseLerp(0f, num2, i);
				// Copy per sample because the reduction overwrites the working list.
				List<Vector3> list = new List<Vector3>(sourcePath);
				for (int num3 = num - 1; num3 > 0; num3--)
				{
					for (int j = 0; j < num3; j++)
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
		/// Appends the tile outline of a rectangle, going along minY, up maxX, back along maxY,
		/// down minX.
		/// </summary>
		public static void MakePath(int minX, int minY, int maxX, int maxY, ICollection<int> path, MakePathOptions options = MakePathOptions.INCLUDE_CORNERS)
		{
			int num = minX + ((options != MakePathOptions.INCLUDE_CORNERS) ? 1 : 0);
			int num2 = maxX - ((options != MakePathOptions.INCLUDE_CORNERS) ? 1 : 0);
			for (int i = num; i <= num2; i++)
			{
				path.Add(Tile.GetIndex(i, minY));
			}
			for (int j = minY + 1; j < maxY; j++)
			{
				path.Add(Tile.GetIndex(maxX, j));
			}
			for (int num3 = num2; num3 >= num; num3--)
			{
				path.Add(Tile.GetIndex(num3, maxY));
			}
			for (int num4 = maxY - 1; num4 > minY; num4--)
			{
				path.Add(Tile.GetIndex(minX, num4));
			}
			if (options == MakePathOptions.INCLUDE_CORNERS)
			{
				path.Add(Tile.GetIndex(minX, minY));
			}
		}

		public static List<WaypointTileData> GenerateWaypointData(List<int> tiles, ConnectivityNetwork network, TunnelBridgeModule tunnelBridgeModule, OneWayTraversabilityModule oneWayModule = null, List<WaypointTileData> preAlloc = null)
		{
			return GenerateWaypointData(tiles, network, tunnelBridgeModule, 0.5f, 2, oneWayModule, preAlloc);
		}

		/// <summary>
		/// Builds per-tile waypoint data; wormhole gaps are expanded into every tile they span, and
		/// tunnel tiles get a height cap that dips by tunnelSlope per tile up to tunnelDepth steps
		/// from either end.
		/// </summary>
		public static List<WaypointTileData> GenerateWaypointData(List<int> tiles, ConnectivityNetwork network, TunnelBridgeModule tunnelBridgeModule, float tunnelSlope, int tunnelDepth, OneWayTraversabilityModule oneWayModule = null, List<WaypointTileData> preAlloc = null)
		{
			ListPool<WaypointTileData>.GetIfNull(ref preAlloc);
			for (int i = 0; i < tiles.Count; i++)
			{
				if (i < tiles.Count - 1 && !Tile.IsAdjacent(tiles[i], tiles[i + 1]))
				{
					float num = World.Pos(tiles[i]).y;
					bool flag = tunnelBridgeModule.HasTunnelEntrance(tiles[i]);
					List<int> tilesInbetweenWormhole = GetTilesInbetweenWormhole(tiles[i], tiles[i + 1], true);
					for (int j = 0; j < tilesInbetweenWormhole.Count; j++)
					{
						float num2 = float.PositiveInfinity;
						if (flag && j != 0 && j != tilesInbetweenWormhole.Count - 1)
						{
							// Distance to the nearer entrance. Example: 7 tiles, depth 2, slope
							// 0.5 gives caps at 0, 0.5, 1, 1, 1, 0.5, 0 below the start height.
							int num3 = Mathf.Min(j, tilesInbetweenWormhole.Count - j - 1);
							num3 = Mathf.Min(num3, tunnelDepth);
							num2 = num - tunnelSlope * (float)num3;
						}
						// Non-water tiles are raised to the entrance height; water tiles keep a
						// zero offset.
						float num4 = (!World.Water.IsWater(tilesInbetweenWormhole[j])) ? (num - World.Pos(tilesInbetweenWormhole[j]).y) : 0f;
						preAlloc.Add(new WaypointTileData
						{
							index = tilesInbetweenWormhole[j],
							plane = GetHeightPlane(tilesInbetweenWormhole[j], true, network),
							offset = Vector3.up * num4,
							maxHeight = num2,
							isOneWay = (oneWayModule?.IsOneWayTile(tiles[i]) ?? false)
						});
					}
					ListPool<int>.Return(tilesInbetweenWormhole);
					// The gap's exit tile was already added with the wormhole tiles.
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

		private static HashSet<int> intersections = new HashSet<int>
		{
			15,
			13,
			7,
			14,
			11
		};

		public static bool IsIntersection(int tile, ConnectivityNetwork network)
		{
			return intersections.Contains((int)network.realityLayer.GetConnectivity(tile));
		}

		/// <summary>
		/// Drops tiles whose plane the downward ray misses, so the output can be shorter than data;
		/// data entries are updated with positions in place.
		/// </summary>
		public static List<Vector3> GeneratePositions(List<WaypointTileData> data, List<Vector3> prealloc)
		{
			ListPool<Vector3>.GetIfNull(ref prealloc);
			Vector3 b = Vector3.up * 1000f;
			for (int i = 0; i < data.Count; i++)
			{
				WaypointTileData value = data[i];
				Vector3 v = World.Pos(value.index) + value.offset;
				Ray ray = new Ray(v + b, Vector3.down);
				float distance = 0f;
				if (value.plane.Raycast(ray, out distance))
				{
					// The vertical offset is applied again after the ray hit, lifting the point
					// above the plane.
					Vector3 vector = ray.GetPoint(distance) + value.offset.y * Vector3.up;
					vector.y = Mathf.Min(vector.y, value.maxHeight);
					value.position = vector;
					prealloc.Add(value.position);
				}
				data[i] = value;
			}
			return prealloc;
		}

		/// <summary>
		/// Walks the route from its end to its start, choosing a lane side per tile and adding the
		/// matching lane offset; turns at intersections decide which side one-way stretches use.
		/// </summary>
		public static void ChooseLanes(List<WaypointTileData> data, ConnectivityNetwork network, DriveLaneSide defaultSide, int parkingPathLength = 1)
		{
			DriveLaneSide driveLaneSide = defaultSide;
			DriveLaneSide driveLaneSide2 = defaultSide;
			if (CanChooseBothLanesOnParkingPath(data, parkingPathLength))
			{
				driveLaneSide = ChooseParkingLane(data, network, defaultSide);
			}
			for (int num = data.Count - 1; num >= 0; num--)
			{
				WaypointTileData value = data[num];
				// The first and last tiles reuse their only neighbour for both directions.
				byte direction = (num <= 0) ? Tile.GetDirection(data[num + 1].index, data[num].index) : Tile.GetDirection(data[num].index, data[num - 1].index);
				byte direction2 = (num >= data.Count - 1) ? Tile.GetDirection(data[num].index, data[num - 1].index) : Tile.GetDirection(data[num + 1].index, data[num].index);
				bool flag = IsIntersection(value.index, network);
				if (flag && direction2 != direction)
				{
					Vector3 from = Tile.GetRotation(direction2) * Vector3.forward;
					Vector3 to = Tile.GetRotation(direction) * Vector3.forward;
					driveLaneSide = ((!(Vector3.SignedAngle(from, to, Vector3.up) < 0f)) ? DriveLaneSide.RIGHT_HANDED : DriveLaneSide.LEFT_HANDED);
				}
				DriveLaneSide pLastSide = defaultSide;
				if (num <= 0 || (data[num - 1].isOneWay && !IsIntersection(data[num - 1].index, network)))
				{
					pLastSide = driveLaneSide;
				}
				bool flag2 = value.isOneWay || (flag && ((num > 0 && data[num - 1].isOneWay) || (num < data.Count - 1 && data[num + 1].isOneWay)));
				// Intersections use the side carried from the previous tile; one-way tiles use the
				// turn-derived side; all others use the default.
				DriveLaneSide driveLaneSide3 = flag ? pLastSide : ((!flag2) ? defaultSide : driveLaneSide);
				if (driveLaneSide3 == DriveLaneSide.RIGHT_HANDED)
				{
					direction = Tile.InvertDirection(direction);
				}
				else
				{
					direction2 = Tile.InvertDirection(direction2);
				}
				value.offset += deltaLanes[Mathf.Clamp((direction << 2) + direction2, 0, deltaLanes.Length - 1)];
				if (flag && pLastSide != driveLaneSide2)
				{
					value.offset -= 2f * deltaLanes[Mathf.Clamp((direction2 << 2) + direction2, 0, deltaLanes.Length - 1)];
				}
				data[num] = value;
				driveLaneSide2 = driveLaneSide3;
			}
		}

		/// <summary>
		/// Wormhole tiles may use a special height plane from the network; otherwise the plane runs
		/// through the tile's edge points.
		/// </summary>
		public static Plane GetHeightPlane(int tile, bool isWormhole, ConnectivityNetwork network = null)
		{
			ConnectivityVisualizationSpecialHeightPlane connectivityVisualizationSpecialHeightPlane = (!isWormhole || !(network != null)) ? null : network.realityLayer.GetSpecialHeightPlane(tile);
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

		private static bool CanChooseBothLanesOnParkingPath(List<WaypointTileData> data, int parkingPathLength)
		{
			// Checks the last parkingPathLength + 1 tiles; a parkingPathLength not below
			// data.Count makes the index negative.
			for (int num = data.Count - 1; num >= data.Count - 1 - parkingPathLength; num--)
			{
				if (!data[num].isOneWay)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Scans back from the end across one-way tiles for the first intersection with a turn and
		/// takes that turn's side.
		/// </summary>
		private static DriveLaneSide ChooseParkingLane(List<WaypointTileData> data, ConnectivityNetwork network, DriveLaneSide defaultSide)
		{
			DriveLaneSide result = defaultSide;
			for (int num = data.Count - 1; num >= 0; num--)
			{
				WaypointTileData waypointTileData = data[num];
				if (network.realityLayer.IsIntersection(waypointTileData.index) && num > 0 && num < data.Count - 1)
				{
					int index = data[num + 1].index;
					int index2 = data[num - 1].index;
					byte direction = Tile.GetDirection(index, waypointTileData.index);
					byte direction2 = Tile.GetDirection(waypointTileData.index, index2);
					if (direction != direction2)
					{
						Vector3 from = Tile.GetRotation(direction) * Vector3.forward;
						Vector3 to = Tile.GetRotation(direction2) * Vector3.forward;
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
