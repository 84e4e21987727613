/*
 * Immutable event payload pairing a product definition with an owner actor.
 */
namespace ProjectAutomata
{
	public struct RequestZeroServedEvent
	{
		public readonly ProductDefinition productDefinition;
		public readonly IActor owner;

		public RequestZeroServedEvent(ProductDefinition productDefinition, IActor owner)
		{
			this.owner = owner;
			this.productDefinition = productDefinition;
		}
	}
}
