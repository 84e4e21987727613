/*
 * A graph that has dimensions but no nodes. GetGraphNode returns null for every tile, so A*
 * expands nothing beyond the start and succeeds only when the heuristic is already zero there. The
 * lock and the index conversions work as they do in FlexiblePathfindingGraph.
 */
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
    public class NullPathfinderGraph : IPathfinderGraph
    {
        private readonly int width;
        private readonly int height;

        private readonly ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();

        private readonly ManagedList<int> dataStore = new ManagedList<int>();

        public NullPathfinderGraph(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public virtual PathfinderGraphNode GetGraphNode(int x, int y)
        {
            return GetGraphNode(Tile.GetIndex(x, y));
        }

        /// <summary>
        /// Null for every index, which ExpandNode treats as a tile with nothing to expand.
        /// </summary>
        public virtual PathfinderGraphNode GetGraphNode(int index)
        {
            return null;
        }

        public virtual ReaderWriterLockSlim GetLockObject()
        {
            return lockObject;
        }

        public virtual int GetIndex(int x, int y)
        {
            return x + y * height;
        }

        public virtual void GetCoordinates(int index, out int x, out int y)
        {
            x = index % height;
            y = Mathf.FloorToInt(index / (float)height);
        }

        public virtual void GetGraphDimensions(out int x, out int y)
        {
            x = width;
            y = height;
        }
    }
}
