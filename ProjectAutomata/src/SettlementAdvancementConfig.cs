/*
 * Serializable settings for settlement advancement; here a contract count defaulting to four.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class SettlementAdvancementConfig
    {
        public int advancementContracts = 4;
    }
}
