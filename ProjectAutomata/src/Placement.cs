/*
 * Describes one candidate building spot for the AI: tile, rotation, score, index and the paths
 * found for it. Dispose returns each path to the shared path pool and empties the list.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
    public class Placement {
        public int index { get; set; }
        public int tile { get; set; }
        public Direction rotation { get; set; }
        public float score { get; set; }
        public List<Path> paths { get; } = new List<Path>();

        public void Dispose() {
            int pathCount = paths.Count;
            for (int i = 0; i < pathCount; i++) {
                Path path = paths[i];
                Pathfinding.pathPool.Return(path);
            }

            paths.Clear();
        }
    }
}
