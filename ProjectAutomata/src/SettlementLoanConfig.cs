/*
 * Serializable group of three Formula game data references, giving a settlement loan's amount,
 * duration and APR.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class SettlementLoanConfig
    {
        [GameDataObjectProperty(typeof(Formula))]
        public Formula amount;
        [GameDataObjectProperty(typeof(Formula))]
        public Formula duration;
        [GameDataObjectProperty(typeof(Formula))]
        public Formula apr;
    }
}
