/*
 * Once the world is ready, writes two stats at the end of each day: the active player's money
 * balance and last month's profit. Profit is the income in the chosen income categories minus the
 * expenses in the chosen expense categories, over the period from one month before today up to
 * today.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    public class MoneyAchievementTracker : MonoBehaviour, IWorldReadyListener {
        [FormerlySerializedAs("_balanceStat")]
        public Stat balanceStat;
        [FormerlySerializedAs("_profitStat")]
        public Stat profitStat;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory[] incomeCateogies;
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory[] expenseCateogies;

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDayEnd(GameDate gd) {
            UpdateStats();
        }
        
        private void UpdateStats() {
            IMoneyAgent money = Player.activeActor.Get<IMoneyAgent>();
            GameDate prevMonthStart = ManagerBehaviour<TimeManager>.instance.today - new GamePeriod(0, 1, 0);

            balanceStat.SetValue(ManagerBehaviour<MoneyManager>.instance.GetBalance(money), true);

            // Example: income of 500 and 200 in two income categories and expenses of 300 in one
            // expense category give a profit of 400.
            float profit = 0;
            foreach (MoneyBillCategory cat in incomeCateogies) {
                profit += (float)money.GetIncome(prevMonthStart, ManagerBehaviour<TimeManager>.instance.today, cat);
            }
            foreach (MoneyBillCategory cat in expenseCateogies) {
                profit -= (float)money.GetExpenses(prevMonthStart, ManagerBehaviour<TimeManager>.instance.today, cat);
            }
            profitStat.SetValue(profit, true);
        }
    }
}
