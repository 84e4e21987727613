/*
 * Immutable command-string payload that PAConsole dispatches and checks for cheats.
 */
namespace ProjectAutomata
{
	public struct ExecutingConsoleCommandEvent
	{
		public readonly string command;

		public ExecutingConsoleCommandEvent(string command)
		{
			this.command = command;
		}
	}
}
