/*
 * Holds tech tree settings. These are the queue size limit, a table of efficiency values with
 * matching efficiency unlocks, bill categories for research costs and refunds, and the
 * notification for finished research. Out-of-range efficiency lookups return a fallback instead of
 * throwing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tech Tree Manager Config", menuName = "Rise of Industry/Tech Tree/Tech Tree Manager Config")]
    public class TechTreeManagerConfig : ScriptableObject
    {
        /// <summary>
        /// ResearchExpensesHandler.PayDailyCost bills daily research costs under
        /// researchCostsBillCategory.
        /// </summary>
        public int maxEnqueuedUnlocks = 8;
        [SerializeField]
        public float[] efficiencyValues = new float[] {
                0, 
                1, 
                2.5f, 
                10, 
                25, 
                50 
            };

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> efficiencyUnlocks;


        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory researchCostsBillCategory;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory refundBillCategory;

        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification researchCompletedNotification;


        /// <summary>
        /// Out-of-range indices return 1. With the defaults, index 2 returns 2.5, index 0 returns
        /// 0, and indices -1 or 6 return 1.
        /// </summary>
        public float GetEfficiency(int efficiencyIndex)
        {
            if (efficiencyIndex < 0 || efficiencyIndex >= efficiencyValues.Length)
            {
                return 1;
            }

            return efficiencyValues[efficiencyIndex];
        }

        /// <summary>
        /// Out-of-range indices return null instead of throwing.
        /// </summary>
        public TechTreeUnlock GetEfficiencyUnlock(int efficiencyIndex)
        {
            if (efficiencyIndex < 0 || efficiencyIndex >= efficiencyUnlocks.Count)
            {
                return null;
            }

            return efficiencyUnlocks[efficiencyIndex];
        }
    }
}
