/*
 * Immutable event payload holding one console command string, set at construction.
 */
namespace ProjectAutomata
{
	public struct ConsoleCommandExecutedEvent
	{
		public readonly string command;

		public ConsoleCommandExecutedEvent(string command)
		{
			this.command = command;
		}
	}
}
