/*
 * Immutable event payload pairing an activated world event with a world event agent.
 */
namespace ProjectAutomata
{
	public struct WorldEventActivatedEvent
	{
		public readonly WorldEventBase activatedEvent;
		public readonly IWorldEventAgent agent;

		public WorldEventActivatedEvent(WorldEventBase activatedEvent, IWorldEventAgent agent)
		{
			this.activatedEvent = activatedEvent;
			this.agent = agent;
		}
	}
}
