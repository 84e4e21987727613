/*
 * Window mode choices: windowed, borderless or exclusive fullscreen.
 */
namespace ProjectAutomata
{
	public enum FullScreenSetting
	{
		WINDOWED,
		BORDERLESS,
		EXCUSIVE_FULLSCREEN
	}
}
