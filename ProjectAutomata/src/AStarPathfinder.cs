/*
 * Runs an A* search over an IPathfinderGraph. Each step takes the cheapest pending node from a
 * pooled priority queue, closes it and expands its neighbours. The search stops when a node with
 * zero heuristic cost comes up, the open list empties, the iteration limit is hit or the search is
 * cancelled. Nodes are keyed by a 64-bit value from PackNodeIndex that, depending on the indexing
 * method, also holds the direction or tile the node was entered from, so one tile can be searched
 * once per approach. Each node links to its parent through owner, and the start node owns itself,
 * which is where ReconstructPath stops. All collections and nodes come from static pools and go
 * back only after the result has been copied into the Path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public sealed class AStarPathfinder : PathfinderBase
    {
        /// <summary>
        /// Static, so every search shares it, including searches running on other threads. Nodes
        /// are taken from it when created and returned at the end of FindPath.
        /// </summary>
        private static ObjectPool<AStarOpenListNode> openListNodePool = new ObjectPool<AStarOpenListNode>(() => new AStarOpenListNode());

        /// <summary>
        /// The return action clears each set, so a closed list taken from this pool starts empty.
        /// </summary>
        private static ObjectPool<HashSet<ulong>> ulongHashSetPool = new ObjectPool<HashSet<ulong>>(
            () => new HashSet<ulong>(),
            (hashSet) => { hashSet.Clear(); });

        /// <summary>
        /// Builds the key for a search node, with the tile in the low 32 bits. APPROACH_DIR puts
        /// the direction from the previous tile into the high 32 bits, APPROACH_TILE puts the
        /// previous tile there, and REGULAR uses the tile alone. Example with APPROACH_TILE, tile 5
        /// entered from tile 7: (7 &lt;&lt; 32) | 5 = 30064771077. An unrecognised method yields 0.
        /// </summary>
        public static ulong PackNodeIndex(int tile, int approachedFrom, NodeIndexingMethod indexingMethod)
        {
            if (indexingMethod == NodeIndexingMethod.APPROACH_DIR)
            {
                ulong index = (ulong)tile;
                // An approachedFrom of -1 marks the start node, which has no previous tile, so 255
                // is stored instead of calling Tile.GetDirection.
                ulong approachedFromDir = (ulong)(approachedFrom == -1 ? 255 : Tile.GetDirection(approachedFrom, tile));
                approachedFromDir <<= 32;
                index = index | approachedFromDir;
                return index;
            }
            if (indexingMethod == NodeIndexingMethod.APPROACH_TILE)
            {
                ulong index = (ulong)tile;
                // For the start node approachedFrom is -1, which converts to all ones, so after
                // the shift the high 32 bits are 0xFFFFFFFF. UnpackNodeIndex turns that back into
                // -1.
                ulong approachedFromTile = (ulong)approachedFrom;
                approachedFromTile <<= 32;
                index = index | approachedFromTile;
                return index;
            }
            if (indexingMethod == NodeIndexingMethod.REGULAR)
            {
                ulong index = (ulong)tile;
                return index;
            }
            return 0;
        }

        /// <summary>
        /// Reverses PackNodeIndex. For REGULAR, approachedFrom comes back as -1. For the two
        /// approach methods it is the high 32 bits, which is a direction for APPROACH_DIR and a
        /// tile index for APPROACH_TILE. For an unrecognised method both outputs stay -1.
        /// </summary>
        public static void UnpackNodeIndex(ulong index, NodeIndexingMethod indexingMethod, out int tile, out int approachedFrom)
        {
            tile = approachedFrom = -1;
            if (indexingMethod == NodeIndexingMethod.REGULAR)
            {
                tile = (int)index;
                approachedFrom = -1;
                return;
            }
            if (indexingMethod == NodeIndexingMethod.APPROACH_DIR || indexingMethod == NodeIndexingMethod.APPROACH_TILE)
            {
                // Shifting left and then right by 32 drops the high half and leaves the tile. For
                // example, 30064771077 gives tile 5, and index >> 32 gives 7.
                tile = (int)((index << 32) >> 32);
                approachedFrom = (int)(index >> 32);
                return;
            }
        }

        /// <summary>
        /// Runs one search and reports it through path.SearchFinished if the path is still active
        /// afterwards. When no target was reached, the tile list is null and the cost is
        /// int.MinValue. An exception thrown inside the loop is logged and handled like a failed
        /// search.
        /// </summary>
        protected override void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc)
        {
            // By copying this value we can check if the multithreaded search has been aborted
            // When we attempt to use it we used a newer thread and therefore this search should abort
            int currentThreadIDCopy = 0;
            // Only a dedicated-thread search can be superseded. In the other modes the copy stays
            // 0, and the abort check in the loop short-circuits before comparing it.
            if(arguments.multithreaded && arguments.useCustomThreadForMultithreaded)
            {
                currentThreadIDCopy = arguments.currentCustomThreadID;
            }

            // closedList holds the keys of expanded nodes, and openList orders the pending nodes.
            // openListMap finds a pending node by key so its cost can be lowered, and
            // nodesExpanded remembers closed nodes so they can be handed back to the pool.
            HashSet<ulong> closedList = ulongHashSetPool.Get();
            PriorityQueue<AStarOpenListNode, int> openList = PriorityQueuePool<AStarOpenListNode, int>.Get();
            Dictionary<ulong, AStarOpenListNode> openListMap = DictionaryPool<ulong, AStarOpenListNode>.Get();
            List<AStarOpenListNode> nodesExpanded = ListPool<AStarOpenListNode>.Get();
            List<PathfinderAnalysisFrame> analysisFrames = ListPool<PathfinderAnalysisFrame>.Get();

            PathfinderHeuristics heuristics = arguments.heuristics;
            
            // Grab coordinates of start and target
            int startX, startY;
            graph.GetCoordinates(path.start, out startX, out startY);
            int targetX, targetY;
            graph.GetCoordinates(path.target, out targetX, out targetY);

            // Create first node
            AStarOpenListNode firstNode = openListNodePool.Get();
            firstNode.approachedFrom = -1;
            firstNode.indexingMethod = arguments.indexingMethod;
            firstNode.tileIndex = path.start;
            firstNode.RecalcNodeIndex();
            firstNode.costHeuristic = arguments.heuristics(startX, startY, targetX, targetY);
            firstNode.costPath = 0;
            firstNode.RecalcCost();
            // Owning itself marks the root. ExpandNode uses this to detect the start node, and
            // ReconstructPath uses it to stop.
            firstNode.owner = firstNode;

            // Add to open list
            openListMap.Add(firstNode.nodeIndex, firstNode);
            openList.Enqueue(firstNode);

            // Counts iterations against arguments.panic. With the default of int.MaxValue, in
            // practice only the open list emptying ends a search that finds nothing.
            int lastI = 0;
            AStarOpenListNode targetNode = null;

            try
            {
                // Start A* search
                for (; lastI < arguments.panic; lastI++)
                {
                    // Path.Reset clears isActive, which stops this loop and also skips
                    // SearchFinished below.
                    if (!path.isActive)
                    {
                        break;
                    }

                    // Breakout if a new thread has been allocated
                    if (arguments.useCustomThreadForMultithreaded && arguments.multithreaded && currentThreadIDCopy != arguments.currentCustomThreadID)
                    {
                        break;
                    }

                    // Check empty open list -> break out if so
                    if (openList.Count <= 0)
                    {
                        break;
                    }

                    // Get first member of openList
                    AStarOpenListNode bestNode = openList.Dequeue();
                    // Keeps openListMap in step with openList. From here on the node's key is only
                    // found through closedList, once it is added there.
                    openListMap.Remove(bestNode.nodeIndex);
                    if (bestNode == null)
                    {
                        Debug.LogError("A* lowest cost algorithm broke down!");
                    }

                    // Add analysis frame
                    if (arguments.analysis)
                    {
                        // Snapshot for debugging: closed nodes are marked red, queued nodes blue
                        // and the chain from the current node back to the start green. The work
                        // per iteration grows with the number of closed and open nodes.
                        var frame = new PathfinderAnalysisFrame();
                        foreach (var closedNodeIdx in closedList)
                        {
                            int closedTile, closedApproach;
                            // Closed keys are packed, so they are unpacked to get the tile.
                            // Several keys for one tile, reached from different approaches, land
                            // on the same tile entry.
                            UnpackNodeIndex(closedNodeIdx, arguments.indexingMethod, out closedTile, out closedApproach);
                            frame.SetAnalysisColor(closedTile, Color.red);
                        }
                        foreach (var openNode in openList)
                        {
                            frame.SetAnalysisColor(openNode.tileIndex, Color.blue);
                        }
                        foreach (var p in ReconstructPath(bestNode))
                        {
                            frame.SetAnalysisColor(p, Color.green);
                        }
                        analysisFrames.Add(frame);
                    }

                    // If current node is the target -> path ends here
                    if (bestNode.costHeuristic == 0)
                    {
                        // A zero heuristic is taken as arrival at the target, so the heuristic
                        // must return 0 there. The node is neither closed nor expanded.
                        targetNode = bestNode;
                        break;
                    }

                    // Closed before expansion, so any neighbour key that leads back to this same
                    // node is skipped.
                    closedList.Add(bestNode.nodeIndex);
                    nodesExpanded.Add(bestNode);

                    // Adds new neighbours, or lowers the cost of queued ones, while holding the
                    // graph's read lock.
                    ExpandNode(bestNode, graph, arguments, closedList, openList, openListMap, heuristics, targetX, targetY, additionalCostFunc);
                }
            }
            catch (Exception e)
            {
                // targetNode can only be set right before a break, so after an exception it is
                // still null and the path is reported as not found.
                Debug.LogException(e);
            }
            
            if (path.isActive)
            {
                if (targetNode == null)
                {
                    // int.MinValue as the cost signals that no path was found.
                    path.SearchFinished(null, int.MinValue, analysisFrames.ToArray());
                }
                else
                {
                    // ReconstructPath is lazy. SearchFinished enumerates it into path.tiles here,
                    // before any node is handed back to the pool further down.
                    var pathEnumerable = ReconstructPath(targetNode);

                    // The chain runs from target to start, so it is reversed unless a reversed
                    // path was requested. Example: start 1, via 2, target 3 gives 3,2,1, and the
                    // default result is 1,2,3.
                    path.SearchFinished(arguments.reversedPath ? pathEnumerable : pathEnumerable.Reverse(), targetNode.costPath, analysisFrames.ToArray());
                }
            }

            // Nodes go back to the pool only after SearchFinished has read the owner chain.
            for (int i = 0; i < nodesExpanded.Count; i++)
            {
                openListNodePool.Return(nodesExpanded[i]);
            }

            while (openList.Count > 0)
            {
                openListNodePool.Return(openList.Dequeue());
            }

            ulongHashSetPool.Return(closedList);
            ListPool<AStarOpenListNode>.Return(nodesExpanded);
            ListPool<PathfinderAnalysisFrame>.Return(analysisFrames);
            PriorityQueuePool<AStarOpenListNode, int>.Return(openList);
            DictionaryPool<ulong, AStarOpenListNode>.Return(openListMap);
        }

        /// <summary>
        /// Queues every allowed neighbour of originNode, or lowers the cost of one already queued.
        /// A connection is skipped if the turn rule rejects it, if it is not adjacent while
        /// DISABLE_NON_ADJACENT is set, if its key is already closed, or if either cost function
        /// returns int.MaxValue.
        /// </summary>
        private static void ExpandNode(AStarOpenListNode originNode, IPathfinderGraph graph, PathfinderArguments arguments,
                                        HashSet<ulong> closedList, PriorityQueue<AStarOpenListNode, int> openList, Dictionary<ulong, AStarOpenListNode> openListMap,
                                        PathfinderHeuristics heuristics, int targetX, int targetY, PathfinderAdditionalCostFunc additionalCostFunc)
        {
            //A* guarantees some prosperities if the heuristic function is admissible https://en.wikipedia.org/wiki/Admissible_heuristic
            //One condition of course is that the heuristics ought to run in preferably constant time

            var gl = graph.GetLockObject();
            // Held for the whole expansion. It is released in the finally block, which also runs
            // on the early returns below.
            gl.EnterReadLock();
            
            try
            {
                PathfinderGraphNode graphNode = graph.GetGraphNode(originNode.tileIndex);
                // The start node owns itself, so here this is its own tile.
                int approachedFromIndex = originNode.owner.tileIndex;

                // A tile with no graph node, or with no connections, has nothing to expand and
                // simply stays closed.
                if (graphNode == null)
                {
                    return;
                }

                if(graphNode.connections.count == 0)
                {
                    return;
                }

                // Grab coordinates of open and target node
                int targetNodeX, targetNodeY, approachedFromX, approachedFromY;

                graph.GetCoordinates(originNode.tileIndex, out targetNodeX, out targetNodeY);
                graph.GetCoordinates(approachedFromIndex, out approachedFromX, out approachedFromY);

                // Calculate the approached direction -> used to prune non-45 degree turns if that option is set
                byte turn = 255;
                // The start node has no incoming heading, so turn stays 255.
                if (!ReferenceEquals(originNode, originNode.owner))
                {
                    // Heading of the step from the parent tile into this node, used as the
                    // incoming direction for the turn test.
                    turn = Tile.GetDirectionNonAdjacent(approachedFromX, approachedFromY, targetNodeX, targetNodeY);
                }
                Direction approachedDirection = (Direction)turn;
                
                for (int i = 0; i < graphNode.connections.count; i++)
                {
                    // Get index of target adjacent tile
                    int adjacentTileNextIdx = arguments.reverseIteration ? graphNode.connections.count - i - 1 : i;
                    // With reverseIteration the connections are read from the last slot down,
                    // which changes the order neighbours are queued in. With 4 connections, i = 0
                    // reads slot 3. The same slot indexes costs below.
                    int adjacentTileIndex = graphNode.connections[adjacentTileNextIdx];

                    // Coordinates of target node
                    int adjacentTileX = 0, adjacentTileY = 0;
                    graph.GetCoordinates(adjacentTileIndex, out adjacentTileX, out adjacentTileY);

                    // The key is packed with the tile the neighbour is entered from, which is
                    // originNode's tile.
                    ulong adjacentTileNodeIndex = PackNodeIndex(adjacentTileIndex, originNode.tileIndex, arguments.indexingMethod);

                    if(arguments.prohibitNon45DegreeTurns)
                    {
                        // Heading from this node to the neighbour, compared against the incoming
                        // heading.
                        Direction targetDirection = (Direction)Tile.GetDirectionNonAdjacent(targetNodeX, targetNodeY, adjacentTileX, adjacentTileY);

                        bool isTurn45OrStraight = ConnectivityUtils.IsTurn45DegreeOrStraight(approachedDirection, targetDirection);

                        // If the current tile is neither 45 degree nor a straight connection, we skip,
                        // since those node connections are prohibited when we have specified the non 45 degree turn active
                        if(!isTurn45OrStraight)
                        {
                            continue;
                        }
                    }

                    if(arguments.disableNonAdjacent)
                    {
                        // Check if open node is adjacent
                        int xDiff = targetNodeX - adjacentTileX;
                        int yDiff = targetNodeY - adjacentTileY;

                        // These are absolute differences, and a neighbour counts as adjacent when
                        // both are at most 1, so diagonals pass. Example: from (3,3), (4,4) passes
                        // and (5,4) is skipped.
                        xDiff = xDiff < 0 ? xDiff * -1 : xDiff;
                        yDiff = yDiff < 0 ? yDiff * -1 : yDiff;

                        if(xDiff > 1 || yDiff > 1)
                        {
                            continue;
                        }
                    }

                    // Check if node for this index has already been closed
                    if(closedList.Contains(adjacentTileNodeIndex))
                    {
                        // With REGULAR keys a tile is closed for every approach. With the approach
                        // methods, the key is closed only for entry from this origin tile.
                        continue;
                    }
                    
                    // costs runs parallel to connections, so the same slot gives this connection's
                    // base cost.
                    int connCost = graphNode.costs[adjacentTileNextIdx];

                    // int.MaxValue from a cost function marks the connection as impassable. It is
                    // checked before summing, so the sentinel value is never added to a cost.
                    int connAdditionalCost = additionalCostFunc != null ? additionalCostFunc(graphNode.index, adjacentTileIndex, approachedFromIndex, originNode) : 0;
                    if (connAdditionalCost == int.MaxValue)
                    {
                        continue;
                    }

                    // A second cost hook taken from the arguments, called with the same values and
                    // checked the same way. Both extras are added on top of the base cost.
                    int nodeAdditionalCost = arguments.additionalCostFnc?.Invoke(graphNode.index, adjacentTileIndex, approachedFromIndex, originNode) ?? 0;
                    if (nodeAdditionalCost == int.MaxValue)
                    {
                        continue;
                    }

                    connCost += connAdditionalCost + nodeAdditionalCost;
                    // Example: origin costPath 10, base cost 3 and extra costs 2 and 0 give a
                    // costPath of 15.
                    int costPath = connCost + originNode.costPath;

                    // Check if target node is already in the openList
                    AStarOpenListNode nodeInOpenList = null;
                    // Only nodes still in the queue are found here, because dequeued nodes are
                    // removed from the map.
                    if(openListMap.TryGetValue(adjacentTileNodeIndex, out nodeInOpenList))
                    {
                        //Replace node with the new one if this current cost path is cheaper
                        if(costPath < nodeInOpenList.costPath)
                        {
                            // The tile and its heuristic stay the same, so only the path cost and
                            // the parent change. UpdatePriority then reorders the queue for the
                            // lower cost, and the new owner makes reconstruction follow the
                            // cheaper chain.
                            nodeInOpenList.SetCostPath(costPath);
                            nodeInOpenList.owner = originNode;
                            openList.UpdatePriority(nodeInOpenList);
                        }
                    }
                    else
                    {
                        // Create a new node
                        AStarOpenListNode node = openListNodePool.Get();
                        node.tileIndex = adjacentTileIndex;
                        node.indexingMethod = arguments.indexingMethod;
                        // This records the parent tile. owner, set below, is what holds the
                        // parent node.
                        node.approachedFrom = originNode.tileIndex;
                        node.RecalcNodeIndex();
                        node.costPath = costPath;
                        node.costHeuristic = heuristics(targetX, targetY, adjacentTileX, adjacentTileY);
                        node.owner = originNode;
                        node.RecalcCost();

                        // Add Node to open list
                        openList.Enqueue(node);
                        // The map entry lets later expansions find this node by key and lower its
                        // cost.
                        openListMap.Add(node.nodeIndex, node);
                    }
                }
            }
            finally
            {
                gl.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Lazily yields tiles from goalNode back along the owner chain, ending with the self-owned
        /// start node. The chain is only meaningful until the nodes go back to the pool.
        /// </summary>
        private static IEnumerable<int> ReconstructPath(AStarOpenListNode goalNode)
        {
            var scan = goalNode;

            while (!ReferenceEquals(scan, scan.owner))
            {
                yield return scan.tileIndex;
                scan = scan.owner;
            }

            yield return scan.tileIndex;
        }
    }
}
