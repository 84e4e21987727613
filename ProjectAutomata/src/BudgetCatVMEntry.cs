/*
 * Budget entry for one money category (or all, when the category is null), as either income or
 * expenses. The total comes straight from the player's IMoneyAgent income or expense query for the
 * range. The graph is built from that agent's sorted bills, filtered by IsRelevant. Amounts of
 * consecutive bills on the same day are merged into one point by their absolute value. SetPeriod
 * clamps a start date with any negative component before calling SetDataRange.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    using System;

    [Serializable]
    public class BudgetCatVMEntry : BudgetViewModelEntry
    {
        public override List<Vector2> historicalData
        {
            get { return _historicalData; }
        }

        protected bool _isExpence;
        protected List<Vector2> _historicalData = new List<Vector2>();
        protected MoneyBillCategory _category;

        public BudgetCatVMEntry(MoneyBillCategory category, Color color, SVGAsset icon, bool isExpense, string name)
        {
            _icon = icon;
            _category = category;
            _color = color;
            _isExpence = isExpense;
            _name = name;
            _entryType = EntryType.Currency;
        }

        public override void SetPeriod(GamePeriod period)
        {
            // Unlike the base SetPeriod, a start date with a negative year, month or day is
            // replaced by GameDate(0, 1, 1).
            GameDate fromDate = ManagerBehaviour<TimeManager>.instance.today - period;

            if (fromDate.Year < 0 || fromDate.Month < 0 || fromDate.Day < 0)
            {
                fromDate = new GameDate(0, 1, 1);
            }

            SetDataRange(fromDate, ManagerBehaviour<TimeManager>.instance.today);
        }

        public override void SetDataRange(GameDate fromDate, GameDate toDate)
        {
            _aggregatedData = (_isExpence ? Player.activeActor.Get<IMoneyAgent>().GetExpenses(fromDate, toDate, _category)
                               : Player.activeActor.Get<IMoneyAgent>().GetIncome(fromDate, toDate, _category));

            _aggregatedDataString = FormatData((float) _aggregatedData);

            // Bills are requested SORTED because the merge below only compares against the last
            // point, so same-day bills must be adjacent.
            List<MoneyBill> bills = Player.activeActor.Get<IMoneyAgent>().GetBills(fromDate, toDate,
                                                                                   MoneyAgentGetBillsOptions.SORTED,
                                                                                   null);

            _historicalData.Clear();

            if (fromDate.CountDays() <= 0)
            {
                _historicalData.Add(new Vector2(0, 0));
            }

            foreach (MoneyBill bill in bills)
            {
                if (!IsRelevant(bill))
                {
                    continue;
                }

                int day = bill.date.CountDays();

                // Example: bills of -50 and 30 on day 40 become a single point (40, 80), since
                // absolute values are added.
                if (_historicalData.Count > 0 && Mathf.Approximately(_historicalData[_historicalData.Count - 1].x, day))
                {
                    _historicalData[_historicalData.Count - 1] += new Vector2(0f, Mathf.Abs((float)bill.amount));
                }
                else
                {
                    _historicalData.Add(new Vector2(bill.date.CountDays(), Mathf.Abs((float)bill.amount)));
                }
            }

            // The pooled list goes back to the pool here and must not be touched afterwards.
            ListPool<MoneyBill>.Return(bills);
        }

        private bool IsRelevant(MoneyBill bill)
        {
            // A null category matches every bill.
            bool categoryCheck = (_category == null || bill.category == _category);
            // An expense entry keeps bills whose recipient is the player's money agent; an income
            // entry keeps bills whose recipient is any other agent.
            bool typeCheck = (_isExpence) == (bill.recipient == Player.activeActor.Get<IMoneyAgent>());

            return categoryCheck && typeCheck;
        }

        public override string FormatData(float data)
        {
            return Currency.ToString(data);
        }
    }
}
