/*
 * Drives a settlement's move to its next tier through three states: GROW, ACCEPT and DELIVER. The
 * public methods forward to the current state object, and a state switches by calling ChangeState.
 * ACCEPT makes one contract per product the next tier needs, and may set a timeout. Accepting
 * hands the contracts to an actor and moves to DELIVER. When every contract is done and a shop is
 * chosen, or the timeout passes, Advance raises the tier, queues shops, reports completion and
 * returns to GROW. The states share the outer fields for contracts, candidate shops, the chosen
 * shop and the timeout. Completion effects wait fxDelayInDays day ends, or play sooner once the
 * town center is on screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class SettlementAdvancement : SettlementBehaviour, IPostInitialBuildParticipant, ISettlementResetAndSpawnListener
    {
        [SerializeField] private bool _spawnGrowthIcon = true;
        public bool spawnGrowthIcon
        {
            // True only when the serialized flag is set and the active player owns the permit for
            // the settlement's region, so other owners never get the growth icon.
            get => _spawnGrowthIcon && PermitManager.instance.GetPermitOwner(settlement.region) == Player.activeActor;
        }

        public bool spawnContractIcons = true;
        /// <summary>
        /// Passed unchanged to every AdvancementContract created in the ACCEPT state.
        /// </summary>
        public float payoutPriceMarkup;
        /// <summary>
        /// Read as months: AcceptState multiplies the random value by 30 days, so a roll of 3 gives
        /// a timeout 90 days after today.
        /// </summary>
        public RangedInt timeoutRange;
        public SettlementActionIcon contractIconPrefab;
        public SettlementActionIcon growthIconPrefab;
        public ParticleSystem completedParticleSystem;
        public AudioEvent completedAudioEvent;
        /// <summary>
        /// Viewport rectangle (0 to 1 on both axes) spanning x 0.2 to 0.8 and y 0.1 to 0.9; the
        /// town center must lie strictly inside it for the completion effects to play early.
        /// </summary>
        public Rect townCenterWithinScreenThreshold = new Rect(0.2f, 0.1f, 0.6f, 0.8f);

        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData completedWorldEvent;

        /// <summary>
        /// The chosen shop is saved as its Building, and the Shop component is resolved lazily
        /// through _selectedShopRef. Each place that changes _selectedShop also clears the ref, so
        /// the next read resolves it again.
        /// </summary>
        [SavegameSerialized(isGameDataEntity = true)] private Building _selectedShop;
        private LazyComponentRef<Shop> _selectedShopRef;

        /// <summary>
        /// Number of day ends between completion and the forced effects, unless the camera catches
        /// the town center first.
        /// </summary>
        public int fxDelayInDays = 30;
        
        /// <summary>
        /// MIN_DATE means no timeout; AcceptState uses it for regions whose permit the active
        /// player owns.
        /// </summary>
        [SavegameSerialized] private GameDate _timeoutDate = GameDate.MIN_DATE;
        /// <summary>
        /// Not saved; ACCEPT and DELIVER rebuild it after a load through SpawnPossibleShops.
        /// </summary>
        private List<Shop> _possibleShops = new List<Shop>();
        
        [SavegameSerialized] private List<AdvanacementStateBase> _states = new List<AdvanacementStateBase>();
        [SavegameSerialized] private AdvanacementStateBase _currrentState;
        
        
        [SavegameSerialized] private List<AdvancementContract> _contracts = new List<AdvancementContract>();
        /// <summary>
        /// -1 means no effects are pending; a positive value counts the day ends left before
        /// SpawnFx runs.
        /// </summary>
        [SavegameSerialized] private int _daysBeforeCompletionFx = -1;

        /// <summary>
        /// Set at the end of OnWorldBecameReady, so Update does no camera check before the world
        /// and camera are set up.
        /// </summary>
        private bool _worldReady;
        
        public event Action<SettlementAdvancement> onAdvancementUpdated;
        public event Action<SettlementAdvancement> onAdvancementCompleted;

        /// <summary>
        /// Only GrowState returns true, so growth stops while contracts are offered or being
        /// delivered.
        /// </summary>
        public bool canGrow => _currrentState.canGrow;
        public bool canAdvance => !settlement.isDead && settlement.tier.nextTier;
        public IReadOnlyList<AdvancementContract> contracts => _contracts;
        public List<Shop> possibleShops => _possibleShops;
        public Shop selectedShop => _selectedShop is null ? null : _selectedShopRef.Get(_selectedShop);
        
        /// <summary>
        /// Both flags read the current state object, so they change as soon as ChangeState swaps
        /// it.
        /// </summary>
        public bool isAdvancing => _currrentState.state == State.DELIVER;
        public bool canAccept => _currrentState.state == State.ACCEPT;

        /// <summary>
        /// Only GrowState acts on the start call; it switches to ACCEPT and runs that state's
        /// Initialize at once. The following AcceptAdvancement then reaches AcceptState and moves
        /// straight to DELIVER. If GrowState refused, the accept falls on GrowState's empty default
        /// and nothing happens.
        /// </summary>
        public void StartAdvancement(IActor actor = null)
        {
            _currrentState.StartAdvancement(this);
            if (actor != null)
            {
                _currrentState.AcceptAdvancement(this, actor);
            }
        }

        public void CancelAdvancement()
        {
            _currrentState.Cancel(this);
        }
 
        /// <summary>
        /// Only DeliverState reacts to contract changes, but listeners are notified in every state.
        /// </summary>
        public void UpdateContracts()
        {
            _currrentState.UpdateContracts(this);
            onAdvancementUpdated?.Invoke(this);
        }

        public void AcceptAdvancement(IActor actor)
        {
            _currrentState.AcceptAdvancement(this, actor);
        }

        public void SelectShop(Shop shop)
        {
            _currrentState.SelectShop(this, shop);
        }

        /// <summary>
        /// GetShops appends this type's shops for the tier into preAlloc. Then any shop whose
        /// building already stands in the settlement, or is already queued, is removed. The loop
        /// runs backwards so RemoveAt does not skip the element that slides into the freed index.
        /// </summary>
        private List<Shop> GetPossibleShops(SettlementTier tier, List<Shop> preAlloc = null)
        {
            var list = settlement.type.GetShops(tier, preAlloc);
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var shop = list[i];
                var building = shop.building;
                if (settlement.buildings.Filter(building).Count > 0 || settlement.buildingQueue.HasRequestForBuilding(building))
                {
                    list.RemoveAt(i);
                }
            }

            return list;
        }

        /// <summary>
        /// Subscribed in OnWorldBecameReady. With the counter at 30, the pre-decrement reaches 0 on
        /// the 30th day end and spawns the effects. If Update already spawned them, the counter is
        /// -1 and this branch is skipped.
        /// </summary>
        private void DayEnd(GameDate gameDate)
        {
            _currrentState.DayEnd(this, gameDate);
            if (_daysBeforeCompletionFx > 0 && --_daysBeforeCompletionFx == 0)
            {
                SpawnFx();
            }
        }

        /// <summary>
        /// The new state's Initialize runs before listeners are told, so handlers see its contracts
        /// and icons. The stage event reports started as true only when entering ACCEPT.
        /// </summary>
        private void ChangeState(State state)
        {
            _currrentState = _states.Find(s => s.state == state);
            _currrentState.Initialize(this);
            
            onAdvancementUpdated?.Invoke(this);
            EventDispatcher.instance.DispatchEvent(new SettlementAdvancementStageStartEvent(settlement, state == State.ACCEPT));
        }

        /// <summary>
        /// Any earlier completion world event for this region is ended first, so the permanent
        /// event is never stacked. The event fires only for the active player's permit. The effect
        /// countdown starts here and is then advanced by DayEnd or cut short by Update.
        /// </summary>
        private void OnAdvancementCompleted()
        {
            EndCurrentCompletionWorldEvent();
            if (PermitManager.instance.GetPermitOwner(settlement.region) == Player.activeActor)
            {
                var creationParams = WorldEventCreationParams.GetFromPool();
                creationParams.region = settlement.region;
                creationParams.permanent = true;
                creationParams.forceEvent = true;
                WorldEventManager.instance.TriggerStaticEvent(completedWorldEvent, Player.activeActor.worldEvents, creationParams);
            }
            
            _daysBeforeCompletionFx = fxDelayInDays;
            
            onAdvancementCompleted?.Invoke(this);
            EventDispatcher.instance.DispatchEvent(new SettlementAdvancementCompletedEvent(this));
        }

        /// <summary>
        /// Plays the audio and particles at the region's regional building when it exists and the
        /// assets are assigned. Ending the world event and resetting the counter to -1 makes sure
        /// neither DayEnd nor Update spawns the effects a second time.
        /// </summary>
        private void SpawnFx()
        {
            EndCurrentCompletionWorldEvent();
            var building = settlement.region.regionalBuilding;
            if (building)
            {
                if (completedAudioEvent)
                {
                    SoundManager.instance.PlayOneShot(completedAudioEvent, building.transform.position);
                }
                
                if (completedParticleSystem)
                {
                    Instantiate(completedParticleSystem, building.transform.position, completedParticleSystem.transform.localRotation);
                }
            }
            
            _daysBeforeCompletionFx = -1;
        }

        private void EndCurrentCompletionWorldEvent()
        {
            // Looks up the owner holding the full permit; with no owner or no world events the
            // null-conditional calls make this a no-op.
            PermitManager.instance.GetPermitOwner(settlement.region, PermitManager.instance.fullPermit)?.worldEvents?.EndAllWithCondition(x => x.data == completedWorldEvent && x.region == settlement.region);
        }

        /// <summary>
        /// The guard covers teardown order, where the TimeManager may already be gone when this
        /// component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (TimeManager.instance)
            {
                TimeManager.instance.onDayEnd -= DayEnd;
            }
        }

        private void Update()
        {
            if (_worldReady && _daysBeforeCompletionFx > 0) // do check each frame if we want to catch the moment the player is actually looking at town so they can enjoy the fx
            {
                SpawnFxIfLookingAtTownCenter();
            }
        }

        /// <summary>
        /// WorldToViewportPoint maps the building to 0..1 screen space. For example (0.5, 0.5) lies
        /// inside the default rectangle and spawns the effects, while (0.1, 0.5) fails because x
        /// must be above 0.2.
        /// </summary>
        private void SpawnFxIfLookingAtTownCenter()
        {
            var trader = settlement.region.regionalBuilding;

            var pos = CameraManager.instance.targetCamera.WorldToViewportPoint(trader.transform.position);
            if (pos.x > townCenterWithinScreenThreshold.xMin && pos.x < townCenterWithinScreenThreshold.xMax && pos.y > townCenterWithinScreenThreshold.yMin && pos.y < townCenterWithinScreenThreshold.yMax)
            {
                SpawnFx();
            }
        }
        
        /// <summary>
        /// After a load, the saved state rebuilds what is not saved: icons and the possible shop
        /// list. _worldReady is set last so Update starts checking only after this setup.
        /// </summary>
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            TimeManager.instance.onDayEnd += DayEnd;
            
            if (isLoadedFromSavegame)
            {
                _currrentState.OnLoadedFromSavegame(this);
            }
            _worldReady = true;
        }

        /// <summary>
        /// Starts a fresh state list with GROW first, so index 0 is the initial state; the list
        /// order does not matter to ChangeState, which searches by state value.
        /// </summary>
        public void OnInitialBuildCompleted()
        {
            _states  = new List<AdvanacementStateBase>();
            _states.Add(new GrowState());
            _states.Add(new DeliverState());
            _states.Add(new AcceptState());
            _currrentState = _states[0];
            _currrentState.Initialize(this);
        }

        /// <summary>
        /// Refuses while contracts are outstanding or a shop has been chosen, since a reset would
        /// discard an advancement in progress.
        /// </summary>
        public bool CanResetAndSpawn(out string error)
        {
            if (_contracts.Count > 0 || _selectedShop != null)
            {
                error = "The settlement is advancing to the next tier";
                return false;
            }
            error = null;
            return true;
        }

        public void ResetAndSpawn(int population)
        {
        }


        /// <summary>
        /// Base for the three states. Every hook is empty by default, so a call that does not apply
        /// to the current state, such as SelectShop during GROW, is silently ignored.
        /// </summary>
        [SavegameSpecialSerialized]
        private abstract class AdvanacementStateBase
        {

            public abstract State state { get; }
            
            public abstract bool canGrow { get; }
            
            public virtual void Initialize(SettlementAdvancement context) { }

            public virtual void OnLoadedFromSavegame(SettlementAdvancement context) { }

            public virtual void StartAdvancement(SettlementAdvancement context) { }

            public virtual void AcceptAdvancement(SettlementAdvancement context, IActor actor) { }

            public virtual void UpdateContracts(SettlementAdvancement context) { }

            public virtual void DayEnd(SettlementAdvancement context, GameDate date) { }

            public virtual void SelectShop(SettlementAdvancement context, Shop shop) { }

            public virtual void Cancel(SettlementAdvancement context) { }

            protected void SpawnPossibleShops(SettlementAdvancement context)
            {
                context._possibleShops = context.GetPossibleShops(context.settlement.tier.nextTier, context._possibleShops);
            }

            /// <summary>
            /// The tier is raised first, so the loop uses the new tier's placedShopsCount. The
            /// chosen shop counts as one and is removed from the pool so random picks cannot repeat
            /// it. With placedShopsCount 3, the chosen shop plus two random ones are queued.
            /// Completion is reported before the shared fields are cleared and the state returns to
            /// GROW.
            /// </summary>
            protected void Advance(SettlementAdvancement context)
            {
                context.settlement.tier = context.settlement.tier.nextTier;
                if (context.selectedShop != null)
                {
                    context.settlement.buildingQueue.RequestBuilding(context.selectedShop.building, context.settlement.placementContext);
                    context._possibleShops.Remove(context.selectedShop);
                }
                else
                {
                    Debug.LogError("Trying to advance a town without selecting a shop");
                }

                for (var i = 0; i < context.settlement.tier.placedShopsCount - 1; i++)
                {
                    if (context._possibleShops.Count > 0)
                    {
                        var shop = context._possibleShops.RandomItemAndRemove();
                        context.settlement.buildingQueue.RequestBuilding(shop.building, context.settlement.placementContext);
                    }
                    else
                    {
                        Debug.LogError("Not enough possible shops to spawn for tier: " + context.settlement.tier.tierName);
                    }
                }
                context.OnAdvancementCompleted();
                context._possibleShops.Clear();
                context._selectedShopRef.Clear();
                context._selectedShop = null;
                context.ChangeState(State.GROW);
            }

            /// <summary>
            /// The icon starts hidden and is tied to the region's regional building; each caller
            /// turns it visible itself.
            /// </summary>
            protected SettlementActionIcon InstantiateIcon(SettlementActionIcon prefab, Settlement settlement, GameObject target)
            {
                var iconInstance = ObjectIconManager.instance.CreateAndRegisterIcon(prefab, target, "Settlements");
                iconInstance.isVisible = false;
                iconInstance.contextBuilding = settlement.region.regionalBuilding;
                return iconInstance;
            }
        }

        /// <summary>
        /// Contracts are on offer but not yet taken; the settlement waits here for an actor to
        /// accept or for the timeout.
        /// </summary>
        private class AcceptState : AdvanacementStateBase
        {
            private SettlementActionIcon _icon;
            /// <summary>
            /// The prefab is kept beside the instance because ObjectIconManager.DestroyIcon takes
            /// both.
            /// </summary>
            private SettlementActionIcon _iconPrefab;
            public override State state => State.ACCEPT;
            public override bool canGrow => false;

            /// <summary>
            /// Contracts and the timeout come back from the savegame, so only the unsaved icon and
            /// shop list are rebuilt; Initialize is not called, which would add a second set of
            /// contracts.
            /// </summary>
            public override void OnLoadedFromSavegame(SettlementAdvancement context)
            {
                SpawnAdvancementIcon(context);
                SpawnPossibleShops(context);
            }
            
            /// <summary>
            /// The active player's regions get no timeout. For any other owner a roll of 2 from
            /// timeoutRange sets the timeout 60 days from today. One contract is created for each
            /// needed product of the next tier, with a random amount from its range.
            /// </summary>
            public override void Initialize(SettlementAdvancement context)
            {
                var permitOwner = PermitManager.instance.GetPermitOwner(context.settlement.region);
                if (Player.activeActor == permitOwner)
                {
                    context._timeoutDate = GameDate.MIN_DATE; // player permit region advancements don't timeout
                }
                else
                {
                    context._timeoutDate = TimeManager.instance.today.AddDays(context.timeoutRange.RandomInRange() * 30);
                }
                context._possibleShops = context.GetPossibleShops(context.settlement.tier.nextTier, context._possibleShops);
                foreach (var required in context.settlement.tier.nextTier.neededProducts)
                {
                    var contract = new AdvancementContract(
                        context.settlement, 
                        required.amountRange.RandomInRange(), 
                        context.settlement.buildings.contractTarget, 
                        required.product,
                        context.payoutPriceMarkup);
                
                    context._contracts.Add(contract);
                }
                 
                SpawnAdvancementIcon(context);
            }
            
            /// <summary>
            /// Fires on the first day end strictly after the timeout date. Without a chosen shop, a
            /// random candidate's building is taken. Contracts are deprecated before Advance queues
            /// the shops.
            /// </summary>
            public override void DayEnd(SettlementAdvancement context, GameDate date)
            {
                if (context._timeoutDate != GameDate.MIN_DATE && context._timeoutDate < date)
                {
                    if (context._selectedShop == null)
                    {
                        context._selectedShop = context.possibleShops.RandomItem().building;
                        context._selectedShopRef.Clear();
                    }
                    Cleanup(context);
                    Advance(context);
                }
            }
            
            /// <summary>
            /// Shown only for the active player's own permit region and only when a growth icon
            /// prefab is assigned.
            /// </summary>
            private void SpawnAdvancementIcon(SettlementAdvancement context)
            {
                if (context.spawnGrowthIcon && context.growthIconPrefab)
                {
                    _iconPrefab = context.growthIconPrefab;
                    _icon = InstantiateIcon(context.growthIconPrefab, context.settlement, context.settlement.region.regionalBuilding.gameObject);
                    _icon.isVisible = true;
                }
            }

            /// <summary>
            /// Clears the candidate shops as well as the contracts, so a later ACCEPT rebuilds them
            /// from scratch.
            /// </summary>
            public override void Cancel(SettlementAdvancement context)
            {
                Cleanup(context);
                context._possibleShops.Clear();
                context.ChangeState(State.GROW);
            }

            private void Cleanup(SettlementAdvancement context)
            {
                if (_icon)
                {
                    ObjectIconManager.instance.DestroyIcon(_icon, _iconPrefab);
                }
                foreach (var contract in context._contracts)
                {
                    contract.Deprecate();
                }
                context._contracts.Clear();
            }
            
            /// <summary>
            /// Each contract is handed to the actor's IContractsAgent before moving on. The timeout
            /// date is left as it was, so DELIVER keeps the same deadline.
            /// </summary>
            public override void AcceptAdvancement(SettlementAdvancement context, IActor actor)
            {
                foreach (var contract in context._contracts)
                {
                    actor.Get<IContractsAgent>().AcceptContract(contract);
                }

                if (_icon)
                {
                    ObjectIconManager.instance.DestroyIcon(_icon, _iconPrefab);
                }

                context.ChangeState(State.DELIVER);
            }
            
        }
        
        /// <summary>
        /// Contracts have been accepted; this state waits for them to complete and for a shop
        /// choice. It advances only once both are met, or when the timeout passes.
        /// </summary>
        private class DeliverState : AdvanacementStateBase
        {
            private struct IconEntry
            {
                public SettlementActionIcon instance;
                public SettlementActionIcon prefab;
            }
            
            /// <summary>
            /// _icons keeps every spawned icon with its prefab for destruction. _iconMap links each
            /// contract to its icon so a finished contract's icon can be hidden.
            /// </summary>
            private List<IconEntry> _icons = new List<IconEntry>();
            private Dictionary<Contract, SettlementActionIcon> _iconMap = new Dictionary<Contract, SettlementActionIcon>();
            
            /// <summary>
            /// Deprecates the remaining contracts, destroys every icon and clears both collections,
            /// so nothing survives into the next state.
            /// </summary>
            private void Cleanup(SettlementAdvancement context)
            {
                foreach (var contract in context.contracts)
                {
                    contract.Deprecate();
                }
                _iconMap.Clear();
                foreach (var entry in _icons)
                {
                    ObjectIconManager.instance.DestroyIcon(entry.instance, entry.prefab);
                }
                _icons.Clear();
                context._contracts.Clear();
            }
            
            /// <summary>
            /// Places one contract icon per contract on the settlement's contract target. Then it
            /// adds the growth icon on the regional building when this is the active player's
            /// region.
            /// </summary>
            private void SpawnIcons(SettlementAdvancement context)
            {
                var advancement = context;
                var settlement = context.settlement;
                    
                if (advancement.spawnContractIcons)
                {
                    var contractTarget = settlement.buildings.contractTarget;
                    if (contractTarget && advancement.contractIconPrefab)
                    {
                        foreach (var contract in advancement.contracts)
                        {
                            SpawnIcon(context, advancement.contractIconPrefab, contractTarget.gameObject, contract);
                        }
                    }
                }
                    
                if (advancement.spawnGrowthIcon && advancement.growthIconPrefab)
                {
                    var building = settlement.region.regionalBuilding;
                    SpawnIcon(context, advancement.growthIconPrefab, building.gameObject);
                }
            }

            /// <summary>
            /// Only contract icons go into _iconMap and show the contract's product; the growth
            /// icon is tracked only in _icons.
            /// </summary>
            private void SpawnIcon(SettlementAdvancement context, SettlementActionIcon iconPrefab, GameObject iconTarget, AdvancementContract contract = null)
            {
                var iconInstance = InstantiateIcon(iconPrefab, context.settlement, iconTarget);
                iconInstance.isVisible = true;
                _icons.Add(new IconEntry()
                {
                    instance = iconInstance, prefab = iconPrefab
                });
                
                if (contract != null)
                {
                    _iconMap[contract] = iconInstance;
                    iconInstance.ShowIcon(contract.product);
                }
            }

            public override State state => State.DELIVER;
            public override bool canGrow => false;

            /// <summary>
            /// Icons and the candidate list are not saved, so both are rebuilt after a load.
            /// </summary>
            public override void OnLoadedFromSavegame(SettlementAdvancement context)
            {
                SpawnIcons(context);
                SpawnPossibleShops(context);
            }

            public override void Initialize(SettlementAdvancement context)
            {
                SpawnIcons(context);
            }

            public override void DayEnd(SettlementAdvancement context, GameDate date)
            {
                if (context._timeoutDate != GameDate.MIN_DATE && context._timeoutDate < date)
                {
                    if (context._selectedShop == null)
                    {
                        context._selectedShop = context.possibleShops.RandomItem().building;
                        context._selectedShopRef.Clear();
                    }
                    Cleanup(context);
                    Advance(context);
                }
            }

            /// <summary>
            /// Completed contracts are removed in a backward loop. Their icons are only hidden
            /// here; Cleanup destroys them later. Advancing also needs a chosen shop, so with all
            /// contracts done but no choice the state waits for SelectShop.
            /// </summary>
            public override void UpdateContracts(SettlementAdvancement context)
            {
                for (var i = context._contracts.Count - 1; i >= 0; i--)
                {
                    var contract = context._contracts[i];
                    if (contract.completed)
                    {
                        if (_iconMap.TryGetValue(contract, out var icon))
                        {
                            icon.isVisible = false;
                        }
                        context._contracts.RemoveAt(i);
                    }
                }

                if (context._contracts.Count == 0 && context._selectedShop != null)
                {
                    Cleanup(context);
                    Advance(context);
                }
            }

            /// <summary>
            /// Choosing a shop after every contract is already done advances at once, so delivery
            /// and shop choice can finish in either order.
            /// </summary>
            public override void SelectShop(SettlementAdvancement context, Shop shop)
            {
                context._selectedShop = shop.building;
                context._selectedShopRef.Clear();
                if (context._contracts.Count == 0 && context._selectedShop != null)
                {
                    Cleanup(context);
                    Advance(context);
                }
            }

            /// <summary>
            /// Unlike AcceptState.Cancel, the candidate list is kept here and only the chosen shop
            /// is dropped before returning to GROW.
            /// </summary>
            public override void Cancel(SettlementAdvancement context)
            {
                Cleanup(context);
                context._selectedShopRef.Clear();
                context._selectedShop = null;
                context.ChangeState(State.GROW);
            }
        }

        private class GrowState : AdvanacementStateBase
        {
            public override State state => State.GROW;
            public override bool canGrow => true;

            /// <summary>
            /// Advancement does not start while the settlement already has a contract, or when the
            /// next tier needs no products.
            /// </summary>
            public override void StartAdvancement(SettlementAdvancement context)
            {
                if (context.settlement.contracts.hasContract || context.settlement.tier.nextTier.neededProducts.Length == 0)
                {
                    return;
                }
                context.ChangeState(State.ACCEPT);
            }
        }
        
        private enum State
        {
            GROW,
            ACCEPT,
            DELIVER
        }
    }

    /// <summary>
    /// Sent on every state change; started is true only when the ACCEPT stage begins.
    /// </summary>
    public struct SettlementAdvancementStageStartEvent
    {
        public readonly Settlement settlement;
        public readonly bool started;
        public SettlementAdvancementStageStartEvent(Settlement settlement, bool started)
        {
            this.settlement = settlement;
            this.started = started;
        }
    }
}
