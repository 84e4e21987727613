/*
 * Handles an AI player's side of region permit trades. When another actor offers for a region this
 * AI holds, EvaluatePermitPurchaseOffer runs a fixed series of refusal checks and a seeded random
 * roll. Most refusals put the region into purchase cooldown; an offer that passes every check goes
 * to the shared TransferRegionOwnership. On a sale, warehouse destinations in the AI's other
 * regions that point at warehouses in the sold region are cleared before ownership moves, and the
 * region is then removed from the AI. On a purchase, a coroutine demolishes everything
 * demolishable in the region in small per-frame batches before the region is added. The region
 * being cleared is saved, so a loaded game restarts its clearance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// This component handles region buying and selling for AI players.
    /// </summary>
    [SavegameEntityComponent]
    public class AiPlayerRegionPurchaseAgent : RegionPurchaseAgent
    {
        /// <summary>
        /// Probability of accepting an offer that passes the other checks, compared with a
        /// NextDouble draw from the world's deterministic random.
        /// </summary>
        [Range(0f, 1f)]
        public float acceptPurchaseOfferChance = 0.8f;
        /// <summary>
        /// Written into region.permitPurchaseCooldown on each refusal past the first two checks.
        /// While it stays positive, later evaluations fail at the first check.
        /// </summary>
        public int permitPurchaseCooldown = 90;
        /// <summary>
        /// How many tiles are scanned in each frame while clearing a purchased region.
        /// </summary>
        public int scannedTilesPerFrame = 100;
        /// <summary>
        /// How many demolishables are needed for them to demolish.
        /// </summary>
        public int maxDemolishablesPerFrame = 5;

        /// <summary>
        /// The region whose clearance coroutine is running, or null; OnWorldBecameReady reads it
        /// after a load.
        /// </summary>
        [SavegameSerialized]
        private Region _regionBeingCleared;

        /// <summary>
        /// Here actor is the buyer and this.actor is the seller. Checks run in order and the first
        /// failing one decides. A region still in cooldown or not owned by the seller is refused
        /// without starting a cooldown, while the HQ, contract and random refusals each start one.
        /// </summary>
        public bool EvaluatePermitPurchaseOffer(Region region, IActor actor, int offeredAmount)
        {
            if (region.permitPurchaseCooldown > 0)
            {
                Debug.LogError("Attempted to purchase permit while region was still in cooldown!");
                return false;
            }

            if (ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region) != this.actor)
            {
                Debug.LogError("Attempted to purchase permit from incorrect actor!");
                return false;
            }

            // The cast requires the seller to be an IPlayer. With no HQ, the null-conditional
            // yields null and this check passes.
            if (((IPlayer)this.actor).hq?.region == region)
            {
                CooldownPermitPurchase(region);
                Debug.Log($"'{this.actor.actorName}' refused to sell permit to '{actor.actorName}' for '{region.regionName}' because its HQ is in it.");
                return false;
            }

            if (HasActiveContractsInRegion(region))
            {
                CooldownPermitPurchase(region);
                Debug.Log($"'{this.actor.actorName}' refused to sell permit to '{actor.actorName}' for '{region.regionName}' because it was handling a contract in it.");
                return false;
            }

            // NextDouble gives a value in [0, 1). With a threshold of 0.8, a draw of 0.85 refuses,
            // while exactly 0.8 accepts.
            var chance = ManagerBehaviour<World>.instance.deterministicRandom.NextDouble();
            if (chance > acceptPurchaseOfferChance)
            {
                CooldownPermitPurchase(region);
                Debug.Log($"'{this.actor.actorName}' refused to sell permit to '{actor.actorName}' for '{region.regionName}' because the generated value {chance:P} was above the {acceptPurchaseOfferChance:P} threshold.");
                return false;
            }

            // This is the only path that can return true, and it does so only when the transfer
            // itself succeeds.
            return TransferRegionOwnership(region, actor, offeredAmount);
        }

        private void CooldownPermitPurchase(Region region)
        {
            region.permitPurchaseCooldown = permitPurchaseCooldown;
        }

        private bool HasActiveContractsInRegion(Region region)
        {
            // Returns true at the first active contract whose target building lies in the region.
            foreach (var contract in actor.contracts.activeContracts)
            {
                var building = contract.target.building;
                if (building.region == region)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnRegionSold(Region region, IActor oldOwner, IActor newOwner)
        {
            // The cast requires the owning actor to be an AiPlayer.
            var aiPlayer = (AiPlayer) actor;

            // Destination clearing runs before the base call moves the buildings to the buyer and
            // before RemoveRegion; it is skipped when the region's zones are not ready.
            if (aiPlayer.zones.TryGetZonesIfReady(region, out var zones))
            {
                ClearDestinationsToRegionZone(zones.industrialZone);
                ClearDestinationsToRegionZone(zones.ruralZone);
            }

            base.OnRegionSold(region, oldOwner, newOwner);

            aiPlayer.RemoveRegion(region);
        }

        private void ClearDestinationsToRegionZone(RegionZone zone)
        {
            foreach (var warehouse in zone.warehouses)
            {
                ClearDestinationsToWarehouse(warehouse);
            }
        }


        /// <summary>
        /// Removes references to this warehouse from the warehouses of every other owned region.
        /// The warehouse's own region is skipped, as is any region whose zones are not ready.
        /// </summary>
        private void ClearDestinationsToWarehouse(Warehouse warehouse)
        {
            var aiPlayer = (AiPlayer) actor;

            foreach (var region in aiPlayer.ownedRegions)
            {
                if (region == warehouse.building.region)
                {
                    continue;
                }

                if (!aiPlayer.zones.TryGetZonesIfReady(region, out var zones))
                {
                    continue;
                }

                ClearZoneWarehousesDestinations(zones.industrialZone, warehouse);
                ClearZoneWarehousesDestinations(zones.ruralZone, warehouse);
            }
        }

        private static void ClearZoneWarehousesDestinations(RegionZone zone, Warehouse targetWarehouse)
        {
            foreach (var warehouse in zone.warehouses)
            {
                var destinationManager = warehouse.GetComponent<ManualDestinationManager>();
                // Walks the slots from the end, so if ClearSlot removes an entry, the indices
                // still to visit are unchanged. Every slot targeting the warehouse's logistics is
                // cleared, not just the first.
                for (var i = destinationManager.slots.Count - 1; i >= 0; i--)
                {
                    var slot = destinationManager.slots[i];
                    if (slot.destination == targetWarehouse.logistics)
                    {
                        destinationManager.ClearSlot(i);
                    }
                }
            }
        }

        protected override void OnRegionPurchased(Region region, IActor oldOwner, IActor newOwner)
        {
            // The base handling, which transfers the settlement's contracts, runs before
            // demolition starts.
            base.OnRegionPurchased(region, oldOwner, newOwner);

            ClearRegion(region);
        }

        private void ClearRegion(Region region)
        {
            // Demolition is spread over many frames, so this call returns before the region is
            // cleared.
            StartCoroutine(ClearRegionAsync(region));
        }

        private IEnumerator ClearRegionAsync(Region region)
        {
            // Set first, so a save taken during clearance records the region.
            _regionBeingCleared = region;

            yield return StartCoroutine(DemolishEverything(region));

            ((AiPlayer) actor).AddRegion(region);

            // Reset only after AddRegion, so the region joins the AI only once clearance
            // completes.
            _regionBeingCleared = null;
        }

        /// <summary>
        /// Tiles are gathered into batches of scannedTilesPerFrame and each batch is queried for
        /// demolishables. Demolishables pile up until maxDemolishablesPerFrame is reached or the
        /// pass ends, and are then demolished together.
        /// </summary>
        private IEnumerator DemolishEverything(Region region)
        {
            // The pooled lists are returned once both passes finish.
            var tiles = ListPool<int>.Get();
            var demolishables = ListPool<IDemolishable>.Get();

            for (var iter = 0; iter < 2; iter++) //The region tiles can change, so we scan it twice to make sure it's completely empty
            {
                // Counts the tiles seen in this pass to detect the last one, which forces a query
                // even for a partial batch.
                var scanned = 0;
                foreach (var tile in region.tiles)
                {
                    tiles.Add(tile);
                    var isLastTile = ++scanned == region.tiles.count;

                    // With the default 100, a region of 250 tiles is queried twice per pass; the
                    // last 50 tiles are queried at the end of the pass.
                    if (tiles.Count >= scannedTilesPerFrame || isLastTile)
                    {
                        ManagerBehaviour<DemolishManager>.instance.GetDemolishables(actor, tiles, demolishables);
                        tiles.Clear();

                        //Skip resource nodes - demolishing them is irreversible
                        for (var i = demolishables.Count - 1; i >= 0; i--)
                        {
                            if ((demolishables[i] as ResourceNodeDemolishable) != null)
                            {
                                demolishables.RemoveAt(i);
                            }
                        }

                        //The demolish request gets cancelled on speed changes
                        while (ManagerBehaviour<SpeedControls>.instance.isPaused) yield return null;

                        // Batches smaller than the limit stay queued and are added to by later
                        // queries, or demolished at the end of the pass.
                        if (demolishables.Count >= maxDemolishablesPerFrame || isLastTile && demolishables.Count > 0)
                        {
                            Demolish.All(demolishables, actor);
                            demolishables.Clear();
                        }

                        // Yields one frame after every query, whether or not anything was
                        // demolished.
                        yield return null;
                    }
                }
            }
            
            ListPool<IDemolishable>.Return(demolishables);
            ListPool<int>.Return(tiles);
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            // Only a load can find a region in mid-clearance; clearance then restarts from the
            // first tile and runs both passes.
            if (isLoadedFromSavegame && _regionBeingCleared != null)
            {
                ClearRegion(_regionBeingCleared);
            }
        }
    }
}
