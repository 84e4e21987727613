using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Represents a component describing a settlement's growth.
    /// </summary>
    [SavegameEntityComponent]
    public class SettlementGrowth : SettlementBehaviour, ISettlementGrowth, ISettlementResetAndSpawnListener
    {
        #region Properties
        /// <summary>
        /// The maximum population that this city can reach - by consuming enough products or advancing it.
        /// </summary>
        public int populationLimit
        {
            // With no next tier, the limit equals the current population, so a top-tier town never
            // grows past its size.
            get
            {
                // Cap at next tier threshold or current population if the next tier doesn't exist.
                return settlement.tier.nextTier ? GetTierThreshold(settlement.tier.nextTier) : settlement.population;
            }
        }

        /// <summary>
        /// Returns whether population limit is reached.
        /// </summary>
        public bool populationLimitReached
        {
            get
            {
                return settlement.population >= populationLimit;
            }
        }
        #endregion Properties

        #region Fields
        /// <summary>
        /// Desired population that is being aimed for while settlement gradually grows.
        /// </summary>
        [SavegameSerialized]
        private int _desiredPopulation;

        /// <summary>
        /// Total number of products that the settlement has consumed in its last consumption.
        /// </summary>
        [SavegameSerialized]
        private int _consumedProducts;

        /// <summary>
        /// Per-settlement random thresholds keyed by tierId, rolled once and saved so towns reach
        /// tiers at different sizes.
        /// </summary>
        [SavegameSerialized]
        private Dictionary<int, int> _tierToPopulationLimit;
        #endregion Fields

        #region Events
        private void GrowPopulation(int consumedProduct, ProductDefinition productDefinition)
        {
            // A new target is set only after the previous one is reached, so several products in
            // one day cannot stack growth.
            if (_desiredPopulation > settlement.population)
            {
                // One update is not enough to reach updated desired population.
                return;
            }

            int minPerProduct = config.growth.minGrowthPerConsumedProduct;
            int maxPerProduct = config.growth.maxGrowthPerConsumedProduct;
            // Example: a roll of 3 times a multiplier of 1.5 rounds to 5, times min(4 consumed,
            // cap 10) gives 20 people.
            int populationGrowth = Mathf.RoundToInt(ManagerBehaviour<World>.instance.deterministicRandom.Next(minPerProduct, maxPerProduct + 1) * productDefinition.productCategory.growthMultiplier) * Mathf.Min(consumedProduct, config.growth.maxProductsAffectingGrowth);

            // The target never goes past the tier limit, whatever the roll.
            _desiredPopulation = Mathf.Clamp(settlement.population + populationGrowth, 0, populationLimit);
            UpdatePopulation();
        }
        #endregion Events

        #region Internal Methods
        /// <summary>
        /// Grows settlement's population one step towards _desiredPopulation.
        /// </summary>
        private void UpdatePopulation()
        {
            if (settlement.population >= _desiredPopulation)
            {
                return;
            }

            // Growth is also held back by housing: population stops at the capacity of living
            // houses until more are built.
            int newPopulation = Mathf.Clamp(_desiredPopulation, 0, GetPopulationCapacity());
            if (settlement.population != newPopulation)
            {
                settlement.population = newPopulation;
            }
        }

        /// <summary>
        /// Callback used when a building is constructed.
        /// </summary>
        /// <param name="args">Arguments for constructed building.</param>
        private void OnBuilt(BuildingQueueRequestHandledDelegateArgs args)
        {
            // Only successfully built houses can add capacity, so other builds and failures are
            // ignored.
            if(args.state == BuildingQueueRequestState.FAILED || args.building.house == null)
            {
                return;
            }

            // Update population after a new house has been built.
            UpdatePopulation();
        }

        /// <summary>
        /// Initializes tier thresholds for a settlement.
        /// </summary>
        private void InitializeTierThresholds()
        {
            // Thresholds already rolled, or loaded from a savegame, are kept so they stay stable
            // over the town's life.
            if(_tierToPopulationLimit != null && _tierToPopulationLimit.Count > 0)
            {
                return;
            }

            _tierToPopulationLimit = new Dictionary<int, int>();
            foreach(SettlementTier tier in GameData.instance.GetAssetsRO(typeof(SettlementTier)))
            {
                _tierToPopulationLimit[tier.tierId] = tier.threshold.RandomInRange(true);
            }
        }
        #endregion Internal Methods

        #region Base Overrides
        /// <summary>
        /// Callback used when world is ready.
        /// </summary>
        /// <param name="isLoadedFromSavegame">Whether savegame is loaded from a savegame.</param>
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            settlement.buildingQueue.requestHandled += OnBuilt;

            if (isLoadedFromSavegame)
            {
                // On load, population is clamped to the limit and the target reset to it, so
                // growth restarts from a consistent state.
                settlement.population = Mathf.Clamp(settlement.population, 0, populationLimit);
                _desiredPopulation = settlement.population;
            }
            else
            {
                // Rolled only for new worlds; loaded worlds use the saved dictionary.
                InitializeTierThresholds();
            }
        }
        #endregion Base Overrides

        #region Public Methods
        /// <summary>
        /// Returns maximum population that can the settlement accommodate with current buildings.
        /// </summary>
        /// <returns>Maximum population that can the settlement accommodate with current buildings.</returns>
        public int GetPopulationCapacity()
        {
            int capacity = 0;
            List<ResidentialBuilding> houses = settlement.buildings.houses;
            // Dead houses add no capacity.
            for (int i = houses.Count - 1; i >= 0; i--)
            {
                ResidentialBuilding house = houses[i];
                if (house.isDead)
                {
                    continue;
                }

                capacity += house.capacity;
            }

            // Capacity is capped at the tier limit, so extra housing cannot push a town past its
            // tier.
            return Mathf.Clamp(capacity, 0, populationLimit);
        }

        [ContextMenu("Grow By 100k People")]
        private void ForceGrowth()
        {
            // Editor context-menu helper; it raises only the target, and real population follows
            // as houses allow.
            _desiredPopulation += 100000;
            _desiredPopulation = Mathf.Clamp(_desiredPopulation, 0, populationLimit);
        }

        private SettlementTier GetTier(int population)
        {
            InitializeTierThresholds();
            SettlementTier tier = null;

            // Iterates tiers in sorted order low to high and checks if tier fits population.
            foreach (SettlementTier tierAsset in SettlementTier.sortedTiers)
            {
                tier = tierAsset;

                // The last tier matches any population above its threshold.
                if (!tierAsset.nextTier)
                {
                    // This tier is the final tier.
                    break;
                }

                // Stops at the first tier whose next tier's threshold is still above the
                // population; e.g. thresholds 500 and 2000 put 1200 people in the middle tier.
                if (population < GetTierThreshold(tierAsset.nextTier))
                {
                    break;
                }
            }

            // Null only when there are no tiers at all.
            if (!tier)
            {
                Debug.LogError($"Could not find tier for settlement {settlement.settlementName} with population {settlement.population}!");
            }

            return tier;
        }

        /// <summary>
        /// Returns settlement's tier for its current population.
        /// </summary>
        public SettlementTier GetTierForCurrentPopulation()
        {
            return GetTier(settlement.population);
        }

        /// <summary>
        /// Returns settlement's tier for max population it can sustain (= it's tier if it had all the housing it needed).
        /// </summary>
        public SettlementTier GetTierForCurrentPopulationCapacity()
        {
            return GetTier(GetPopulationCapacity());
        }

        /// <summary>
        /// Returns this settlement's population sufficient for <paramref name="tier"/>.
        /// </summary>
        public int GetTierThreshold(SettlementTier tier)
        {
            if(_tierToPopulationLimit.TryGetValue(tier.tierId, out int threshold))
            {
                return threshold;
            }
            // A tier missing from the dictionary can never be reached.
            return int.MaxValue;
        }

        /// <summary>
        /// Called by SettlementData after the settlement consumed its needs for the day.
        /// </summary>
        /// <param name="consumedProducts">Products that were consumed based on unique products. Key - product, Value - amount.</param>
        /// <returns>Whether settlement is growing because of consumed products.</returns>
        public bool TryGrow(Dictionary<ProductDefinition, int> consumedProducts)
        {
            _consumedProducts = 0;
            foreach (KeyValuePair<ProductDefinition, int> unique in consumedProducts)
            {
                _consumedProducts += unique.Value;
            }

            // Try and start an advancement if we are unable to grow. Needs a permit too!
            if (!CanGrow(_consumedProducts) && populationLimitReached && settlement.advancement.canAdvance && ManagerBehaviour<PermitManager>.instance.IsPermitTaken(settlement.region)) 
            {
                settlement.advancement.StartAdvancement(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region));
            }

            if (!CanGrow(_consumedProducts))
            {
                return false;
            }

            // Process products after advancing. Advancement doesnt restart until next day, allowing us to properly gauge how many products are missing.
            foreach (KeyValuePair<ProductDefinition, int> unique in consumedProducts)
            {
                GrowPopulation(unique.Value, unique.Key);
            }
            return true;
        }

        #region ISettlementGrowth
        /// <summary>
        /// Returns whether settlement's consumed products count is enough to grow or prosper.
        /// </summary>
        /// <param name="consumedProductCount">Total consumed product count.</param>
        /// <returns>Whether settlement's consumed products count is enough to grow or prosper.</returns>
        public bool CanGrow(int consumedProductCount)
        {
            // Needs a living town, growth allowed by advancement, enough consumed products and
            // room below the tier limit.
            return !settlement.isDead && settlement.advancement.canGrow && consumedProductCount >= config.growth.growthThreshold && !populationLimitReached;
        }


        /// <summary>
        /// Returns whether settlement is growing because of consumed products.
        /// </summary>
        /// <returns>Whether settlement is growing because of consumed products.</returns>
        public bool IsGrowing()
        {
            return _consumedProducts >= config.growth.growthThreshold;
        }

        /// <summary>
        /// Returns whether settlement is prospering because of consumed products.
        /// </summary>
        /// <returns>Whether settlement is prospering because of consumed products.</returns>
        public bool IsProspering()
        {
            return _consumedProducts >= config.growth.prosperityThreshold;
        }

        /// <summary>
        /// Returns whether settlement is waiting for a goverment to boost its population any further.
        /// </summary>
        /// <returns>Whether settlement can boost its population any further.</returns>
        public bool IsWaitingForSponsor()
        {
            // At the limit and able to advance, but nobody holds the region's permit, so no
            // advancement can start.
            return populationLimitReached && settlement.advancement.canAdvance &&!ManagerBehaviour<PermitManager>.instance.IsPermitTaken(settlement.region);
        }

    #endregion ISettlementGrowth

        /// <summary>
        /// Returns number of residential buildings needed currently for the new desired population (<see cref="_desiredPopulation"/>).
        /// </summary>
        /// <returns>Number of residential buildings needed for the new population.</returns>
        public int GetNeededResidentialBuildings()
        {
            int averageHouseCapacity = settlement.type.GetAverageHouseCapacity(settlement.tier);
            float difference = _desiredPopulation - GetPopulationCapacity();
            // Float division so that e.g. 250 missing people with average capacity 100 rounds up
            // to 3 houses.
            int neededBuildings = Mathf.CeilToInt(difference / averageHouseCapacity);
            return Mathf.Max(neededBuildings, 0);
        }
        #endregion Public Methods

        #region ISettlementPopulationManager Implementations

        // Testing method to manually change settlement population.
        public void ChangePopulation(int amount)
        {
            // Both the current and target population are clamped, so neither goes above the tier
            // limit or below zero.
            settlement.population = Mathf.Clamp(settlement.population + amount, 0, populationLimit);
            _desiredPopulation = Mathf.Clamp(_desiredPopulation + amount, 0, populationLimit);
        }
        #endregion ISettlementPopulationManager Implementations

    #region Spawn and respawn
        public bool CanResetAndSpawn(out string error)
        {
            error = null;
            return true;
        }

        public void ResetAndSpawn(int population)
        {
            // The target is set, but the real population only moves on the next update as housing
            // allows.
            _desiredPopulation = population;
            _consumedProducts = 0;
        }

    #endregion
    }
}
