/*
 * Base component that moves a region between actors. TransferRegionOwnership checks the seller and
 * the buyer's funds, pays the seller, and moves the permit. It then calls OnRegionSold on the
 * seller's agent, followed by OnRegionPurchased on the buyer's agent. The default sale hook
 * reassigns the seller's buildings in the region, unlocking their tech for the buyer, along with
 * the network tiles the seller owns there. The default purchase hook moves the settlement's
 * contracts to the buyer, and the AI subclass extends both hooks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class RegionPurchaseAgent : ActorComponent
    {
        public float assetsValueMultiplier = 0.75f;
        /// <summary>
        /// Bill category used when this agent's actor pays for a region.
        /// </summary>
        [GameDataObjectProperty(typeof(MoneyBillCategory))] public MoneyBillCategory billCategory;

        protected virtual void OnRegionSold(Region region, IActor oldOwner, IActor newOwner)
        {
            TransferBuildingsOwnership(region, oldOwner, newOwner);
            TransferNetworkTilesOwnership(region, oldOwner, newOwner);
        }

        protected void TransferBuildingsOwnership(Region region, IActor oldOwner, IActor newOwner)
        {
            // Iterates a copy, so changes that ChangeOwner makes to oldOwner.buildings do not
            // affect the loop.
            var oldOwnerBuildings = new List<Building>(oldOwner.buildings);

            foreach (var building in oldOwnerBuildings)
            {
                if (building.region != region)
                {
                    continue;
                }

                // Tech is unlocked before the owner changes.
                AcquireTechForBuilding(building, newOwner);
                building.ChangeOwner(newOwner);
            }
        }

        private void AcquireTechForBuilding(Building building, IActor actor)
        {
            if (!building.recipeUser)
            {
                return;
            }

            var buildingUnlock = ManagerBehaviour<TechTreeManager>.instance.GetUnlockForBuilding(building.prefab);
            actor.techTree.UnlockChain(buildingUnlock);

            // Only the first unlock for the current recipe is used, so that list must be
            // non-empty.
            var recipeUnlock = ManagerBehaviour<TechTreeManager>.instance.GetUnlocksForRecipe(building.recipeUser.currentRecipe)[0];
            actor.techTree.UnlockChain(recipeUnlock);
        }

        private static void TransferNetworkTilesOwnership(Region region, IActor oldOwner, IActor newOwner)
        {
            foreach (var networkEntity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                var layer = networkEntity.realityLayer;

                // Each network's tiles are split into four contiguous chunks. With 10 tiles,
                // tilesPerTask is ceil(2.5) = 3, giving [0,3), [3,6), [6,9) and [9,10). With 2
                // tiles, the last two chunks are empty because tileEnd is capped at the count.
                const int threadCount = 4;

                Parallel.For(threadCount, iteration =>
                {
                    var tiles = region.tiles;

                    var tilesPerTask = Mathf.CeilToInt(tiles.count / (float) threadCount);
                    
                    var tileEnd = Mathf.Min((iteration + 1) * tilesPerTask, tiles.count);
                    var tileBegin = iteration * tilesPerTask;

                    for (var index = tileBegin; index < tileEnd; index++)
                    {
                        var tile = region.tiles[index];
                        
                        // Only tiles with a piece of this network layer owned by the seller change
                        // hands. The chunks are disjoint, so no tile is written twice.
                        if (layer.At(tile) && layer.GetOwner(tile) == oldOwner)
                        {
                            layer.SetOwner(tile, newOwner);
                        }
                    }
                });
            }
        }

        protected virtual void OnRegionPurchased(Region region, IActor oldOwner, IActor newOwner)
        {
            // The current delivery contract and every advancement contract of the settlement move
            // to the buyer; without a settlement, both steps are skipped.
            var activeContract = region.settlement?.contracts?.currentContract;
            if (activeContract != null)
            {
                Debug.Log("Bought region with active delivery contract.");
                newOwner.contracts.TransferContract(activeContract);
                Debug.Log("Accepted delivery contract.");
            }
            
            var advancement = region.settlement?.advancement;
            if (advancement != null)
            {
                var totalContracts = advancement.contracts.Count;
                if (totalContracts > 0)
                {
                    Debug.Log($"Bought region with {totalContracts} active advancement contracts.");

                    var acceptedContracts = 0;
                    foreach (var contract in advancement.contracts)
                    {
                        newOwner.contracts.TransferContract(contract);
                        acceptedContracts++;
                    }
                    
                    Debug.Log($"Accepted {acceptedContracts} advancement contracts.");
                }
            }
        }

        /// <summary>
        /// Returns false with nothing changed when the region has no permit owner or the buyer
        /// cannot pay a positive cost. A cost of 0 skips both the funds check and the payment. For
        /// example, a cost of 500 is sent from buyer to seller under the buyer's bill category
        /// before the permit moves.
        /// </summary>
        public static bool TransferRegionOwnership(Region region, IActor actor, int cost = 0)
        {
            var oldOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
            if (oldOwner == null)
            {
                Debug.LogError("Attempted to purchase region with no owner!");
                return false;
            }

            var ownerPurchaseAgent = oldOwner.Get<RegionPurchaseAgent>();

            if (cost > 0 && !actor.money.CanPayWithoutGoingNegative(cost))
            {
                Debug.LogError("Attempted to purchase region that cannot be afforded!");
                return false;
            }

            var purchaserPurchaseAgent = actor.Get<RegionPurchaseAgent>();

            if (cost > 0)
            {
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(actor.money, oldOwner.money, cost, purchaserPurchaseAgent.billCategory);
            }

            ManagerBehaviour<PermitManager>.instance.TransferPermit(region, actor);

            // The seller's hook runs first, so the buildings and tiles already belong to the buyer
            // when the buyer's hook runs.
            ownerPurchaseAgent.OnRegionSold(region, oldOwner, actor);
            purchaserPurchaseAgent.OnRegionPurchased(region, oldOwner, actor);
            
            
            return true;
        }
    }
}
