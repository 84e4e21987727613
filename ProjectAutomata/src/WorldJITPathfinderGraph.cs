/*
 * A pathfinding graph over the square world grid that builds each node on request instead of
 * storing nodes. Neighbours come from the direction offsets, clipped to the world bounds, plus any
 * extra targets from the optional callback. Each edge's cost comes from the cost callback, and a
 * cost of int.MaxValue means no edge. By default one shared node object is refilled on every
 * request.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldJITPathfinderGraph : IPathfinderGraph
	{
		public delegate void GetAdditionalConnections(int tile, List<int> lst);

		public delegate int GetCost(int from, int to);

		public GetCost costFnc;

		public GetAdditionalConnections addConnectionsFnc;

		protected Int2[] adjacentDirs;

		private readonly PathfinderGraphNode _graphNode;

		/// <summary>
		/// Returned by GetLockObject; no code in this class enters the lock itself.
		/// </summary>
		private ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();

		private readonly ManagedList<int> dataStore = new ManagedList<int>();

		public WorldJITPathfinderGraph(GetCost costFnc, GetAdditionalConnections addConnectionsFnc, Int2[] adjacentDirs)
		{
			this.costFnc = costFnc;
			this.addConnectionsFnc = addConnectionsFnc;
			this.adjacentDirs = adjacentDirs;
			// This single node is what BuildGraphNode returns, so a second request overwrites the
			// first result. Callers must finish with one node before asking for another.
			_graphNode = new PathfinderGraphNode(dataStore);
		}

		public void GetGraphDimensions(out int x, out int y)
		{
			x = World.Size;
			y = World.Size;
		}

		protected virtual PathfinderGraphNode _BuildGraphNode(int x, int y, PathfinderGraphNode node = null)
		{
			if (node == null)
			{
				node = _graphNode;
			}
			node.connections.Clear();
			node.costs.Clear();
			int index = GetIndex(x, y);
			for (int i = 0; i < adjacentDirs.Length; i++)
			{
				int neighbourX = x + adjacentDirs[i].x;
				int neighbourY = y + adjacentDirs[i].y;
				// Offsets that lead off the grid are dropped; at x 0, a (-1,0) direction is
				// skipped.
				if (neighbourX >= 0 && neighbourX < World.Size && neighbourY >= 0 && neighbourY < World.Size)
				{
					int neighbourIndex = GetIndex(neighbourX, neighbourY);
					int cost = costFnc(index, neighbourIndex);
					// A cost of int.MaxValue marks the move as impassable, so no edge is added.
					if (cost < int.MaxValue)
					{
						node.connections.Add(neighbourIndex);
						node.costs.Add(cost);
					}
				}
			}
			if (addConnectionsFnc != null)
			{
				// Extra targets are not bounds-checked here but pass through the same cost filter.
				List<int> extraTargets = ListPool<int>.Get();
				addConnectionsFnc(index, extraTargets);
				if (extraTargets.Count > 0)
				{
					for (int j = 0; j < extraTargets.Count; j++)
					{
						int target = extraTargets[j];
						int cost = costFnc(index, target);
						if (cost < int.MaxValue)
						{
							node.connections.Add(target);
							node.costs.Add(cost);
						}
					}
				}
				ListPool<int>.Return(extraTargets);
			}
			// The index and coordinates are set only after the connection lists are filled.
			node.index = index;
			node.x = x;
			node.y = y;
			return node;
		}

		protected virtual PathfinderGraphNode BuildGraphNode(int x, int y)
		{
			return _BuildGraphNode(x, y, null);
		}

		public virtual PathfinderGraphNode GetGraphNode(int x, int y)
		{
			return BuildGraphNode(x, y);
		}

		public virtual PathfinderGraphNode GetGraphNode(int index)
		{
			GetCoordinates(index, out var x, out var y);
			return GetGraphNode(x, y);
		}

		public ReaderWriterLockSlim GetLockObject()
		{
			return lockObject;
		}

		public int GetIndex(int x, int y)
		{
			return Tile.GetIndex(x, y);
		}

		public void GetCoordinates(int index, out int x, out int y)
		{
			Tile.GetCoordinates(index, out x, out y);
		}

		public virtual void DebugDraw()
		{
			for (int i = 0; i < World.SizeIndex; i++)
			{
				Vector3 start = Tile.GetPositionTileCenter(i) + new Vector3(0f, World.Height.GetHeightTile(i) * World.Height.levelHeight + 0.1f, 0f);
				PathfinderGraphNode graphNode = GetGraphNode(i);
				if (graphNode == null)
				{
					continue;
				}
				for (int j = 0; j < graphNode.connections.count; j++)
				{
					int target = graphNode.connections[j];
					// Edges are drawn red unless their cost equals int.MaxValue, in which case
					// they are blue.
					Color color = ((!(graphNode.costs[j] == (float)int.MaxValue)) ? Color.red : Color.blue);
					Vector3 end = Tile.GetPositionTileCenter(target) + new Vector3(0f, World.Height.GetHeightTile(target) * World.Height.levelHeight + 0.1f, 0f);
					GizmosEx.DebugArrow(start, end - start, color, 50f, 0.25f, 20f);
					Debug.DrawLine(start, end, color, 50f);
				}
			}
		}
	}
}
