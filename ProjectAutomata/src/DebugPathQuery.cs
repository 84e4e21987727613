/*
 * Serializable named path query made of start and end indices plus the pathfinder arguments.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public struct DebugPathQuery
	{
		public string name;

		public int start;

		public int end;

		public PathfinderArguments args;
	}
}
