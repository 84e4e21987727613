/*
 * Moves products from nearby source buildings into this building's own storage, then out to nearby
 * target buildings whose current recipes still need them. The building discoverer's register and
 * unregister events sort each discovered recipe user into a source list or a target list, testing
 * source first. Each frame, Update advances a timer. Once the configured number of game days has
 * passed, it pulls every distributed product from the sources and, unless automatic transport of
 * that product is blocked, hands it out round-robin to targets. Units handed out are summed,
 * logged to analysis at each day end, then reset.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ProductDistributor : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        /// <summary>
        /// Length of one distribution cycle in game days. ShouldDistribute multiplies it by the
        /// time manager's seconds per day, so 1 day at 60 seconds per day fires once per 60 seconds
        /// of accumulated Time.deltaTime.
        /// </summary>
        public float updateIntervalInDays = 1f;

        /// <summary>
        /// Caps how much of one product is taken from a single source per cycle; AcquireProduct
        /// also caps it by this building's free space.
        /// </summary>
        public int maxAcquiredProduct = 99;

        [GameDataObjectProperty(typeof(ProductDefinition))]
        public List<ProductDefinition> distributedProducts;

        /// <summary>
        /// An empty list lets every building category qualify as a source (see
        /// InAnySourceCategory).
        /// </summary>
        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public List<DataCategory> sourceCategories;

        /// <summary>
        /// An empty list lets every building category qualify as a target (see
        /// InAnyTargetCategory).
        /// </summary>
        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public List<DataCategory> targetCategories;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition distributionAnalysisItemDef;

        /// <summary>
        /// Filled and emptied only by the discoverer callbacks. A recipe user lands in at most one
        /// of the two lists because source is tested first.
        /// </summary>
        private List<RecipeUser> _sources = new List<RecipeUser>();

        private List<RecipeUser> _targets = new List<RecipeUser>();

        /// <summary>
        /// Units handed to targets since the last day end; UpdateAnalysis logs and resets it.
        /// </summary>
        private int _distributed;

        private float _timeSinceLastDistribution;

        private LazyComponentRef<BuildingDiscoverer> _discoverer;

        private LazyComponentRef<TransportPriorityResolver> _priority;

        /// <summary>
        /// Index of the last target that received product, saved so the round-robin resumes after
        /// it once a game is loaded. The value -1 makes the first cycle start at index 0.
        /// </summary>
        [SavegameSerialized]
        private int _lastTargetIndex = -1;

        private BuildingDiscoverer discoverer => _discoverer.Get(this);

        private TransportPriorityResolver priority => _priority.Get(this);

        public int sourceCount => _sources.Count;

        public int targetCount => _targets.Count;

        /// <summary>
        /// Appends the current sources to preAlloc, fetching a list from ListPool when it is null,
        /// and returns it; entries already in preAlloc are kept.
        /// </summary>
        public List<RecipeUser> GetSourcesWithinRange(List<RecipeUser> preAlloc = null)
        {
            ListPool<RecipeUser>.GetIfNull(ref preAlloc);
            foreach (RecipeUser item in _sources)
            {
                preAlloc.Add(item);
            }
            return preAlloc;
        }

        /// <summary>
        /// Same as GetSourcesWithinRange, but for the target list.
        /// </summary>
        public List<RecipeUser> GetTargetsWithinRange(List<RecipeUser> preAlloc = null)
        {
            ListPool<RecipeUser>.GetIfNull(ref preAlloc);
            foreach (RecipeUser item in _targets)
            {
                preAlloc.Add(item);
            }
            return preAlloc;
        }

        /// <summary>
        /// A source must match a source category. If it also has a warehouse client, that client's
        /// canUseProductDistributor flag decides; without one it is accepted.
        /// </summary>
        public bool IsValidSource(Building source)
        {
            if (InAnySourceCategory(source))
            {
                return source.GetComponent<IWarehouseClient>()?.canUseProductDistributor ?? true;
            }
            return false;
        }

        public bool IsValidTarget(Building target)
        {
            return InAnyTargetCategory(target);
        }

        /// <summary>
        /// True when the target's current recipe still needs more of the product than the target
        /// holds; see CountNeeded.
        /// </summary>
        public bool NeedsToDistribute(ProductDefinition product, RecipeUser target)
        {
            return CountNeeded(product, target) > 0;
        }

        private void OnDiscoverableRegistered(BuildingDiscoverer sender, IDiscoverable discoverable)
        {
            RecipeUser recipeUser = discoverable as RecipeUser;
            if (!recipeUser)
            {
                return;
            }

            // Source takes precedence, so a building valid as both only ever becomes a source and
            // is never supplied by this distributor.
            if (IsValidSource(recipeUser.building))
            {
                _sources.Add(recipeUser);
            }
            else if (IsValidTarget(recipeUser.building))
            {
                _targets.Add(recipeUser);
            }
        }

        private void OnDiscoverableUnregistered(BuildingDiscoverer sender, IDiscoverable discoverable)
        {
            RecipeUser recipeUser = discoverable as RecipeUser;
            if (!recipeUser)
            {
                return;
            }

            // Repeats the registration checks to find which list holds the recipe user; they pick
            // the same list only if its category and warehouse flag are unchanged since
            // registration.
            if (IsValidSource(recipeUser.building))
            {
                _sources.Remove(recipeUser);
            }
            else if (IsValidTarget(recipeUser.building))
            {
                _targets.Remove(recipeUser);
            }
        }

        private bool InAnySourceCategory(Building building)
        {
            if (sourceCategories.Count == 0)
            {
                return true;
            }
            return building.category.IsInAnyCategory(sourceCategories);
        }

        private bool InAnyTargetCategory(Building building)
        {
            if (targetCategories.Count == 0)
            {
                return true;
            }
            return building.category.IsInAnyCategory(targetCategories);
        }

        /// <summary>
        /// Runs at each day end. It logs the day's distributed total and starts a new count.
        /// </summary>
        private void UpdateAnalysis(GameDate gd)
        {
            analysis.LogAnalysisData(distributionAnalysisItemDef, _distributed);
            _distributed = 0;
        }

        private void Update()
        {
            if (!ShouldDistribute())
            {
                return;
            }

            // Acquisition runs even when automatic transport is blocked; only the outgoing step is
            // skipped, so stock can build up here.
            foreach (ProductDefinition distributedProduct in distributedProducts)
            {
                AcquireProduct(distributedProduct);
                if (!priority.IsTransportBlocked(distributedProduct, TransportPriorityResolver.TransportType.AUTO))
                {
                    DistributeProduct(distributedProduct);
                }
            }
        }

        /// <summary>
        /// Accumulates frame time and returns true at most once per frame. Subtracting the interval
        /// instead of zeroing keeps the remainder: an interval of 60 and a total of 61.5 leaves 1.5
        /// toward the next cycle.
        /// </summary>
        private bool ShouldDistribute()
        {
            float interval = updateIntervalInDays * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
            _timeSinceLastDistribution += Time.deltaTime;
            if (_timeSinceLastDistribution > interval)
            {
                _timeSinceLastDistribution -= interval;
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool AllManualProvidersSatisfied(ProductDefinition product, List<IManualProductProvider> manualProviders)
        {
            foreach (IManualProductProvider manualProvider in manualProviders)
            {
                if (!manualProvider.AllConsumersSatisfied(product))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AcquireProduct(ProductDefinition product)
        {
            // One pooled list is reused for every source's component lookup and returned at the
            // end.
            List<IManualProductProvider> list = ListPool<IManualProductProvider>.Get();
            foreach (RecipeUser source in _sources)
            {
                // Free space is re-read for each source because each pull fills this storage; the
                // loop stops once it is full.
                int freeSpace = storage.FreeSpace(product);
                if (freeSpace == 0)
                {
                    break;
                }

                // Sources not set for automatic warehouse use give up product only after all their
                // manual consumers are satisfied.
                if ((source.logistics.options & LogisticsUserOptions.AUTO_WH) == 0)
                {
                    list.Clear();
                    source.GetComponents(list);
                    if (!AllManualProvidersSatisfied(product, list))
                    {
                        continue;
                    }
                }

                int available = source.storage.Count(product);
                if (available > 0)
                {
                    // Example: 150 available, a cap of 99 and 40 free gives 40 units pulled.
                    int amount = Mathf.Min(available, maxAcquiredProduct);
                    amount = Mathf.Min(amount, freeSpace);
                    storage.Put(product, source.storage.Pull(product, amount));
                }
            }
            ListPool<IManualProductProvider>.Return(list);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DistributeProduct(ProductDefinition product)
        {
            // Round-robin starts one past the last target served. With 3 targets and
            // _lastTargetIndex 1, the order is 2, 0, 1, and each target is visited at most once
            // per call.
            int remaining = storage.Count(product);
            int lastTargetIndex = _lastTargetIndex;
            for (int i = 0; i < _targets.Count; i++)
            {
                if (remaining == 0)
                {
                    break;
                }

                int targetIndex = (lastTargetIndex + 1 + i) % _targets.Count;
                RecipeUser recipeUser = _targets[targetIndex];
                int needed = CountNeeded(product, recipeUser);
                if (needed <= 0)
                {
                    continue;
                }

                // Example: a target needing 5, 3 in stock here and 2 free at the target gives 2.
                int amount = Mathf.Min(needed, remaining);
                amount = Mathf.Min(amount, recipeUser.storage.FreeSpace(product));
                if (amount > 0)
                {
                    recipeUser.storage.Put(product, storage.Pull(product, amount));
                    remaining -= amount;
                    _distributed += amount;
                    // Only a target that actually received product moves the round-robin position.
                    _lastTargetIndex = targetIndex;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int CountNeeded(ProductDefinition product, RecipeUser target)
        {
            // A target with no current recipe needs nothing.
            if (!target.currentRecipe)
            {
                return 0;
            }

            // Ingredient count times module count, minus the target's stock. A recipe needing 2 on
            // a building with 3 modules that holds 4 gives 2; the result can be negative.
            int needed = target.currentRecipe.ingredients.Count(product);
            ModuleOwner moduleOwner = target.building.moduleOwner;
            if (moduleOwner)
            {
                needed *= moduleOwner.moduleCount;
            }

            needed -= target.storage.Count(product);
            return needed;
        }

        public void OnCreated(Building building)
        {
            // Registers the distributed products with the logistics component, passing the same
            // list as both arguments.
            logistics.UpdateLogistics(distributedProducts, distributedProducts);
        }

        /// <summary>
        /// The event subscriptions made here are undone in OnDestroy.
        /// </summary>
        private void Awake()
        {
            if (distributionAnalysisItemDef)
            {
                analysis.InitializeAnalysisItemDefUsage(distributionAnalysisItemDef);
            }

            discoverer.discoverableRegistered += OnDiscoverableRegistered;
            discoverer.discoverableUnregistered += OnDiscoverableUnregistered;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += UpdateAnalysis;
        }

        private void OnDestroy()
        {
            // Each publisher is checked before unsubscribing, since the time manager or discoverer
            // may already be gone during teardown.
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= UpdateAnalysis;
            }
            if ((bool)(Object)discoverer)
            {
                discoverer.discoverableUnregistered -= OnDiscoverableUnregistered;
                discoverer.discoverableRegistered -= OnDiscoverableRegistered;
            }
        }
    }
}
