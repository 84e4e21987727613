/*
 * Checked on each HelpTickEvent, which HelpManager dispatches every frame while conditions are
 * active. It passes once enough game days have passed since the start date and enough real seconds
 * have passed since launch and since the last help. When negativeCashFlow is set, each of the last
 * cashLookbackMonths full months must also show no profit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the game starts or after a period of time has passed.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Time Pass")]
    public class TimePassCondition : HelpCondition<HelpTickEvent>
    {
        public int minDaysFromStart = 1;
        public int minMonthsFromStart = 1;
        public int minYearsFromStart = 1;
        public float minSecondsAfterStart;
        public float minSecondsAfterLastHelp;

        public bool negativeCashFlow;
        public int cashLookbackMonths;

        protected override bool Handle(HelpTickEvent e, IDictionary<string, object> arguments)
        {
            // The three minimums form a GameDate whose CountDays value is the threshold. With the
            // defaults 1/1/1, the threshold is whatever CountDays returns for that date, not zero.
            int diffInDays = new GameDate(this.minYearsFromStart, this.minMonthsFromStart, this.minDaysFromStart).CountDays();
            if (ManagerBehaviour<TimeManager>.instance.today.CountDays() - ManagerBehaviour<TimeManager>.instance.startDate.CountDays() < diffInDays)
            {
                return false;
            }

            // Time.unscaledTime counts real seconds since the application started, unaffected by
            // timeScale or game speed.
            if (Time.unscaledTime < this.minSecondsAfterStart)
            {
                return false;
            }

            // LastHelpUnscaledTime stays 0 until any help is shown, so until then this measures
            // time since launch.
            if (Time.unscaledTime - ManagerBehaviour<HelpManager>.instance.LastHelpUnscaledTime < this.minSecondsAfterLastHelp)
            {
                return false;
            }

            if (this.negativeCashFlow)
            {
                // Step i covers the month from the first of the month i+1 months back up to i
                // months back. Today in March with a lookback of 2 checks February, then January.
                // Any month with profit above zero fails, and a lookback of 0 skips the check.
                for (int i = 0; i < this.cashLookbackMonths; i++)
                {
                    GameDate date = new GameDate(ManagerBehaviour<TimeManager>.instance.today.Year, ManagerBehaviour<TimeManager>.instance.today.Month, 1);
                    if (Player.activeActor.Get<IMoneyAgent>().GetProfit(date.AddMonths(-(i + 1)), date.AddMonths(-i)) > 0.0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
