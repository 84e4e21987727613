/*
 * A building's network connections: its own position and rotation, the tiles it connects through,
 * its connections per network and tier, its tile groups per network, its extra paths and any node
 * of a named network.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public interface IConnectionManager
	{
		int myX { get; }

		int myY { get; }

		Direction myDir { get; }

		/// <summary>
		/// x, y and rotation default to -1 and Direction.Invalid (255), which are not real
		/// placements; lst is an optional list for the result, and onlyAdditional and
		/// includeInvisible narrow or widen the tiles returned.
		/// </summary>
		List<int> CalculateConnectivityTiles(int x = -1, int y = -1, Direction rotation = Direction.Invalid, bool onlyAdditional = false, string connectivity = null, bool includeInvisible = false, List<int> lst = null);

		IEnumerable<Connection> FindConnectionsForNetwork(string network, int tier = -1, bool inputs = true, bool outputs = true);

		IEnumerable<BuildingNetworkConnections> GetConnectionIndices(int x = -1, int y = -1, Direction rotation = Direction.Invalid, bool includeInvisibleTiles = true, bool onlyAdditional = false);

		ReadOnlyList<Vector3> GetAdditionalPath(string network, AdditionalPathType pathType);

		int GetAnyNodeInNetwork(string networkName);
	}
}
