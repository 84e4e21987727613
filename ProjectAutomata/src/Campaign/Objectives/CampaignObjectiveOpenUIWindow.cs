/*
 * Completes when any opened UI window's name contains windowNameMustContain as a substring; the
 * loop stops at the first match and later checks return at once.
 */
using ProjectAutomata;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Open UI window")]
    public class CampaignObjectiveOpenUIWindow : CampaignObjective
    {
        public string windowNameMustContain;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)return;
            foreach (var openedWindowName in statistics.uiWindowsNamesThatWasOpened)
            {
                if (openedWindowName.Contains(windowNameMustContain))
                {
                    _isCompleted = true;
                    break;
                }
            }
        }
    }
}
