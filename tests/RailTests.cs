using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace ProjectAutomata.Tests
{
  /// <summary>Rail: track dragged by the player, a warehouse's train station, trains between stations.</summary>
  public class RailTests
  {
    readonly ITestOutputHelper output;
    public RailTests(ITestOutputHelper output) { this.output = output; }

    static ConnectivityNetworkUiConfig RailUi => PlayedGame.Asset<ConnectivityNetworkUiConfig>("RailUi");

    static ConnectivityNetwork Rail => RailUi.network;

    /// <summary>
    /// Adds a train station to a warehouse from its module owner, as the warehouse's panel does, on the first spot
    /// near it where the station fits with its road connection on a road and its rail connection on free land.
    /// </summary>
    static Building AddStation(Building warehouse)
    {
      Building prefab = PlayedGame.Asset<Building>("TrainStation");
      warehouse.GetComponent<MultiModuleOwner>().StartBuildNode(prefab);
      Direction rotation = BuildBuildingMode.instance.rotation;
      var affected = new List<int>();
      var road = new List<int>();
      var rail = new List<int>();
      Tile.GetCoordinates(warehouse.tile, out int cx, out int cy);
      for (int r = 1; r < 10; r++)
        for (int x = cx - r; x <= cx + r; x++)
          for (int y = cy - r; y <= cy + r; y++)
          {
            if (Math.Max(Math.Abs(x - cx), Math.Abs(y - cy)) != r || !Tile.IsValid(x, y)) continue;
            int tile = Tile.GetIndex(x, y);
            affected.Clear();
            road.Clear();
            rail.Clear();
            prefab.topology.GetAffectedTiles(tile, rotation, affected);
            prefab.topology.GetConnectionTiles(road, tile, rotation, "Road");
            prefab.topology.GetConnectionTiles(rail, tile, rotation, "Rail");
            if (affected.Any(t => t < 0 || ConnectivityNetworks.Road.At(t)) || !road.All(t => t >= 0 && ConnectivityNetworks.Road.At(t))
                || !rail.All(t => t >= 0 && BuildingManager.instance.CanBuild(t) && !ConnectivityNetworks.Road.At(t))) continue;
            var resp = prefab.validator.ValidatePlacement(prefab, Player.humanPlayer, new PlacementContext { hub = warehouse }, tile, rotation, affected);
            Console.WriteLine($"cand {tile} {resp} " + string.Join(",", prefab.validator.restrictions.Select(rr => rr.name + ":" + rr.ValidatePlacement(prefab, Player.humanPlayer, new PlacementContext { hub = warehouse }, tile, rotation, affected, null))));
            if (resp != BuildingValidationResponse.VALID) continue;
            Console.WriteLine($"click {tile} mode {BuildBuildingMode.instance.enabled} {BuildBuildingMode.instance.currentPrefab}");
            TestPlayer.Click(tile);
            Console.WriteLine($"after mode {BuildBuildingMode.instance.enabled} {BuildingManager.instance.GetBuilding(tile)} modules {warehouse.moduleOwner.moduleCount}");
            return BuildingManager.instance.GetBuilding(tile);
          }
      throw new InvalidOperationException("No place for a station");
    }

    static int RailTile(Building station)
    {
      var rail = new List<int>();
      station.topology.GetConnectionTiles(rail, station.tile, (Direction)station.transform.rotation.GetDirection(), "Rail");
      return rail.Single();
    }

    [Fact]
    public void WheatGoesByTrainOnTrackThePlayerBuiltBetweenTwoWarehousesStations()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var towns = SettlementManager.instance.settlements.ToList();
        output.WriteLine("towns " + towns.Count);
        Building from = PlayedGame.Place("Warehouse", towns[0].region.center);
        Building to = PlayedGame.Place("Warehouse", towns.Count > 1 ? towns[1].region.center : towns[0].region.center);
        output.WriteLine($"from {from.tile} to {to.tile}");
        Building stationFrom = AddStation(from);
        Building stationTo = AddStation(to);
        output.WriteLine($"stations {stationFrom} {stationTo} {RailTile(stationFrom)} {RailTile(stationTo)}");
        double money = TestPlayer.Money(Player.humanPlayer);
        new StandardNetworkConstructionBarMenuEntryViewModel(RailUi, RailUi.tiers[0]).Invoke();
        TestPlayer.Drag(RailTile(stationFrom), RailTile(stationTo));
        output.WriteLine($"rail tiles {Enumerable.Range(0, World.SizeIndex).Count(Rail.At)} paid {money - TestPlayer.Money(Player.humanPlayer)}");
        BuildModeConnectivityNetwork.instance.StopMode();

        from.storage.Put(wheat, 20);
        var tab = PlayedGame.OpenTab(from, "Destinations").GetComponent<DestinationsPanelViewModel>();
        ManualDestinationSlot slot = tab.slots[0];
        var row = new GameObject("Slot").AddComponent<ManualDestinationSlotViewModel>();
        row.slot = slot;
        row.destinationsManager = from.manualDestinations;
        row.SetProduct(wheat);
        tab.BeginDestinationSelection(slot);
        tab.SelectSource(stationFrom.GetComponent<ManualDestinationSource>());
        tab.SelectDestination(to);
        output.WriteLine($"slot {slot.destination} {slot.source} {slot.product}");
        for (int d = 0; d < 10; d++)
        {
          PlayedGame.RunDays(1);
          var road = ConnectivityNetworks.Road;
          output.WriteLine($"paths rail {stationFrom.GetComponent<BuildingTransportManager>().HasPathTo(stationTo.logistics, Rail)} {stationFrom.GetComponent<BuildingTransportManager>().HasPathFrom(stationTo.logistics, Rail)} road A {stationFrom.GetComponent<BuildingTransportManager>().HasPath(from.logistics, road)} B {stationTo.GetComponent<BuildingTransportManager>().HasPath(to.logistics, road)} sources {from.manualDestinations.sources.Count} {to.manualDestinations.sources.Count}");
          foreach (var v in VehicleManager.instance.vehicles) output.WriteLine($"  {v.name} {v.GetType().Name} at {v.transform.position} tile {Tile.GetIndex(v.transform.position)} rail {Rail.At(Tile.GetIndex(v.transform.position))} active {v.gameObject.activeSelf} mover {v.GetComponent<WaypointMover>()?.progress} load {v.productStorage.Count(wheat)} wagons {(v as TrainVehicle)?.wagons.count}");
          output.WriteLine($"day {d} vehicles {VehicleManager.instance.activeVehicles} from {from.storage.Count(wheat)} to {to.storage.Count(wheat)} err {slot.validationError.type}");
        }
        Assert.True(to.storage.Count(wheat) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
