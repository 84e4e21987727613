/*
 * Kinds of camera manipulation: three move speeds, rotate, zoom, mode toggle and three flyby
 * actions.
 */
namespace ProjectAutomata
{
	public enum CameraManipulationType
	{
		Move,
		FastMove,
		SlowMove,
		Rotate,
		Zoom,
		ModeToggle,
		FlybyMove,
		FlybyLookAround,
		FlybyFly
	}
}
