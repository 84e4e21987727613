using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Air and water transport: the depots of the player's warehouses, whose aircraft and ships carry goods between them.</summary>
  public class AirAndShipTests
  {
    /// <summary>
    /// The row of a new slot of the warehouse's destinations tab, sending the product to the destination, and its
    /// choice of depots (the warehouse's own trucks first).
    /// </summary>
    private static ManualDestinationSlotViewModel SlotRow(Building origin, Building destination, ProductDefinition product)
    {
      return PlayedGame.SlotRow(origin, PlayedGame.SendTo(origin, destination, product));
    }

    [Fact]
    public void AnAircraftFliesGoodsFromAWarehousesAirfieldToTheAirfieldOfTheWarehouseChosenAndTheFlightIsPaid()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var towns = SettlementManager.instance.settlements;
        Building from = PlayedGame.Place("Warehouse", towns[0].region.center);
        Building to = PlayedGame.Place("Warehouse", towns.Skip(1).OrderBy(t => Tile.Distance(t.region.center, from.tile)).First().region.center);
        Building airfield = PlayedGame.Place("Airfield", from.tile, from);
        from.storage.Put(wheat, 20);
        GameDate start = TimeManager.instance.today;

        // Until the destination has an airfield too, the slot can't go by air.
        ManualDestinationSlotViewModel row = SlotRow(from, to, wheat);
        ManualSlotDepotItemViewModel depot = row.sources.Single(s => s.sourceName == "Airfield");
        Assert.False(depot.canSelect);
        PlayedGame.Place("Airfield", to.tile, to);
        Assert.True(depot.canSelect);
        TestPlayer.ClickRow(row, depot);
        Assert.Same(airfield.GetComponent<ManualDestinationSource>(), row.slot.source);

        // The aircraft takes off from the airfield, flies above the land and lands at the other one.
        float runway = airfield.GetComponent<Airfield>().originPos.y, highest = runway;
        TestPlayer.Speed(2);
        Assert.True(TestPlayer.Until(() => VehicleManager.instance.activeVehicles > 0));
        Vehicle aircraft = VehicleManager.instance.vehicles.Single();
        Assert.IsType<AircraftMover>(aircraft.mover);
        Assert.True(TestPlayer.Until(() =>
        {
          highest = Mathf.Max(highest, aircraft.transform.position.y);
          return to.storage.Count(wheat) > 0;
        }));
        Assert.Equal(20, to.storage.Count(wheat));
        Assert.Equal(0, from.storage.Count(wheat));
        Assert.True(highest >= runway + 4);
        Assert.True(PlayedGame.Expenses("TransportRoutes", start) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>
    /// The nearest spot to a warehouse where the player may build its harbour with the dock on the water, and the
    /// tile of the harbour's road connection.
    /// </summary>
    private static (int tile, Direction rotation, int road) HarbourSpot(Building warehouse, ICollection<int> water)
    {
      Building prefab = PlayedGame.Asset<Building>("Harbour");
      var context = new PlacementContext { hub = warehouse };
      var affected = new List<int>();
      var roads = new List<int>();
      var dock = new List<int>();
      foreach (int tile in Enumerable.Range(0, World.SizeIndex).OrderBy(t => Tile.Distance(t, warehouse.tile)).Take(300))
        foreach (Direction rotation in new[] { Direction.South, Direction.West, Direction.North, Direction.East })
        {
          affected.Clear();
          roads.Clear();
          dock.Clear();
          prefab.topology.GetAffectedTiles(tile, rotation, affected);
          prefab.topology.GetConnectionTiles(roads, tile, rotation);
          prefab.topology.GetConnectionTiles(dock, tile, rotation, "Water", true);
          if (affected.Any(t => t < 0 || ConnectivityNetworks.Road.At(t)) || roads.Any(t => t < 0 || World.Water.IsWater(t)) || !dock.All(water.Contains)) continue;
          if (prefab.validator.ValidatePlacement(prefab, Player.humanPlayer, context, tile, rotation, affected) == BuildingValidationResponse.VALID)
            return (tile, rotation, roads[0]);
        }
      throw new System.InvalidOperationException("No place for a harbour");
    }

    /// <summary>
    /// Drags a road from the spot of the warehouse's harbour on the water to the warehouse's road, then builds the
    /// harbour there (where the road went across the spot, from the next spot found, whose road joins it).
    /// </summary>
    private static Building BuildHarbour(Building warehouse, ICollection<int> water)
    {
      var (tile, rotation, road) = HarbourSpot(warehouse, water);
      TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Road");
      var warehouseRoad = new List<int>();
      warehouse.topology.GetConnectionTiles(warehouseRoad, "Road");
      for (int i = 0; i < 4 && !ConnectivityNetworks.Road.At(road); i++)
      {
        TestPlayer.Drag(road, warehouseRoad[0]);
        (tile, rotation, road) = HarbourSpot(warehouse, water);
      }
      BuildModeConnectivityNetwork.instance.StopMode();
      Assert.True(ConnectivityNetworks.Road.At(road));
      Tile.GetCoordinates(tile, out int x, out int y);
      Building harbour = Building.Create(PlayedGame.Asset<Building>("Harbour"), x, y, rotation, Player.humanPlayer, warehouse.gameObject);
      Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(harbour, (r, b) => r.OnBuilt(b));
      return harbour;
    }

    [Fact]
    public void AShipCarriesGoodsAlongTheRiverFromAWarehousesHarbourToAnothers()
    {
      PlayedGame.NewGame();
      try
      {
        // Networks are built once the headquarters stands.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var river = new HashSet<int>(World.Water.waterBodies.GetWaterBodies().Values.OrderByDescending(b => b.Count).First());
        // The two towns where a warehouse beside the road comes nearest to the river.
        Building warehouse = PlayedGame.Asset<Building>("Warehouse");
        var banks = SettlementManager.instance.settlements
          .Select(town => PlayedGame.FindSpot(warehouse, river.OrderBy(t => Tile.Distance(t, town.region.center)).First()).tile)
          .OrderBy(spot => river.Min(t => Tile.Distance(t, spot))).ToList();
        Building from = PlayedGame.Place("Warehouse", banks[0]);
        Building to = PlayedGame.Place("Warehouse", banks[1]);
        Building harbour = BuildHarbour(from, river);
        BuildHarbour(to, river);
        from.storage.Put(wheat, 20);
        GameDate start = TimeManager.instance.today;

        ManualDestinationSlotViewModel row = SlotRow(from, to, wheat);
        TestPlayer.ClickRow(row, row.sources.Single(s => s.sourceName == "Harbour"));
        Assert.Same(harbour.GetComponent<ManualDestinationSource>(), row.slot.source);

        // The ship sails from the harbour's dock to the other's, on the water all the way, and back.
        TestPlayer.Speed(2);
        Assert.True(TestPlayer.Until(() => VehicleManager.instance.activeVehicles > 0));
        Vehicle ship = VehicleManager.instance.vehicles.Single();
        Assert.IsType<BoatMover>(ship.mover);
        bool afloat = true;
        Assert.True(TestPlayer.Until(() =>
        {
          afloat &= river.Contains(Tile.GetIndex(ship.transform.position));
          return VehicleManager.instance.activeVehicles == 0;
        }));
        Assert.True(afloat);
        Assert.Equal(20, to.storage.Count(wheat));
        Assert.True(PlayedGame.Expenses("TransportRoutes", start) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AHarbourOnOtherWaterIsNoRouteForShipsAndADemolishedDepotSendsTheSlotBackToTheTrucks()
    {
      PlayedGame.NewGame();
      try
      {
        // Networks are built once the headquarters stands.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        Building warehouse = PlayedGame.Asset<Building>("Warehouse");
        var bodies = World.Water.waterBodies.GetWaterBodies().Values.OrderByDescending(b => b.Count).ToList();
        // The pond nearest to a road, and the river; the player drags a road from that road to the pond's shore.
        var roads = Enumerable.Range(0, World.SizeIndex).Where(ConnectivityNetworks.Road.At).ToList();
        List<int> pond = bodies.Skip(1).OrderBy(b => b.Min(t => roads.Min(r => Tile.Distance(t, r)))).First();
        int shore = pond.SelectMany(t => Enumerable.Range(0, 4).Select(d => Tile.Move(t, d))).Where(t => t >= 0 && !World.Water.IsWater(t))
          .OrderBy(t => roads.Min(r => Tile.Distance(t, r))).First();
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "Road");
        TestPlayer.Drag(roads.OrderBy(r => Tile.Distance(r, shore)).First(), shore);
        BuildModeConnectivityNetwork.instance.StopMode();
        var river = new HashSet<int>(bodies[0]);
        Building riverside = PlayedGame.Place("Warehouse", SettlementManager.instance.settlements
          .Select(town => PlayedGame.FindSpot(warehouse, river.OrderBy(t => Tile.Distance(t, town.region.center)).First()).tile)
          .OrderBy(spot => river.Min(t => Tile.Distance(t, spot))).First());
        Building pondside = PlayedGame.Place("Warehouse", shore);
        Building harbour = BuildHarbour(riverside, river);
        BuildHarbour(pondside, pond);
        riverside.storage.Put(wheat, 20);

        ManualDestinationSlotViewModel row = SlotRow(riverside, pondside, wheat);
        ManualSlotDepotItemViewModel depot = row.sources.Single(s => s.sourceName == "Harbour");
        TestPlayer.ClickRow(row, depot);
        PlayedGame.RunDays(3);
        Assert.True(PlayedGame.RunUntil(() => row.slot.hasError));
        Assert.Equal(PlayedGame.Asset<TransportErrorType>("NoRoute"), row.slot.validationError.type);
        Assert.Equal(0, VehicleManager.instance.activeVehicles);
        Assert.Equal(20, riverside.storage.Count(wheat));

        // The player demolishes the harbour: the slot goes by the warehouse's own trucks again, its error withdrawn.
        TestPlayer.Demolish(harbour.tile, 2);
        Assert.False(harbour);
        Assert.Null(row.slot.source);
        Assert.False(depot.isBuilt);
        Assert.True(TestPlayer.Until(() => !row.slot.hasError));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
