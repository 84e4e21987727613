/*
 * Completes only when the active player's tech tree has every listed unlock; the first missing one
 * ends the check early. An empty list completes on the first check that finds an active player.
 */
using System.Collections.Generic;
using ProjectAutomata;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Unlock technologies")]
    public class CampaignObjectiveUnlockTechnologies : CampaignObjective
    {
        public List<TechTreeUnlock> unlocks = new List<TechTreeUnlock>();

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted || Player.activeActor == null)return;

            var techTree = Player.activeActor.techTree;
            
            foreach (var unlock in unlocks)
            {
                if(!techTree.IsUnlocked(unlock))return;
            }

            _isCompleted = true;
        }
    }
}
