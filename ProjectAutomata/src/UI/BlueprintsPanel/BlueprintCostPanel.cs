/*
 * Builds the itemised cost list shown while a blueprint is created or placed. Each Show method
 * clears the lists and feeds every building, module, connectivity tile and bridge through
 * AddEntry, which merges items by display name into one entry with a count and a summed cost.
 * RecalculateCost then totals and formats the costs and picks the total's color.
 * UpdateCategorizedEntriesLists splits the merged entries into building and connectivity lists and
 * sums the item count. Display names for tiles and bridges come from a lookup filled in Awake from
 * the connectivity network UI configs, keyed by integers built from each network's index in
 * _networksNames.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace UI.BlueprintsPanel
{
    [LocalizedType]
    public class BlueprintCostPanel : MonoBehaviour
    {
        /// <summary>
        /// Merged entries, one per display name; items of different types that share a name end up
        /// in the same entry.
        /// </summary>
        private readonly List<CostPanelEntry> _entries = new List<CostPanelEntry>();
        public List<CostPanelEntry> entries { get { return _entries; } }

        private readonly List<CostPanelEntry> _buildingsEntries = new List<CostPanelEntry>();
        private readonly List<CostPanelEntry> _connectivityEntries = new List<CostPanelEntry>();

        public List<CostPanelEntry> buildingsEntries { get { return _buildingsEntries; } }
        public List<CostPanelEntry> connectivityEntries { get { return _connectivityEntries; } }

        /// <summary>
        /// Formatted by RecalculateCost; it stays "0" until the first Show call.
        /// </summary>
        [NonLocalizedField] private string _totalCostString = "0";

        public string totalCostString { get { return _totalCostString; } }

        public Color totalCostEnoughColor;
        public Color totalCostNotEnoughColor;

        [HideInInspector] public Color currentTotalCostColor;

        /// <summary>
        /// True for the two placement Show methods and false when showing a blueprint being
        /// created; only placement can turn the total red.
        /// </summary>
        [HideInInspector] public bool isPlacingBlueprint;

        private double _totalCost;
        private int _totalQuantity;

        public double totalCost { get { return _totalCost; } }
        public int totalQuantity { get { return _totalQuantity; } }

        /// <summary>
        /// Objects that can't be placed, merged by name like _entries, each keeping the reason
        /// taken from the first object added under that name.
        /// </summary>
        private readonly List<CostPaneInvalidObjectEntry> _invalidObjectEntries =
            new List<CostPaneInvalidObjectEntry>();

        public List<CostPaneInvalidObjectEntry> invalidObjectEntries { get { return _invalidObjectEntries; } }

        [Space(10)] public string blockedTileReasonText = "Blocked Tile";
        public string missingTechReasonText = "Missing Tech";


        [Space(10)] public Color amountLimitNormalColor;
        public Color amountLimitRestrictedColor;

        [HideInInspector] [NonLocalizedField] public string selectedBuildingsAmount = "0";
        [HideInInspector] [NonLocalizedField] public string selectedTilesAmount = "0";
        [HideInInspector] [NonLocalizedField] public string maxBuildingsAmount = "0";
        [HideInInspector] [NonLocalizedField] public string maxTilesAmount = "0";

        [HideInInspector] public Color currentBuildingsAmountColor;
        [HideInInspector] public Color currentTilesAmountColor;

        private IMoneyAgent _playerMoneyAgent { get { return Player.activeActor.money; } }
        /// <summary>
        /// Checked live against the active player's balance, so the answer can change without a new
        /// Show call; a total equal to the balance counts as enough.
        /// </summary>
        public bool playerHaveEnoughMoney { get { return _totalCost <= MoneyManager.instance.GetBalance(_playerMoneyAgent); } }
        public bool hasInvalidEntries { get { return _invalidObjectEntries.Count > 0; } }
        public bool hasConnectivityEntries { get { return _connectivityEntries.Count > 0; } }
        public bool hasBuildingsEntries { get { return _buildingsEntries.Count > 0; } }

        /// <summary>
        /// Display names from the network UI configs, keyed by the integers from
        /// GetDictionaryKeyForNetworkTier and GetDictionaryKeyForNetworkBridge.
        /// </summary>
        private readonly Dictionary<int, string> _connectivityTilesNames = new Dictionary<int, string>();
        /// <summary>
        /// Gives each network name an index on first use; names are only appended, so a name's
        /// index, and with it every key built from it, stays fixed for the panel's lifetime.
        /// </summary>
        private readonly List<string> _networksNames = new List<string>();

        void Awake()
        {
            // Registers every configured network's names before any Show call, which also fixes
            // the order of the networks in _networksNames.
            foreach (var network in GameData.instance.GetAssets<ConnectivityNetworkUiConfig>())
            {
                foreach (var bridgeTierConfig in network.bridgeTiers)
                {
                    var key = GetDictionaryKeyForNetworkBridge(network.networkName);
                    _connectivityTilesNames[key] = bridgeTierConfig.displayName;
                    // Only the first bridge tier's name is kept, because there is a single bridge
                    // key per network.
                    break;
                }

                foreach (var tierConfig in network.tiers)
                {
                    var key = GetDictionaryKeyForNetworkTier(network.networkName, (byte)tierConfig.tier,
                        ConnectivityNetworkTierType.TwoWay);
                    _connectivityTilesNames[key] = tierConfig.displayName;
                }

                if (network.oneWay.enabled)
                {
                    // One-way tiles are stored under tier 0 with the OneWay tier type.
                    var key = GetDictionaryKeyForNetworkTier(network.networkName, 0,
                        ConnectivityNetworkTierType.OneWay);
                    _connectivityTilesNames[key] = network.oneWay.displayName;
                }
            }
        }

        public void ShowCostOfAllObjects(Blueprints.BlueprintCreationData creationData)
        {
            isPlacingBlueprint = false;
            maxTilesAmount = creationData.maxTilesAmountString;
            maxBuildingsAmount = creationData.maxBuildingsAmountString;

            selectedBuildingsAmount = creationData.selectedBuildingsAmountString;
            selectedTilesAmount = creationData.selectedTilesAmountString;

            // Above 40 selected buildings or above 400 selected tiles, the count uses the
            // restricted color; exactly 40 or 400 stays normal.
            currentBuildingsAmountColor = creationData.selectedBuildingsAmount > 40
                ? amountLimitRestrictedColor
                : amountLimitNormalColor;
            currentTilesAmountColor = creationData.selectedTilesAmount > 400
                ? amountLimitRestrictedColor
                : amountLimitNormalColor;

            ClearEntries();

            foreach (var building in creationData.buildings)
            {
                AddEntry(building.prefab.buildingName,
                    building.prefab.GetCostForActor(Player.activeActor),
                    CostPanelEntryType.Building);

                // Module owners also list each module that is allowed in a blueprint as its own
                // building entry, priced for the active player.
                if (!building.isModuleOwner)
                    continue;

                foreach (var module in building.moduleOwner.modules)
                {
                    if (!BuildModes.BlueprintCreateMode.ModuleAllowedForBlueprint(module))
                        continue;

                    var buildingPrefab = module.building.prefab;
                    AddEntry(buildingPrefab.buildingName,
                        buildingPrefab.GetCostForActor(Player.activeActor),
                        CostPanelEntryType.Building);
                }
            }

            foreach (ConnectivityTileData tileData in creationData.connectivityTilesData)
            {
                // Building tiles are skipped, so only free-standing connectivity tiles are priced.
                if (tileData.isBuildingTile)
                    continue;

                // Creation prices tiles with CalculateCost(false), while the placement paths go
                // through AddEntry(ConnectivityTileData), which passes true.
                AddEntry(GetConnectivityTileName(tileData), tileData.CalculateCost(false),
                    CostPanelEntryType.ConnectivityTile);
            }

            foreach (var bridgeData in creationData.bridges)
            {
                AddEntry(GetBridgeName(bridgeData.networkName), bridgeData.CalculateCost(),
                    CostPanelEntryType.ConnectivityTile);
            }

            // Both steps run after every entry is added: the first totals and formats the costs,
            // and the second rebuilds the split lists and the quantity from the merged entries.
            RecalculateCost();
            UpdateCategorizedEntriesLists();
        }

        /// <summary>
        /// Lists every object of the blueprint being placed, valid or not; no invalid-object
        /// entries are produced here.
        /// </summary>
        public void ShowCostOfAllObjects(Blueprints.BlueprintPlacementObjectsGroup placementObjectsGroup)
        {
            isPlacingBlueprint = true;

            ClearEntries();

            foreach (var building in placementObjectsGroup.buildings)
            {
                AddEntry(building);
            }

            foreach (ConnectivityTileData tileData in placementObjectsGroup.blueprint.connectivityData)
            {
                if (tileData.isBuildingTile)
                    continue;

                AddEntry(tileData);
            }

            foreach (var bridgePlacementData in placementObjectsGroup.blueprint.bridgesData)
            {
                AddEntry(GetBridgeName(bridgePlacementData.networkName), bridgePlacementData.CalculateCost(),
                    CostPanelEntryType.ConnectivityTile);
            }

            RecalculateCost();
            UpdateCategorizedEntriesLists();
        }

        /// <summary>
        /// Prices the objects that can be placed and records the CANNOT_PLACE ones as
        /// invalid-object entries with a reason, so blocked objects add nothing to the total.
        /// </summary>
        public void ShowCostOfValidObjects(Blueprints.BlueprintPlacementObjectsGroup placementObjectsGroup)
        {
            isPlacingBlueprint = true;

            ClearEntries();

            foreach (var building in placementObjectsGroup.buildings)
            {
                if (building.placementAllowed != BuildingValidationResponse.CANNOT_PLACE)
                {
                    AddEntry(building);
                    continue;
                }

                AddInvalidObjectEntry(building.prefab.buildingName, building.blockedBecauseMissingTech);
            }

            foreach (ConnectivityTileData tileData in placementObjectsGroup.currentlyValidConnectivityTiles)
            {
                if (tileData.isBuildingTile)
                    continue;

                AddEntry(tileData);
            }

            // The not-valid tiles and _notValidBlockedBecauseMissingTech are read by the same
            // index, so the flag list must be at least as long as the tile list. Building tiles
            // are not skipped in this loop.
            for (int i = 0; i < placementObjectsGroup.currentlyNotValidConnectivityTiles.Count; i++)
            {
                var tileData = placementObjectsGroup.currentlyNotValidConnectivityTiles[i];
                bool blockedBecauseMissingTech = placementObjectsGroup._notValidBlockedBecauseMissingTech[i];
                AddInvalidObjectEntry(GetConnectivityTileName(tileData), blockedBecauseMissingTech);
            }

            foreach (Blueprints.BlueprintPlacementBridge bridge in placementObjectsGroup.bridges)
            {
                var bridgeData = bridge.bridgeData;

                if (bridge.isValid != BuildingValidationResponse.CANNOT_PLACE)
                {
                    AddEntry(GetBridgeName(bridgeData.networkName), bridge.CalculateCost(),
                        CostPanelEntryType.ConnectivityTile);
                    continue;
                }

                AddInvalidObjectEntry(GetBridgeName(bridgeData.networkName), bridge.blockedBecauseMissingTech);
            }

            RecalculateCost();
            UpdateCategorizedEntriesLists();
        }

        /// <summary>
        /// Only the merged lists are cleared here; the building and connectivity lists are rebuilt
        /// later by UpdateCategorizedEntriesLists.
        /// </summary>
        private void ClearEntries()
        {
            _entries.Clear();
            _invalidObjectEntries.Clear();
        }

        private void AddEntry(Blueprints.BlueprintPlacementBuilding blueprintBuilding)
        {
            AddEntry(blueprintBuilding.prefab.buildingName, blueprintBuilding.cost, CostPanelEntryType.Building);
        }

        private void AddEntry(ConnectivityTileData connectivityData)
        {
            double cost = connectivityData.CalculateCost(true);
            string tileName = GetConnectivityTileName(connectivityData);
            AddEntry(tileName, cost, CostPanelEntryType.ConnectivityTile);
        }

        /// <summary>
        /// Counts one more blocked object under this name. The reason is written only when the
        /// count reaches 1, so if the first object was blocked by tech and a later one by a tile,
        /// the entry keeps the missing-tech reason.
        /// </summary>
        private void AddInvalidObjectEntry(string entryName, bool blockedByTech)
        {
            var newEntry = GetInvalidObjectEntry(entryName);
            newEntry.amount++;

            if (newEntry.amount == 1)
            {
                if (blockedByTech)
                {
                    newEntry.reason = missingTechReasonText;
                }
                else
                {
                    newEntry.reason = blockedTileReasonText;
                }
            }

            UpdateInvalidEntriesList(newEntry);
        }

        /// <summary>
        /// Expects a bridge name to have been registered in Awake for this network. The dictionary
        /// indexer throws KeyNotFoundException otherwise, whereas GetConnectivityTileName falls
        /// back to the network name.
        /// </summary>
        private string GetBridgeName(string networkName)
        {
            var keyForNetworkBridge = GetDictionaryKeyForNetworkBridge(networkName);
            return _connectivityTilesNames[keyForNetworkBridge];
        }

        private string GetConnectivityTileName(ConnectivityTileData connectivityTileData)
        {
            var keyForNetworkTier = GetDictionaryKeyForNetworkTier(connectivityTileData);
            return _connectivityTilesNames.ContainsKey(keyForNetworkTier)
                ? _connectivityTilesNames[keyForNetworkTier]
                : connectivityTileData.networkName;
        }

        private int GetDictionaryKeyForNetworkTier(ConnectivityTileData connectivityTileData)
        {
            return GetDictionaryKeyForNetworkTier(connectivityTileData.networkName, connectivityTileData.tier,
                connectivityTileData.tierType);
        }

        /// <summary>
        /// The key is the network index times 100, plus the tier, plus the tier type's integer
        /// value. For example, the network at index 2 with tier 3 gives 203 plus that value. An
        /// unknown name is appended first, so an index is always found.
        /// </summary>
        private int GetDictionaryKeyForNetworkTier(string networkName, byte tier,
            ConnectivityNetworkTierType tierType)
        {
            if (!_networksNames.Contains(networkName))
            {
                _networksNames.Add(networkName);
            }

            return _networksNames.IndexOf(networkName) * 100 + tier + (int)tierType;
        }

        /// <summary>
        /// Bridge keys are the network index times 10000 plus 1000, for example 21000 for index 2,
        /// with no tier involved.
        /// </summary>
        private int GetDictionaryKeyForNetworkBridge(string networkName)
        {
            if (!_networksNames.Contains(networkName))
            {
                _networksNames.Add(networkName);
            }

            return _networksNames.IndexOf(networkName) * 10000 + 1000;
        }

        /// <summary>
        /// Adds one item: the count goes up by one, the cost is added to the entry's running total,
        /// and the type is overwritten with this call's type.
        /// </summary>
        private void AddEntry(string entryName, double cost, CostPanelEntryType type)
        {
            var newEntry = GetEntry(entryName);

            newEntry.amount++;
            newEntry.totalCost += cost;
            newEntry.type = type;

            UpdateMainEntriesList(newEntry);
        }

        /// <summary>
        /// Rebuilds the building and connectivity lists and the total item count from the merged
        /// entries; for example, entries with amounts 3 and 5 give a total quantity of 8. Entries
        /// of any other type are counted but placed in neither list.
        /// </summary>
        private void UpdateCategorizedEntriesLists()
        {
            _buildingsEntries.Clear();
            _connectivityEntries.Clear();
            _totalQuantity = 0;

            foreach (var entry in _entries)
            {
                _totalQuantity += entry.amount;
                
                switch (entry.type)
                {
                    case CostPanelEntryType.Building:
                        _buildingsEntries.Add(entry);
                        break;
                    case CostPanelEntryType.ConnectivityTile:
                        _connectivityEntries.Add(entry);
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the first entry with the same name, or appends when none matches, which keeps
        /// one entry per name.
        /// </summary>
        private void UpdateMainEntriesList(CostPanelEntry newEntry)
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i].name != newEntry.name)
                    continue;

                _entries[i] = newEntry;
                return;
            }

            _entries.Add(newEntry);
        }

        private void UpdateInvalidEntriesList(CostPaneInvalidObjectEntry newEntry)
        {
            for (int i = 0; i < _invalidObjectEntries.Count; i++)
            {
                if (_invalidObjectEntries[i].name != newEntry.name)
                    continue;

                _invalidObjectEntries[i] = newEntry;
                return;
            }

            _invalidObjectEntries.Add(newEntry);
        }

        /// <summary>
        /// Sums the entry costs into the total and formats the cost string of each entry and of the
        /// total, writing each entry back into the list.
        /// </summary>
        private void RecalculateCost()
        {
            _totalCost = 0d;

            for (int i = 0; i < _entries.Count; i++)
            {
                var entry = _entries[i];

                _totalCost += entry.totalCost;
                entry.totalCostString = Currency.ToString(entry.totalCost);

                _entries[i] = entry;
            }

            _totalCostString = Currency.ToString(_totalCost);

            // The total is shown in the not-enough color only while placing and only when it
            // exceeds the active player's balance; during creation the enough color is used.
            if (playerHaveEnoughMoney || !isPlacingBlueprint)
            {
                currentTotalCostColor = totalCostEnoughColor;
            }
            else
            {
                currentTotalCostColor = totalCostNotEnoughColor;
            }
        }

        /// <summary>
        /// Returns the existing entry for this name, or a new one carrying only the name; the
        /// caller stores the result through UpdateMainEntriesList.
        /// </summary>
        private CostPanelEntry GetEntry(string entryName)
        {
            foreach (CostPanelEntry entry in _entries)
            {
                if (entry.name == entryName)
                    return entry;
            }

            return new CostPanelEntry {name = entryName};
        }

        private CostPaneInvalidObjectEntry GetInvalidObjectEntry(string entryName)
        {
            foreach (CostPaneInvalidObjectEntry entry in invalidObjectEntries)
            {
                if (entry.name == entryName)
                    return entry;
            }

            return new CostPaneInvalidObjectEntry {name = entryName};
        }
    }
}
