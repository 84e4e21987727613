/*
 * Pathfinding for AI actors: finds a path between tiles or to a state road while avoiding blocked
 * tiles, and can take earlier paths into account; it can also validate where a path is placed.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IAiSharedPathfinder
	{
		Path FindPath(int start, int target, IActor actor, List<int> blockedTiles, List<Path> previousPaths = null);

		Path FindPathToStateRoad(int start, IActor actor, List<int> blockedTiles, List<Path> previousPaths = null);

		bool ValidatePathPlacement(List<int> tiles);
	}
}
