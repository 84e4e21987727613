namespace ProjectAutomata
{
    /// <summary>
    /// Introduce <see cref="MaxAcceptedDictionary"/>.
    /// - Add <see cref="MaxAcceptedDictionary"/> object to <see cref="InfiniteStorage"/> at index 0.
    /// </summary>
    [SavegameUpdater(version = 2301)]
    public class SavegameUpdater2301 : SavegameUpdater
    {
        private void UpdateInfiniteStorage(EntityComponentSaveData data)
        {
            // Every existing storage starts with an empty limit dictionary.
            SavegameUpdaterUtility.SetField<InfiniteStorage>(data, "_maxAccepted", new MaxAcceptedDictionary());
        }

        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(InfiniteStorage), UpdateInfiniteStorage);

            base.UpdateSavegame(savegame);
        }
    }
}
