/*
 * Switch that turns something on or off and exposes its current state.
 */
namespace ProjectAutomata
{
	public interface IDisableController
	{
		bool IsEnabled { get; }

		void SetEnabled(bool enabled);
	}
}
