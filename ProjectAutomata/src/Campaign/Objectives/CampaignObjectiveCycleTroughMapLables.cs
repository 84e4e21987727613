/*
 * Objective that completes once object label mode has been toggled at least timesModeMustBeToggled
 * times, and stays complete afterwards; the inspector limits that value to 1 to 5.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Cycle trough map lables")]
    public class CampaignObjectiveCycleTroughMapLables : CampaignObjective
    {
        [Range(1, 5)]
        public int timesModeMustBeToggled = 1;
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)
                return;

            if (statistics.timesObjectLabelsModeToggled >= timesModeMustBeToggled)
            {
                _isCompleted = true;
            }
        }
    }
}
