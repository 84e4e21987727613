/*
 * Migrates saves to version 123 through TechTreeAgent component data. Two warehouse destination
 * unlocks are removed, two warehouse unlocks are renamed to identifiers ending in A, and research
 * data is cleared afterwards.
 */
namespace ProjectAutomata
{
    [SavegameUpdater(version = 123)]
    public class SavegameUpdater123 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(TechTreeAgent), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateTechTreeAgent));
            base.UpdateSavegame(savegame);
        }

        private void UpdateTechTreeAgent(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.RemoveUnlock(data, "Warehouse Destinations +3 A");
            SavegameUpdaterUtility.RemoveUnlock(data, "Warehouse Destinations +3 B");
            SavegameUpdaterUtility.RenameUnlock(data, "Warehouse Collection Radius", "WarehouseCollectionRadiusA");
            SavegameUpdaterUtility.RenameUnlock(data, "Warehouse Storage", "WarehouseStorageA");
            SavegameUpdaterUtility.ClearResearchData(data);
        }
    }
}
