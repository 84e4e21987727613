/*
 * Immutable event payload carrying a single building reference.
 */
namespace ProjectAutomata
{
	public struct ResidentialBuildingDeathEvent
	{
		public readonly Building building;

		public ResidentialBuildingDeathEvent(Building building)
		{
			this.building = building;
		}
	}
}
