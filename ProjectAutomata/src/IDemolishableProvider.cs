/*
 * Adds the demolishables an actor could remove at a tile to a list, with an optional lookup set.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IDemolishableProvider
	{
		void GetDemolishables(IActor actor, int tile, List<IDemolishable> demolishables, HashSet<IDemolishable> lookup = null);
	}
}
