/*
 * Receives a callback with the Building once it has been built.
 */
namespace ProjectAutomata
{
	public interface IBuildingBuiltCallbackReceiver
	{
		void OnBuilt(Building building);
	}
}
