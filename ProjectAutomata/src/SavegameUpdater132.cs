/*
 * Migrates version 132 savegames by moving every saved BuildingUpkeep analysis entry one day
 * earlier and leaving the other analysis series unchanged. The saved BuildingAnalysis data
 * collection is deserialized, rebuilt into a new dictionary and serialized back under the same
 * field.
 */
namespace ProjectAutomata
{
    /// <summary>
    /// Update BuildingAnalysis component's analysis to match deferred transaction
    /// POST_CONSTRUCTION_EVENT_LENGTH change.
    /// </summary>
    [SavegameUpdater(version = 132)]
    public class SavegameUpdater132 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(BuildingAnalysis), UpdateBuildingAnalysis);

            base.UpdateSavegame(savegame);
        }

        private void UpdateBuildingAnalysis(EntityComponentSaveData data)
        {
            BuildingAnalysis.DataDictionary oldData = new BuildingAnalysis.DataDictionary();
            SavegameUpdaterUtility.ReadSavegameCollection<BuildingAnalysis, BuildingAnalysis.DataDictionary>(
                data,
                "data",
                oldData,
                (r, c) => c.Deserialize(r)
            );

            // Offset all BuildingUpkeep values to match the start date of the PostConstructionEventItem.
            BuildingAnalysis.DataDictionary newData = new BuildingAnalysis.DataDictionary();
            foreach (var kvp in oldData)
            {
                // Series key names are compared ignoring case.
                if (string.Equals(kvp.Key.name, "BuildingUpkeep", System.StringComparison.OrdinalIgnoreCase))
                {
                    TimeTree<BuildingAnalysis.TimeValue> newTree = new TimeTree<BuildingAnalysis.TimeValue>();
                    foreach (var treeData in kvp.Value)
                    {
                        // Every date moves by the same single day, so an entry on day 10 goes to
                        // day 9. Distinct dates stay distinct, and no two entries end on the same
                        // date.
                        GameDate newDate = treeData.Key.AddDays(-1);
                        var newTimeValue = new BuildingAnalysis.TimeValue()
                        {
                            date = newDate,
                            value = treeData.Value.value
                        };
                        newTree.Add(newDate, newTimeValue);
                    }

                    newData.Add(kvp.Key, newTree);
                }
                else
                {
                    // The other series are copied over as the same tree objects, unchanged.
                    newData.Add(kvp);
                }
            }

            SavegameUpdaterUtility.WriteSavegameCollection<BuildingAnalysis, BuildingAnalysis.DataDictionary>(
                data,
                "data",
                newData,
                (w, c) => c.Serialize(w)
            );
        }
    }
}
