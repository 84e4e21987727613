/*
 * Receives a callback with the Building when it is created.
 */
namespace ProjectAutomata
{
	public interface IBuildingCreatedCallbackReceiver
	{
		void OnCreated(Building building);
	}
}
