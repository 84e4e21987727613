/*
 * Camera control modes: locked, top-down and flyby.
 */
namespace ProjectAutomata
{
	public enum CameraModeType
	{
		LOCKED,
		TOPDOWN,
		FLYBY
	}
}
