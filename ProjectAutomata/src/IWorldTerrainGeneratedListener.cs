/*
 * Callback invoked once world terrain is generated, with a flag for savegame loads.
 */
namespace ProjectAutomata
{
    public interface IWorldTerrainGeneratedListener
    {
        void OnWorldTerrainGenerated( bool isLoadedFromSavegame );
    }
}
