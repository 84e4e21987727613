/*
 * Handedness of drive lanes, left or right, with NONE as a third value.
 */
namespace ProjectAutomata
{
	public enum DriveLaneSide
	{
		LEFT_HANDED,
		RIGHT_HANDED,
		NONE
	}
}
