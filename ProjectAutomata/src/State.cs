/*
 * The state is a single scene actor. It receives products from registered trading handlers,
 * records sold amounts and prices per day, and owns the state building and the border tiles
 * connected to it. Create adopts the State already in the scene, assigns an id and registers it;
 * CreateBuilding calls Create when needed. Connections are kept both in a saved tile list and in
 * the pathfinder. After OnWorldBecameReady subscribes, a month of old amount history is dropped at
 * each month end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class State : Actor, IGameSpeedOverride
    {
        /// <summary>
        /// Set by Create from FindObjectOfType, so a State object must already exist in the scene.
        /// </summary>
        public static State instance { get; private set; }
        
        [FormerlySerializedAs("_pathfinder")]
        public StatePathfinder pathfinder;
        public Building stateBuilding => _stateBuilding;

        public ReadOnlyList<StateTradingHandler> tradingHandlers => new ReadOnlyList<StateTradingHandler>(_tradingHandlers);

        [SavegameSerialized] 
        private Building _stateBuilding;

        /// <summary>
        /// Not saved; entries come only through RegisterStateTradingHandler.
        /// </summary>
        private List<StateTradingHandler> _tradingHandlers = new List<StateTradingHandler>(0);

        /// <summary>
        /// Sold amounts per product and day, pruned monthly by OnMonthEnd.
        /// </summary>
        [SavegameSerialized]
        ProductInfoCollection _sales = new ProductInfoCollection();
        
        /// <summary>
        /// Sale prices per product and day, truncated to int and not pruned by OnMonthEnd.
        /// </summary>
        [SavegameSerialized]
        ProductInfoCollection _salesFigures = new ProductInfoCollection();

        [SavegameSerialized]
        private List<int> _stateConnections = new List<int>();
        
        public ReadOnlyList<int> stateConnections => new ReadOnlyList<int>(_stateConnections);

        public Stat soldToStateStat;

        [GameDataObjectProperty(typeof(BuildingPanelModule))] public BuildingPanelModule destinationsModule;

        [SavegameEntityConstructor]
        public static State Create(int id = -1)
        {
            // A negative id takes a fresh one from ActorManager, as CreateBuilding does with -1; a
            // given id is kept.
            id = id >= 0 ? id : ManagerBehaviour<ActorManager>.instance.GetUniqueActorId();
            instance = FindObjectOfType<State>();
            instance.id = id;
            instance._constructorParameters = new object[]{ id };
            ManagerBehaviour<ActorManager>.instance.RegisterActor(instance);
            return instance;
        }

        public static Building CreateBuilding(Building prefab) 
        {
            if (instance == null) State.Create(-1);
            // The state building is placed at 0,0 facing north and is owned by the state.
            instance._stateBuilding = Building.Create(prefab, 0, 0, Direction.North, instance, null);
            instance._stateBuilding.GetComponent<IProductSeller>().InitializeSoldProducts();
            return instance._stateBuilding;
        }

        public void RegisterStateTradingHandler(StateTradingHandler tradingHandler)
        {
            _tradingHandlers.Add(tradingHandler);
            // Each registered handler's sales feed OnProductSoldToState.
            tradingHandler.onProductSoldToState += OnProductSoldToState;
        }

        public StateTradingHandler GetClosestStateTradingHandler(int tile) =>
            GetClosestStateTradingHandler(Tile.GetPosition(tile));
        
        /// <summary>
        /// Returns the handler with the smallest straight-line distance, or null when none are
        /// registered.
        /// </summary>
        public StateTradingHandler GetClosestStateTradingHandler(Vector3 position) =>
	        _tradingHandlers.OrderBy(tradingHandler => Vector3.Distance(tradingHandler.transform.position, position)).FirstOrDefault();

        /// <summary>
        /// Counts sales from today minus the period up to today.
        /// </summary>
        public int GetSoldCount(ProductDefinition product, GamePeriod period) =>
            _sales.GetProductInfo(product,
                ManagerBehaviour<TimeManager>.instance.today - period,
                ManagerBehaviour<TimeManager>.instance.today);
        
        public int GetSoldCount(ProductDefinition product, GameDate from, GameDate to) => _sales.GetProductInfo(product, from, to);
        
        public int GetSalesFigures(ProductDefinition product, GameDate from, GameDate to) => _salesFigures.GetProductInfo(product, from, to);

        public void AddStateConnection(int tile, int connectedToTile = -1, Path path = null)
        {
            _stateConnections.Add(tile);
            // The tile list and the pathfinder are updated together so they stay in step.
            pathfinder.AddConnection(tile, connectedToTile, path?.tiles);
        }

        public void RemoveStateConnection(int tile)
        {
            _stateConnections.Remove(tile);
            pathfinder.RemoveConnection(tile);
        }

        /// <summary>
        /// Linear search of the connection tiles. On a match it gives the tile's border direction;
        /// otherwise it returns false with South.
        /// </summary>
        public bool TryGetStateConnection(int tile, out Direction direction)
        {
            foreach (var stateConnection in _stateConnections)
            {
                if (stateConnection != tile) continue;
                
                direction = Tile.GetBorderDir(tile);
                return true;
            }

            direction = Direction.South;
            return false;
        }

        /// <summary>
        /// Opens the panel of the most recently registered handler's building, and does nothing
        /// when there is none.
        /// </summary>
        public void OpenContextUI()
        {
            if (_tradingHandlers.Count > 0)
                BuildingPanelHelper.OpenBuildingPanel(_tradingHandlers.Last().building);
        }

        public void RebuildConnectionsForTile(int tile)
        {
            pathfinder.RebuildConnectionsForTile(tile);
        }
        
	    private void OnMonthEnd(GameDate gd)
	    {
		    // For example, at a month end, until is one month before today and from is two months
		    // before, and sold amounts between them are removed.
		    GameDate until = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.month;
		    GameDate from = until - GamePeriod.month;
			_sales.Remove(from, until);
	    }
	    
        private void OnProductSoldToState(ProductDefinition product, int amount, float price)
        {
            _sales.Add(product, amount, ManagerBehaviour<TimeManager>.instance.today);
            // The price is cast to int, dropping any fraction.
            _salesFigures.Add(product, (int)price, ManagerBehaviour<TimeManager>.instance.today);
            soldToStateStat.SetValue(1);
        }

        /// <summary>
        /// Demolition needs a demolishable network on a tile the pathfinder does not mark as
        /// important. It also needs either a full permit for the tile or a scenario that always
        /// allows it.
        /// </summary>
        public override bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile)
        {
            return network.canBeDemolished &&
                   !pathfinder.IsImportantTile(tile) &&
                   (ManagerBehaviour<PermitManager>.instance.OwnsPermitForTile(actor, tile,
                       ManagerBehaviour<PermitManager>.instance.fullPermit) ||
                    ManagerBehaviour<ScenarioManager>.instance.CanAlwaysDemolishPlayerOrStateNetworks());
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            // Month-end pruning starts only once the world is ready and is unsubscribed in
            // OnDestroy.
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }
        
        public override void AfterSavegameLoad()
        {
	        _sales.AfterSavegameLoad();
	        _salesFigures.AfterSavegameLoad();
        }

        protected override void OnDestroy()
        {
            // TimeManager may already be destroyed at teardown, so the unsubscribe is skipped
            // then.
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Never changes game speed: it keeps the current level and returns false.
        /// </summary>
        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            speedLevel = currentSpeedLevel;
            return false;
        }
    }
}
