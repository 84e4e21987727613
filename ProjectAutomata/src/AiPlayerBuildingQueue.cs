/*
 * Turns an AI player's building decisions into queued building requests. Each Build method
 * assembles a PlacementContext (owner, zone, placement area, road connection target, and a
 * warehouse or hub) and hands it to RequestBuilding, often with a wrapper callback. On success the
 * wrapper records the new building in its zone, then forwards the result to the caller's callback.
 * The Industrial and Rural variants pick the matching zone of a region and throw when that
 * region's zones are not ready, and ValidateRequest checks queued requests against their zone.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AiPlayerBuildingQueue : ActorBuildingQueue
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building hq;

        [GameDataObjectProperty(typeof(Building))]
        public Building warehouse;

        [GameDataObjectProperty(typeof(Building))]
        public Building truckDepot;
        
        [SerializeField, HideInInspector, GameDataObjectProperty(typeof(Building))]
        private Building _gatherer;
        
        [SerializeField, HideInInspector, GameDataObjectProperty( typeof(Building))]
        private Building _producer;

        [SerializeField, HideInInspector]
        private ModuleOwner _moduleOwner;

        /// <summary>
        /// Casts on every access, so the queue's actor must be an AiPlayer.
        /// </summary>
        private AiPlayer player => (AiPlayer) actor;
        
        protected override bool ValidateRequest(BuildingRequest request)
        {
            var context = request.context;
            // Requests without a zone always pass. Otherwise the zone decides, using the request's
            // warehouse and the hub's module owner, which is null when there is no hub.
            return context.zone == null || context.zone.CanBuild(request.prefab, context.warehouse, context.hub?.moduleOwner);
        }

        public void BuildHq(Region region, BuildingQueueRequestHandledDelegate callback = null)
        {
            var random    = ManagerBehaviour<World>.instance.deterministicRandom;
            // Picks a random tile of the region from the world's deterministic random source and
            // gives it to the region placement area.
            var tileIndex = region.tiles[random.Next(region.tiles.count)];
            var context   = new PlacementContext
            {
                owner = player,
                placementArea = new RegionPlacementArea(region, tileIndex),
                connectionsTargetType = PlacementConnectionTargetType.STATE_ROAD
            };
            // Passes the caller's callback straight through, so the HQ is not added to any zone.
            RequestBuilding(hq, context, callback);
        }

        public void BuildWarehouseInIndustrialZone(Region region, BuildingQueueRequestHandledDelegate callback = null)
        {
            // Throws InvalidOperationException when the region's zones are not ready yet.
            if (!player.zones.TryGetZonesIfReady(region, out var zones))
                throw new System.InvalidOperationException();

            BuildWarehouse(zones.industrialZone, callback);
        }

        public void BuildWarehouseInRuralZone(Region region, BuildingQueueRequestHandledDelegate callback = null)
        {
            if (!player.zones.TryGetZonesIfReady(region, out var zones))
                throw new System.InvalidOperationException();

            BuildWarehouse(zones.ruralZone, callback);
        }
        
        public void BuildWarehouse(RegionZone zone, BuildingQueueRequestHandledDelegate callback = null)
        {
            // Placement starts from the zone centre and connects to a state road. The zone set
            // here is the one ValidateRequest checks the warehouse against.
            var context = new PlacementContext
            {
                owner                 = player,
                zone                  = zone,
                placementArea         = new RegionPlacementArea(zone.region, zone.center),
                connectionsTargetType = PlacementConnectionTargetType.STATE_ROAD
            };
            RequestBuilding(warehouse, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
            {
                // Follow-up work runs only on SUCCEEDED. The caller's callback runs afterwards
                // whatever the state, so on success it sees the warehouse already added to the
                // zone.
                if (args.state == BuildingQueueRequestState.SUCCEEDED)
                {
                    // Expand road from warehouse to create future-facing connections
                    var pathTiles = ListPool<int>.Get();
                    // Places road owned by this actor on the ring of tiles around the new
                    // warehouse, corners included. The pooled list is returned once the road is
                    // placed.
                    args.building.topology.GetPathAroundBuilding(pathTiles, PathHelper.MakePathOptions.INCLUDE_CORNERS);
                    // Stores the warehouse's module owner in a serialized field; in this class it
                    // is set nowhere else.
                    _moduleOwner = args.building.moduleOwner;
                    ConnectivityUtils.PlacePath(ConnectivityNetworks.Road.realityLayer, pathTiles, 0, true, actor);
                    ListPool<int>.Return(pathTiles);

                    // Registers the warehouse with its zone. BuildGatherer and BuildProducer fall
                    // back to zone.lastWarehouse when no warehouse is given.
                    zone.AddWarehouse(args.building.GetComponent<Warehouse>());
                }

                callback?.Invoke(args);
            });
        }

        public void BuildTruckDepot(Warehouse target, BuildingQueueRequestHandledDelegate callback = null)
        {
            RegionZone zone;
            if (!player.zones.TryGetZonesIfReady(target.building.region, out var zones))
                throw new System.InvalidOperationException();

            // FindBuildingZone's result is not checked; if it finds no zone, zone stays null,
            // ValidateRequest then skips the zone check and the built depot joins no zone.
            zones.FindBuildingZone(target.building, out zone);
            
            // Places the depot around the warehouse's module owner and links it to the warehouse's
            // road connection tile. The warehouse building is the hub, so ValidateRequest passes
            // the warehouse's module owner to the zone.
            var context = new PlacementContext
            {
                owner                 = player,
                zone                  = zone,
                placementArea         = new ModuleOwnerPlacementArea(target.building.moduleOwner),
                connectionsTargetType = PlacementConnectionTargetType.TILE,
                connectionsTarget     = target.building.topology.GetRoadConnection(),
                hub                   = target.building
            };
            RequestBuilding(truckDepot, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
            {
                if (args.state == BuildingQueueRequestState.SUCCEEDED)
                    zone?.Add(args.building);
                callback?.Invoke(args);
            });
        }

        public void BuildGathererInIndustrialZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
        {
            if (!player.zones.TryGetZonesIfReady(region, out var zones))
                throw new System.InvalidOperationException();

            // Resolves the zone first. The warehouse argument may still be null here and is
            // resolved in BuildGatherer.
            BuildGatherer(prefab, zones.industrialZone, warehouse, callback);
        }

        public void BuildGathererInRuralZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
        {
            if (!player.zones.TryGetZonesIfReady(region, out var zones))
                throw new System.InvalidOperationException();
            
            BuildGatherer(prefab, zones.ruralZone, warehouse, callback);
        }
        
        /// <summary>
        /// Schedules production of specified gathering building in specified zone.
        /// </summary>
        /// <param name="prefab">Building to construct</param>
        /// <param name="zone">Where to make building</param>
        /// <param name="warehouse">Warehouse to connect to - defaults to last zone's warehouse</param>
        ///  /// <param name="callback">Called when building request is done</param>
        /// <exception cref="InvalidOperationException">When warehouse is null</exception>
        public void BuildGatherer(Building prefab, RegionZone zone, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
        {
            warehouse = warehouse ?? zone.lastWarehouse;
            if (warehouse == null)
                throw new System.InvalidOperationException();

            // Requires the prefab to have a recipe user whose first recipe has at least one result
            // entry. That entry's product is passed to the resource placement area.
            var gatheredProduct = prefab.recipeUser.availableRecipes[0].result.entries[0].definition;
            var context = new PlacementContext
            {
                owner                 = player,
                zone                  = zone,
                placementArea         = new ResourcePlacementArea(zone.region, warehouse, prefab.moduleOwner, gatheredProduct),
                warehouse             = warehouse,
                connectionsTargetType = PlacementConnectionTargetType.STATE_ROAD
            };
            RequestBuilding(prefab, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
            {
                if (args.state == BuildingQueueRequestState.SUCCEEDED)
                    zone.AddGatherer(args.building.recipeUser);
                callback?.Invoke(args);
            });
        }

        public void BuildProducerInIndustrialZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
        {
            if (!player.zones.TryGetZonesIfReady(region, out var zones))
                throw new System.InvalidOperationException();

            BuildProducer(prefab, zones.industrialZone, warehouse, callback);
        }

        public void BuildProducerInRuralZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
        {
            if (!player.zones.TryGetZonesIfReady(region, out var zones))
                throw new System.InvalidOperationException();
            
            BuildProducer(prefab, zones.ruralZone, warehouse, callback);
        }
        
        public void BuildProducer(Building prefab, RegionZone zone, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
        {
            // Uses the same warehouse fallback and exception as BuildGatherer.
            warehouse = warehouse ?? zone.lastWarehouse;
            if (warehouse == null)
                throw new System.InvalidOperationException();
            // Places the producer in the warehouse's placement area and routes it to the
            // warehouse's road connection. No connection target type is set, so the
            // PlacementContext default applies.
            var connectionEndpoint = warehouse.building.topology.GetRoadConnection();
            var context = new PlacementContext
            {
                owner             = player,
                zone              = zone,
                placementArea     = new WarehousePlacementArea(warehouse),
                warehouse         = warehouse,
                connectionsTarget = connectionEndpoint
            };
            RequestBuilding(prefab, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
            {
                if (args.state == BuildingQueueRequestState.SUCCEEDED)
                    zone.AddProducer(args.building.recipeUser);
                callback?.Invoke(args);
            });
        }
        
        public void BuildModule(ModuleOwner moduleOwner, BuildingQueueRequestHandledDelegate callback = null)
        {
            Region region = moduleOwner.building.region;
            player.zones.TryGetZones(region, out var zones);
            zones.FindBuildingZone(moduleOwner.building, out var zone);
            var connectionEndpoint = moduleOwner.building.topology.GetRoadConnection();
            // The module prefab comes from the module owner itself; it is placed around the owner,
            // with the owner's building as hub, and linked to that building's road connection.
            var context = new PlacementContext
            {
                owner                 = player,
                zone                  = zone,
                placementArea         = new ModuleOwnerPlacementArea(moduleOwner),
                hub                   = moduleOwner.building,
                connectionsTarget     = connectionEndpoint
            };
            // Passes the caller's callback straight through, so nothing is added to a zone for a
            // module.
            RequestBuilding(moduleOwner.modulePrefab, context, callback);
        }
    }
}
