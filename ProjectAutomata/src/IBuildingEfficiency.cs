/*
 * Exposes a building's efficiency and its upkeep modifier as floats.
 */
namespace ProjectAutomata
{
	public interface IBuildingEfficiency
	{
		float efficiency { get; }

		float upkeepModifier { get; }
	}
}
