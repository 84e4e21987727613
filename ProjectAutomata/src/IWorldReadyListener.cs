/*
 * Callback invoked when the world becomes ready, with a flag for savegame loads.
 */
namespace ProjectAutomata
{
    public interface IWorldReadyListener
    {
        void OnWorldBecameReady( bool isLoadedFromSavegame );
    }
}
