/*
 * Fullscreen panel that reports whether it can open.
 */
namespace ProjectAutomata
{
	public interface IFullscreenPanel
	{
		bool CanOpen();
	}
}
