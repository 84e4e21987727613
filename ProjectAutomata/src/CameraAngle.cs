/*
 * Four camera angle presets, ordered from Low (0) to VeryHigh (3).
 */
namespace ProjectAutomata
{
	public enum CameraAngle
	{
		Low,
		Medium,
		High,
		VeryHigh
	}
}
