/*
 * Data asset defining one row of the money overview. It holds a display name, a type saying
 * whether the row counts one-time or recurring money, a sort position, and the bill categories
 * whose income and expenses are summed into it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Money Overview Category", menuName = "Rise of Industry/Money Overview Category")]
    public class MoneyOverviewCategory : ScriptableObject
    {
        public enum Type
        {
            ONE_TIME,
            REOCCURRING
        }

        public string displayName;

        public Type type;

        /// <summary>
        /// Rows sort ascending by this value within their group.
        /// </summary>
        public int uiOrder;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public List<MoneyBillCategory> billCategories;
    } 
}
