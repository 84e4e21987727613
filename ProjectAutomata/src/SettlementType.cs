/*
 * Asset describing one kind of settlement. Once game data has loaded, OnGameDataLoaded builds two
 * lookup tables keyed by SettlementTier: house prefabs and shops. GetHousePrefabs,
 * GetAverageHouseCapacity and GetShops read those tables. Both tables are cleared and rebuilt on
 * every load, so they reflect the current game data only after that callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Settlement Type", menuName = "Rise of Industry/Settlements/Settlement Type")]
    [SavegameGameDataObject(gameDataType = "settlementTypes")]
    public class SettlementType : ScriptableObject, IGameDataLoadedListener
    {
        [FormerlySerializedAs("_settlementTypeName")] 
        public string settlementTypeName;
        
        [GameDataObjectProperty(typeof(Building))]
        [FormerlySerializedAs("_tradingCenterPrefab")]
        public Building townCenterPrefab;
        
        [GameDataObjectProperty(typeof(Building))]
        public List<Building> initialBuildings;
        
        [FormerlySerializedAs("_plantTreeChance")][Range(0f, 1f)]
        public float plantTreeChance = 0.5f;

        [FormerlySerializedAs("_decorations")]
        public SettlementDecorationConfig[] decorations;
        
        [FormerlySerializedAs("settlementAmbianceSounds")]
        public AudioEvent fallbackAmbianceSound;

        private readonly Dictionary<SettlementTier, List<Building>> _tierToPrefabs = new Dictionary<SettlementTier, List<Building>>();
        private readonly Dictionary<SettlementTier, List<Shop>> _tierToShops = new Dictionary<SettlementTier, List<Shop>>();

        public List<Building> GetHousePrefabs(SettlementTier tier)
        {
            // Returns null for a tier with no entry, such as a tier at or below the top tier that
            // has no collection.
            return _tierToPrefabs.TryGetValue(tier, out var prefabList) ? prefabList : null;
        }
        
        /// <summary>
        /// Averages tier capacity per tile times each prefab's area and rounds the result. With 4
        /// per tile and areas 2 and 3, the total is 8 + 12 = 20, giving 10. A tier with no prefabs
        /// returns 0.
        /// </summary>
        public int GetAverageHouseCapacity(SettlementTier tier)
        {
            var prefabs = GetHousePrefabs(tier);
            if (prefabs == null)
            {
                return 0;
            }

            var accumulation = 0;
            foreach(var prefab in prefabs)
            {
                accumulation += tier.houseCapacityPerTile * prefab.topology.area;
            }

            return Mathf.RoundToInt((float) accumulation / prefabs.Count);
        }

        /// <summary>
        /// Results are appended into preAlloc, or into a pooled list when it is null, and the same
        /// list is returned. A tier with no shops leaves it unchanged.
        /// </summary>
        public List<Shop> GetShops(SettlementTier tier, List<Shop> preAlloc = null)
        {
            ListPool<Shop>.GetIfNull(ref preAlloc);
            if (!_tierToShops.TryGetValue(tier, out var shops))
            {
                return preAlloc;
            }

            foreach (var shop in shops)
            {
                preAlloc.Add(shop);
            }
            return preAlloc;
        }

        /// <summary>
        /// The highest tierId among this type's residential collections, set by
        /// InitializeHousePrefabs.
        /// </summary>
        private SettlementTier _topTier;
        public SettlementTier GetHousePrefabsTopTier() => _topTier;

        /// <summary>
        /// Gathers the prefabs of every residential collection whose type is this one. A tier named
        /// by several collections accumulates all their prefabs. Tiers above the highest covered
        /// one reuse its prefabs.
        /// </summary>
        private void InitializeHousePrefabs()
        {
            _topTier = null;
            _tierToPrefabs.Clear();
            var residentialCollections = GameData.instance.GetAssets<SettlementResidentialPrefabCollection>();
            foreach (var collection in residentialCollections)
            {
                if (collection.type != this)
                {
                    continue;
                }

                foreach (var settlementTier in collection.tiers)
                {
                    _tierToPrefabs.GetSafe(settlementTier).AddRange(collection.prefabs);
                    
                    if (_topTier == null || settlementTier.tierId > _topTier.tierId)
                    {
                        _topTier = settlementTier;
                    }
                }
            }
            
            // The collection list came from a pool and is handed back once read.
            ListPool<SettlementResidentialPrefabCollection>.Return(residentialCollections);

            var topTierPrefabs = _tierToPrefabs[_topTier];

            foreach (SettlementTier tier in GameData.instance.GetAssetsRO(typeof(SettlementTier)))
            {
                if (_tierToPrefabs.ContainsKey(tier))
                {
                    continue;
                }

                // A tier at or below the top tier without a collection is logged and skipped, so
                // GetHousePrefabs returns null for it.
                if (tier.tierId <= _topTier.tierId)
                {
                    Debug.LogError($"Collection for {settlementTypeName} tier ID {tier.tierId + 1} not found.");
                    continue;
                }
                
                // Each higher tier gets its own copy of the list, so changing one tier's list does
                // not affect the others.
                _tierToPrefabs[tier] = new List<Building>(topTierPrefabs); //Tiers above topmost tier are populated with the topmost tier's prefabs
            }
        }

        /// <summary>
        /// Scans every Building asset for a Shop component that lists this type, and files the shop
        /// under each tier the shop names.
        /// </summary>
        private void InitializeShops()
        {
            _tierToShops.Clear();
            
            foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
            {
                var shop = building.GetComponent<Shop>();
                if (!shop || !shop.settlementTypes.Contains(this))
                {
                    continue;
                }

                foreach (var tier in shop.settlementTiers)
                {
                    _tierToShops.GetSafe(tier).Add(shop);
                }
            }
        }

        /// <summary>
        /// Both tables are rebuilt here; the shop table does not depend on the house prefab table.
        /// </summary>
        public void OnGameDataLoaded()
        {
            InitializeHousePrefabs();
            InitializeShops();
        }
    }
}
