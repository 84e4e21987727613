/*
 * Building state bits, where CanWork is UserEnabled plus RequirementsMet and leaves out IsWorking.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[Flags]
	public enum BuildingStateFlags : uint
	{
		None = 0u,
		UserEnabled = 1u,
		RequirementsMet = 2u,
		IsWorking = 4u,
		CanWork = 3u
	}
}
