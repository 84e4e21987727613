/*
 * Accumulates campaign progress counters from gameplay events so that campaign objectives can read
 * them when checking completion. Initialize must run before anything is recorded: it sizes the
 * per-tier revenue lists and registers private handlers with the EventDispatcher and the
 * AuctionsManager. Each handler does one of three things: it bumps an int counter, adds a sale
 * price to a per-category or per-tier money total, or adds an identifier to a set of things the
 * player has seen or done. OnTransportRequestCompleted is the one public recorder and is not
 * registered in Initialize. Objectives receive this object in CheckCompleted and read its
 * properties and collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace Campaign
{
    [SavegameSpecialSerialized]
    public class CampaignStatistics
    {
        /// <summary>
        /// Excluded from serialization, so it starts false on every new instance. It only stops a
        /// second Initialize call on the same instance from registering every handler twice.
        /// </summary>
        [NonSerialized]
        private bool _initialized = false;

        /// <summary>
        /// Backing fields for the counters exposed below. Only the handlers in this class change
        /// them, and always by adding to the current value.
        /// </summary>
        [SavegameSerialized] private int _auctionsWon;
        [SavegameSerialized] private int _contractAuctionsWon;
        [SavegameSerialized] private int _timesObjectLabelsModeToggled;

        [SavegameSerialized] private int _productsMovedByRoad;
        [SavegameSerialized] private int _productsMovedByRail;
        [SavegameSerialized] private int _dynamicEventsCompleted;
        [SavegameSerialized] private int _deliveryContractsCompleted;
        [SavegameSerialized] private int _settlementAdvancementCount;
        [SavegameSerialized] private int _playerPurchasedCompanySharesCount;

        /// <summary>
        /// Running revenue per product category name, summed from each sale's overallPrice. A
        /// category gets a key on its first sale, so a missing key means nothing of that category
        /// was sold this way.
        /// </summary>
        [SavegameSerialized] public readonly Dictionary<string, double> totalMoneyMadeByProductCategoriesInShops = new Dictionary<string, double>();
        [SavegameSerialized] public readonly Dictionary<string, double> totalMoneyMadeByProductCategoriesToState = new Dictionary<string, double>();

        /// <summary>
        /// Running revenue per recipe tier, indexed by the tier number. Initialize fills ten zero
        /// slots, so indexes 0 to 9 are the valid tiers.
        /// </summary>
        [SavegameSerialized] public readonly List<double> totalMoneyMadeByProductTiersInShops = new List<double>();
        [SavegameSerialized] public readonly List<double> totalMoneyMadeByProductTiersToState = new List<double>();

        /// <summary>
        /// These sets record which building panels, static panels, windows and construction-bar
        /// commands have been used at least once; repeated events leave them unchanged.
        /// </summary>
        [SavegameSerialized] public readonly HashSet<string> buildingsNamesWhichPanelsWasOpened = new HashSet<string>();
        [SavegameSerialized] public readonly HashSet<StaticPanelType> staticPanelsTypesThatWasOpened = new HashSet<StaticPanelType>();
        [SavegameSerialized] public readonly HashSet<string> uiWindowsNamesThatWasOpened = new HashSet<string>();
        [SavegameSerialized] public readonly HashSet<ConstructionBarCommandBehaviour> executedConBarCommands = new HashSet<ConstructionBarCommandBehaviour>();
        
        /// <summary>
        /// Camera manipulation kinds split by input device, filled by CheckCameraMovementAndZoom.
        /// </summary>
        [SavegameSerialized] public readonly HashSet<CameraManipulationType> cameraManipulationsDoneWithKeyboard = new HashSet<CameraManipulationType>();
        [SavegameSerialized] public readonly HashSet<CameraManipulationType> cameraManipulationsDoneWithMouse = new HashSet<CameraManipulationType>();

        /// <summary>
        /// These are Lists rather than sets, so OnContextUIOpened checks Contains before adding to
        /// keep each shop at most once per list. Which list a shop goes into depends on the region
        /// test made when its panel was opened.
        /// </summary>
        [SavegameSerialized] public readonly List<Building> shopsWhichPanelsWasOpenedHomeRegion = new List<Building>();
        [SavegameSerialized] public readonly List<Building> shopsWhichPanelsWasOpenedNonHomeRegion = new List<Building>();
        
        [SavegameSerialized] public readonly HashSet<string> showedMapOverlays = new HashSet<string>();

        /// <summary>
        /// The private setters are used only by the event handlers here, so objectives can read
        /// these counts but cannot reset them.
        /// </summary>
        public int auctionsWon
        {
            get { return _auctionsWon; }
            private set { _auctionsWon = value; }
        }

        public int contractAuctionsWon
        {
            get { return _contractAuctionsWon; }
            private set { _contractAuctionsWon = value; }
        }

        public int timesObjectLabelsModeToggled
        {
            get { return _timesObjectLabelsModeToggled; }
            private set { _timesObjectLabelsModeToggled = value; }
        }
        
        public int productsMovedByRoad
        {
            get { return _productsMovedByRoad; }
            private set { _productsMovedByRoad = value; }
        }

        public int productsMovedByRail
        {
            get { return _productsMovedByRail; }
            private set { _productsMovedByRail = value; }
        }
        
        public int dynamicEventsCompleted
        {
            get { return _dynamicEventsCompleted; }
            private set { _dynamicEventsCompleted = value; }
        }
        
        public int deliveryContractsCompleted
        {
            get { return _deliveryContractsCompleted; }
            private set { _deliveryContractsCompleted = value; }
        }
        
        public int settlementAdvancementCount
        {
            get { return _settlementAdvancementCount; }
            private set { _settlementAdvancementCount = value; }
        }

        public int playerPurchasedCompanySharesCount
        {
            get { return _playerPurchasedCompanySharesCount; }
            private set { _playerPurchasedCompanySharesCount = value; }
        }
        
        /// <summary>
        /// Must run before any statistics are collected, since nothing is recorded until the
        /// handlers below are registered. Calls after the first on the same instance do nothing.
        /// </summary>
        public void Initialize()
        {
            if (_initialized)
                return;
            _initialized = true;

            // Both tier lists get ten zero entries in the same loop. The loop is guarded only by
            // the shop list being empty, so entries that are already present are never
            // overwritten.
            if (totalMoneyMadeByProductTiersInShops.Count == 0)
            {
                for (var i = 0; i < 10; i++)
                {
                    totalMoneyMadeByProductTiersInShops.Add(0.0f);
                    totalMoneyMadeByProductTiersToState.Add(0.0f);
                }
            }

            //Subscribes to events
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<GameActionPerformedEvent>(this, OnGameActionPerformed);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<PlayersProductSoldByShopEvent>(this, OnProductSoldByShop);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<PlayersProductSoldByStateEvent>(this, OnProductSoldByState);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<StaticPanelOpenedEvent>(this, OnStaticPanelOpened);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<UIOpenedEvent>(this, OnWindowOpened);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ObjectLabelsModeToggledEvent>(this, OnObjectLabelsModeToggled);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ConstructionBarCommandExecuteEvent>(this, OnConBarCommandExecuted);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ContextUIOpenEvent>(this, OnContextUIOpened);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<DynamicEventEndedEvent>(this, OnDynamicEventEnded);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ContractCompletedEvent>(this, OnContractCompleted);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<SettlementAdvancementCompletedEvent>(this, OnSettlementAdvancementCompleted);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<CompanySharePurchasedEvent>(this, OnCompanySharePurchased);
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<MapOverlayShowedEvent>(this, OnMapOverlayShowed);

            // Auction results come through the AuctionsManager's own onAuctionEnded delegate
            // rather than through the dispatcher.
            ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded += OnAuctionEnded;
        }

        private void OnMapOverlayShowed(MapOverlayShowedEvent @event)
        {
            showedMapOverlays.Add(@event.overlayID);
        }

        /// <summary>
        /// Only purchases whose buyer id matches the active actor's id count; shares bought by
        /// anyone else are ignored.
        /// </summary>
        private void OnCompanySharePurchased(CompanySharePurchasedEvent @event)
        {
            if (@event.buyer.id == Player.activeActor.id)
            {
                playerPurchasedCompanySharesCount += 1;
            }
        }

        /// <summary>
        /// Counts every completion event, without filtering by settlement or owner.
        /// </summary>
        private void OnSettlementAdvancementCompleted(SettlementAdvancementCompletedEvent @event)
        {
            settlementAdvancementCount += 1;
            Debug.Log("Settlement advanced, total count: " + settlementAdvancementCount);
        }

        /// <summary>
        /// Only DeliveryContract instances, including subclasses through the is test, are counted;
        /// other contract types are ignored.
        /// </summary>
        private void OnContractCompleted(ContractCompletedEvent @event)
        {
            if (@event.contract is DeliveryContract)
                deliveryContractsCompleted += 1;
        }

        /// <summary>
        /// Dynamic events that end without being completed are not counted.
        /// </summary>
        private void OnDynamicEventEnded(DynamicEventEndedEvent @event)
        {
            if (@event.dynamicWorldEvent.completed)
                dynamicEventsCompleted += 1;
        }
        
        /// <summary>
        /// Records the prefab name of any building whose panel opens, and for shops also records
        /// the building object in the home or non-home list. The home test uses the human player's
        /// headquarters region, so while that player has no headquarters every shop counts as
        /// non-home.
        /// </summary>
        private void OnContextUIOpened(ContextUIOpenEvent event_)
        {
            if (event_.ui == null)
                return;

            // Context UIs without a BuildingPanelViewModel, and panels with no building, are
            // skipped.
            var panel = event_.ui.GetComponent<BuildingPanelViewModel>();
            if (panel && panel.building)
            {
                buildingsNamesWhichPanelsWasOpened.Add(panel.building.prefab.buildingName);
                
                if (panel.building.tags.Contains(BuildingTag.ShopTag))
                {
                    if (Player.humanPlayer.hq != null && panel.building.region == Player.humanPlayer.hq.region)
                    {
                        if (!shopsWhichPanelsWasOpenedHomeRegion.Contains(panel.building))
                        {
                            shopsWhichPanelsWasOpenedHomeRegion.Add(panel.building);
                        }
                    }
                    else
                    {
                        if (!shopsWhichPanelsWasOpenedNonHomeRegion.Contains(panel.building))
                        {
                            shopsWhichPanelsWasOpenedNonHomeRegion.Add(panel.building);
                        }
                    }
                }
            }
        }
        
        private void OnObjectLabelsModeToggled(ObjectLabelsModeToggledEvent @event)
        {
            timesObjectLabelsModeToggled += 1;
        }

        private void OnWindowOpened(UIOpenedEvent @event)
        {
            uiWindowsNamesThatWasOpened.Add(@event.windowController.name);
        }

        private void OnConBarCommandExecuted(ConstructionBarCommandExecuteEvent commandExecuteEvent)
        {
            executedConBarCommands.Add(commandExecuteEvent.command.behaviour);
        }

        private void OnStaticPanelOpened(StaticPanelOpenedEvent @event)
        {
            staticPanelsTypesThatWasOpened.Add(@event.panelType);
        }

        private void OnGameActionPerformed(GameActionPerformedEvent gameActionEvent)
        {
            CheckCameraMovementAndZoom(gameActionEvent);
        }

        /// <summary>
        /// Only CameraManipulatedGameAction instances are handled; any other action fails the cast
        /// and returns. A manipulation not flagged as keyboard is recorded as a mouse manipulation.
        /// </summary>
        private void CheckCameraMovementAndZoom(GameActionPerformedEvent gameActionEvent)
        {
            var cameraManipulationAction = gameActionEvent.action as CameraManipulatedGameAction;
            if (cameraManipulationAction == null)
                return;
            
            if (cameraManipulationAction.keyboard)
            {
                cameraManipulationsDoneWithKeyboard.Add(cameraManipulationAction.manipulation);
            }
            else
            {
                cameraManipulationsDoneWithMouse.Add(cameraManipulationAction.manipulation);
            }
        }

        /// <summary>
        /// Counts the auctions the active actor won. A won auction with a contract reward also
        /// increments contractAuctionsWon, so each contract win is counted in both totals.
        /// </summary>
        private void OnAuctionEnded(Auction auction)
        {
            if (auction == null)
            {
                Debug.LogError("Ended auction is null!");
                return;
            }

            // An auction with no highest bid had no winner and is not counted.
            if (auction.highestBid != null && auction.highestBid.bidder.id == Player.activeActor.id)
            {
                Debug.Log($"Auction ended, player is highest bidder. {auction.title}");
                auctionsWon += 1;
                if (auction.reward is ContractAuctionReward)
                {
                    contractAuctionsWon += 1;
                }
            }
        }

        /// <summary>
        /// Example: a first sale of 150 in a category creates its entry at 150, and a later sale of
        /// 50 raises it to 200. The tier total uses the tier of the product's first recipe, so a
        /// product with no recipe adds to the category total only.
        /// </summary>
        private void OnProductSoldByShop(PlayersProductSoldByShopEvent event_)
        {
            if (totalMoneyMadeByProductCategoriesInShops.ContainsKey(event_.productDefinition.category.categoryName))
            {
                totalMoneyMadeByProductCategoriesInShops[event_.productDefinition.category.categoryName] += event_.overallPrice;
            }
            else
            {
                totalMoneyMadeByProductCategoriesInShops.Add(event_.productDefinition.category.categoryName, event_.overallPrice);
            }
            
            var recipes = RecipeDatabase.instance.GetRecipes(event_.productDefinition);
            if (recipes.count > 0)
            {
                // recipes[0].tier indexes the ten-slot list that Initialize creates, so it must be
                // between 0 and 9.
                totalMoneyMadeByProductTiersInShops[recipes[0].tier] += event_.overallPrice;
            }
        }

        /// <summary>
        /// Performs the same accumulation as OnProductSoldByShop, but into the ToState dictionary
        /// and tier list.
        /// </summary>
        private void OnProductSoldByState(PlayersProductSoldByStateEvent event_)
        {
            if (totalMoneyMadeByProductCategoriesToState.ContainsKey(event_.productDefinition.category.categoryName))
            {
                totalMoneyMadeByProductCategoriesToState[event_.productDefinition.category.categoryName] += event_.overallPrice;
            }
            else
            {
                totalMoneyMadeByProductCategoriesToState.Add(event_.productDefinition.category.categoryName, event_.overallPrice);
            }
            
            var recipes = RecipeDatabase.instance.GetRecipes(event_.productDefinition);
            if (recipes.count > 0)
            {
                totalMoneyMadeByProductTiersToState[recipes[0].tier] += event_.overallPrice;
            }
        }

        /// <summary>
        /// Not registered in Initialize, so it records only when it is called directly. It adds
        /// productAmount for requests delivered to a destination owned by the active actor, split
        /// by comparing the network name with the road and rail names; requests on any other
        /// network are not counted.
        /// </summary>
        public void OnTransportRequestCompleted(TransportRequest transportRequest)
        {
            if (transportRequest.destination.owner == Player.activeActor)
            {
                if (transportRequest.network.networkName == ConnectivityNetworks.Road.networkName)
                {
                    productsMovedByRoad += transportRequest.productAmount;
                }
                else if (transportRequest.network.networkName == ConnectivityNetworks.Rail.networkName)
                {
                    productsMovedByRail += transportRequest.productAmount;
                }
            }
        }
    }
}
