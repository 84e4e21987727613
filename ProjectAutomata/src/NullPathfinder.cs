/*
 * Skips searching and reports a two-tile path from start to target, or from target to start when a
 * reversed path is requested, with cost 0.
 */
namespace ProjectAutomata
{
    public class NullPathfinder : PathfinderBase
    {
        protected override void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc)
        {
            var pathArr = ListPool<int>.Get();
            pathArr.Add(path.start);
            pathArr.Add(path.target);
            if (arguments.reversedPath)
                pathArr.Reverse();
            path.SearchFinished(pathArr, 0);
        }
    }
}
