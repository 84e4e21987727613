/*
 * Common entry point for pathfinders. It takes a Path from the shared pool, initializes it and
 * runs the subclass's search synchronously, on a new dedicated thread or on the thread pool,
 * depending on the arguments. The Path is returned at once, so in the threaded modes the caller
 * must wait on it or check isReady before reading the result.
 */
using System.Threading;

namespace ProjectAutomata
{
    public abstract class PathfinderBase : IPathfinder
    {
        /// <summary>
        /// Holds the most recently started dedicated thread; each new dedicated-thread search
        /// replaces it.
        /// </summary>
        public Thread customThread;

        protected abstract void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc);

        public Path FindPath(int start, int target, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc)
        {
            Path path = Pathfinding.pathPool.Get();
            path.Initialize(start, target, arguments.postProcessDelegate);

            if (arguments.multithreaded)
            {
                if (arguments.useCustomThreadForMultithreaded)
                {
                    // Bumping the ID lets older searches on other threads notice they are outdated
                    arguments.currentCustomThreadID++;
                    // The lambda captures path and arguments. The new thread therefore reads
                    // currentCustomThreadID after the increment above and keeps that value as its
                    // own ID, while older threads see a mismatch and stop.
                    customThread = new Thread((state) => FindPath(path, graph, arguments, additionalCostFunc));
                    customThread.Priority = ThreadPriority.Highest;
                    customThread.Start();
                }
                else
                {
                    Utils.ThreadPoolQueue((state) => FindPath(path, graph, arguments, additionalCostFunc), null);
                }
            }
            else
            {
                FindPath(path, graph, arguments, additionalCostFunc);
            }

            return path;
        }
    }
}
