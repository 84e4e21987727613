/*
 * Byte-sized biome tag where zero is INVALID, so a default value reads as invalid.
 */
namespace ProjectAutomata
{
	public enum Biome : byte
	{
		INVALID,
		SHORE,
		GRASS,
		FOREST,
		DESERT,
		BORDER,
		MOUNTAIN
	}
}
