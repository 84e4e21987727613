namespace ProjectAutomata
{
    /// <summary>
    /// Savegame load positions of managers (SavegameManagerObject.queue); lower loads first.
    /// </summary>
    public static class ManagerQueue
    {
        /// <summary>
        /// After the world's own parts, such as the WormholeManager at 10, and before the region
        /// and network managers at 85 and 90.
        /// </summary>
        public const int AFTER_WORLD = 20;
    }
}
