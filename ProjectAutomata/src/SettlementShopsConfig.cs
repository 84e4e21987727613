/*
 * Serializable shop settings: demand modifiers per tier, price modifiers, population covered by
 * each shop and a maximum shop count.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    public class SettlementShopsConfig
    {
        public float[] demandTierModifiers;
        public ShopPriceModifier[] priceModifiers;
        public int shopPopulationCoverage = 100000;
        public int max = 9;
    }
    
}
