/*
 * Rebuilds a world from exported WorldData during world generation. Execute creates every region
 * right away and grants permits where flagged. It then queues one main-thread action that runs the
 * remaining steps in a fixed order: resource nodes, region sites and settlements, roads,
 * buildings, manual destinations, wormhole links and finally the state. Three lookup tables pass
 * data between those steps (regions by exported region, settlements by name, buildings by guid),
 * so each step may only use entries that an earlier step has filled. The tables are dropped once
 * the queued action ends.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
    [UnityEngine.CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Import World")]
    public class ImportWorldWGOperation : ImportWGOperation {

        /// <summary>
        /// Building prefab that the last queued step creates for the state.
        /// </summary>
        [GameDataObjectProperty(typeof(Building))]
        public Building statePrefab;

        /// <summary>
        /// When true, every region gets the full permit for the active player actor, whatever its
        /// own grantPermitToPlayer flag says.
        /// </summary>
        public bool grantAllPermits = false;

        /// <summary>
        /// Filled from the game data in Execute; a region with a settlement but no config gets one
        /// of these that applies to its settlement type.
        /// </summary>
        private List<SettlementConfig> _settlementConfigs = new List<SettlementConfig>();

        /// <summary>
        /// Filled in Execute before the action is queued; CreateRegions uses it to find the Region
        /// made for each exported region.
        /// </summary>
        private Dictionary<WorldData.ExportedRegion, Region> _regionsByExportedRegion;
        /// <summary>
        /// Filled by CreateRegions and read by GetActor and PlaceBuildings; a building naming a
        /// settlement that is not here makes the Dictionary indexer in PlaceBuildings throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, SettlementBase> _settlementsByName;
        /// <summary>
        /// Filled by PlaceBuildings in list order and read afterwards by SetupManualDestinations
        /// once every building exists.
        /// </summary>
        private Dictionary<string, Building> _buildingsByGuid;

        /// <summary>
        /// Creates one resource node per exported resource at its tile; this must run before
        /// CreateRegions, whose sites look nodes up by tile.
        /// </summary>
        private void CreateResources() {
            foreach (WorldData.ExportedResource resource in worldData.resources) {
                ResourceNode.Create(resource.prefab, resource.tile);
            }
        }

        private void CreateRegions() {
            foreach (WorldData.ExportedRegion region in worldData.regions) {
                Region unityRegion = _regionsByExportedRegion[region];
                
                // Each site collects the nodes found at its tiles and points each node back to the
                // site.
                foreach (WorldData.ExportedResourceSite site in region.sites) {
                    ResourceSite resourceSite = new ResourceSite(site.resource);

                    foreach (int tile in site.nodeTiles) {
                        ResourceNode node = World.instance.resourceNodes.GetResource(tile);

                        // A tile with no node is logged and skipped; the rest of the site is still
                        // built.
                        if (!node) {
                            UnityEngine.Debug.LogError(
                                $"No resource at node index {tile}."
                            );
                            continue;
                        }
                    
                        resourceSite.nodes.Add(node);
                        node.resourceSite = resourceSite;
                    }

                    // A site left with no nodes is logged and not added to the region.
                    if (resourceSite.nodes.Count == 0) {
                        UnityEngine.Debug.LogError("World data contained site with no resources.");
                        continue;
                    }

                    resourceSite.center = site.center;
                    resourceSite.SetAmount(site.amount);
                    // Center and amount are set before Initialize, which receives the region and
                    // is told the data comes from a save.
                    resourceSite.Initialize(unityRegion, isFromSavegame: true);
                    unityRegion.resourceSites.Add(resourceSite);
                }

                if (region.hasSettlement) {
                    // The random pick is written back into the exported region, so later reads of
                    // region.config see it.
                    if (region.config == null) {
                        region.config = Utils.RandomItem(
                            self: _settlementConfigs.FindAll(
                                (sc => sc.CanSpawnType(region.settlementType))
                            )
                        );
                    }
                    
                    unityRegion.settlement = SettlementManager.instance.CreateSettlement(
                        settlementName: region.settlementName,
                        settlementType: region.settlementType,
                        population: region.settlementPopulation,
                        region: unityRegion,
                        config: region.config
                    );

                    // Registered under the name the created settlement reports, which is the key
                    // that GetActor and PlaceBuildings look owners up by.
                    _settlementsByName[unityRegion.settlement.settlementName] = unityRegion.settlement;
                }
            }
        }

        /// <summary>
        /// Lays the main road network, owned by the state unless a list names a settlement. It then
        /// lays each additional network whose id resolves to a network; ids with no network are
        /// skipped.
        /// </summary>
        private void PlaceRoadsWithoutWormholes() {
            PlaceRoadsWithoutWormholes(
                network: ConnectivityNetworks.Road,
                connections: worldData.roads,
                defaultActor: State.instance
            );

            if (worldData.additionalConnections != null) {
                foreach (WorldData.ExportedAdditionalConnections index in worldData.additionalConnections) {
                    ConnectivityNetwork networkForLayer = ConnectivityNetworkManager.instance.GetNetwork(index.network);

                    if (networkForLayer) {
                        PlaceRoadsWithoutWormholes(networkForLayer, index.connections);
                    }
                }
            }
        }

        /// <summary>
        /// Places each road tile of each list as its own one-tile path, then applies the stored
        /// connectivity. Additional networks pass no default actor, so a list without a settlement
        /// name gets a null owner.
        /// </summary>
        private void PlaceRoadsWithoutWormholes(
            ConnectivityNetwork network, 
            WorldData.ExportedRoadList[] connections, 
            IActor defaultActor = null
        ) {
            // Tiers are written only when the reality layer has a TierModule and the list carries
            // tiers; tiers and connectivity are read with the same index as roads, so the arrays
            // run in parallel.
            TierModule tierModule = network.realityLayer
                .GetComponent<TierModule>();
            
            foreach (WorldData.ExportedRoadList exportedRoadList in connections) {
                int[] roads = exportedRoadList.roads;
                int[] tiers = exportedRoadList.tiers;
                byte[] connectivity = exportedRoadList.connectivity;
                
                IActor actor = GetActor(exportedRoadList.settlement, defaultActor);
                
                // Holds one tile at a time and is cleared after each PlacePath call.
                List<int> buffer = new List<int>();
                
                for (int i = 0; i < roads.Length; i++) {
                    int road = roads[i];

                    // Tiles that cannot hold a network are skipped in both passes, so their tier
                    // and connectivity entries are never read.
                    if (World.instance.block.IsBlocked(road, BlockReason.CantBuildNetwork)) {
                        continue;
                    }

                    buffer.Add(road);
                    network.realityLayer.PlacePath(
                        path: buffer,
                        owner: actor
                    );

                    if (tiers.Length > 0 && tierModule) {
                        tierModule.SetTier(road, (byte) tiers[i]);
                    }
                    
                    buffer.Clear();
                }
                
                // Connectivity is set in a second pass, after every tile of the list has been
                // placed, and each tile is refreshed after its value is set.
                for (int i = 0; i < roads.Length; i++) {
                    int road = roads[i];
                    
                    if (World.Block.IsBlocked(road, BlockReason.CantBuildNetwork)) {
                        continue;
                    }
                    
                    Tile.GetCoordinates(road, out int x, out int y);
                    network.realityLayer.SetConnectivity(x, y, connectivity[i]);
                    network.realityLayer.UpdateTile(roads[i]);
                }
            }
        }

        /// <summary>
        /// Creates each exported building in list order and records it by guid. The owner is the
        /// active player for player-owned entries, the named settlement when one is given, and the
        /// state otherwise.
        /// </summary>
        private void PlaceBuildings() {
            foreach (WorldData.ExportedBuilding exportedBuilding in worldData.buildings) {
                // Entries without a prefab get no guid entry, so no context or destination may
                // refer to them.
                if (!exportedBuilding.prefab) {
                    continue;
                }
                
                Tile.GetCoordinates(exportedBuilding.tile, out int x, out int y);

                IActor actor;

                if (exportedBuilding.playerOwned) {
                    actor = Player.activeActor;
                }
                else if (!string.IsNullOrEmpty(exportedBuilding.settlement)) {
                    actor = _settlementsByName[exportedBuilding.settlement];
                }
                else {
                    actor = State.instance;
                }
                
                UnityEngine.GameObject context = null;

                if (!string.IsNullOrEmpty(exportedBuilding.context)) {
                    // The context building must already be in the guid table, which means it
                    // appears earlier in the list.
                    context = _buildingsByGuid[exportedBuilding.context].gameObject;
                }
                
                Building building = Building.Create(
                    prefab: exportedBuilding.prefab,
                    x: x,
                    y: y,
                    rotation: (Direction) exportedBuilding.rotation,
                    owner: actor,
                    context: context
                );
                
                _buildingsByGuid[exportedBuilding.guid] = building;

                // Only settlement owners get the OnBuilt callbacks, the town-center link and the
                // residential tier. For any other owner, a RegionCenter prefab becomes the
                // regional building of the region that holds its tile.
                if (actor is Settlement settlement) {
                    Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building,
                        ((receiver, built) => {
                            receiver.OnBuilt(built);
                        })
                    );
                    
                    if (exportedBuilding.prefab.GetComponent<TownCenter>())
                        settlement.region.regionalBuilding = building;

                    var residentialBuilding = building.GetComponent<ResidentialBuilding>();

                    if (residentialBuilding != null) residentialBuilding.SetTier(settlement.tier);
                } else {
                    if (exportedBuilding.prefab.GetComponent<RegionCenter>()) {
                        RegionManager.instance.GetRegionByTile(exportedBuilding.tile).regionalBuilding = building;
                    }
                }

                if (exportedBuilding.recipe) {
                    RecipeUser recipeUser = building.GetComponent<RecipeUser>();

                    if (recipeUser) {
                        recipeUser.currentRecipe = exportedBuilding.recipe;
                    }
                }

                // Each listed product is put once with amount 1, so a product listed three times
                // is stored three times. A building with listed storage but no IProductStorage
                // component leaves the iteration here, so the headquarters check below is not
                // reached for it.
                if (exportedBuilding.storage.Length > 0) {
                    IProductStorage storage = building.GetComponent<IProductStorage>();

                    if (storage == null) continue;

                    foreach (ProductDefinition product in exportedBuilding.storage) {
                        storage.Put(product, 1);
                    }
                }

                // Marks the human player's headquarters.
                if (exportedBuilding.playerOwned && building.GetComponent<Headquarters>()) {
                    Player.humanPlayer.hq = building;
                }
            }
        }

        /// <summary>
        /// Runs after buildings and plain roads exist, because the wormhole test looks at building
        /// blocks and existing network tiles along each gap.
        /// </summary>
        private void PlaceWormholes() {
            PlaceWormholes(
                network: ConnectivityNetworks.Road,
                connections: worldData.roads,
                defaultActor: State.instance
            );

            if (worldData.additionalConnections != null) {
                foreach (WorldData.ExportedAdditionalConnections index in worldData.additionalConnections) {
                    ConnectivityNetwork networkForLayer = ConnectivityNetworkManager.instance.GetNetwork(index.network);

                    if (networkForLayer) {
                        PlaceWormholes(networkForLayer, index.connections);
                    }
                }
            }
        }

        /// <summary>
        /// Links consecutive road tiles that are not adjacent but lie along one of the four dir4
        /// directions, placing each pair together as a two-tile path.
        /// </summary>
        private void PlaceWormholes(
            ConnectivityNetwork network, 
            WorldData.ExportedRoadList[] connections, 
            IActor defaultActor = null
        ) {
            foreach (WorldData.ExportedRoadList exportedRoadList in connections) {
                int[] roads = exportedRoadList.roads;
                List<int> buffer = new List<int>(2);
                
                IActor actor = GetActor(exportedRoadList.settlement, defaultActor);

                for (int i = 0; i < roads.Length - 1; i++) {
                    int roadA = roads[i];
                    int roadB = roads[i + 1];
                    
                    // Direction values 4 and above fail the test, so such pairs are never linked.
                    var direction = Tile.GetDirectionNonAdjacent(roadA, roadB);
                    bool isWormhole = !Tile.IsAdjacent(roadA, roadB) && direction < 4;
                    
                    // Walks from roadA toward roadB one dir4 step at a time; the link holds only
                    // if every tile strictly between them is free of buildings and has no network
                    // tile. Example: with a step of +1, roadA 10 and roadB 13 check tiles 11 and
                    // 12, then stop at 13.
                    int t = roadA;
                    while (isWormhole) {
                        t += Tile.dir4[direction];

                        if (t == roadB) break;

                        isWormhole = !World.instance.block.IsBlocked(t, BlockReason.Building) &&
                                     !network.At(t);
                    }

                    if (!isWormhole) continue;

                    buffer.Add(roadA);
                    buffer.Add(roadB);

                    network.realityLayer.PlacePath(
                        path: buffer,
                        owner: actor
                    );
                    
                    buffer.Clear();
                }
            }
        }

        /// <summary>
        /// Runs once every building is in the guid table, so a destination may point at a building
        /// later in the list. Exported job i fills slot i of the ManualDestinationManager, so the
        /// component needs at least as many slots as jobs; buildings without that component are
        /// skipped.
        /// </summary>
        private void SetupManualDestinations() {
            foreach (WorldData.ExportedBuilding exportedBuilding in worldData.buildings) {
                if (exportedBuilding.manualDestinations.Length == 0) {
                    continue;
                }
                
                var component = _buildingsByGuid[exportedBuilding.guid].GetComponent<ManualDestinationManager>();
            
                if (!component) {
                    continue;
                }

                for (int i = 0; i < exportedBuilding.manualDestinations.Length; i++) {
                    var exportedJob = exportedBuilding.manualDestinations[i];
                    ManualDestinationSlot manualDestinationSlot = component.slots[i];
                    manualDestinationSlot.destinationManager = component;
                    manualDestinationSlot.destination = _buildingsByGuid[exportedJob.destination].logistics;
                    manualDestinationSlot.product = exportedJob.product;
                }
            }
        }

        /// <summary>
        /// The literal name State maps to the state, and a null or empty name keeps the default. An
        /// unknown name is logged and also keeps the default.
        /// </summary>
        private IActor GetActor(string settlementName, IActor defaultActor = null) {
            IActor actor = defaultActor;
            
            if (settlementName == "State") {
                actor = State.instance;
            }
            else if (!string.IsNullOrEmpty(settlementName)) {
                if (_settlementsByName.TryGetValue(settlementName, out SettlementBase s)) {
                    actor = s;
                }
                else {
                    UnityEngine.Debug.LogError(
                        $"Could not find a settlement with name: {settlementName}"
                    );
                }
            }

            return actor;
        }
        
        /// <summary>
        /// Last queued step, so roads and buildings already exist when the state's connections are
        /// registered and its building is created.
        /// </summary>
        private void CreateState() {
            foreach (int tile in worldData.stateConnections) {
                State.instance.AddStateConnection(tile);
            }

            State.CreateBuilding(statePrefab);
        }

        public override WGResult Execute(WGBlackboard blackboard) {
            // Configs are loaded before the action is queued, so CreateRegions can use them.
            GameData.instance.GetAssets(_settlementConfigs);
            _regionsByExportedRegion = new Dictionary<WorldData.ExportedRegion, Region>();
            _settlementsByName = new Dictionary<string, SettlementBase>();
            _buildingsByGuid = new Dictionary<string, Building>();

            // Regions are created directly in Execute; only the steps after this loop are queued
            // for the main thread.
            foreach (WorldData.ExportedRegion worldDataRegion in worldData.regions) {
                WGRegionData regionData = new WGRegionData(Tile.GetCoordinates(worldDataRegion.center));
                
                foreach (int tile in worldDataRegion.tiles) {
                    regionData.AddTile(tile);
                }
                
                // Borders are computed from the tiles just added and are passed to CreateRegion
                // together with those tiles.
                regionData.GenerateBorders(0.5f);
                
                // Regions get an empty name here.
                Region region = RegionManager.instance.CreateRegion(
                    regionName: string.Empty, 
                    center: Tile.GetIndex(regionData.center), 
                    tiles: regionData.tiles,
                    borders: regionData.borders
                );
                
                _regionsByExportedRegion[worldDataRegion] = region;

                if (grantAllPermits || worldDataRegion.grantPermitToPlayer) {
                    PermitManager.instance.GrantPermitToActor(region, PermitManager.instance.fullPermit, Player.activeActor);
                }
            }

            // The order of these steps must stay as written: settlements must exist before the
            // roads and buildings that name them, and buildings before destinations and wormholes.
            EnqueueMainThreadAction(() => {
                TrafficManager.instance.Initialize(false);
                    
                CreateResources();
                CreateRegions();
                PlaceRoadsWithoutWormholes();
                PlaceBuildings();
                SetupManualDestinations();
                PlaceWormholes();
                CreateState();

                // After this, any of these steps run outside the action would find null tables.
                _buildingsByGuid = null;
                _settlementsByName = null;
                _regionsByExportedRegion = null;
            });

            // Success is returned without reporting anything from the queued steps.
            return WGResult.Success();
        }
    }
}
