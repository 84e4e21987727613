/*
 * Something that can be discovered: it tells whether an owner can discover it, and registers or
 * unregisters BuildingDiscoverer instances.
 */
namespace ProjectAutomata
{
	public interface IDiscoverable
	{
		bool CanBeDiscovered(IActor owner);

		void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer);

		void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer);
	}
}
