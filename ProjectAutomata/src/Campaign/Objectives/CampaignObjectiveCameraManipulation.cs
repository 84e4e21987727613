/*
 * Objective that completes once the chosen manipulation type appears in the keyboard or mouse set
 * of the statistics, for whichever input devices are enabled. Enabling both accepts either device,
 * enabling neither never completes, and once complete it stays complete.
 */
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Move camera with keyboard")]
    public class CampaignObjectiveCameraManipulation : CampaignObjective
    {
        public CameraManipulationType manipulationType;

        public bool withKeyboard;
        public bool withMouse;

        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted)
                return;

            if (withKeyboard && statistics.cameraManipulationsDoneWithKeyboard.Contains(manipulationType))
            {
                _isCompleted = true;
            }
            if (withMouse && statistics.cameraManipulationsDoneWithMouse.Contains(manipulationType))
            {
                _isCompleted = true;
            }
        }
    }
}
