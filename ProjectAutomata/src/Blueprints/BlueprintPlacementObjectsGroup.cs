/*
 * Builds a live placement preview for a saved blueprint and can commit it to the world. Create
 * adds this component to a new GameObject, and Init turns each building and module entry into a
 * placement object parented under it, plus one object per bridge entry. A child carrying a
 * BlueprintRotationCalculator holds the current facing, and every blueprint position and
 * connectivity mask passes through it before use. RefreshConnectivityPreviews draws connectivity
 * tiles on each network's preview layer and sorts them into valid and not-valid lists.
 * PlaceToRealLayer then writes buildings, bridges and tiles to the reality layers, charges the
 * player, and prunes links against the valid list from the last refresh.
 */
using System;
using System.Collections.Generic;
using BuildModes;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
    public class BlueprintPlacementObjectsGroup : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of a successful Init. ValidatePlacement does nothing until it is set, and
        /// a second Init on the same object stops with an error.
        /// </summary>
        private bool _initialized;
        private Blueprint _blueprint;
        /// <summary>
        /// Visualization GameObjects of every building and module, kept so UpdateVisualizationsYPos
        /// can reposition them.
        /// </summary>
        private readonly List<GameObject> _placingObjectsVisualizations = new List<GameObject>();
        private readonly List<BlueprintPlacementBuilding> _buildings = new List<BlueprintPlacementBuilding>();
        /// <summary>
        /// Child at local zero that carries the rotation calculator; its transform rotation is what
        /// turns blueprint offsets.
        /// </summary>
        private GameObject _dummyObjectToRotate;
        private BlueprintRotationCalculator _rotationCalculator;
        /// <summary>
        /// Networks flagged suitableForBlueprint at Init. Only their preview layers are cleared,
        /// and only they are scanned for one-way visuals.
        /// </summary>
        private readonly List<ConnectivityNetwork> _connectivityNetworks = new List<ConnectivityNetwork>();
        /// <summary>
        /// Filled by RefreshConnectivityPreviews with the tiles that could be previewed.
        /// PlaceConnectivityTile also reads it during real placement to decide which links to keep.
        /// </summary>
        private readonly List<ConnectivityTileData> _currentlyValidConnectivityTiles = new List<ConnectivityTileData>();
        private readonly List<BlueprintPlacementBridge> _bridges = new List<BlueprintPlacementBridge>();
        private ReplaceMaterialHelper _replaceMaterialHelper;
        /// <summary>
        /// Index-aligned with _currentlyNotValidConnectivityTiles: true where that tile failed
        /// because its tier is not unlocked, false where the placement check failed.
        /// </summary>
        public List<bool> _notValidBlockedBecauseMissingTech = new List<bool>();
        private readonly List<ConnectivityTileData> _currentlyNotValidConnectivityTiles = new List<ConnectivityTileData>();

        /// <summary>
        /// Created in Awake and handed to each top-level placement building.
        /// </summary>
        private GameObject _gameObjectForTechTreeEffects;

        /// <summary>
        /// AddComponent runs Awake before Init here, so the tech tree effects object already exists
        /// when Init creates the placement buildings.
        /// </summary>
        public static BlueprintPlacementObjectsGroup Create(Blueprint blueprint)
        {
            var newGameObject = new GameObject("BlueprintPlacingObjectsGroup");
            var blueprintPlacementObjectsGroup = newGameObject.AddComponent<BlueprintPlacementObjectsGroup>();

            blueprintPlacementObjectsGroup.Init(blueprint);
            return blueprintPlacementObjectsGroup;
        }

        public Blueprint blueprint => _blueprint;
        public List<BlueprintPlacementBuilding> buildings => _buildings;
        public List<ConnectivityTileData> currentlyValidConnectivityTiles => _currentlyValidConnectivityTiles;
        public List<BlueprintPlacementBridge> bridges => _bridges;
        public ReplaceMaterialHelper replaceMaterialHelper => _replaceMaterialHelper;
        public List<ConnectivityTileData> currentlyNotValidConnectivityTiles => _currentlyNotValidConnectivityTiles;

        void Awake()
        {
            _gameObjectForTechTreeEffects = new GameObject("BlueprintGameObjectForTechTreeEffects");
            _gameObjectForTechTreeEffects.transform.parent = transform;
        }

        /// <summary>
        /// Reuses the material helper and the rotation child if they already exist, and resets
        /// every list and the rotation before reading the blueprint.
        /// </summary>
        private void Init(Blueprint blueprint)
        {
            if (_replaceMaterialHelper == null)
                _replaceMaterialHelper = new ReplaceMaterialHelper();
            
            if (_dummyObjectToRotate == null)
            {
                _dummyObjectToRotate = new GameObject();
                _dummyObjectToRotate.transform.parent = transform;
                _dummyObjectToRotate.transform.localPosition = Vector3.zero;
                _rotationCalculator = _dummyObjectToRotate.AddComponent<BlueprintRotationCalculator>();
            }
            
            _placingObjectsVisualizations.Clear();
            _buildings.Clear();
            _bridges.Clear();

            _connectivityNetworks.Clear();
            _currentlyValidConnectivityTiles.Clear();

            _rotationCalculator.Reset();
            _currentlyNotValidConnectivityTiles.Clear();
            _notValidBlockedBecauseMissingTech.Clear();

            // Looks each key up again in the same dictionary; only networks marked
            // suitableForBlueprint are kept.
            foreach (string networkName in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Keys)
            {
                var network = ManagerBehaviour<ConnectivityNetworkManager>.instance.networks[networkName];
                if (network.suitableForBlueprint)
                {
                    _connectivityNetworks.Add(network);
                }
            }

            // A null blueprint or a repeat call stops here, after the clearing and network
            // collection above have already run.
            if (blueprint == null)
            {
                Debug.LogError("Blueprint is null");
                return;
            }

            if (_initialized)
            {
                Debug.LogError("Object already initiated!");
                return;
            }

            _blueprint = blueprint;

            // Each building entry adds itself first, then its modules. Modules are given the
            // owning placement building instead of the effects object, so they follow their owner
            // in _buildings.
            foreach (var buildingData in blueprint.buildingsData)
            {
                var placementBuilding = new BlueprintPlacementBuilding(buildingData, _gameObjectForTechTreeEffects);                
                AddPlacingBuildingInstance(placementBuilding, buildingData.position);
                if (buildingData.modulesDatas != null)
                {
                    foreach (var moduleData in buildingData.modulesDatas)
                    {
                        var modulePlacementBuilding = new BlueprintPlacementBuilding(moduleData, placementBuilding);
                        AddPlacingBuildingInstance(modulePlacementBuilding, moduleData.position);
                    }
                }
            }

            foreach (var bridgeData in blueprint.bridgesData)
            {
                _bridges.Add(new BlueprintPlacementBridge(bridgeData, this));
            }

            _initialized = true;
        }

        /// <summary>
        /// Parents the visualization to the group and sets its local position from the blueprint
        /// with y forced to 0. Height is applied later by UpdateVisualizationsYPos.
        /// </summary>
        private void AddPlacingBuildingInstance(BlueprintPlacementBuilding placementBuilding, Vector3 position)
        {
            _buildings.Add(placementBuilding);

            var placingObjectInstance = placementBuilding.visualizationInstance;

            placingObjectInstance.transform.parent = gameObject.transform;

            var instancePosition = position;
            instancePosition.y = 0;
            placingObjectInstance.transform.localPosition = instancePosition;
            _placingObjectsVisualizations.Add(placingObjectInstance);
        }
        
        /// <summary>
        /// Commits buildings, then bridges, then connectivity tiles with their payment, then the
        /// feedback effects. Tile pruning reads _currentlyValidConnectivityTiles, so a refresh at
        /// the current rotation should come first.
        /// </summary>
        public void PlaceToRealLayer()
        {
            PlaceBuildingsToRealLayer();
            
            foreach (BlueprintPlacementBridge bridge in _bridges)
            {
                bridge.PlaceBridgeReality();
            }

            PlaceConnectivityTilesToRealLayer();

            ManagerBehaviour<CameraManager>.instance.activeMode.Shake(Vector2.up); 
            
            if (BlueprintPlaceMode.instance.placeAudioEvent)
            {
                SoundManager.instance.PlayOneShot(BlueprintPlaceMode.instance.placeAudioEvent, null, GameOptions.soundUiVolume);
            }
        }

        private void PlaceBuildingsToRealLayer()
        {
            // Top-level buildings are placed in a first pass with their module count reset, so
            // every owner is placed before any module in the second pass.
            foreach (BlueprintPlacementBuilding buildingsData in _buildings)
            {
                if (!buildingsData.isModule)
                {
                    buildingsData.registeredModulesCount = 0;
                    buildingsData.Place();
                }
            }
            
            foreach (BlueprintPlacementBuilding modulesData in _buildings)
            {
                if (modulesData.isModule)
                {
                    modulesData.Place();
                }
            }
        }

        /// <summary>
        /// Places every suitable blueprint tile on its network's reality layer and collects the
        /// placed one-way tiles for a visual refresh. The cost of the placed tiles is summed into a
        /// single payment from the active player to the state, booked under infrastructure
        /// construction.
        /// </summary>
        private void PlaceConnectivityTilesToRealLayer()
        {
            double totalBlueprintConstructionCost = 0;

            var placedOneWayTiles = ListPool<ConnectivityTileData>.Get();

            foreach (ConnectivityTileData tileData in _blueprint.connectivityData)
            {
                ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(tileData.networkName);

                if (network.suitableForBlueprint)
                {
                    var networkLayer = network.realityLayer;
                    bool succeeded = PlaceConnectivityTile(tileData, networkLayer, false);

                    if (succeeded && tileData.isOneWayTile)
                    {
                        placedOneWayTiles.Add(tileData);
                    }

                    // A building's connection tile came with its building, as the cost panel counts it.
                    if (succeeded && !tileData.isBuildingTile)
                    {
                        int tile = Tile.GetIndex(GetChildPosConsideringRotation(tileData.position));

                        // The owner is read after placement, and a tile still owned by another
                        // actor adds nothing. Example: three placed road tiles costing 10 each,
                        // one owned by another player, give a total of 20.
                        var owner = networkLayer.GetOwner(tile);
                        if (owner == null || owner == Player.activeActor)
                            totalBlueprintConstructionCost += tileData.CalculateCost(false);
                    }
                }
            }

            UpdateOneWayRoadVisuals(placedOneWayTiles);

            // The pooled list is returned only after the visuals have used it.
            ListPool<ConnectivityTileData>.Return(placedOneWayTiles);

            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), 
                State.instance.Get<IMoneyAgent>(), totalBlueprintConstructionCost,
                ManagerBehaviour<MoneyManager>.instance.infrastructureConstructionCategory, transform.position);
        }

        /// <summary>
        /// For each network with a one-way module, gathers the placed one-way tiles of that network
        /// as tile indices and refreshes them stretch by stretch.
        /// </summary>
        private void UpdateOneWayRoadVisuals(List<ConnectivityTileData> placedOneWayTiles)
        {
            foreach (ConnectivityNetwork network in _connectivityNetworks)
            {
                var module = network.realityLayer.GetModule<OneWayTraversabilityModule>();
                if (module == null)
                    continue;

                var directionBlockedTiles = ListPool<int>.Get();
                var prolongedListPool = ListPool<int>.Get();

                foreach (ConnectivityTileData placedOneWayTile in placedOneWayTiles)
                {
                    if (placedOneWayTile.networkName != network.networkName)
                        continue;

                    var tile = Tile.GetIndex(GetChildPosConsideringRotation(placedOneWayTile.position));
                    directionBlockedTiles.Add(tile);
                }

                // Each pass takes the first pending tile, extends it both ways, and refreshes that
                // stretch. It then drops every stretch tile from the pending list so those tiles
                // do not start another pass.
                while (directionBlockedTiles.Count > 0)
                {
                    prolongedListPool.Clear();
                    module.ProlongTileInBothDirections(directionBlockedTiles[0], prolongedListPool);
                    module.UpdateVisualizations(prolongedListPool);

                    foreach (var prolongedTile in prolongedListPool)
                    {
                        directionBlockedTiles.Remove(prolongedTile);
                    }
                }

                ListPool<int>.Return(prolongedListPool);
                ListPool<int>.Return(directionBlockedTiles);
            }
        }

        /// <summary>
        /// Wipes earlier previews and material swaps, then redraws every suitable tile and sorts it
        /// into the valid or not-valid list. Bridges and one-way markers follow, with markers set
        /// only on valid tiles.
        /// </summary>
        public void RefreshConnectivityPreviews()
        {
            _replaceMaterialHelper.RestoreAll();
            
            foreach (ConnectivityNetwork network in _connectivityNetworks)
            {
                network.previewLayer.RemoveAllTiles();
            }

            _currentlyValidConnectivityTiles.Clear();
            _currentlyNotValidConnectivityTiles.Clear();
            _notValidBlockedBecauseMissingTech.Clear();

            foreach (ConnectivityTileData tileData in _blueprint.connectivityData)
            {
                ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(tileData.networkName);
                if (!network.suitableForBlueprint)
                {
                    continue;
                }

                // Tier is checked first so a missing tech is recorded as true.
                // PlaceConnectivityTile checks tier again, so a false from it below means the tile
                // itself could not be placed.
                if (!TechIsUnlocked(tileData, network.previewLayer))
                {
                    _notValidBlockedBecauseMissingTech.Add(true);
                    _currentlyNotValidConnectivityTiles.Add(tileData);
                    continue;
                }

                // Tiles join the valid list as they succeed, and real placement reads that list
                // later.
                if (PlaceConnectivityTilePreview(tileData, network))
                {
                    _currentlyValidConnectivityTiles.Add(tileData);
                }
                else
                {
                    _notValidBlockedBecauseMissingTech.Add(false);
                    _currentlyNotValidConnectivityTiles.Add(tileData);
                }
            }

            foreach (BlueprintPlacementBridge bridge in _bridges)
            {
                bridge.PlaceBridgePreview();
            }

            SetOneWayTilesVisualizationBit(_currentlyValidConnectivityTiles);
        }

        /// <summary>
        /// Marks one-way tiles with the special visualization bit. When a tile shares the previous
        /// tile's network, a toggle flips and every other such tile is skipped; after a network
        /// change the tile is marked if the network has a one-way module. Example: four one-way
        /// road tiles in a row with the toggle starting false mark tiles 1 and 3. The toggle is not
        /// reset on a network change.
        /// </summary>
        private void SetOneWayTilesVisualizationBit(List<ConnectivityTileData> tilesData)
        {
            ConnectivityNetwork prevNetwork = null;
            OneWayTraversabilityModule oneWayModule = null;

            var evenTile = false;
            foreach (var tileData in tilesData)
            {
                if (tileData.isOneWayTile == false)
                    continue;
                
                if (prevNetwork == null || prevNetwork.networkName != tileData.networkName)
                {
                    prevNetwork = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(tileData.networkName);
                    
                    if (prevNetwork.suitableForBlueprint == false)
                        continue;
                    
                    oneWayModule = prevNetwork.previewLayer.GetModule<OneWayTraversabilityModule>();
                }
                else
                {
                    evenTile = !evenTile;
                    if (evenTile)
                        continue;
                }
                
                if (oneWayModule == null)
                    continue;

                var tileIndex =  Tile.GetIndex(GetChildPosConsideringRotation(tileData.position));
                oneWayModule.SetSpecialVisualizationsBit(tileIndex);
                prevNetwork.previewLayer.UpdateTile(tileIndex);
            }
        }

        private bool PlaceConnectivityTilePreview(ConnectivityTileData connectivityData, ConnectivityNetwork network)
        {
            return PlaceConnectivityTile(connectivityData, network.previewLayer, true);
        }

        /// <summary>
        /// Maps the blueprint position and connectivity through the current rotation, checks ground
        /// and tier, then places the tile on the given layer as the active player. In real
        /// placement, links toward empty neighbours are dropped first; previews keep the full mask.
        /// </summary>
        private bool PlaceConnectivityTile(ConnectivityTileData connectivityData,
            ConnectivityNetworkLayer networkLayer, bool isPreview = false)
        {
            var tile = Tile.GetIndex(GetChildPosConsideringRotation(connectivityData.position));

            if (!CanPlaceConnectivityTileOn(tile, networkLayer))
            {
                return false;
            }

            if (!TechIsUnlocked(connectivityData, networkLayer))
            {
                return false;
            }

            var connectivity = GetConnectivityConsideringRotation(connectivityData.connectivity);
            if (!isPreview)
                connectivity = RemoveNotValidConnectivity(tile, connectivity, networkLayer);

            // With a tier module, the tile is placed without an update and the tier is set right
            // after. The blueprint's tier is used unless the tile is owned by another actor, in
            // which case that tile's existing tier is kept.
            var tierModule = networkLayer.GetModule<TierModule>();
            
            if (tierModule != null)
            {
                networkLayer.Place(tile, Player.activeActor, connectivity,
                    ConnectivityNetworkLayer.PlaceOptions.DO_NOT_UPDATE_TILE);

                var oldTier = connectivityData.tier;
                var currentOwner = networkLayer.GetOwner(tile);

                if (currentOwner != null && currentOwner != Player.activeActor)
                {
                    oldTier = tierModule.GetTier(tile);
                }
                
                tierModule.SetTier(tile, oldTier);
            }
            else
            {
                networkLayer.Place(tile, Player.activeActor, connectivity,
                    ConnectivityNetworkLayer.PlaceOptions.NONE);
            }

            // The one-way direction goes through the same rotation as the connectivity and,
            // outside previews, the same pruning.
            if (connectivityData.isOneWayTile)
            {
                var oneWayModule = networkLayer.GetModule<OneWayTraversabilityModule>();

                if (oneWayModule != null)
                {
                    connectivity = GetConnectivityConsideringRotation(connectivityData.oneWayDirection);
                    if (!isPreview)
                        connectivity = RemoveNotValidConnectivity(tile, connectivity, networkLayer);
                    oneWayModule.SetOneWayDirection(tile, connectivity);
                }
            }

            return true;
        }

        /// <summary>
        /// Drops each direction whose neighbour tile is neither on the layer nor a valid tile of
        /// this blueprint from the last preview refresh. Iterating from the end keeps indices valid
        /// while removing. Example: a mask linking north and east, with only the east neighbour
        /// present, comes back with east alone.
        /// </summary>
        private byte RemoveNotValidConnectivity(int tile, byte connectivity, ConnectivityNetworkLayer networkLayer)
        {
            List<Direction> dirsFromConnectivity = ListPool<Direction>.Get();
            Tile.GetDirsFromConnectivity(connectivity, dirsFromConnectivity);

            for (int i = dirsFromConnectivity.Count - 1; i >= 0; i--)
            {
                int dirTile = Tile.Move(tile, dirsFromConnectivity[i]);
                if (!networkLayer.At(dirTile) && !HaveCurrentlyValidConnectivityTile(dirTile, networkLayer))
                    dirsFromConnectivity.RemoveAt(i);
            }

            connectivity = Tile.GetConnectivityFromDirs(dirsFromConnectivity);
            return connectivity;
        }

        /// <summary>
        /// Linear scan that matches on network name and on the rotated tile index, so it depends on
        /// the current rotation.
        /// </summary>
        private bool HaveCurrentlyValidConnectivityTile(int tile, ConnectivityNetworkLayer networkLayer)
        {
            foreach (var connectivityTileData in _currentlyValidConnectivityTiles)
            {
                if (connectivityTileData.networkName == networkLayer.network.networkName &&
                    tile == Tile.GetIndex(GetChildPosConsideringRotation(connectivityTileData.position)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects off-map and non-flat tiles, then asks the layer to validate a one-tile path.
        /// </summary>
        private bool CanPlaceConnectivityTileOn(int tile, ConnectivityNetworkLayer networkLayer)
        {
            if (!Tile.IsValid(tile))
                return false;

            if (World.Block.IsBlocked(tile, BlockReason.NonFlat))
                return false;
           
            List<int> listPool = ListPool<int>.Get();
            listPool.Add(tile);
            bool placed = networkLayer.ValidatePathPlacement(listPool, out _);
            ListPool<int>.Return(listPool);
            return placed;
        }

        /// <summary>
        /// Checks the blueprint tile's tier against the active player's unlocked tiers for that
        /// network.
        /// </summary>
        private bool TechIsUnlocked(ConnectivityTileData connectivityTileData, ConnectivityNetworkLayer networkLayer)
        {
            return Player.activeActor.techTreeLogistics.IsNetworkTierUnlocked(networkLayer.network, connectivityTileData.tier);
        }

        /// <summary>
        /// Every module count is reset before any building validates, so counts start from zero on
        /// each pass; bridges validate last.
        /// </summary>
        public void ValidatePlacement()
        {
            if (!_initialized)
            {
                return;
            }

            foreach (BlueprintPlacementBuilding blueprintData in _buildings)
            {
                blueprintData.registeredModulesCount = 0;
            }
            
            foreach (BlueprintPlacementBuilding blueprintInstance in _buildings)
            {
                blueprintInstance.ValidatePlacement();
            }
            
            foreach (BlueprintPlacementBridge bridge in _bridges)
            {
                bridge.ValidatePlacement();
            }
        }

        /// <summary>
        /// The calculator turns first so that building positions, tile previews and validation all
        /// see the new direction. Previews are refreshed before validation.
        /// </summary>
        public void Rotate(int rotationDirection)
        {
            _rotationCalculator.Rotate(rotationDirection);
            foreach (BlueprintPlacementBuilding blueprintPlacingInstance in _buildings)
            {
                blueprintPlacingInstance.Rotate(rotationDirection,
                    GetChildPosConsideringRotation(blueprintPlacingInstance.baseLocalPos));
            }
            RefreshConnectivityPreviews();
            ValidatePlacement();
        }

        /// <summary>
        /// Replaces each visualization's whole position, not only y, with the position World.Pos
        /// gives for the tile under it. Positions outside the map are left unchanged.
        /// </summary>
        public void UpdateVisualizationsYPos()
        {
            foreach (GameObject o in _placingObjectsVisualizations)
            {
                var pos = o.transform.position;
                var tile = Tile.GetIndex(pos);

                if (!Tile.IsValid(tile))
                    continue;
                
                pos = World.Pos(tile);
                o.transform.position = pos;
            }
        }

        public Vector3 GetChildPosConsideringRotation(Vector3 childDefaultLocalPos)
        {
            return _rotationCalculator.GetChildPosConsideringRotation(childDefaultLocalPos);
        }

        private byte GetConnectivityConsideringRotation(byte connectivity)
        {
            return _rotationCalculator.GetConnectivityConsideringRotation(connectivity);
        }
        
        /// <summary>
        /// Restores materials and clears the preview layers when the component is disabled, the
        /// same cleanup that starts a refresh.
        /// </summary>
        void OnDisable()
        {
            _replaceMaterialHelper.RestoreAll();
            
            foreach (ConnectivityNetwork network in _connectivityNetworks)
            {
                network.previewLayer.RemoveAllTiles();
            }
        }
    }
}
