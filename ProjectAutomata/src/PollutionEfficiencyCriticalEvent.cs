/*
 * Immutable event payload carrying only the actor it concerns.
 */
namespace ProjectAutomata
{
	public struct PollutionEfficiencyCriticalEvent
	{
		public readonly IActor actor;

		public PollutionEfficiencyCriticalEvent(IActor actor)
		{
			this.actor = actor;
		}
	}
}
