/*
 * Objective that completes once the statistics show that the chosen construction-bar command
 * behaviour has been executed at least once, and stays complete afterwards.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Execute conBar command")]
    public class CampaignObjectiveConBarCommand : CampaignObjective
    {
        public ConstructionBarCommandBehaviour commandBehaviour;
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)
                return;

            if (statistics.executedConBarCommands.Contains(commandBehaviour))
            {
                _isCompleted = true;
            }
        }
    }
}
