/*
 * Maps building prefabs to road tiers through tag-matched entries in a serialized array.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    public struct SettlementRoadPlacementConfig
    {
        [FormerlySerializedAs("_tiers")]
        public SettlementBuildingRoadTierConfig[] tiers;

        /// <summary>
        /// Entries are checked in array order and the first tag the prefab has wins; a prefab
        /// matching no entry gets tier 0.
        /// </summary>
        public int GetTierForBuilding(Building prefab)
        {
            foreach (var tierConfig in tiers)
            {
                if (prefab.HasTag(tierConfig.tag))
                {
                    return tierConfig.tier;
                }
            }

            return 0;
        }
    }
}
