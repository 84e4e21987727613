/*
 * Decides whether a given input button should be blocked.
 */
namespace ProjectAutomata
{
	public interface IInputButtonBlockHandler
	{
		bool ShouldBlock(InputButton button);
	}
}
