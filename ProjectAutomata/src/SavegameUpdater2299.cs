/*
 * Migrates version 2299 savegames by giving every AiPlayer entity a RepurposingAgent component and
 * then setting that component's two new fields.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Introduce <see cref="RepurposingAgent"/> component:
    /// - Add <see cref="RepurposingAgent"/> to <see cref="AiPlayer"/>.
    /// - Add fields to <see cref="RepurposingAgent"/>.
    /// </summary>
    [SavegameUpdater(version = 2299)]
    public class SavegameUpdater2299 : SavegameUpdater
    {
        private void AddRepurposingAgent(EntitySaveData data)
        {
            SavegameUpdaterUtility.AddComponent(data, typeof(RepurposingAgent));
        }

        private void AddRepurposingAgentFields(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.AddField<RepurposingAgent>(data, "_repurposingDoneOnce", true);
            SavegameUpdaterUtility.AddField<RepurposingAgent>(data, "_repurposedRegions", new List<Region>());
        }

         /// <summary>
         /// The order matters within the walk. An entity's delegate runs before its component list
         /// is iterated, so a component added to an AiPlayer can still reach the RepurposingAgent
         /// delegate in the same pass.
         /// </summary>
         public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(AiPlayer), AddRepurposingAgent);
            AddUpdater(typeof(RepurposingAgent), AddRepurposingAgentFields);

            base.UpdateSavegame(savegame);
        }
    }
}
