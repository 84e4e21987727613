/*
 * Callback invoked when the world is prepared, with a flag for savegame loads.
 */
namespace ProjectAutomata
{
    public interface IWorldPreparedListener
    {
        void OnWorldPrepared(bool isLoadedFromSavegame);
    }
}
