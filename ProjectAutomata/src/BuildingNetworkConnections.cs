/*
 * Groups one building's connection tiles for a named network, with a flag that prevents
 * demolition.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public struct BuildingNetworkConnections
	{
		public string network;

		public bool preventDemolish;

		public List<int> tiles;
	}
}
