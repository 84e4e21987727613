/*
 * Tells whether the agent is interested in a given region.
 */
namespace ProjectAutomata
{
	public interface IExpansionAgent
	{
		bool IsInterestedIntoRegion(Region region);
	}
}
