/*
 * Scenario constraint that limits a scenario to maxTime: it fails once today's day count passes
 * that of maxTime, and its score penalty and progress grow with the days used. Its status shows
 * the days left, formatted as a period.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Constraints/Time")]
    [SavegameGameDataObject(gameDataType = "scenarioConstraints")]
    public class ScenarioTimeConstraint : ScenarioConstraint<ScenarioTimeConstraint.Data>
    {
        public Data defaultData;
        public int maxScorePenalty;

        public override int CalculateScore()
        {
            // Kept at least 1 so that a zero-length limit doesn't divide by zero. For example, a
            // limit of 100 days, a day count of 25 and a maxScorePenalty of 40 give a penalty of
            // 0.25 × 40 = 10.
            float maxCount = Mathf.Max(data.maxTime.CountDays(), 1);
            float usedTime = ManagerBehaviour<TimeManager>.instance.today.CountDays();

            return Mathf.RoundToInt(Mathf.Clamp01(usedTime / maxCount) * maxScorePenalty);
        }

        public override bool pollingEnabled => true;

        public override bool PollFailed()
        {
            var daysLeft = data.maxTime.CountDays() - ManagerBehaviour<TimeManager>.instance.today.CountDays();
            // Equal counts leave 0 days, which does not fail yet.
            return daysLeft < 0;
        }
        public override string GetStatus()
        {
            var daysLeft = data.maxTime.CountDays() - ManagerBehaviour<TimeManager>.instance.today.CountDays();
            // The days left become a GamePeriod so that they format the same way as maxTime does
            // in the description.
            var formattedTime = default(GamePeriod).AddDays(daysLeft).ToString(GeneralLocalizations.instance, ", ");
            return string.Format(base.GetStatus(), formattedTime);
        }
        public override float GetProgress()
        {
            var maxCount = (float)data.maxTime.CountDays();
            var accomplished = maxCount - ManagerBehaviour<TimeManager>.instance.today.CountDays();
            // Gives the fraction of time used. For example, a limit of 100 and a day count of 25
            // leave 75, so progress is 1 − 0.75 = 0.25. Past the limit it stays at 1.
            return 1f - Mathf.Clamp01(accomplished / maxCount);
        }
        public override string GetDescription(Data data)
        {
            return string.Format(base.GetDescription(data), data.maxTime.ToString(GeneralLocalizations.instance, ", "));
        }

        public override IScenarioConstraintData CreateData()
        {
            // A shallow copy, so edits to the constraint's data don't reach the asset's
            // defaultData.
            return defaultData.Clone();
        }

        [Serializable, SavegameSpecialSerialized]
        public class Data : IScenarioConstraintData
        {
            [SavegameSerialized] public GamePeriod maxTime;
            public Data() {}
            public Data(GamePeriod maxTime)
            {
                this.maxTime = maxTime;
            }

            public IScenarioConstraintData Clone()
            {
                return (IScenarioConstraintData)MemberwiseClone();
            }
        }
    }
}
