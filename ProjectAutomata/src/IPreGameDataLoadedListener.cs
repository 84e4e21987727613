/*
 * Callback interface invoked when pre-game data has finished loading.
 */
namespace ProjectAutomata
{
	public interface IPreGameDataLoadedListener
	{
		void OnPreGameDataLoaded();
	}
}
