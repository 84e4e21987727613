using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// A network path was placed.
    /// </summary>
    public class PathPlacedGameAction
    {
        /// <summary>
        /// The placed tiles in path order; non-adjacent neighbours are the two ends of a bridge or
        /// tunnel.
        /// </summary>
        public List<int> path { get; }

        /// <summary>
        /// The tiles are copied, since build modes reuse their path list for the next drag.
        /// </summary>
        public PathPlacedGameAction(List<int> path)
        {
            this.path = new List<int>(path);
        }
    }
}
