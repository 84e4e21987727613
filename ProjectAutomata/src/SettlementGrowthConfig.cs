/*
 * Serializable tuning values for settlement growth: thresholds, growth per consumed product,
 * pollution limit and how often products are consumed.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class SettlementGrowthConfig
    {
        public int maxProductsAffectingGrowth = 5;
        public int growthThreshold = 1;
        public int prosperityThreshold = 5;
        public int minGrowthPerConsumedProduct = 250;
        public int maxGrowthPerConsumedProduct = 750;
        public int consumeProductsInterval = 15;
        public float maxAllowedPollution = 1f;

        /// <summary>
        /// An interval of zero or less consumes every day. With 15, a date whose day count is 45
        /// returns true and one at 46 returns false.
        /// </summary>
        public bool ShouldConsumeProducts(GameDate gameDate)
        {
            return consumeProductsInterval <= 0 || gameDate.CountDays() % consumeProductsInterval == 0;
        }
    }
}
