namespace ProjectAutomata
{
    public interface ISavegameUpdater
    {
        /// <summary>
        /// Applies changes to a loaded savegame before the world is ready.
        /// </summary>
        void UpdateSavegame(Savegame savegame);

        /// <summary>
        /// This will be called when the game is back to the normal state all the modifications to the savegame have been applied.
        /// </summary>
        void OnWorldReady();
    }
}
