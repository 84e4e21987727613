/*
 * A module that works in cycles for a GathererHub, reserving nearby resource nodes and turning
 * elapsed time into progress. Initialize binds it to the hub and reserves up to maxResources of
 * the closest suitable nodes; CanStartWork and HasResources let the hub choose it, StartWork mines
 * one reserved node in rotation, and the hub ticks Produce through productionDelegate until
 * progress reaches 1. Speed scales with how many reserved nodes still hold resources. Without a
 * hub, node handling is skipped, and with maxResources of 0 or less no nodes are needed at all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    public class Harvester : Module
    {
        [FormerlySerializedAs("Radius")] public float radius = 2;
        /// <summary>
        /// Number of nodes to reserve; 0 or less means the harvester needs no resource nodes.
        /// </summary>
        public int maxResources = 1;
        /// <summary>
        /// Amount mined from one node per started cycle, and the least a non-depleted node must
        /// hold to qualify.
        /// </summary>
        public int consumption = 1;
        /// <summary>
        /// Lower bound for the node-based speed, so depleted nodes cannot drop it below this value.
        /// </summary>
        [Range(0, 1)] public float minGuaranteedProductionSpeed;

        /// <summary>
        /// Nodes this harvester has reserved; destroyed entries are pruned lazily.
        /// </summary>
        protected List<ResourceNode> _resources = new List<ResourceNode>();
        /// <summary>
        /// Kept within 0 to 1 by the efficiency setter.
        /// </summary>
        protected float _efficiency = 1;
        public float efficiency {
            get { return _efficiency; }
            set { _efficiency = Mathf.Clamp01(value); }
        }

        public bool isWorking
        {
            // Stored as the building's IsWorking flag rather than a field.
            get { return building.IsStateFlagSet(BuildingStateFlags.IsWorking); }
            set { building.SetStateFlag(BuildingStateFlags.IsWorking, value); }
        }

        [SavegameSerialized] public GathererHub hub;

        /// <summary>
        /// Tile index cached in Initialize, used as the centre for node searches and distance
        /// sorting.
        /// </summary>
        int _myTile;
        Func<ResourceNode, bool> _resourceFilterFunc;
        Comparison<ResourceNode> _compareResourcesByDistanceDelegate;

        /// <summary>
        /// Position of the next node to mine in _resources, advanced cyclically by StartWork.
        /// </summary>
        int _currentResourceIndex = 0;

        RecipeUser.ProductionUpdateDelegate _productionUpdateDelegate;
        public RecipeUser.ProductionUpdateDelegate productionDelegate {
            get { return _productionUpdateDelegate; }
        }

        LazyComponentRef<IProductStorage> _storage;
        protected IProductStorage storage {
            get {
                return _storage.Get(this);
            }
        }

        public override void Initialize(ModuleOwner owner)
        {
            base.Initialize(owner);

            // The hub may be absent, and the methods below treat a missing hub as a standalone
            // harvester.
            hub = owner.GetComponent<GathererHub>();
            _myTile = Tile.GetIndex(transform.position);
            UpdateResources();
        }

        public bool HasResources()
        {
            // special case -> not connected to hub
            if (!hub)
            {
                return true;
            }

            if (maxResources <= 0)
            {
                return true;
            }

            // Walks backwards so destroyed nodes can be removed without skipping entries.
            for (int i = _resources.Count - 1; i >= 0; --i)
            {
                var node = _resources[i];
                if (!node)
                {
                    _resources.RemoveAt(i);
                    continue;
                }

                // found a node we can reserve
                if (node.canBeHarvestedIfDepleted || node.resourceAmount >= consumption)
                {
                    return true;
                }
            }

            // No reserved node qualifies, so it checks whether an unreserved matching node exists
            // in range without reserving it.
            return ResourceNode.All.Any(Tile.GetIndex(transform.position), radius, _resourceFilterFunc);
        }

        public virtual bool CanStartWork()
        {
            if (isWorking)
            {
                return false;
            }

            if (!building.IsStateFlagSet(BuildingStateFlags.CanWork))
            {
                return false;
            }

            // Needs hub to be set whenever a storage component exists, since it reads the hub's
            // recipe.
            if (storage != null && !StorageHelper.CanStore(storage, hub.currentRecipe.result))
            {
                return false;
            }

            if (maxResources > 0)
            {
                // Refreshes reservations first, so a depleted area is noticed before the hub picks
                // this harvester.
                UpdateResources();
                if (_resources.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void StartWork()
        {
            // Set before the checks, so a harvester with no nodes ends the call stopped again by
            // StopWork.
            isWorking = true;

            if (maxResources <= 0)
            {
                return;
            }

            UpdateResources();

            if (_resources.Count == 0)
            {
                Debug.LogError("No resource to harvest.");
                StopWork();
                return;
            }

            ResourceNode node = _resources[_currentResourceIndex];
            // A destroyed node or one that fails to mine is dropped from the reservation list.
            if (!node || !node.MineResource(consumption))
            {
                _resources.RemoveAt(_currentResourceIndex);
            }

            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new MineResourceEvent(node, building.buildingOwner));

            if (_resources.Count > 0)
            {
                // Advances in a cycle; with three nodes, index 2 moves to 0.
                _currentResourceIndex = (_currentResourceIndex + 1) % _resources.Count;
            }
            else
            {
                _currentResourceIndex = 0;
            }
        }

        public void StopWork()
        {
            // Resets progress too, so a stopped cycle cannot be resumed.
            currentProgress = 0f;
            isWorking = false;
        }

        protected virtual RecipeUser.ProductionStatus Produce(float timeDelta)
        {
            var result = new RecipeUser.ProductionStatus(0, false, false);

            // SPECIAL: check for isWorking since UpdateHub could (for certain building) update our isWorking value multiple times causing issues
            if (!isWorking || !building.IsStateFlagSet(BuildingStateFlags.CanWork))
            {
                return result;
            }

            result.workAmount = 1;
            // Progress is not clamped, so a large tick can carry it past 1 before it is reset.
            currentProgress += GetProductionDelta(timeDelta);

            if (currentProgress >= 1)
            {
                StopWork();
                result.complete = true;

                if(storage != null) {
                    // Only a harvester with its own storage receives the products here, one Put
                    // per recipe entry.
                    foreach(var product in hub.currentRecipe.result.entries) {
                        storage.Put(product.definition, product.amount);
                    }
                }
            }

            return result;
        }

        protected float GetProductionDelta(float timeDelta)
        {
            // With hub speed 1, realTime 20, harvester speed 0.5 and timeDelta 1, progress grows
            // 0.025 per second, so a cycle takes 40 seconds.
            return timeDelta * (hub.GetFinalProductionSpeed(ProductionSpeedModifierType.ALL) / hub.currentRecipe.realTime) * GetProductionSpeed();
        }

        protected virtual float GetProductionSpeed()
        {
            if (maxResources <= 0)
            {
                return _efficiency;
            }

            // Compute the efficiency as (#reserved resources * efficiency) / maxResources
            float productionSpeed = 0f;
            foreach (var node in _resources)
            {
                // add efficiency for every resource, even if depleted & harvestable
                if (node.resourceAmount > 0 || node.canBeHarvestedIfDepleted)
                {
                    // Nodes with resources count 1 and depleted harvestable nodes count their
                    // modifier; with maxResources 4, two full nodes and one depleted node at 0.5,
                    // the sum 2.5 gives 0.625 at efficiency 1.
                    productionSpeed += node.resourceAmount > 0 ? 1 : node.productionSpeedModifierIfDepleted;
                }
            }
            // The result stays between minGuaranteedProductionSpeed and 1.
            productionSpeed = Mathf.Clamp(productionSpeed / maxResources * _efficiency, minGuaranteedProductionSpeed, 1);

            return productionSpeed;
        }

        private void UpdateResources()
        {
            if (!hub)
            {
                return;
            }

            // remove destroyed nodes from the list
            for (int i = _resources.Count - 1; i >= 0; --i)
            {
                if (!_resources[i])
                {
                    _resources.RemoveAt(i);
                    continue;
                }
            }

            // Fills only the gap up to maxResources; with 2 of 3 still valid, one more node is
            // reserved.
            ReserveClosestNodes(maxResources - _resources.Count);

            // Keeps the rotation index within the list after nodes were removed.
            _currentResourceIndex = Mathf.Clamp(_currentResourceIndex, 0, _resources.Count - 1);
        }

        private int ReserveClosestNodes(int count)
        {
            // Also covers the case where the harvester already holds maxResources nodes.
            if (count <= 0)
            {
                return 0;
            }

            var resources = ListPool<ResourceNode>.Get();
            if (!ResourceNode.All.SearchObjects(_myTile, radius, resources, _resourceFilterFunc))
            {
                ListPool<ResourceNode>.Return(resources);
                return 0;
            }

            // Closest nodes first, so reservations prefer the nearest tiles.
            resources.Sort(_compareResourcesByDistanceDelegate);

            // Reserves fewer than asked when the search finds fewer suitable nodes.
            count = Mathf.Min(count, resources.Count);
            for (int i = 0; i < count; ++i)
            {
                var node = resources[i];
                node.Reserve(this);
                _resources.Add(node);
            }

            // The pooled list is returned on both the early and the normal path.
            ListPool<ResourceNode>.Return(resources);
            return count;
        }

        private bool NodeFilter(ResourceNode node)
        {
            // A node qualifies if it yields a product of the hub's recipe, holds enough or may be
            // harvested when depleted, is harvestable, is unreserved and is not already held here.
            return
                hub.currentRecipe.result.Count(node.resourceProduct) > 0 &&
                (node.resourceAmount >= consumption || node.canBeHarvestedIfDepleted) &&
                node.canBeHarvested &&
                !node.reserved &&
                !_resources.Contains(node);
        }

        private int CompareResourcesByDistance(ResourceNode resource, ResourceNode otherResource)
        {
            int tile = Tile.GetIndex(resource.transform.position),
                otherTile = Tile.GetIndex(otherResource.transform.position);
            // Squared distances give the same order as real distances without a square root.
            float distance = Tile.DistanceSq(tile, _myTile),
                  otherDistance = Tile.DistanceSq(otherTile, _myTile);

            return distance.CompareTo(otherDistance);
        }

        private void Awake()
        {
            // Delegates are created once here and reused by every search, sort and production
            // tick.
            _resourceFilterFunc = NodeFilter;
            _compareResourcesByDistanceDelegate = CompareResourcesByDistance;

            _productionUpdateDelegate = Produce;
        }

        // save game compliance: things that should be true after loading a stored state
        public void AfterSavegameLoad()
        {
            // should not be working right after loading a game
            isWorking = false;

            // re-create reserved resources
            UpdateResources();
        }
    }
}
