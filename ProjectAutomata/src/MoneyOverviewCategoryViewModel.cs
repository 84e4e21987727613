/*
 * Display state for one money overview row. It holds the category asset and the current and last
 * month amounts and colors that MoneyOverviewUI fills in, plus formatted and zero-test properties
 * for binding.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class MoneyOverviewCategoryViewModel
    {
        public MoneyOverviewCategory model { get; set; }
        /// <summary>
        /// Needs model. The total rows in MoneyOverviewUI have none and are never asked for it.
        /// </summary>
        public List<MoneyBillCategory> billCategories => model.billCategories;

        public int index { get; set; }

        /// <summary>
        /// Index counts from zero, so index 0, the first row, is odd and index 1 is even.
        /// </summary>
        public bool oddIndex => (index + 1) % 2 != 0;

        public bool evenIndex => !oddIndex;
        public string label => model?.displayName;

        public int uiOrder => model?.uiOrder ?? 0;

        public double currentMonth{ get; set; }
        /// <summary>
        /// Compared after casting to float, so a double too small for a float, such as 1e-50,
        /// counts as zero.
        /// </summary>
        public bool currentMonthIsZero => Mathf.Approximately((float)currentMonth, 0f);

        public string currentMonthString => Currency.ToString(currentMonth, CurrencyFormat.AUTO);

        public Color currentMonthColor { get; set; }

        public double lastMonth { get; set; }
        public bool lastMonthIsZero => Mathf.Approximately((float)lastMonth, 0f);

        public string lastMonthString => Currency.ToString(lastMonth, CurrencyFormat.AUTO);

        public Color lastMonthColor { get; set; }
    }
}
