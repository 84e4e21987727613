/*
 * Connection direction bits, where DEFAULT is INPUT plus OUTPUT, so both directions.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[Flags]
	public enum ConnectionFlags : uint
	{
		NONE = 0u,
		INPUT = 1u,
		OUTPUT = 2u,
		DEFAULT = 3u
	}
}
