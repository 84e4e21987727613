/*
 * Exposes a pathfinder instance and an array of named debug path queries.
 */
namespace ProjectAutomata
{
	public interface IPathfindingDebuggable
	{
		PathfinderInstance GetPathfinderInstance();

		DebugPathQuery[] GetPathQueries();
	}
}
