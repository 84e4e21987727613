using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user hits the lowest tier in a pollution track.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Pollution Efficiency Critical")]
    public class PollutionEfficiencyCriticalCondition : HelpCondition<PollutionEfficiencyCriticalEvent>
    {
        public bool humanOnly;

        protected override bool Handle(PollutionEfficiencyCriticalEvent e, IDictionary<string, object> arguments)
        {
            // With humanOnly false, events from every actor match, AI ones included.
            return !humanOnly || e.actor == Player.activeActor;
        }
    }
}
