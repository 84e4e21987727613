/*
 * Bit flags naming why a tile is blocked, plus preset unions of them used as masks.
 */
using System;

namespace ProjectAutomata
{
	[Flags]
	public enum BlockReason : uint
	{
		None = 0u,
		Water = 1u,
		DiagonalSlope = 2u,
		ResorceSite = 4u,
		ResourceNode = 8u,
		Building = 0x10u,
		GroundLayer = 0x20u,
		UpperLayer = 0x40u,
		GroundLayer2 = 0x80u,
		SlopeStoN = 0x100u,
		SlopeEtoW = 0x200u,
		SlopeNtoS = 0x400u,
		SlopeWtoE = 0x800u,
		Underground = 0x1000u,
		/// <summary>
		/// Slope is the four directional slope bits ORed together (0x100 | 0x200 | 0x400 | 0x800),
		/// and NonFlat below adds DiagonalSlope (0x2) to that.
		/// </summary>
		Slope = 0xF00u,
		NonFlat = 0xF02u,
		CantTerraform = 0x10F8u,
		CantBuildNetworkOnWater = 0x1Au,
		CantBuildNetwork = 0x1Bu,
		/// <summary>
		/// 0xFBB is Slope plus Water, DiagonalSlope, ResourceNode, Building, GroundLayer and
		/// GroundLayer2; UpperLayer and ResorceSite are not part of it.
		/// </summary>
		CantBuild = 0xFBBu,
		CantBuildResourceOnWater = 0xB8u,
		/// <summary>
		/// Holds the same value as CantBuildResourceOnWater, so the two compare equal.
		/// </summary>
		CantBuildOnWater = 0xB8u
	}
}
