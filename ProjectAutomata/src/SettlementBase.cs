/*
 * The abstract base for settlement actors. It holds their saved state (config, name, type,
 * population, death flag, region and tier) and creates them through Create, which registers each
 * instance with the managers. ResetAndSpawn runs a coroutine that first asks every reset listener
 * for permission and then resets them. Next it demolishes buildings, removes the settlement's
 * roads in batches across frames, and rebuilds connections. Once the reset succeeds, it reruns the
 * initial build and waits for the building queue to empty before the post-build step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Represents a settlement in Project Automata.
    /// </summary>
    [SavegameEntityObject]
    public abstract class SettlementBase : Actor, IKillable
    {
        [SavegameSerialized(isGameDataEntity = true)]
        protected SettlementConfig _config;
        
        [SavegameSerialized]
        protected string _settlementName;

        [SavegameSerialized(isGameDataEntity = true)]
        protected SettlementType _type;

        [SavegameSerialized] 
        protected int _population;

        [SavegameSerialized]
        protected bool _isDead;

        [SavegameSerialized] 
        protected Region _region;

        [SavegameSerialized] 
        protected SettlementTier _tier;
        
        public abstract void Initialize(string settlementName, SettlementType type, int population, Region region, SettlementConfig config);

        public abstract float GetLoanAmount(IActor actor);
        public abstract float GetLoanApr(IActor actor, int duration);
        public abstract int GetLoanDuration(IActor actor);
        public abstract void PerformInitialBuild(bool forced);
        public abstract void PerformPostInitialBuild();
        
        private PlacementContext _placementContext;

        public virtual string settlementName => _settlementName;

        public virtual SettlementTier tier
        {
            get => _tier;
            set => _tier = value;
        }

        public virtual SettlementType type => _type;

        public virtual SettlementConfig config => _config;

        public virtual int population
        {
            get => _population;
            set => _population = value;
        }

        public virtual Region region => _region;

        public virtual SettlementAdvancement advancement { get; protected set; }

        public virtual ActorBuildingQueue buildingQueue { get; protected set; }

        public virtual ISettlementUrbanPlanner urbanPlanner { get; protected set; }

        public virtual ISettlementGrowth growth { get; protected set; }

        public virtual ISettlementNeedsFulfiller needsFulfiller { get; protected set; }

        public virtual SettlementProductStatistics productStatistics { get; protected set; }
        public virtual ISettlementContractsManager contracts { get; protected set; }
        
        public SettlementBuildingCollection buildings => (SettlementBuildingCollection) _buildings;

        /// <summary>
        /// Created on first use through the subclass's CreatePlacementContext, then kept for the
        /// object's lifetime.
        /// </summary>
        public PlacementContext placementContext
        {
            get
            {
                if (_placementContext == null)
                {
                    _placementContext = CreatePlacementContext();
                }

                return _placementContext;
            }
        }


        /// <summary>
        /// A negative id takes a fresh unique id, and a non-negative one, such as a saved id, is
        /// kept. Construct stores the prefab identifier and the id as this constructor's
        /// parameters.
        /// </summary>
        [SavegameEntityConstructor]
        public static SettlementBase Create(SettlementBase prefab, int id = -1)
        {
            id = id >= 0 ? id : ActorManager.instance.GetUniqueActorId();
            var instance = Instantiate(prefab);
            instance.Construct(prefab, id);

            SettlementManager.instance.Add(instance);
            ActorManager.instance.RegisterActor(instance);

            return instance;
        }

        public virtual float GetDemandMultiplier()
        {
            // A dead settlement gives a demand multiplier of 0, and a living one gives 1.
            return isDead ? 0 : 1;
        }
        /// <summary>
        /// True from the ResetAndSpawn call until the coroutine finishes, whether or not the reset
        /// succeeded.
        /// </summary>
        public bool isResettingAndSpawning { get; private set; }
        protected abstract PlacementContext CreatePlacementContext();

        public void ResetAndSpawn(int population, SettlementType newType)
        {
            isResettingAndSpawning = true;
            StartCoroutine(ResetAndSpawnAsync(population, newType));
        }

        /// <summary>
        /// The distance is rounded up and compared inclusively. With a radius of 5, a distance of
        /// 4.2 rounds to 5 and counts as inside. The method returns false while the region has no
        /// regional building.
        /// </summary>
        public bool IsWithinUrbanArea(int tile)
        {
            Building regionalBuilding = region.regionalBuilding;
            if (!regionalBuilding)
                return false;
            var urbanAreaRadius = config.urbanArea.urbanAreaRadius;
            return Mathf.CeilToInt(Tile.Distance(tile, regionalBuilding.tile)) <= urbanAreaRadius;
        }
        
        /// <summary>
        /// Carries the result out of the reset coroutine, because iterator methods cannot have out
        /// parameters.
        /// </summary>
        protected class ResetSettlementContext
        {
            public bool couldReset;
        }
        
        protected virtual System.Collections.IEnumerator ResetAndSpawnAsync(int population, SettlementType newType)
        {
            ResetSettlementContext resetContext = new ResetSettlementContext();
            yield return StartCoroutine(ResetSettlement(population, newType, resetContext));

            if (resetContext.couldReset)
            {
                PerformInitialBuild(false);

                // Waits one frame at a time until the queue has no active and no pending requests.
                while (buildingQueue.isHandlingAnyRequest || buildingQueue.pendingRequestCount > 0)
                    yield return null;

                PerformPostInitialBuild();
            }

            isResettingAndSpawning = false;
        }

        /// <summary>
        /// If any listener refuses, the error is logged and the coroutine stops before anything
        /// changes, so couldReset stays false. After that, listeners are reset one per frame.
        /// </summary>
        protected virtual System.Collections.IEnumerator ResetSettlement(int population, SettlementType newType, ResetSettlementContext context)
        {
            var listeners = GetComponentsInChildren<ISettlementResetAndSpawnListener>();
            foreach (var listener in listeners)
            {
                if (!listener.CanResetAndSpawn(out var error))
                {
                    Debug.LogError($"{listener.GetType().Name}: {error}");
                    yield break;
                }
            }
            
            foreach (var listener in listeners)
            {
                listener.ResetAndSpawn(population);
                yield return null;
            }

            int removedCount = 0;
            // Iterates over a copy, so the collection may change while buildings are demolished.
            // It yields one frame after the tenth demolition.
            foreach (var building in new List<Building>(buildings))
            {
                building.OnDemolish(this);
                if (++removedCount == 10)
                {
                    yield return null;
                }
            }

            // Remove all roads that belong to us
            var roads = ConnectivityNetworks.Road.realityLayer;
            var regionTiles = region.tiles;
            int count = regionTiles.count;
            
            // Region tiles are scanned in parallel. Road tiles owned by this settlement are added
            // under a lock, because all iterations share the list.
            var tilesToRemove = new List<int>(count / 100);

            Parallel.For(count, count / 8, i =>
            {
                int tile = regionTiles[i];

                if (!roads.At(tile) || roads.GetOwner(tile) != this) 
                    return;
                
                lock (tilesToRemove)
                {
                    tilesToRemove.Add(tile);
                }
            });

            yield return null;

            // At most 100 roads are removed per frame, so 250 tiles take three frames.
            removedCount = 0;
            foreach (var tile in tilesToRemove)
            {
                roads.Remove(tile);
                if (++removedCount >= 100)
                {
                    removedCount = 0;
                    yield return null;
                }
            }

            yield return null;

            State.instance.RebuildConnectionsForTile(region.center);
            
            yield return null;

            // The new population, tier and type are set only after every step has finished, and
            // the tier is derived after the population is stored.
            _population = population;
            _tier = growth.GetTierForCurrentPopulation();
            _type = newType;
            
            context.couldReset = true;
        }

        protected virtual void Construct(SettlementBase prefab, int id)
        {
            this.id = id;
            _constructorParameters = new object[] { SavegamePrefabIdentifier.Create<SettlementBase>(prefab), id };
        }

        public override void Kill()
        {
            // Calls Kill on every IKillable on each building and its children, reusing one pooled
            // list.
            var tempKillables = ListPool<IKillable>.Get();
            foreach (Building building in buildings)
            {
                tempKillables.Clear();
                building.GetComponentsInChildren(tempKillables);

                foreach (var tempKillable in tempKillables)
                    tempKillable.Kill();
            }
            ListPool<IKillable>.Return(tempKillables);
        }

        protected override IActorBuildingCollection InitializeBuildingCollection()
        {
            return new SettlementBuildingCollection();
        }

        public bool isDead
        {
            get => _isDead;
            set => _isDead = value;
        }

        public void Resurrect()
        {
        }
    }
}
