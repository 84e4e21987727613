/*
 * Migrates saves to version 120, mostly by emptying the reservation, ticket, request and queue
 * state that entities and managers carry. UpdateSavegame first inserts five world-event objective
 * managers into the savegame, then registers per-type updaters for managers, entities and entity
 * components through AddUpdater, and only then calls the base class. Beyond these resets it
 * removes depot buildings, adds components to warehouses and swaps their destination manager type,
 * drops a duplicate shop client from bookstores, and splits world event data into static and
 * dynamic lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProjectAutomata
{
    [SavegameUpdater(version = 120)]
    public class SavegameUpdater120 : SavegameUpdater
    {
        /// <summary>
        /// Prefab names compared against each building's SavegamePrefabIdentifier in
        /// UpdateBuilding.
        /// </summary>
        private const string WAREHOUSE_PREFAB_NAME = "WarehouseLogistical";
        private const string BOOKSTORE_PREFAB_NAME = "Bookstore";

        /// <summary>
        /// Buildings with these prefab names are deleted from the BuildingManager data.
        /// </summary>
        private static readonly string[] DEPOT_PREFABS =
        {
            "ShippingLogistical", "TrainLogistical", "TruckDepotLogistical", "ZeppelinLogistical"
        };

        public override void UpdateSavegame(Savegame savegame)
        {
            // Managers are added to the savegame directly, while the other steps only register
            // updaters, so every registration is in place before base.UpdateSavegame runs.
            AddNewManagers(savegame);
            UpdateManagers();
            UpdateEntities();
            UpdateEntityComponents();
            base.UpdateSavegame(savegame);
        }

        private void AddNewManagers(Savegame savegame)
        {
            SavegameUpdaterUtility.AddManager<WolrdEventObjectiveManager>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerBuildingEfficiency>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerProductGeneration>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerResearch>(savegame, null);
            SavegameUpdaterUtility.AddManager<WorldEventObjectiveCheckerSettlementDelivery>(savegame, null);
        }

        private void UpdateManagers()
        {
            AddUpdater(typeof(BuildingManager), new UpdateObjectDelegate<ManagerSaveData>(UpdateBuildingManager));
            AddUpdater(typeof(LogisticTicketManager), new UpdateObjectDelegate<ManagerSaveData>(UpdateLogisticTicketManager));
            // The three pooled managers are cleared through the generic ClearPooledManager, while
            // VehicleManager uses the plain ClearManager.
            AddUpdater(typeof(StorageReservationManager), new UpdateObjectDelegate<ManagerSaveData>(SavegameUpdaterUtility.ClearPooledManager<StorageReservationManager>));
            AddUpdater(typeof(TransportRequestManager), new UpdateObjectDelegate<ManagerSaveData>(SavegameUpdaterUtility.ClearPooledManager<TransportRequestManager>));
            AddUpdater(typeof(VehicleDispatchTicketManager), new UpdateObjectDelegate<ManagerSaveData>(SavegameUpdaterUtility.ClearPooledManager<VehicleDispatchTicketManager>));
            AddUpdater(typeof(VehicleManager), new UpdateObjectDelegate<ManagerSaveData>(SavegameUpdaterUtility.ClearManager));
        }

        private void UpdateBuildingManager(ManagerSaveData data)
        {
            SavegameUpdaterUtility.RemoveBuildings(data, DEPOT_PREFABS);
        }

        private void UpdateLogisticTicketManager(ManagerSaveData data)
        {
            // Field handles are looked up once per call and then used as keys into each ticket's
            // serializedFields.
            FieldInfo deliveryActionsField = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_deliveryActions");
            FieldInfo currentDeliveryField = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_currentDelivery");
            FieldInfo pickupActionsField = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_pickupActions");
            FieldInfo currentPickupsField = SavegameUpdaterUtility.GetField<LogisticActionTicket>("_currentPickups");
            FieldInfo entitiesField = SavegameUpdaterUtility.GetField<LogisticTicketManager>("_savegameEntities");

            // Every saved ticket keeps its entry but loses its action state. Deliveries become an
            // empty list with no current delivery, and the two pickup fields are removed from the
            // map rather than set.
            foreach (ObjectSaveData ticket in data.serializedFields[entitiesField] as List<ObjectSaveData>)
            {
                ticket.serializedFields[deliveryActionsField] = new List<ObjectSaveData>();
                ticket.serializedFields[currentDeliveryField] = null;
                ticket.serializedFields.Remove(pickupActionsField);
                ticket.serializedFields.Remove(currentPickupsField);
            }
        }

        private void UpdateEntities()
        {
            AddUpdater(typeof(Building), new UpdateObjectDelegate<EntitySaveData>(UpdateBuilding));
            AddUpdater(typeof(LogisticRequest), new UpdateObjectDelegate<EntitySaveData>(UpdateLogisticRequest));
        }

        private void UpdateBuilding(EntitySaveData data)
        {
            // The prefab is the first SavegamePrefabIdentifier among the constructor parameters; a
            // building without one is left as it is.
            SavegamePrefabIdentifier prefab = ((IEnumerable)data.constructorParams).OfType<SavegamePrefabIdentifier>().FirstOrDefault();
            if (prefab == null)
            {
                return;
            }

            if (prefab.name == WAREHOUSE_PREFAB_NAME)
            {
                // Warehouses gain Upkeep and MultiModuleOwner, and their ManualDestinationManager
                // component is replaced by the warehouse-specific type.
                SavegameUpdaterUtility.AddComponent(data, typeof(Upkeep));
                SavegameUpdaterUtility.AddComponent(data, typeof(MultiModuleOwner));
                SavegameUpdaterUtility.ReplaceComponent(data, typeof(ManualDestinationManager), typeof(WarehouseManualDestinationManager));
            }

            if (prefab.name == BOOKSTORE_PREFAB_NAME)
            {
                Type shopClientType = typeof(ShopWarehouseClient);
                // Only bookstores with two or more ShopWarehouseClient components change, and
                // FindIndex picks the first one for removal: components [A, Shop, B, Shop] become
                // [A, B, Shop].
                if (data.components.Count(x => x.objectType == shopClientType) > 1)
                {
                    int index = Array.FindIndex(data.components, e => e.objectType == shopClientType);
                    data.components = Utils.CreateNewRemoveAt(data.components, index);
                }
            }
        }

        private void UpdateLogisticRequest(EntitySaveData data)
        {
            // The request's ticket list is reset to empty.
            SavegameUpdaterUtility.SetField<LogisticRequest>(data, "_tickets", new List<ObjectSaveData>());
        }

        private void UpdateEntityComponents()
        {
            AddUpdater(typeof(BuildingTransportManager), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateBuildingTransportManager));
            AddUpdater(typeof(JITVehicleFleet), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateJITVehicleFleet));
            AddUpdater(typeof(VehicleQueue), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateVehicleQueue));
            AddUpdater(typeof(WorldEventAgent), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateWorldEventAgent));
            // Each of these four helpers registers updaters for a group of related component types
            // rather than for a single type.
            UpdateManualDestinationManager();
            UpdateProductStorage();
            UpdateVehicleDispatcher();
            UpdateRecipeUser();
        }

        private void UpdateBuildingTransportManager(EntityComponentSaveData data)
        {
            // All queued, handled, dispatch and transport-request data is reset, including the map
            // from TransportRequestHandle to Guid.
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_requestQueue", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_requestsBeingHandled", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameDispatchTickets", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameTransportRequests", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<BuildingTransportManager>(data, "_savegameDestinationToRequest", new Dictionary<TransportRequestHandle, Guid>());
        }

        private void UpdateJITVehicleFleet(EntityComponentSaveData saveData)
        {
            // The _vehicles field is cleared with the 32 variant of the helper, while VehicleQueue
            // below uses the 16 variant for its fields.
            SavegameUpdaterUtility.ClearSavegameCollection32<JITVehicleFleet>(saveData, "_vehicles");
        }

        private void UpdateVehicleQueue(EntityComponentSaveData saveData)
        {
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(saveData, "_vehiclesGoingBackHome");
            SavegameUpdaterUtility.ClearSavegameCollection16<VehicleQueue>(saveData, "_dispatchQueue");
            // The last dequeued vehicle reference is cleared along with both queues.
            SavegameUpdaterUtility.SetField<VehicleQueue>(saveData, "_lastDequeuedVehicle", null);
        }

        private void UpdateWorldEventAgent(EntityComponentSaveData data)
        {
            // The static and dynamic event lists are added empty and the old _serializedEvents
            // field is removed, so saved world event data is not carried over.
            SavegameUpdaterUtility.AddField<WorldEventAgent>(data, "_serializedStaticEvents", new List<WorldEventAgent.SerializedWorldEvent>());
            SavegameUpdaterUtility.AddField<WorldEventAgent>(data, "_serializedDynamicEvents", new List<WorldEventAgent.SerializedWorldEvent>());
            SavegameUpdaterUtility.RemoveField<WorldEventAgent>(data, "_serializedEvents");
        }

        private void UpdateManualDestinationManager()
        {
            // Each type is registered separately, and T sets the type whose _savegameSlots field
            // is read.
            AddUpdater(typeof(ManualDestinationManager), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateManualDestinationManager<ManualDestinationManager>));
            AddUpdater(typeof(WarehouseManualDestinationManager), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateManualDestinationManager<WarehouseManualDestinationManager>));
        }

        private void UpdateManualDestinationManager<T>(EntityComponentSaveData data) where T : ManualDestinationManager
        {
            // _savegameRequestToSlot is set through the base ManualDestinationManager type for
            // both registrations, while the slots are read through T. Each slot loses its active
            // requests and its _source.
            SavegameUpdaterUtility.SetField<ManualDestinationManager>(data, "_savegameRequestToSlot", new Dictionary<TransportRequestHandle, int>());
            foreach (ObjectSaveData slot in SavegameUpdaterUtility.ReadField<T, List<ObjectSaveData>>(data, "_savegameSlots"))
            {
                SavegameUpdaterUtility.SetField<ManualDestinationSlot>(slot, "activeRequests", new List<ObjectSaveData>());
                SavegameUpdaterUtility.SetField<ManualDestinationSlot>(slot, "_source", null);
            }
        }

        private void UpdateProductStorage()
        {
            // The four storage types clear their reservations in different shapes: a collection, a
            // list nested in a cache object, or a fixed array.
            AddUpdater(typeof(AdvancedSingleProductStorage), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateAdvancedSingleProductStorage));
            AddUpdater(typeof(ContractConsumeStorage), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateContractConsumeStorage));
            AddUpdater(typeof(ProductSpecificProductStorage), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateProductSpecificProductStorage));
            AddUpdater(typeof(ReservableSingleProductStorage), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateReservableSingleProductStorage));
        }

        private void UpdateAdvancedSingleProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<AdvancedSingleProductStorage>(data, "_reservations");
        }

        public void UpdateContractConsumeStorage(EntityComponentSaveData data)
        {
            // The reservations sit one level down: _contractReservations holds an ObjectSaveData
            // for a StorageReservationCache, and that object's _serializedReservations list is
            // replaced with an empty one.
            FieldInfo contractReservationsField = SavegameUpdaterUtility.GetField<ContractConsumeStorage>("_contractReservations");
            FieldInfo serializedReservationsField = SavegameUpdaterUtility.GetField<StorageReservationCache>("_serializedReservations");
            ((ObjectSaveData)data.serializedFields[contractReservationsField]).serializedFields[serializedReservationsField] = new List<ObjectSaveData>();
        }

        private void UpdateProductSpecificProductStorage(EntityComponentSaveData data)
        {
            SavegameUpdaterUtility.ClearSavegameCollection32<ProductSpecificProductStorage>(data, "_reservations");
        }

        public void UpdateReservableSingleProductStorage(EntityComponentSaveData data)
        {
            FieldInfo reservedField = SavegameUpdaterUtility.GetField<ReservableSingleProductStorage>("_reserved");
            // A new int[2] holds two zeros, so both reserved values start at zero.
            data.serializedFields[reservedField] = new int[2];
        }

        private void UpdateVehicleDispatcher()
        {
            // Land and air dispatchers share the generic updater. T picks the type used to find
            // _tickets and _dispatchQueue, and both are reset to empty lists.
            AddUpdater(typeof(LandTransportJobVehicleDispatcher), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateVehicleDispatcher<LandTransportJobVehicleDispatcher>));
            AddUpdater(typeof(AirTransportJobVehicleDispatcher), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateVehicleDispatcher<AirTransportJobVehicleDispatcher>));
        }

        private void UpdateVehicleDispatcher<T>(EntityComponentSaveData saveData) where T : VehicleDispatcher
        {
            SavegameUpdaterUtility.SetField<T>(saveData, "_tickets", new List<ObjectSaveData>());
            SavegameUpdaterUtility.SetField<T>(saveData, "_dispatchQueue", new List<ObjectSaveData>());
        }

        private void UpdateRecipeUser()
        {
            // Each recipe-using type is registered on its own, including the base RecipeUser
            // itself.
            AddUpdater(typeof(DisconnectedGathererHub), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateRecipeUser<DisconnectedGathererHub>));
            AddUpdater(typeof(Factory), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateRecipeUser<Factory>));
            AddUpdater(typeof(Farm), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateRecipeUser<Farm>));
            AddUpdater(typeof(GathererHub), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateRecipeUser<GathererHub>));
            AddUpdater(typeof(RecipeUser), new UpdateObjectDelegate<EntityComponentSaveData>(UpdateRecipeUser<RecipeUser>));
        }

        private void UpdateRecipeUser<T>(EntityComponentSaveData data) where T : RecipeUser
        {
            // T selects the type through which openReservations is found; the field is reset to an
            // empty list.
            SavegameUpdaterUtility.SetField<T>(data, "openReservations", new List<ObjectSaveData>());
        }
    }
}
