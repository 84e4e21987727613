/*
 * Gives the automatic maximum amount of a product that an actor accepts.
 */
namespace ProjectAutomata
{
	public interface IAutoMaxAcceptedProvider
	{
		int GetAutoMaxAccepted(ProductDefinition product, IActor actor);
	}
}
