/*
 * A need asset whose subclasses implement TryFulfill. The needs fulfiller calls TryFulfill every
 * interval calls, passing a chance roll between 0 and 1 and, when requiresProductionEnabled is
 * set, only while production is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public abstract class SettlementNeed : ScriptableObject
    {
        public abstract void TryFulfill(Settlement settlement);

        [SerializeField]
        [FormerlySerializedAs("_requiresProductionEnabled")]
        public bool requiresProductionEnabled;

        [SerializeField]
        [FormerlySerializedAs("_interval")]
        public int interval = 1;

        [SerializeField]
        [Range(0f, 1f)]
        [FormerlySerializedAs("_chance")]
        public float chance = 1f; 
    }
}
