/*
 * Decides whether a product offered by an actor is accepted.
 */
namespace ProjectAutomata
{
	public interface ILogisticsAcceptControl
	{
		bool CanAccept(IActor actor, ProductDefinition product);
	}
}
