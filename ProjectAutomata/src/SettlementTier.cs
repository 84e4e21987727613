/*
 * Defines one settlement tier as a data asset: its threshold range, needed products, shop count,
 * house capacity, efficiency and ambiance sounds per settlement type. When game data loads, the
 * tier assets are gathered into a static list shared by all tiers, sorted by tierId and linked
 * into a chain through nextTier and previousTier. OnPreGameDataLoaded clears the list and links,
 * so the next OnGameDataLoaded rebuilds them. SettlementGrowth walks this chain to find a
 * settlement's tier. Ambiance lookup falls back down the chain to lower tiers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Represents the tier at which the settlement is currently at.
    /// </summary>
    [CreateAssetMenu(menuName = "Rise of Industry/Settlements/SettlementTier")]
    [SavegameGameDataObject (gameDataType = "settlementTiers")]
    public class SettlementTier : ScriptableObject, IPreGameDataLoadedListener, IGameDataLoadedListener
    {
        /// <summary>
        /// Product paired with the range its needed amount is taken from.
        /// </summary>
        [Serializable]
        public class RandomProductAmount
        {
            [GameDataObjectProperty(typeof(ProductDefinition))]
            public ProductDefinition product;
            public RangedInt amountRange;
        }

        #region Fields
        public string tierName;

        public int tierId;

        public RandomProductAmount[] neededProducts;

        /// <summary>
        /// SettlementGrowth draws one value from this range per tier for each settlement and uses
        /// it as the population that reaches the tier.
        /// </summary>
        public RangedInt threshold;

        public int placedShopsCount = 1;

        public int houseCapacityPerTile = 1000;

        /// <summary>
        /// Lets data saved under the earlier field name load into efficiency.
        /// </summary>
        [FormerlySerializedAs("efficincy")]
        public float efficiency = 1f;

        [Serializable]
        public class AmbianceSoundEntry {
            [GameDataObjectProperty]
            public SettlementType settlementType;
            [GameDataObjectProperty]
            public AudioEvent audioEvent;
        }

        public List<AmbianceSoundEntry> ambianceSoundConfig;
        /// <summary>
        /// Static, so all tier assets share one list, filled by whichever asset's OnGameDataLoaded
        /// runs first.
        /// </summary>
        private static List<SettlementTier> _sortedTiers;
        #endregion Fields

        #region Properties
        public SettlementTier nextTier { get; private set; }

        public SettlementTier previousTier { get; private set; }

        public static ReadOnlyList<SettlementTier> sortedTiers
        {
            get
            {
                // Each access makes a new read-only wrapper over the shared list.
                return new ReadOnlyList<SettlementTier>(_sortedTiers);
            }
        }
        #endregion Properties

        #region IPreGameDataLoadedListener Implementations
        public void OnPreGameDataLoaded()
        {
            _sortedTiers = null;
            nextTier = null;
            previousTier = null;
        }
        #endregion IPreGameDataLoadedListener Implementations

        #region IGameDataLoadedListener Implementations
        /// <summary>
        /// Called when the game data is loaded.
        /// </summary>
        public void OnGameDataLoaded()
        {
            // Only the first call after a reset builds the list and links every tier, and later
            // calls return here.
            if (_sortedTiers != null)
                return;
            _sortedTiers = new List<SettlementTier>();
            GameData.instance.GetAssets(_sortedTiers);
            _sortedTiers.Sort((tier, otherTier) => tier.tierId.CompareTo(otherTier.tierId));
            // Stopping one before the end leaves the highest tier's nextTier and the lowest tier's
            // previousTier null, and a null nextTier is read as the final tier.
            for (int index = 0; index < _sortedTiers.Count - 1; ++index)
            {
                SettlementTier settlementTier = _sortedTiers[index];
                SettlementTier nextSettlementTier = _sortedTiers[index + 1];
                settlementTier.nextTier = nextSettlementTier;
                nextSettlementTier.previousTier = settlementTier;
            }
        }
        #endregion IGameDataLoadedListener Implementations

        #region Public methods
        /// <summary>
        /// Example: if tier 3 has no entry for the type and tier 2 has one, tier 2's sound is
        /// returned. If no lower tier has one, the type's fallback sound is used.
        /// </summary>
        public AudioEvent GetAmbianceSound(SettlementType settlementType) {
            AudioEvent result = GetAmbianceSoundForType(settlementType);
            if (result != null) {
                return result;
            }
            if (previousTier != null) {
                return previousTier.GetAmbianceSound(settlementType);
            }
            return settlementType.fallbackAmbianceSound;
        }
        #endregion Public methods

        #region Internal methods
        private AudioEvent GetAmbianceSoundForType(SettlementType settlementType) {
            // The first entry for the type wins.
            foreach (AmbianceSoundEntry e in ambianceSoundConfig) {
                if (e.settlementType == settlementType) {
                    return e.audioEvent;
                }
            }
            return null;
        }
        #endregion Internal methods
    }
}
