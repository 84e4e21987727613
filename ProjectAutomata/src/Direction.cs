/*
 * Byte direction: cardinal directions are 0–3, diagonals are 4–7, and Invalid is 255.
 */
namespace ProjectAutomata
{
	public enum Direction : byte
	{
		South,
		East,
		North,
		West,
		SouthEast,
		NorthWest,
		SouthWest,
		NorthEast,
		Invalid = byte.MaxValue
	}
}
