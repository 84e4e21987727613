/*
 * Completes once more than waitTime seconds of unscaled time have passed since activation, so time
 * scaling does not stretch the wait. Example: waitTime 1 activated at 10.0 completes after 11.0.
 */
using UnityEngine;


namespace ProjectAutomata
{
    [TutorialObjectiveName("Wait")]
    public class WaitTutorialObjective : TutorialObjective
    {
        public float waitTime = 1f;
        private float _time;

        public override bool pollingEnabled => true;

        public override void OnActivated()
        {
            base.OnActivated();
            _time = Time.unscaledTime;
        }

        public override bool PollObjectiveCompleted()
        {
            return Time.unscaledTime - _time > waitTime;
        }
    }
}
