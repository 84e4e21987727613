/*
 * Adds each dispatch payment to the current month; at a month end the current total becomes last
 * month's and the current one restarts at zero.
 */
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Keeps dispatch spending for the current and previous month; the month-end roll drops
    /// anything older.
    /// </summary>
    [SavegameSpecialSerialized]
    public class LogisticRequestExpensesTracker {
        [SavegameSerialized]
        private float _expensesThisMonth;
        [SavegameSerialized]
        private float _expensesLastMonth;

        public float expensesThisMonth => _expensesThisMonth;
        public float expensesLastMonth => _expensesLastMonth;
        
        public void LogDispatchCost(Vehicle vehicle, float paidAmount) {
            // The vehicle is not used; only the paid amount counts.
            _expensesThisMonth += paidAmount;
        }

        public void OnMonthEnd(GameDate gd) {
            // E.g. 30 spent this month gives last month 30 and this month 0.
            _expensesLastMonth = _expensesThisMonth;
            _expensesThisMonth = 0;
        }

        public void Clear() {
            _expensesLastMonth = 0;
            _expensesThisMonth = 0;
        }
    }
}
