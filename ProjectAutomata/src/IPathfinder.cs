/*
 * Finds a path between two indices in a graph, given arguments and an extra cost function.
 */
namespace ProjectAutomata
{
	public interface IPathfinder
	{
		Path FindPath(int start, int target, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc);
	}
}
