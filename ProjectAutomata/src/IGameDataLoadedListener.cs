/*
 * Notified once the game data has loaded.
 */
namespace ProjectAutomata
{
	public interface IGameDataLoadedListener
	{
		void OnGameDataLoaded();
	}
}
