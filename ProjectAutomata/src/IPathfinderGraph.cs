/*
 * Pathfinding grid: its dimensions, node access by coordinates or index, conversion between index
 * and coordinates, and a shared ReaderWriterLockSlim.
 */
using System.Threading;

namespace ProjectAutomata
{
	public interface IPathfinderGraph
	{
		void GetGraphDimensions(out int x, out int y);

		PathfinderGraphNode GetGraphNode(int x, int y);

		PathfinderGraphNode GetGraphNode(int index);

		ReaderWriterLockSlim GetLockObject();

		int GetIndex(int x, int y);

		void GetCoordinates(int index, out int x, out int y);
	}
}
