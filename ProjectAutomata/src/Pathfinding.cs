/*
 * Holds one shared instance each of the A* and null pathfinders, plus a pool of reusable Path
 * objects. It also offers a check that a tile list follows graph connections, and two integer
 * distance heuristics scaled by 10.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public static class Pathfinding
    {
        /// <summary>
        /// The return action resets each Path, so one taken from the pool starts cleared.
        /// </summary>
        public static readonly ObjectPool<Path> pathPool = new ObjectPool<Path>(
            () => new Path(),
            (path) => { path.Reset(); });

        public static readonly AStarPathfinder astar = new AStarPathfinder();

        public static readonly NullPathfinder Null = new NullPathfinder();

        /// <summary>
        /// Checks that every consecutive pair of tiles in the path is connected in the graph
        /// </summary>
        public static bool ValidatePath(this IPathfinderGraph graph, List<int> path)
        {
            bool isValid = true;
            bool isConnected = false;
            // An empty or one-tile path gives lastIndex of at most 0, so the loop never runs and
            // the path counts as valid.
            int lastIndex = path.Count - 1;
            int current = 0;
            int next = 0;

            for (int i = 0; i < lastIndex; i++)
            {
                current = path[i];
                next = path[i + 1];
                PathfinderGraphNode node = graph.GetGraphNode(current);

                isConnected = false;
                // The first pair with no matching connection ends the whole check as invalid.
                for (int c = 0; c < node.connections.count; c++)
                {
                    if (node.connections[c] == next)
                    {
                        isConnected = true;
                        break;
                    }
                }

                if (!isConnected)
                {
                    isValid = false;
                    break;
                }
            }

            return isValid;
        }

        public static int ManhattanHeuristic(int posX, int posY, int targetX, int targetY)
        {
            // Scaled by 10 to match the graph's integer costs. For example, (0,0) to (3,4) gives
            // 70.
            return 10 * (Mathf.Abs(posX - targetX) + Mathf.Abs(posY - targetY));
        }

        /// <summary>
        /// (0,0) to (3,4) gives floor(10 * 5) = 50, against 70 from ManhattanHeuristic.
        /// </summary>
        public static int EuclidHeuristic(int posX, int posY, int targetX, int targetY)
        {
            // Scaled by 10 to match the graph's integer costs.
            return Mathf.FloorToInt(10f * Mathf.Sqrt(Mathf.Pow(targetX - posX, 2f) + Mathf.Pow(targetY - posY, 2f)));
        }
    }
}
