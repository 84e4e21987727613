/*
 * Keeps one graph-node slot per tile index, and every node's connection and cost slots live in a
 * shared ManagedList store. ClearGraphNode creates or removes nodes, UpdateGraphNode fills them,
 * and the pathfinder reads them through GetGraphNode, GetCoordinates and GetLockObject. A null
 * slot means the tile has no node, which A* treats as a dead end.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
    public class FlexiblePathfindingGraph : IPathfinderGraph
    {
        private readonly int width;
        private readonly int height;

        private readonly PathfinderGraphNode[] nodes;
        private readonly ReaderWriterLockSlim lockObject = new ReaderWriterLockSlim();

        /// <summary>
        /// Backing storage for the connection and cost slots of every node created by this graph.
        /// </summary>
        private readonly ManagedList<int> dataStore = new ManagedList<int>();

        public FlexiblePathfindingGraph(int width, int height)
        {
            this.width = width;
            this.height = height;

            // Slots start out null, so a tile has to go through ClearGraphNode(index, false)
            // before UpdateGraphNode can fill it.
            nodes = new PathfinderGraphNode[width * height];
        }

        /// <summary>
        /// Copies new connections and costs into an existing node. If the slot is empty, either
        /// list is null or their lengths differ, only an error is logged and the node is left
        /// unchanged.
        /// </summary>
        public virtual void UpdateGraphNode(int nodeIndex, List<int> connections, List<int> costs)
        {
            lock (lockObject)
            {
                var node = nodes[nodeIndex];
                if(node == null)
                {
                    Debug.LogError("Tried to update null graph node!");
                    return;
                }
                if(connections == null || costs == null)
                {
                    Debug.LogError("Connections or costs array null when trying to update graph node");
                    return;
                }
                if(connections.Count != costs.Count)
                {
                    Debug.LogError("Connections length mismatching with costs length!");
                    return;
                }

                node.connections.CopyFrom(connections);
                node.costs.CopyFrom(costs);
            }
        }

        /// <summary>
        /// With emptyNode true the tile is removed from the graph. With false, a freshly allocated
        /// node at the tile's coordinates replaces whatever node was there, taking new slots from
        /// dataStore.
        /// </summary>
        public virtual void ClearGraphNode(int nodeIndex, bool emptyNode)
        {
            lock (lockObject)
            {
                if (emptyNode)
                {
                    nodes[nodeIndex] = null;
                }
                else
                {
                    int x, y;
                    GetCoordinates(nodeIndex, out x, out y);
                    var newNode = new PathfinderGraphNode(dataStore);
                    newNode.Init(x, y, GetIndex(x, y));
                    nodes[nodeIndex] = newNode;
                }
            }
        }

        public virtual PathfinderGraphNode GetGraphNode(int x, int y)
        {
            return GetGraphNode(Tile.GetIndex(x, y));
        }

        public virtual PathfinderGraphNode GetGraphNode(int index)
        {
            lock (lockObject)
            {
                return nodes[index];
            }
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
