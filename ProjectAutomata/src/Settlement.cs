/*
 * A settlement actor. It validates and stores its setup, runs daily consumption, growth and needs,
 * and answers loan queries through formulas in its config. It also requests its town center
 * through child initial-build participants sorted by priority. It keeps a saved set of important
 * road tiles that CanDemolishNetwork refuses to let anyone demolish. After a town center is built,
 * this set holds the path around it. After loading a save with an empty set, it holds road tiles
 * on paths around buildings in importantCategories. A successful reset clears the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class Settlement : SettlementBase, IInitialBuildParticipant
    {
        /// <summary>
        /// A saved hash set of tile indices, each written and read as one Int32.
        /// </summary>
        [SavegameSpecialSerialized]
        public class ImportantTiles : SavegameHashSet<int>
        {
            public override void SerializeElement(System.IO.BinaryWriter writer, int element)
            {
                writer.Write(element);    
            }

            /// <summary>
            /// Every element that is read is accepted.
            /// </summary>
            public override bool DeserializeElement(System.IO.BinaryReader reader, out int tile)
            {
                tile = reader.ReadInt32();
                return true;
            }
        }

        [SavegameSerialized]
        private ImportantTiles _importantTiles = new ImportantTiles();
        
        /// <summary>
        /// Buildings in any of these categories have the roads around them marked important when
        /// the set is rebuilt after loading.
        /// </summary>
        [GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
        public List<DataCategory> importantCategories;

        public void MakeTileImportant(int tile)
        {
            _importantTiles.Add(tile);
        }

        public void MakeTilesImportant(List<int> tiles)
        {
            foreach (int tile in tiles)
                MakeTileImportant(tile);
        }

        public bool IsImportantTile(int tile)
        {
            return _importantTiles.Contains(tile);
        }

        private enum TimeOfDay
        {
            BEGINNING,
            END,
        }

        /// <summary>
        /// Only the BEGINNING tick does work, and the tutorial suppresses both ticks. Exceptions
        /// are logged here, so they do not reach the day event's other subscribers.
        /// </summary>
        private void DailyTick(TimeOfDay timeOfDay)
        {
            if (TutorialManager.instance.isTutorialActive)
                return;
            
            if (timeOfDay == TimeOfDay.END)
                return;
            
            try
            {
                if (config.growth.ShouldConsumeProducts(TimeManager.instance.today)) 
                {
                    // Products consumed from every shop are collected into a pooled dictionary and
                    // passed to growth. Shop demand is recalculated only if growth succeeds, and
                    // the dictionary is then returned to the pool.
                    var products = ConsumeProducts();
                    if (growth.TryGrow(products))
                        UpdateDemand();

                    DictionaryPool<ProductDefinition, int>.Return(products);
                }

                // Needs run on every day start, whether or not consumption was due.
                needsFulfiller.TryFulfillNeeds();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// When preAlloc is null, a pooled dictionary is taken, and the caller must return it. Each
        /// shop adds what it consumed into the same dictionary.
        /// </summary>
        private Dictionary<ProductDefinition, int> ConsumeProducts(
            Dictionary<ProductDefinition, int> preAlloc = null)
        {
            DictionaryPool<ProductDefinition, int>.GetIfNull(ref preAlloc);
            
            foreach (var shop in buildings.shops) 
                shop.ConsumeStoredProducts(preAlloc);

            return preAlloc;
        }

        private void UpdateDemand()
        {
            foreach (var shop in buildings.shops)
                shop.UpdateDemand();
        }

        private void OnDayStart(GameDate gameDate) => DailyTick(TimeOfDay.BEGINNING);

        private void OnDayEnd(GameDate gameDate) => DailyTick(TimeOfDay.END);

        /// <summary>
        /// VERY_HIGH_PRIORITY (50) sorts this settlement ahead of participants with larger values,
        /// so the town center is requested first.
        /// </summary>
        public int priority { get; } = InitialBuildPriority.VERY_HIGH_PRIORITY;

        /// <summary>
        /// Works only when the saved set is empty. For each important building, its tile bounding
        /// box grows by one tile on every side and is clamped to the world. Road tiles on the path
        /// PathHelper builds for that box, corners included, become important. Example: a building
        /// on x 4..5 and y 4..5 gives the box 3..6 by 3..6.
        /// </summary>
        private void RebuildImportantTilesIfNeeded()
        {
            if (_importantTiles.Count > 0)
                return;

            var buffer = ListPool<int>.Get();
            foreach (var building in buildings)
            {
                if (!IsImportantBuilding(building))
                    continue;
                
                var topology = building.GetComponent<BuildingTopology>();
                buffer.Clear();
                
                topology.GetAffectedTiles(buffer);
                int minX = int.MaxValue;
                int maxX = int.MinValue;
                int minY = int.MaxValue;
                int maxY = int.MinValue;
                foreach (int tile in buffer)
                {
                    Tile.GetCoordinates(tile, out int x, out int y);
                    minX = Mathf.Min(x - 1, minX);
                    maxX = Mathf.Max(x + 1, maxX);
                    minY = Mathf.Min(y - 1, minY);
                    maxY = Mathf.Max(y + 1, maxY);
                }

                minX = Mathf.Clamp(minX, 0, World.Size - 1);
                maxX = Mathf.Clamp(maxX, 0, World.Size - 1);
                minY = Mathf.Clamp(minY, 0, World.Size - 1);
                maxY = Mathf.Clamp(maxY, 0, World.Size - 1);

                buffer.Clear();
                PathHelper.MakePath(minX, minY, maxX, maxY, buffer, PathHelper.MakePathOptions.INCLUDE_CORNERS);

                // Only tiles that actually hold a road are marked.
                var layer = ConnectivityNetworks.Road.realityLayer;
                foreach (int tile in buffer)
                {
                    if (layer.At(tile))
                        _importantTiles.Add(tile);
                }
            }
            ListPool<int>.Return(buffer);
        }

        /// <summary>
        /// One matching category is enough. An empty importantCategories list makes no building
        /// important.
        /// </summary>
        private bool IsImportantBuilding(Building building)
        {
            foreach (var category in importantCategories)
            {
                if (building.category.IsInCategory(category))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Called by the building queue once the town-center request is handled. On failure it only
        /// logs, and regionalBuilding is not set. On success it lays and protects the road ring and
        /// records the building as the region's regional building. The building panel opens only
        /// during ResetAndSpawn.
        /// </summary>
        private void OnTownCenterBuilt(BuildingQueueRequestHandledDelegateArgs args)
        {
            if (args.state == BuildingQueueRequestState.FAILED)
            {
                Debug.LogError($"Could not build town center for '{settlementName}'!");
                return;
            }

            Building building = args.building;
            BuildPathAroundTownCenter(building, args.tile, args.rotation);

            region.regionalBuilding = building;
            
            if (isResettingAndSpawning)
                BuildingPanelHelper.OpenBuildingPanel(building);
        }

        /// <summary>
        /// The path tiles around the placed town center go to ConnectivityUtils with this
        /// settlement passed in, and the same list is then marked important.
        /// </summary>
        private void BuildPathAroundTownCenter(Building building, int tile, Direction rotation)
        {
            var tiles = new List<int>();
            building.topology.GetPathAroundBuilding(tile, rotation, tiles, PathHelper.MakePathOptions.INCLUDE_CORNERS);
            ConnectivityUtils.PlacePathAndValidate(ConnectivityNetworks.Road.realityLayer, tiles, this);
            MakeTilesImportant(tiles);
        }

        /// <summary>
        /// config is not checked. growth is assigned in Awake, so Awake must run before this, and
        /// the tier is read only after _population is stored.
        /// </summary>
        public override void Initialize(string settlementName, SettlementType type, int population, Region region, SettlementConfig config)
        {
            if (string.IsNullOrEmpty(settlementName))
                throw new ArgumentNullException(nameof(settlementName));
            if (!type)
                throw new ArgumentNullException(nameof(type));
            if (population <= 0)
                throw new ArgumentOutOfRangeException(nameof(population));
            if (!region)
                throw new ArgumentNullException(nameof(region));

            _settlementName = settlementName;
            actorName = _settlementName;

            _type = type;
            _population = population;
            _region = region;
            _config = config;
            _tier = growth.GetTierForCurrentPopulation();
        }

        public override float GetLoanAmount(IActor actor)
        {
            // Each loan formula is evaluated with the current population.
            var args = new SettlementLoanFormulaArguments {population = population};
            return (float) config.loans.amount.Evaluate(args);
        }

        public override float GetLoanApr(IActor actor, int duration)
        {
            SettlementLoanFormulaArguments args = new SettlementLoanFormulaArguments(
                duration: duration,
                population: population);
            // The modifier scales the formula's APR, and the result is clamped at zero. Example:
            // 0.08 with a modifier of 0.5 gives 0.04, and any negative product gives 0.
            float modifier = actor.modifiers.GetLoanInterestModifier(this);

            return Mathf.Max((float) config.loans.apr.Evaluate(args) * modifier, 0f);
        }

        public override int GetLoanDuration(IActor actor)
        {
            var args = new SettlementLoanFormulaArguments {population = population};
            // The cast truncates, so 11.9 becomes 11.
            return (int) config.loans.duration.Evaluate(args);
        }

        public override void PerformInitialBuild(bool forced)
        {
            var participants = new List<IInitialBuildParticipant>();
            
            // GetComponentsInChildren also searches this object, so the settlement itself is
            // included as a participant.
            GetComponentsInChildren(participants);    
            // Ascending sort, so lower priority values perform their build first.
            participants.Sort((x, y) => x.priority - y.priority);
            
            foreach (var participant in participants)
                participant.PerformInitialBuild(this.buildingQueue);

            // When forced, the queue forces its pending requests using the configured timeout in
            // seconds.
            if (forced)
            {
                var time = TimeSpan.FromSeconds(config.urbanArea.initialBuildTimeout);
                buildingQueue.ForceRequests(time);
            }
        }

        public override void PerformPostInitialBuild()
        {
            var participants = new List<IPostInitialBuildParticipant>();
            
            GetComponentsInChildren(participants);
            
            foreach (var participant in participants)
                participant.OnInitialBuildCompleted();
        }

        /// <summary>
        /// The important set is cleared only when the base reset went ahead. ResetAndSpawnAsync
        /// then re-requests the town center, whose callback fills the set again.
        /// </summary>
        protected override System.Collections.IEnumerator ResetSettlement(int population, SettlementType newType, ResetSettlementContext context)
        {
            yield return StartCoroutine(base.ResetSettlement(population, newType, context));
            
            if (context.couldReset)
            {
                _importantTiles.Clear();
            }
        }

        /// <summary>
        /// Placement is limited to this settlement's region, and connections are aimed at the
        /// region's center.
        /// </summary>
        protected override PlacementContext CreatePlacementContext()
        {
            return new PlacementContext
            {
                owner = this,
                placementArea = new RegionPlacementArea(_region, -1),
                connectionsTarget = _region.center
            };
        }

        public override bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile)
        {
            // An actor may demolish a network tile only if the tile is not important and the actor
            // owns it on that layer.
            return !IsImportantTile(tile) && network.realityLayer.GetOwner(tile) == actor;
        }
        
        public override bool CanDemolishBuilding(IActor actor, Building building)
        {
            // && binds before ||, so any shop building qualifies only while the scenario allows
            // building shops. Otherwise the base rule applies.
            return base.CanDemolishBuilding(actor, building) ||
                    ScenarioManager.instance.CanBuildShops() && building.GetComponent<Shop>() != null;
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            TimeManager.instance.onDayStart += OnDayStart;
            TimeManager.instance.onDayEnd += OnDayEnd;
            
            // The set is rebuilt only for loaded games. In new games it is filled by
            // OnTownCenterBuilt.
            if (isLoadedFromSavegame)
                RebuildImportantTilesIfNeeded();
        }

        protected override void Awake()
        {
            base.Awake();
            
            // The settlement's parts are cached here. DailyTick, Initialize and the loan methods
            // depend on them, so they need Awake to have run.
            buildingQueue = this.Get<ActorBuildingQueue>();
            urbanPlanner = GetComponentInChildren<SettlementUrbanPlanner>();
            growth = GetComponentInChildren<SettlementGrowth>();
            productStatistics = GetComponentInChildren<SettlementProductStatistics>();
            needsFulfiller = GetComponentInChildren<SettlementNeedsFulfiller>();
            contracts = GetComponentInChildren<SettlementContractManager>();
            advancement = GetComponentInChildren<SettlementAdvancement>();
        }

        public void PerformInitialBuild(ActorBuildingQueue buildingQueue)
        {
            // The request is made only when no town center exists, so repeated initial builds do
            // not ask for a second one.
            if (buildings.Count(type.townCenterPrefab) == 0)
                buildingQueue.RequestBuilding(type.townCenterPrefab, placementContext, OnTownCenterBuilt);
        }
    }
}
