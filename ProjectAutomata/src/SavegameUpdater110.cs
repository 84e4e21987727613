/*
 * Migrates saves to version 110 by registering an updater for TechTreeAgent component data and
 * then passing the savegame to the base class. The updater renames four vehicle capacity unlocks
 * from their old labels to new identifiers, then clears research data.
 */
namespace ProjectAutomata
{
    [SavegameUpdater(version = 110)]
    public class SavegameUpdater110 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(TechTreeAgent), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateTechTreeAgent));
            base.UpdateSavegame(savegame);
        }

        private void UpdateTechTreeAgent(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.RenameUnlock(data, "Boat Capacity +3", "BoatCapacity");
            SavegameUpdaterUtility.RenameUnlock(data, "Train Capacity +2", "TrainCapacity");
            SavegameUpdaterUtility.RenameUnlock(data, "Truck Capacity +1", "TruckCapacity");
            SavegameUpdaterUtility.RenameUnlock(data, "Zeppelin Capacity +1", "ZeppelinCapacity");
            SavegameUpdaterUtility.ClearResearchData(data);
        }
    }
}
