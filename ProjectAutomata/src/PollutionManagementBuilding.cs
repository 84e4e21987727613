/*
 * Cleans pollution around a building. PollutionManager registers it as a cleaner over the
 * building's tiles while a paid cleanup cycle is running and the building can work. Each cycle
 * starts when its timer reaches zero and needed products are pulled from storage. It then lasts
 * daysToCleanup game days, converted to seconds, and the timer runs down only while registered.
 * Cleaning strength follows building efficiency. Any change in efficiency causes a deregister and
 * re-register with new amounts. A progress icon exists only while the active player owns the
 * building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class PollutionManagementBuilding : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        /// <summary>
        /// 0 ignores efficiency; 1 scales spread fully with efficiency.
        /// </summary>
        [Range(0f, 1f)]
        public float cleanSpreadEfficiencyEffect = 0.5f;
        [Range(0f, 1f)]
        public float cleanAmountEfficiencyEffect = 0.5f;
        [SerializeField]
        public float productIconUpdaterInterval = 1;
        public ProductList products;
        [FormerlySerializedAs("_productIconPrefab")] 
        public ProductIcon productIconPrefab;

        /// <summary>
        /// Filled once in OnCreated. The same list goes to both register and remove, so they cover
        /// the same tiles.
        /// </summary>
        private List<int> _affectedTiles = new List<int>();
        private ProductIcon _productIcon;
        public ThemedSVGAsset cleaningIcon;
        public float cleanAmount;
        public float cleanSpreadAmount;
        private float _productIconUpdateTime;
        public bool useTopology;
        [SerializeField, FormerlySerializedAs("daysToCleanup")]
        private int _daysToCleanup;
        /// <summary>
        /// The serialized day count is passed through Recipe.GetEasyChainsGameDays and then
        /// truncated to a whole number of days.
        /// </summary>
        public int daysToCleanup
        {
            get => (int)Recipe.GetEasyChainsGameDays(_daysToCleanup);
        }
        public PollutionManager.Terrain terrain;

        /// <summary>
        /// Seconds of real time left in the current cycle; zero or below means a new cycle must be
        /// paid for.
        /// </summary>
        [SavegameSerialized]
        private float remainingCleanupTime;
        public float cleanProgress
        {
            get
            {
                // The divisor is floored at 0.01 so a zero-length period does not divide by zero.
                return remainingCleanupTime / Mathf.Max(realtimeCleanupPeriod, 0.01f);
            }
        }
        private float realtimeCleanupPeriod
        {
            get
            {
                // For example, 3 days at 10 seconds per day gives a period of 30 seconds.
                return daysToCleanup * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
            }
        }

        private bool registered;
        /// <summary>
        /// Reads the IsWorking flag, which UpdatePollutionRegistration sets to match the
        /// registration state.
        /// </summary>
        public bool IsCleaning => building.IsStateFlagSet(BuildingStateFlags.IsWorking);
        private LazyComponentRef<IBuildingEfficiency> _efficiency;
        private float lastEfficiency;
        /// <summary>
        /// Only buildings owned by the active player get an icon. Owner changes after this point
        /// are handled in OnOwnerChanged.
        /// </summary>
        public void Start()
        {
            if (building.GetOwner() == Player.activeActor)
            {
                _productIcon = ManagerBehaviour<ObjectIconManager>.instance.CreateAndRegisterIcon(productIconPrefab, building.gameObject, "Buildings");
                _productIcon.Initialize(building.gameObject);
                _productIcon.SetProductIcon(cleaningIcon);
            }
            building.onOwnerChanged += OnOwnerChanged;
        }

        public void OnCreated(Building building)
        {
            if (useTopology)
            {
                // Without topology, only the building's own tile is cleaned.
                building.topology.GetAffectedTiles(_affectedTiles);
            }
            else
            {
                _affectedTiles.Add(building.tile);
            }
            var productDefs = ListPool<ProductDefinition>.Get();
            foreach (var p in products)
                productDefs.Add(p.definition);
            building.logistics.UpdateLogistics(productDefs, building.logistics.outgoing);
            ListPool<ProductDefinition>.Return(productDefs);
            // Caches the starting efficiency, or 1 when there is no efficiency component, so that
            // Update and GetCleanAmount compare and scale against it.
            lastEfficiency = _efficiency.Get(this)?.efficiency ?? 1f;
            
            building.onDemolish += OnDemolished;

            var requirements = GetComponent<BuildingRequirementController>();
            // Without a requirement controller, the first registration waits for Update.
            if (requirements)
            {
                requirements.Check();
                UpdatePollutionRegistration(building.IsStateFlagSet(BuildingStateFlags.CanWork));
            }
        }

        private void Update()
        {
            if (remainingCleanupTime <= 0)
            {
                if (TryStartCleanup())
                {
                    // Adding the period keeps any overshoot, so -0.02 becomes 29.98 with a 30
                    // second period. If no payment is made, the timer stays at zero or below and
                    // the building does not clean.
                    remainingCleanupTime += realtimeCleanupPeriod;
                }
            }

            var efficiencyComponent = _efficiency.Get(this);
            var efficiency = efficiencyComponent?.efficiency ?? 1f;
            if (lastEfficiency != efficiency)
            {
                // Removes the cleaner before lastEfficiency changes, because RemoveCleaner must
                // get the amount computed from the old efficiency. The call below then registers
                // again with the new amounts.
                UpdatePollutionRegistration(false);
                lastEfficiency = efficiency;
            }

            var working = building.IsStateFlagSet(BuildingStateFlags.CanWork);
            UpdatePollutionRegistration(remainingCleanupTime > 0 && working);
            // The timer runs down only while the cleaner is registered, so paused or
            // unable-to-work time does not use up a cycle.
            if (registered)
            {
                remainingCleanupTime -= Time.deltaTime;
            }
            // The stall argument is false, so progress always updates and ProductionStalled is
            // never set from here.
            UpdateProductIcon(remainingCleanupTime / realtimeCleanupPeriod, false, building.IsStateFlagSet(BuildingStateFlags.CanWork));
        }

        private void UpdateProductIcon(float currentProgress, bool productionStalled, bool working)
        {
            if (!_productIcon)
                return;
            _productIconUpdateTime += Time.deltaTime;
            // Throttled: with an interval of 1 and 1.2 seconds accumulated, the icon updates and
            // the leftover 0.2 carries forward.
            if (_productIconUpdateTime < productIconUpdaterInterval)
                return;
            _productIconUpdateTime -= productIconUpdaterInterval;

            if (!productionStalled)
                _productIcon.Progress = currentProgress;
            _productIcon.IsWorking = working;
            _productIcon.ProductionStalled = working && productionStalled;
        }

        private void UpdatePollutionRegistration(bool needsRegistration)
        {
            // Does nothing when the state already matches, or when PollutionManager is not ready.
            // In the latter case registered stays unchanged, so Update retries the next frame.
            if (needsRegistration == registered || !ManagerBehaviour<PollutionManager>.instance.isInitialized) return;
            if (needsRegistration)
            {
                ManagerBehaviour<PollutionManager>.instance.RegisterCleaner(_affectedTiles, GetCleanSpread(), GetCleanAmount(), terrain);
            }
            else
            {
                ManagerBehaviour<PollutionManager>.instance.RemoveCleaner(_affectedTiles, GetCleanAmount(), terrain);
            }
            registered = needsRegistration;
            building.SetStateFlag(BuildingStateFlags.IsWorking, needsRegistration);
        }

        /// <summary>
        /// The icon is created when the active player gains the building and destroyed when they
        /// lose it.
        /// </summary>
        protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            if (newOwner == Player.activeActor)
            {
                _productIcon =
                    ManagerBehaviour<ObjectIconManager>.instance.CreateAndRegisterIcon(productIconPrefab, building.gameObject, "Buildings");
                _productIcon.Initialize(building.gameObject);
                _productIcon.SetProductIcon(cleaningIcon);
            }
            else if (oldOwner == Player.activeActor)
            {
                ManagerBehaviour<ObjectIconManager>.instance.DestroyIcon(_productIcon, productIconPrefab);
            }
        }

        public float GetCleanAmount()
        {
            // Lerps between full and efficiency-scaled amounts. For example, cleanAmount 10,
            // efficiency 0.6 and effect 0.5 give Lerp(10, 6, 0.5) = 8.
            return Mathf.Lerp(cleanAmount, lastEfficiency * cleanAmount, cleanAmountEfficiencyEffect);
        }

        public float GetCleanSpread()
        {
            return Mathf.Lerp(cleanSpreadAmount, lastEfficiency * cleanSpreadAmount, cleanSpreadEfficiencyEffect);
        }

        private void OnDemolished(Building building, IActor demolisher, IActor owner)
        {
            UpdatePollutionRegistration(false);
        }

        private bool TryStartCleanup()
        {
            // With no required products, a cycle always starts for free.
            if (products.entries.Count <= 0) return true;
            // Pull only runs after ContainsAll succeeds, because the && stops at the first
            // failure.
            return StorageHelper.ContainsAll(storage, products, true) &&
                StorageHelper.Pull(storage, products, building.buildingOwner);
        }
    }
}
