/*
 * Concrete option description panel that keeps the base behaviour unchanged.
 */
namespace ProjectAutomata
{
	public class WorldOptionDescription : OptionDescription
	{
	}
}
