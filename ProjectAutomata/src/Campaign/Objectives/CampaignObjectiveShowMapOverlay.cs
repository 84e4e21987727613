/*
 * Completes once the statistics show that the overlay with overlayID was displayed; a null or
 * empty overlayID completes it on the first check.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Show map overlay")]
    public class CampaignObjectiveShowMapOverlay : CampaignObjective
    {
        public string overlayID;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;
            if (string.IsNullOrEmpty(overlayID) || statistics.showedMapOverlays.Contains(overlayID))_isCompleted = true;
        }
    }
}
