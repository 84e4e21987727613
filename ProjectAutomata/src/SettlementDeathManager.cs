using BehaviorDesigner.Runtime;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Represents a manager that handles the death of a settlement.
    /// </summary>
    [LocalizedType]
    public class SettlementDeathManager : SettlementBehaviour, ISettlementDeathManager, ISettlementResetAndSpawnListener
    {
        /// <summary>
        /// The building prefab to use for a settlement's dead town center.
        /// </summary>
        [GameDataObjectProperty(typeof(Building))]
        public Building deadTownCenterPrefab;

        /// <summary>
        /// Format for the dead town center's name. {0} corresponds to the settlement's name.
        /// </summary>
        public string deadTownCenterNameFormat;

        /// <summary>
        /// Callback used when a settlement is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // The manager may already be destroyed during scene teardown, so the unsubscribe is
            // guarded by its existence.
            if (ManagerBehaviour<TimeManager>.instance)
            {
                // Stop listening for death of settlement.
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }

        #region Internal Methods
        /// <summary>
        /// Callback used when a day of the game ends.
        /// </summary>
        /// <param name="date">The current date of the game.</param>
        private void OnDayEnd(GameDate date)
        {
            // Runs once per game day; a dead settlement is never checked again.
            if (!settlement.isDead)
            {
                // Check population of settlement. If it has a population of 0, kill settlement.
                if (settlement.population <= 0)
                {
                    KillSettlement();
                    // Unsubscribing right after the kill stops later day ends from reaching this
                    // settlement.
                    ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
                }
            }
        }

        /// <summary>
        /// Destroys the original town center of a settlement and replaces it with a dead town center.
        /// </summary>
        private void ReplaceTownCenter()
        {
            // Cache old building data.
            Building deadTownCenter = settlement.region.regionalBuilding;
            // The panel name is read before demolition, since the old building is gone afterwards
            // and its name feeds the dead centre's name.
            string deadTownCenterName = deadTownCenter.buildingPanelName;
            Int2 townCenterCoordinate = Tile.GetCoordinates(deadTownCenter.transform.position);
            Direction direction = (Direction)Tile.GetDirection(deadTownCenter.transform.rotation);

            // Demolish old building.
            List<IDemolishable> townCenters = ListPool<IDemolishable>.Get();
            {
                // Demolish.All takes a list, so the single centre is wrapped in a pooled list that
                // is returned straight after.
                townCenters.Add(deadTownCenter);
                Demolish.All(townCenters, settlement);
            }
            ListPool<IDemolishable>.Return(townCenters);

            // Create new dead building at the same position (granted there is a dead town center prefab).
            if (deadTownCenterPrefab)
            {
                // Create the dead town center in its place.
                settlement.region.regionalBuilding = Building.Create(deadTownCenterPrefab, townCenterCoordinate.x, townCenterCoordinate.y, direction, settlement);
                // With a format such as "Ruins of {0}", a town centre named "Oakford" becomes
                // "Ruins of Oakford".
                settlement.region.regionalBuilding.buildingName = string.Format(deadTownCenterNameFormat, deadTownCenterName);
            }
        }
        
        /// <summary>
        /// Clears all manual destinations pertaining to a dead settlement.
        /// </summary>
        private void ClearAllDestinations()
        {
            // Cache assets supplying needed products for the settlement.
            HashSet<BuildingLogistics> destinations = new HashSet<BuildingLogistics>();

            // Cache contract assets.
            if (settlement.buildings.contractTarget)
            {
                // A HashSet keeps each logistics target once even if the contract target is also a
                // shop.
                destinations.Add(settlement.buildings.contractTarget.logistics);
            }

            // Cache shops.
            foreach (Shop shop in settlement.buildings.shops)
            {
                destinations.Add(shop.logistics);
            }

            // Remove any manual destinations pointing to those assets.
            foreach (Building buildingInstance in ManagerBehaviour<BuildingManager>.instance.buildingsList)
            {
                // If building instance has manual destination manager, remove any manual destinations to provider buildings.
                ManualDestinationManager manualDestinationManager = buildingInstance.GetComponent<ManualDestinationManager>();
                if (manualDestinationManager)
                {
                    // Walks backwards so clearing slots during the loop does not disturb the
                    // indices still to visit.
                    for (int i = manualDestinationManager.slots.Count - 1; i >= 0; i--)
                    {
                        // Get slot.
                        ManualDestinationSlot slot = manualDestinationManager.slots[i];

                        // Clear slots that point to a provider.
                        if (slot.destination && destinations.Contains(slot.destination))
                        {
                            slot.Clear();
                        }
                    }
                }

                // If building instance has a transport manager, clear transports from applicable suppliers.
                BuildingTransportManager transportManager = buildingInstance.GetComponent<BuildingTransportManager>();
                if (transportManager)
                {
                    foreach (BuildingLogistics provider in destinations)
                    {
                        // Every building with a transport manager is checked against every
                        // collected target, so cost grows with buildings times targets.
                        transportManager.CancelRequestsWithDestination(provider.building);
                    }
                }
            }
        }
        
        /// <summary>
        /// Disables all recipe users of the settlement. Stops production for factories and agriculture buildings.
        /// </summary>
        private void DisableRecipeUsers()
        {
            foreach (RecipeUser user in settlement.buildings.recipeUsers)
            {
                // Turns off the user-enabled flag, the same switch a player would use, rather than
                // removing the building.
                user.building.SetStateFlag(BuildingStateFlags.UserEnabled, false);
            }
        }

        /// <summary>
        /// Clears contracts made towards the settlement, both by the settlement's AI and the player.
        /// </summary>
        private void ClearAllContracts()
        {
            // Reject AI-made contracts.
            ISettlementContractsManager settlementRequestsManager = settlement.contracts;
            if (settlementRequestsManager.hasContract)
            {
                settlementRequestsManager.RejectContract();
            }

            // Clear all contracts.
            foreach (Contract contract in Player.activeActor.Get<IContractsAgent>().activeContracts)
            {
                // Ignore non-settlement contracts.
                if (!contract.issuer.Equals(settlement))
                {
                    // Only contracts issued by this settlement are cleared; contracts from other
                    // issuers stay active.
                    continue;
                }

                contract.ClearContract();
            }

            // Cancel any ongoing advancement.
            settlement.advancement.CancelAdvancement();
        }

        /// <summary>
        /// Goes through all buildings in the settlement and kills them.
        /// </summary>
        private void KillAllBuildings()
        {
            // Buildings without an IKillable component are skipped silently.
            Utils.ForEach(settlement.buildings, (building) => building.GetComponent<IKillable>()?.Kill());
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// Callback used when world is ready.
        /// </summary>
        /// <param name="isLoadedFromSavegame">Whether savegame is loaded from a savegame.</param>
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Subscribed only once the world is ready, so a settlement is not judged on population
            // before loading finishes.
            base.OnWorldBecameReady(isLoadedFromSavegame);

            // Listen for settlement death.
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }
        #endregion

        #region Interface Implementations
        /// <summary>
        /// Kills a settlement, disabling industry and removing relevant manual destinations and contracts.
        /// </summary>
        public void KillSettlement()
        {
            // Guards against a second kill, which would demolish the dead centre and clear
            // contracts again.
            if (settlement.isDead)
            {
                return;
            }

            // Remove manual destinations and transport requests towards the settlement's buildings.
            ClearAllDestinations();

            // Disable all recipe and extraction buildings.
            DisableRecipeUsers();

            // Cancel contracts made in the past towards dead settlement.
            ClearAllContracts();

            // Replace town center at this settlement with a dead town center.
            ReplaceTownCenter();

            // Kill all buildings within the dead settlement.
            KillAllBuildings();

            // Set settlement to dead.
            settlement.isDead = true;

            // Log death of the settlement.
            Debug.Log($"Settlement '{settlement.settlementName}' was killed.");
        }
        #endregion
    #region Spawn and respawn
        /// <summary>
        /// A dead settlement cannot be reset and respawned; the error text explains why to the
        /// caller.
        /// </summary>
        public bool CanResetAndSpawn(out string error)
        {
            if (settlement.isDead)
            {
                error = "The settlement is dead";
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Death state has nothing to reset, so this listener does nothing here.
        /// </summary>
        public void ResetAndSpawn(int population)
        {
        }

    #endregion
    }
}
