/*
 * Placement area built from hotspots, with a tile test against one hotspot and a Dispose call.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IPlacementArea
	{
		List<int> hotspots { get; }

		bool Contains(int tile, int hotspot);

		void Dispose();
	}
}
