using UnityEngine;

namespace ProjectAutomata
{
    public class PathfinderArguments
    {
        /// <summary>
        /// This limit determines the maximum amount of search iterations.
        /// After that we stop searching to avoid hanging the thread (eternal loop).
        /// </summary>
        public int panic = int.MaxValue;

        /// <summary>
        /// Points to the pathfinder heuristics function
        /// </summary>
        public PathfinderHeuristics heuristics = Pathfinding.ManhattanHeuristic;

        public PathfinderOptions options;

        /// <summary>
        /// This determines how open and closed lists identify nodes.
        /// </summary>
        public NodeIndexingMethod indexingMethod;

        public bool reverseIteration;

        public bool prohibitNon45DegreeTurns => (options & PathfinderOptions.PROHIBIT_NON_45DEGREE_TURNS) != 0;

        public bool reversedPath => (options & PathfinderOptions.REVERSED_PATH) != 0;

        public bool multithreaded => (options & PathfinderOptions.MULTITHREADED) != 0;

        public bool disableNonAdjacent => (options & PathfinderOptions.DISABLE_NON_ADJACENT) != 0;

        public bool analysis => (options & PathfinderOptions.ANALYSIS) != 0;

        public bool useCache => (options & PathfinderOptions.USE_CACHE) != 0;

        public PathPostProcessDelegate postProcessDelegate;

        public PathfinderAdditionalCostFunc additionalCostFnc;

        /// <summary>
        /// This is for multithreaded use only. When true, then a new single purpose thread is spawned which stops when its done.
        /// </summary>
        public bool useCustomThreadForMultithreaded = false;

        /// <summary>
        /// Can be used to determine if a search has become outdated in the case where a new thread has become necessary but the old one is still running.
        /// If we use the same thread constantly we have an issue with multiple tasks being queued and we can therefore not use local copies of this value and therefore cant abort.
        /// </summary>
        public int currentCustomThreadID = 0;

        /// <summary>
        /// Copies only options, delegates, panic, heuristics and indexing. reverseIteration and the
        /// custom-thread fields go back to their defaults.
        /// </summary>
        public virtual PathfinderArguments Clone()
        {
            return CopyTo(new PathfinderArguments());
        }

        public virtual PathfinderArguments CopyTo(PathfinderArguments arguments)
        {
            arguments.options = this.options;
            arguments.postProcessDelegate = this.postProcessDelegate;
            arguments.panic = this.panic;
            arguments.additionalCostFnc = this.additionalCostFnc;
            arguments.heuristics = this.heuristics;
            arguments.indexingMethod = this.indexingMethod;
            return arguments;
        }
    }
}
