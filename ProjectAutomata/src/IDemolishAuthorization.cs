/*
 * Permission checks on whether an actor may demolish a building or a network tile, or change a
 * tile's traversability.
 */
namespace ProjectAutomata
{
	public interface IDemolishAuthorization
	{
		bool CanDemolishBuilding(IActor actor, Building building);

		bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile);

		bool CanChangeTraversability(IActor actor, ConnectivityNetwork network, int tile);
	}
}
