/*
 * Lets the player build a blueprint by dragging areas over the map, collecting owned buildings
 * (with their modules and connection tiles), plain connectivity tiles and bridges. Each frame the
 * area selector reports changed tiles, _Update rebuilds the selection sets from them, and
 * MergeSelectedObjectsWithBlueprintObjects combines those sets with what the blueprint already
 * holds and repaints highlight materials. On left mouse release
 * RewriteBlueprintWithSelectedObjects copies the sets into BlueprintCreationData, which
 * SaveBlueprint later prices, writes to disk and screenshots. StartMode must run before _Update,
 * because it creates the helpers, the creation data and the area selector that _Update reads.
 */
using System.Collections.Generic;
using Blueprints;
using ProjectAutomata;
using UI.BlueprintsPanel;
using UnityEngine;

namespace BuildModes
{
    public class BlueprintCreateMode : EditMode
    {
        private static BlueprintCreateMode _instance;

        /// <summary>
        /// Returns the instance set in Awake, or searches the scene for one when none has been set
        /// yet; it can still be null when no BlueprintCreateMode exists.
        /// </summary>
        public static BlueprintCreateMode instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BlueprintCreateMode>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Swaps materials on highlighted objects and puts them back with RestoreAll; every
        /// highlight pass starts with RestoreAll so objects that left the selection lose the
        /// highlight.
        /// </summary>
        private ReplaceMaterialHelper _replaceMaterialHelper = new ReplaceMaterialHelper();
        /// <summary>
        /// Snapshot of the manager's networks, refilled on each StartMode, used to find which
        /// network layers have a part on a selected tile.
        /// </summary>
        private List<ConnectivityNetwork> _connectivityNetworks = new List<ConnectivityNetwork>();

        /// <summary>
        /// Mesh and material handed to the area selector when it is created, for drawing the
        /// selection edge.
        /// </summary>
        public Mesh edgeSelectionMesh;
        public Material edgeSelectionMaterial;
        /// <summary>
        /// Material put on every selected building, module, connectivity visualization and bridge
        /// part while selecting.
        /// </summary>
        public Material objectSelectionMaterial;

        #region intermediate objects

        /// <summary>
        /// Selection sets for the current drag, rebuilt from the area on each change and then
        /// merged with the stored blueprint; they become the blueprint contents on mouse release.
        /// </summary>
        private readonly HashSet<int> _tilesSelected = new HashSet<int>();
        private readonly HashSet<Building> _buildingsSelected = new HashSet<Building>();
        /// <summary>
        /// Buildings that have already played the select sound, so dragging back and forth over one
        /// building plays it only once until the mouse is released or the mode restarts.
        /// </summary>
        private readonly HashSet<Building> _buildingsSoundWasPlayedFor = new HashSet<Building>();
        private readonly HashSet<int> _connectivityTilesSelected = new HashSet<int>();
        private readonly HashSet<BridgeData> _bridgesSelected = new HashSet<BridgeData>();

        #endregion

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        private bool _isActive;

        public bool isActive => _isActive;

        private MapAreaSelector _areaSelector;
        private BlueprintCreationData _blueprintCreationData;
        private ConnectivityTileDataHelper _connectivityTileDataHelper;
        private BridgeDataHelper _bridgeDataHelper;

        public BlueprintScreenshotMaker screenshotMaker;

        public BlueprintCreationData blueprintCreationData => _blueprintCreationData;

        [Space(10)] [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent selectBuildingAudioEvent;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent saveAudioEvent;

        protected override bool updateIfPointerOverUI
        {
            get { return true; }
        }

        /// <summary>
        /// Prepares a fresh selection session: helpers and creation data are created only on first
        /// use and reused afterwards, but their networks are refreshed and all data and sets are
        /// cleared each time.
        /// </summary>
        public override void StartMode()
        {
            WindowManager.instance.CloseAllWindows();

            _connectivityNetworks.Clear();
            foreach (var networkName in ConnectivityNetworkManager.instance.networks.Keys)
            {
                _connectivityNetworks.Add(ConnectivityNetworkManager.instance
                    .networks[networkName]);
            }

            if (_connectivityTileDataHelper == null)
            {
                _connectivityTileDataHelper = new ConnectivityTileDataHelper();
            }

            if (_bridgeDataHelper == null)
            {
                _bridgeDataHelper = new BridgeDataHelper();
            }

            if (_blueprintCreationData == null)
            {
                _blueprintCreationData = new BlueprintCreationData();
            }

            // Refreshed on every start so tile and bridge lookups match the networks currently on
            // the map.
            _connectivityTileDataHelper.RefreshNetworks();
            _bridgeDataHelper.RefreshNetworks();

            //clear old blueprint creation data
            _blueprintCreationData.Clear();
            _tilesSelected.Clear();
            _buildingsSelected.Clear();
            _connectivityTilesSelected.Clear();
            _bridgesSelected.Clear();

            _buildingsSoundWasPlayedFor.Clear();

            // Only creates the selector the first time; later starts reuse it and just reactivate
            // it.
            CreateAreaSelector();

            base.StartMode();

            _isActive = true;

            _areaSelector.SetActive(true);
        }

        /// <summary>
        /// Puts the original materials back before leaving, so no object stays painted with the
        /// selection material, then deactivates the selector and returns the blueprints panel to
        /// its default mode.
        /// </summary>
        public override void StopMode()
        {
            _replaceMaterialHelper.RestoreAll();

            base.StopMode();

            _isActive = false;

            _areaSelector.SetActive(false);

            BlueprintsPanel.instance.GoToMode(BlueprintPanelMode.Default);
        }

        /// <summary>
        /// Static check usable when no instance exists: the Unity object test makes it false when
        /// instance is null or destroyed.
        /// </summary>
        public static bool IsActive()
        {
            return instance && instance.isActive;
        }

        /// <summary>
        /// Returns null when StartMode has never run; otherwise saves the current creation data as
        /// a new blueprint and returns the saved object.
        /// </summary>
        public Blueprint SaveBlueprint(string newBlueprintName = null)
        {
            if (_blueprintCreationData == null)
            {
                return null;
            }

            if (saveAudioEvent)
            {
                SoundManager.instance.PlayOneShot(saveAudioEvent, null, GameOptions.soundUiVolume);
            }

            // Original materials are put back before the cost and screenshot steps run.
            _replaceMaterialHelper.RestoreAll();

            // A null or empty name keeps whatever name the creation data already has.
            if (!string.IsNullOrEmpty(newBlueprintName))
            {
                blueprintCreationData.name = newBlueprintName;
            }

            // ShowCostOfAllObjects fills the panel's totalCostString, so it has to run before that
            // string is read on the next line.
            BlueprintsPanel.instance.costPanel.ShowCostOfAllObjects(_blueprintCreationData);
            _blueprintCreationData.costString = BlueprintsPanel.instance.costPanel.totalCostString;

            var savedBlueprint = BlueprintsSaveLoad.SaveToDiskAsNew(_blueprintCreationData);

            // Copies back the name the saved blueprint ended up with, so the creation data and the
            // screenshot use the stored name rather than the requested one.
            _blueprintCreationData.name = savedBlueprint.name;
            
            screenshotMaker.MakeScreenshot(blueprintCreationData);

            return savedBlueprint;
        }

        /// <summary>
        /// Rebuilds the selection only on frames where the area changed, then commits it to the
        /// blueprint on left mouse release.
        /// </summary>
        protected override void _Update()
        {
            if (_areaSelector.isActive)
            {
                if (_areaSelector.areaChangedOnLastUpdate)
                {
                    if (_blueprintCreationData == null)
                    {
                        return;
                    }

                    // building tile or connectivity tile
                    _tilesSelected.Clear();
                    _buildingsSelected.Clear();
                    _connectivityTilesSelected.Clear();
                    _bridgesSelected.Clear();

                    // Copied into a set first so each tile index is handled once even if the
                    // selector lists it more than once.
                    foreach (var tile in _areaSelector.selectedTiles)
                    {
                        _tilesSelected.Add(tile);
                    }

                    foreach (var tile in _tilesSelected)
                    {
                        var building = BuildingManager.instance.GetBuilding(tile);
                        // A building spans several tiles; the Contains check keeps it from being
                        // processed again for each of them in the same pass.
                        if (building && !_buildingsSelected.Contains(building) &&
                            BuildingCanBeSelectedForBlueprint(building))
                        {
                            _buildingsSelected.Add(building);

                            if (!_buildingsSoundWasPlayedFor.Contains(building))
                            {
                                _buildingsSoundWasPlayedFor.Add(building);
                                if (selectBuildingAudioEvent)
                                {
                                    SoundManager.instance.PlayOneShot(selectBuildingAudioEvent, null,
                                        GameOptions.soundUiVolume);
                                }
                            }

                            // Pooled list that gathers the connection tiles of the building and of
                            // its allowed modules; it is returned to the pool once its entries are
                            // moved into the set.
                            List<int> connectionTiles = ListPool<int>.Get();
                            // Connection tiles are computed from the building's own tile
                            // coordinates and rotation, so they follow how the building is turned.
                            var buildingCoords = Tile.GetCoordinates(building.tile);
                            foreach (var connection in building.connectionManager.connections)
                            {
                                connection.GetConnectionTiles(buildingCoords.x, buildingCoords.y,
                                    building.rotation, connectionTiles);
                            }

                            if (building.isModuleOwner)
                            {
                                foreach (var module in building.moduleOwner.modules)
                                {
                                    if (!ModuleAllowedForBlueprint(module))
                                    {
                                        continue;
                                    }

                                    var moduleCoords = Tile.GetCoordinates(module.building.tile);
                                    foreach (var connection in module.building.connectionManager.connections)
                                    {
                                        connection.GetConnectionTiles(moduleCoords.x, moduleCoords.y,
                                            module.building.rotation, connectionTiles);
                                    }
                                }
                            }

                            foreach (var t in connectionTiles)
                            {
                                _connectivityTilesSelected.Add(t);
                            }

                            ListPool<int>.Return(connectionTiles);
                        }
                        else
                        {
                            // The returned list belongs to this caller and is handed back to
                            // ListPool after the loop.
                            var bridgesForTile = _bridgeDataHelper.GetDataForTile(tile);

                            var onRampTile = false;
                            foreach (var bridge in bridgesForTile)
                            {
                                _bridgesSelected.Add(bridge);

                                if (bridge.rampOnePos == Tile.GetPosition(tile) ||
                                    bridge.rampTwoPos == Tile.GetPosition(tile))
                                {
                                    onRampTile = true;
                                }
                            }

                            ListPool<BridgeData>.Return(bridgesForTile);

                            //because bridge ramp tile is connectiveTile - we dont want to add it. When placing - it will be just replaced
                            if (!onRampTile)
                            {
                                var tilesData =
                                    _connectivityTileDataHelper.GetDataForTileIgnoringModules(tile, true);
                                // Only the first data entry is checked: a tile whose first entry
                                // marks a building tile is left out, so footprints of unselected
                                // buildings do not enter the blueprint as road tiles.
                                if (tilesData.Count > 0 && !tilesData[0].isBuildingTile)
                                {
                                    _connectivityTilesSelected.Add(tile);
                                }

                                ListPool<ConnectivityTileData>.Return(tilesData);
                            }
                        }
                    }

                    // Runs only after an area change, so highlights are repainted once per change
                    // rather than every frame.
                    MergeSelectedObjectsWithBlueprintObjects();
                }
            }

            // Resetting the sound set here lets the next drag play the select sound again for the
            // same buildings.
            if (Input.GetMouseButtonUp(0))
            {
                _buildingsSoundWasPlayedFor.Clear();
                RewriteBlueprintWithSelectedObjects();
            }
        }

        /// <summary>
        /// A building qualifies only if the active player owns it, it is not itself a module, and
        /// it allows duplication; modules come in through their owner instead.
        /// </summary>
        private bool BuildingCanBeSelectedForBlueprint(Building building)
        {
            return building && building.buildingOwner.Equals(Player.activeActor) && !building.isModule &&
                   BuildingCanBeDuplicated(building);
        }

        /// <summary>
        /// Returns true for every module, so the module checks in this class skip none.
        /// </summary>
        public static bool ModuleAllowedForBlueprint(Module module)
        {
            //default all allowed
            return true;
        }

        /// <summary>
        /// A building with no IBuildModeInfo component in its children counts as duplicable;
        /// otherwise that component decides.
        /// </summary>
        private bool BuildingCanBeDuplicated(Building building)
        {
            var buildModeInfo = building.GetComponentInChildren<IBuildModeInfo>();
            return buildModeInfo == null || buildModeInfo.CanBeDuplicated();
        }

        /// <summary>
        /// Combines the area selection with the stored blueprint as a toggle: items only in one of
        /// them are kept, items in both are dropped. Example: blueprint holds building A, the drag
        /// covers A and B, result is just B. Bridges follow the same rule. It then repaints every
        /// kept item with the selection material.
        /// </summary>
        private void MergeSelectedObjectsWithBlueprintObjects()
        {
            foreach (var bpObj in _blueprintCreationData.buildings)
            {
                if (!_buildingsSelected.Contains(bpObj))
                {
                    _buildingsSelected.Add(bpObj);
                }
                else
                {
                    //remove duplicates
                    _buildingsSelected.Remove(bpObj);
                }
            }

            foreach (var bpTile in _blueprintCreationData.connectivityTiles)
            {
                if (!_connectivityTilesSelected.Contains(bpTile))
                {
                    _connectivityTilesSelected.Add(bpTile);
                }
                else
                {
                    //remove duplicates
                    _connectivityTilesSelected.Remove(bpTile);
                }
            }

            // Clears all highlights first so items removed by the toggle go back to their own
            // materials before the kept ones are painted.
            _replaceMaterialHelper.RestoreAll();

            foreach (var obj in _buildingsSelected)
            {
                //material helper will replace this meshes material. it will not destroy the mesh
                _replaceMaterialHelper.ReplaceMaterial(obj.gameObject, objectSelectionMaterial);

                if (obj.moduleOwner != null)
                {
                    foreach (var module in obj.moduleOwner.modules)
                    {
                        if (!ModuleAllowedForBlueprint(module))
                        {
                            continue;
                        }

                        _replaceMaterialHelper.ReplaceMaterial(module.gameObject, objectSelectionMaterial);
                    }
                }
            }

            // A tile can carry parts of several networks, so each network layer is checked and
            // painted on its own.
            foreach (var connectivityNetwork in _connectivityNetworks)
            {
                foreach (var tile in _connectivityTilesSelected)
                {
                    //only if has network part
                    if (!connectivityNetwork.realityLayer.At(tile, true)) continue;

                    SetTileMainVisualizationMatToSelected(tile, connectivityNetwork.realityLayer);
                }
            }

            foreach (var bridge in _blueprintCreationData.bridges)
            {
                if (_bridgesSelected.Contains(bridge))
                {
                    _bridgesSelected.Remove(bridge);
                }
                else
                {
                    _bridgesSelected.Add(bridge);
                }
            }

            //actual bridges to spawn
            foreach (var bridge in _bridgesSelected)
            {
                // Looks the network up by the name stored in the bridge data rather than through
                // _connectivityNetworks.
                ConnectivityNetwork network = ConnectivityNetworkManager.instance.GetNetwork(bridge.networkName);

                var intermediateTiles = ListPool<int>.Get();
                int ramp1Tile = Tile.GetIndex(bridge.rampOnePos);
                int ramp2Tile = Tile.GetIndex(bridge.rampTwoPos);

                SetTileMainVisualizationMatToSelected(ramp1Tile, network.realityLayer);
                SetTileMainVisualizationMatToSelected(ramp2Tile, network.realityLayer);

                PathHelper.GetTilesInbetweenWormhole(ramp1Tile, ramp2Tile, true, intermediateTiles);

                foreach (int tile in intermediateTiles)
                {
                    // Tiles between ramps use the additional visualization rather than the main
                    // one; tiles without one are skipped.
                    var viz = network.realityLayer.GetVisualizationState(tile);
                    var visualization = network.realityLayer.viz.GetAdditionalVisualization(tile, viz);
                    if (visualization)
                    {
                        _replaceMaterialHelper.ReplaceMaterial(visualization, objectSelectionMaterial);
                    }
                }

                ListPool<int>.Return(intermediateTiles);
            }
        }


        /// <summary>
        /// Paints the main visualization of one tile in the given network layer; nothing happens
        /// when that tile has no main visualization.
        /// </summary>
        private void SetTileMainVisualizationMatToSelected(int tile, ConnectivityNetworkLayer networkLayer)
        {
            ConnectivityVisualizationState vizState = networkLayer.GetVisualizationState(tile);
            GameObject visualization = networkLayer.viz.GetMainVisualization(tile, vizState);
            if (visualization)
            {
                _replaceMaterialHelper.ReplaceMaterial(visualization, objectSelectionMaterial);
            }
        }

        /// <summary>
        /// Replaces the blueprint contents with the current selection sets, so the blueprint always
        /// reflects the last merged toggle result.
        /// </summary>
        private void RewriteBlueprintWithSelectedObjects()
        {
            _blueprintCreationData.Clear();

            foreach (var building in _buildingsSelected)
            {
                _blueprintCreationData.buildings.Add(building);
            }

            foreach (var connectivityTile in _connectivityTilesSelected)
            {
                _blueprintCreationData.connectivityTiles.Add(connectivityTile);

                // Stores every connectivity data entry for each tile, ignoring modules, alongside
                // the tile index; the pooled list is returned after copying.
                var tilesData =
                    _connectivityTileDataHelper.GetDataForTileIgnoringModules(connectivityTile, true);

                foreach (var td in tilesData)
                {
                    _blueprintCreationData.connectivityTilesData.Add(td);
                }

                ListPool<ConnectivityTileData>.Return(tilesData);
            }

            foreach (var bridge in _bridgesSelected)
            {
                _blueprintCreationData.bridges.Add(bridge);
            }
        }

        /// <summary>
        /// Creates the selector on its own new GameObject and passes it the edge mesh and material;
        /// an existing selector is kept as is.
        /// </summary>
        private void CreateAreaSelector()
        {
            if (_areaSelector)return;
            
            var areaSelectorObj = new GameObject("AreaSelector");

            _areaSelector = areaSelectorObj.AddComponent<MapAreaSelector>();

            _areaSelector.selectionMesh = edgeSelectionMesh;
            _areaSelector.selectionMaterial = edgeSelectionMaterial;
        }

        /// <summary>
        /// Left empty; selection input comes through the area selector and the mouse release check
        /// in _Update.
        /// </summary>
        protected override void UpdateInput()
        {
        }
    }
}
