namespace ProjectAutomata
{
    /// <summary>
    /// Repair old save games created with the bug from 124.
    /// Clean up buildings to remove null references to restore objects with faulty references.
    /// </summary>
    [SavegameUpdater(version = 130)]
    public class SavegameUpdater130 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(Building), UpdateBuilding);

            base.UpdateSavegame(savegame);
        }

        /// <summary>
        /// Runs on every Building, whatever its prefab, so all saved buildings are cleaned up, not
        /// only the affected ones.
        /// </summary>
        private void UpdateBuilding(EntitySaveData data)
        {
            SavegameUpdaterUtility.CleanUpComponents(data);
        }
    }
}
