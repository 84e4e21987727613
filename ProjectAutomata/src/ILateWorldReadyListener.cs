/*
 * Late world-ready notification that says whether the world came from a savegame.
 */
namespace ProjectAutomata
{
	public interface ILateWorldReadyListener
	{
		void OnLateWorldBecameReady(bool isLoadedFromSavegame);
	}
}
