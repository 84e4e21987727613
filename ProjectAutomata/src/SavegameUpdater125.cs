/*
 * Migrates version 125 savegames. It registers delegates that take truck depot buildings out,
 * empty the pooled managers and the vehicle manager, and reset reservation, ticket, request and
 * queue fields on entities and components, then runs the base traversal that applies them.
 * UpdateBuildingManager records the GUIDs of the removed depots' module and destination-source
 * components in _removedData. The warehouse building and manual destination slot updaters later
 * drop references to those GUIDs. That hand-off depends on the BuildingManager delegate running
 * before those entities and components are visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Updating savegame for
    /// Transport job refactor, new truck depots and new warehouses.
    /// 
    /// - BuildingManager:
    ///     - remove all truck depots and their ManualDestinationSources
    /// - LogisticTicketManager:
    ///     - clear the pool
    /// - StorageReservationManager:
    ///     - clear the pool
    /// - TransportRequestManager:
    ///     - clear the pool
    /// - VehicleDispatchTicketManager:
    ///     - clear the pool
    /// - VehicleManager:
    ///     - emptying the vehicle manager so the game creates fresh vehicles
    ///
    /// - Building:
    ///     - remove references to removed modules from its MultiModuleOwner
    /// - LogisticRequest:
    ///     - clear requests since they're deleted from all other places
    ///
    /// - BuildingTransportManager:
    ///     - clear requests since they're deleted from all other places
    /// - JITVehicleFleet:
    ///     - clear vehicles since vehicles are regenerated
    /// - ManualDestinationManager(s):
    ///     - change cache type to reflect new ManualDestinationRequest format
    ///     - remove reference to the removed ManualDestinationSources
    /// - RecipeUser:
    ///     - list of open reservations is removed
    /// - TechTreeAgent:
    ///     - remove unlocks for truck depots
    ///     - clear info about research in progress
    /// - VehicleDispatcher:
    ///     - remove queued tickets
    /// - VehicleDispatchTicket:
    ///     - clear stored dispatch jobs because all active jobs are removed
    /// - VehicleQueue:
    ///     - clear vehicles going back home and queued for dispatch
    ///     - clear the last dequeued vehicle to not break vehicle assignment
    /// </summary>
    [SavegameUpdater(version = 125)]
    public class SavegameUpdater125 : SavegameUpdater
    {
        /// <summary>
        /// All registrations must exist before base.UpdateSavegame, because the base walk looks up
        /// delegates as it visits each object.
        /// </summary>
        public override void UpdateSavegame(Savegame savegame)
        {
            UpdateManagers();
            UpdateEntities();
            UpdateEntityComponents();

            base.UpdateSavegame(savegame);
        }

        #region Managers

        private void UpdateManagers()
        {
            AddUpdater(typeof(BuildingManager), UpdateBuildingManager);
            AddUpdater(typeof(LogisticTicketManager), SavegameUpdaterUtility.ClearPooledManager<LogisticTicketManager>);
            AddUpdater(typeof(StorageReservationManager), SavegameUpdaterUtility.ClearPooledManager<StorageReservationManager>);
            AddUpdater(typeof(TransportRequestManager), SavegameUpdaterUtility.ClearPooledManager<TransportRequestManager>);
            AddUpdater(typeof(VehicleDispatchTicketManager), SavegameUpdaterUtility.ClearPooledManager<VehicleDispatchTicketManager>);
            AddUpdater(typeof(VehicleManager), SavegameUpdaterUtility.ClearManager);
        }

        /// <summary>
        /// Passed to RemoveBuildings to pick out the depot buildings to take out.
        /// </summary>
        private const string TRUCK_DEPOT_PREFAB_NAME = "TruckDepotLogistical";
        /// <summary>
        /// Matched against a building's prefab identifier name in UpdateBuilding, ignoring case.
        /// </summary>
        private const string WAREHOUSE_PREFAB_NAME = "WarehouseLogistical";

        private void UpdateBuildingManager(ManagerSaveData data)
        {
            // Handed to RemoveBuildings. The loop below reads the building entities it holds
            // afterwards.
            var removedBuildings = new List<EntitySaveData>();

            SavegameUpdaterUtility.RemoveBuildings(data, removedBuildings, TRUCK_DEPOT_PREFAB_NAME);

            // Cache removed module and source data so building data can be updated
            _removedData.Clear();

            foreach (var building in removedBuildings)
            {
                // Only the first component whose type is Module or derives from it is recorded per
                // building, because IsAssignableFrom also matches subclasses.
                var moduleData = building.components.FirstOrDefault(x => typeof(Module).IsAssignableFrom(x.objectType));
                if (moduleData != null)
                {
                    _removedData.Add(moduleData.guid);
                }

                // The same rule applies to the destination source, whose GUID is what manual
                // destination slots hold in _source.
                var sourceData = building.components.FirstOrDefault(x => typeof(ManualDestinationSource).IsAssignableFrom(x.objectType));
                if (sourceData != null)
                {
                    _removedData.Add(sourceData.guid);
                }
            }
        }
        #endregion

        #region Entities
        private void UpdateEntities()
        {
            AddUpdater(typeof(Building), UpdateBuilding);
            AddUpdater(typeof(LogisticRequest), UpdateLogisticRequest);
        }

        private void UpdateBuilding(EntitySaveData data)
        {
            // Buildings whose constructor parameters hold no prefab identifier are left unchanged.
            var identifier = data.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();
            if (identifier == null)
                return;

            // Only warehouses go on. A name such as warehouselogistical also matches, because the
            // comparison ignores case.
            if (string.Compare(identifier.name, WAREHOUSE_PREFAB_NAME, StringComparison.OrdinalIgnoreCase) != 0) // Warehouse
                return;

            // Uses an exact type match here, unlike the assignability test used for the removed
            // components.
            var mmo = data.components.FirstOrDefault(
                x => x.objectType == typeof(MultiModuleOwner)
            );
            if (mmo == null)
                return;

            // The module GUID list is filtered against the GUIDs gathered from the removed depots
            // and written back. For example, modules A and B with B in _removedData leave only A.
            var modules = SavegameUpdaterUtility.ReadField<MultiModuleOwner, List<Guid>>(mmo, "modules");
            modules.RemoveAll(x => _removedData.Contains(x));
            SavegameUpdaterUtility.SetField<MultiModuleOwner>(mmo, "modules", modules);
        }

        private void UpdateLogisticRequest(EntitySaveData data)
        {
            // The saved ticket list is replaced with an empty one, so the field stays present but
            // has no entries.
            SavegameUpdaterUtility.SetField<LogisticRequest>(
                data,
                "_tickets",
                new List<ObjectSaveData>()
            );
        }
        #endregion

        #region EntityComponents
        private void UpdateEntityComponents()
        {
            AddUpdater(typeof(BuildingTransportManager), UpdateBuildingTransportManager);
            AddUpdater(typeof(JITVehicleFleet), UpdateJITVehicleFleet);
            AddUpdater(typeof(TechTreeAgent), UpdateTechTreeAgent);
            AddUpdater(typeof(VehicleQueue), UpdateVehicleQueue);

            // These helpers only add further registrations and change no data themselves.
            UpdateManualDestinationManager();
            UpdateProductStorage();
            UpdateVehicleDispatcher();
            UpdateRecipeUser();
        }

        /// <summary>
        /// All five request, ticket and mapping fields are replaced with new empty collections.
        /// </summary>
        private void UpdateBuildingTransportManager(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(
                data,
                "_requestQueue",
                new List<ObjectSaveData>()
            );

            SavegameUpdaterUtility.SetField<BuildingTransportManager>(
                data,
                "_requestsBeingHandled",
                new List<ObjectSaveData>()
            );

            SavegameUpdaterUtility.SetField<BuildingTransportManager>(
                data,
                "_savegameDispatchTickets",
                new List<ObjectSaveData>()
            );

            SavegameUpdaterUtility.SetField<BuildingTransportManager>(
                data,
                "_savegameTransportRequests",
                new List<ObjectSaveData>()
            );

            SavegameUpdaterUtility.SetField<BuildingTransportManager>(
                data,
                "_savegameDestinationToRequest",
                new Dictionary<TransportRequestHandle, Guid>()
            );
        }

        private void UpdateJITVehicleFleet(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<JITVehicleFleet>(data, "_vehicles");
        }

        private void UpdateTechTreeAgent(EntityComponentSaveData data)
        {
            // Drops the unlock addressed by this string, then clears the saved research state
            // through a separate helper.
            SavegameUpdaterUtility.RemoveUnlock(data, "Truck Depot");
            SavegameUpdaterUtility.ClearResearchData(data);
        }

        private void UpdateVehicleQueue(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(data, "_vehiclesGoingBackHome");
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(data, "_dispatchQueue");
            // Null, not an empty object, is written for the last dequeued vehicle.
            SavegameUpdaterUtility.SetField<VehicleQueue>(data, "_lastDequeuedVehicle", null);
        }

        /// <summary>
        /// This parameterless overload registers the generic overload below once for the base
        /// manager type and once for the warehouse subclass, because lookups match exact types
        /// only.
        /// </summary>
        private void UpdateManualDestinationManager()
        {
            AddUpdater(
                typeof(ManualDestinationManager),
                UpdateManualDestinationManager<ManualDestinationManager>
            );
            AddUpdater(
                typeof(WarehouseManualDestinationManager),
                UpdateManualDestinationManager<WarehouseManualDestinationManager>
            );
        }

        private void UpdateManualDestinationManager<T>(EntityComponentSaveData data) where T : ManualDestinationManager
        {
            SavegameUpdaterUtility.SetField<ManualDestinationManager>(
                data,
                "_savegameRequestToSlot",
                new Dictionary<TransportRequestHandle, int>()
            );

            var slotData = SavegameUpdaterUtility.ReadField<T, List<ObjectSaveData>>(data, "_savegameSlots");
            // Every slot loses its active requests. A slot also loses its source when that GUID
            // belonged to a component removed with a truck depot.
            foreach (var slot in slotData)
            {
                SavegameUpdaterUtility.SetField<ManualDestinationSlot>(
                    slot,
                    "activeRequests",
                    new List<ObjectSaveData>()
                );

                var sourceGuid = SavegameUpdaterUtility.ReadField<ManualDestinationSlot, Guid>(slot, "_source");
                // Only matches if UpdateBuildingManager already ran in this pass. With an empty
                // _removedData, every source is kept.
                if (_removedData.Contains(sourceGuid))
                {
                    SavegameUpdaterUtility.SetField<ManualDestinationSlot>(slot, "_source", null);
                }
            }
        }

        private void UpdateProductStorage()
        {
            // Each storage type gets its own entry because delegates are found by exact type.
            AddUpdater(typeof(AdvancedSingleProductStorage), UpdateAdvancedSingleProductStorage);
            AddUpdater(typeof(ContractConsumeStorage), UpdateContractConsumeStorage);
            AddUpdater(typeof(ProductSpecificProductStorage), UpdateProductSpecificProductStorage);
            AddUpdater(typeof(ReservableSingleProductStorage), UpdateReservableSingleProductStorage);
        }

        private void UpdateAdvancedSingleProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<AdvancedSingleProductStorage>(data, "_reservations");
        }

        public void UpdateContractConsumeStorage(EntityComponentSaveData data)
        {
            // Field metadata from both classes is needed because the reservations sit in a nested
            // saved object. The component's field holds an ObjectSaveData, and that object's own
            // serializedFields entry holds the reservation list.
            FieldInfo reservationsField = SavegameUpdaterUtility.GetField<ContractConsumeStorage>("_contractReservations");
            FieldInfo serializedReservations = SavegameUpdaterUtility.GetField<StorageReservationCache>("_serializedReservations");
            // The cast assumes the saved field value is an ObjectSaveData. Any other value makes
            // the cast throw InvalidCastException.
            ObjectSaveData cachedResevations = (ObjectSaveData)data.serializedFields[reservationsField];
            cachedResevations.serializedFields[serializedReservations] = new List<ObjectSaveData>();
        }

        private void UpdateProductSpecificProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<ProductSpecificProductStorage>(data, "_reservations");
        }

        public void UpdateReservableSingleProductStorage(EntityComponentSaveData data)
        {
            FieldInfo reservedField = SavegameUpdaterUtility.GetField<ReservableSingleProductStorage>("_reserved");
            // The saved reserved values become a new two-element array with both entries zero.
            data.serializedFields[reservedField] = new int[2];
        }

        private void UpdateVehicleDispatcher()
        {
            AddUpdater(
                typeof(LandTransportJobVehicleDispatcher),
                UpdateVehicleDispatcher<LandTransportJobVehicleDispatcher>
            );
            AddUpdater(
                typeof(AirTransportJobVehicleDispatcher),
                UpdateVehicleDispatcher<AirTransportJobVehicleDispatcher>
            );
        }

        private void UpdateVehicleDispatcher<T>(EntityComponentSaveData saveData) where T : VehicleDispatcher
        {
            // Both the ticket list and the dispatch queue are emptied, dropping every queued
            // ticket.
            SavegameUpdaterUtility.SetField<T>(
                saveData,
                "_tickets",
                new List<ObjectSaveData>()
            );

            SavegameUpdaterUtility.SetField<T>(
                saveData,
                "_dispatchQueue",
                new List<ObjectSaveData>()
            );
        }

        private void UpdateRecipeUser()
        {
            // The gatherer hub, factory and farm types and the base RecipeUser are listed one by
            // one, because a registration for a base type does not reach its subclasses.
            AddUpdater(
                typeof(DisconnectedGathererHub),
                UpdateRecipeUser<DisconnectedGathererHub>
            );
            AddUpdater(
                typeof(Factory),
                UpdateRecipeUser<Factory>
            );
            AddUpdater(
                typeof(Farm),
                UpdateRecipeUser<Farm>
            );
            AddUpdater(
                typeof(GathererHub),
                UpdateRecipeUser<GathererHub>
            );
            AddUpdater(
                typeof(RecipeUser),
                UpdateRecipeUser<RecipeUser>
            );
        }

        private void UpdateRecipeUser<T>(EntityComponentSaveData data) where T : RecipeUser
        {
            SavegameUpdaterUtility.SetField<T>(
                data,
                "openReservations",
                new List<ObjectSaveData>()
            );
        }
        #endregion

        /// <summary>
        /// Filled by the BuildingManager delegate and read by the building and manual destination
        /// slot delegates. It lives on the instance so that it carries across those separate
        /// callbacks.
        /// </summary>
        private HashSet<Guid> _removedData = new HashSet<Guid>();
    }
}
