/*
 * Notified with the owner, prefab, coordinates and rotation of a building that will be built.
 */
namespace ProjectAutomata
{
	public interface IBuildingWillBeBuiltCallbackReceiver
	{
		void OnWillBeBuilt(IActor owner, Building prefab, int x, int y, Direction rotation);
	}
}
