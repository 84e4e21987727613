/*
 * Completes as soon as the statistics record that a static panel of the chosen panelType was
 * opened; once complete it stays complete.
 */
using Campaign;
using ProjectAutomata;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Open static panel")]
    public class CampaignObjectiveOpenStaticPanel : CampaignObjective
    {
        public StaticPanelType panelType;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;
            if (statistics.staticPanelsTypesThatWasOpened.Contains(panelType))_isCompleted = true;
        }
    }
}
