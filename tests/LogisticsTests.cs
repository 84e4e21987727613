using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Transport: trucks sent to destinations chosen in a building's panel, warehouses and their clients.</summary>
  public class LogisticsTests
  {
    [Fact]
    public void WheatTruckedToAWarehouseChosenInTheFarmsPanelReachesTheMillThatPullsFromIt()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        int town = SettlementManager.instance.settlements.First().region.center;
        Building warehouse = PlayedGame.Place("Warehouse", town);
        Building mill = PlayedGame.Place("Mill", town);
        Building farm = PlayedGame.Place("WheatFarm", town);
        PlayedGame.Place("WheatField", farm.tile, farm);
        PlayedGame.Place("WheatField", farm.tile, farm);

        ManualDestinationSlot slot = PlayedGame.SendTo(farm, warehouse);
        Assert.Same(warehouse.logistics, slot.destination);
        Assert.Same(wheat, slot.product);

        // Once the crop is in, a truck drives it along the roads (and into the yard of the building at either end).
        PlayedGame.RunDays(33);
        Assert.True(PlayedGame.RunUntil(() => VehicleManager.instance.activeVehicles > 0));
        // (The crop may fill more than one truck.)
        Vehicle truck = VehicleManager.instance.vehicles.First();
        Vector3 from = truck.transform.position;
        Assert.True(TestPlayer.Until(() => truck.transform.position != from));
        int at = Tile.GetIndex(truck.transform.position);
        Assert.True(ConnectivityNetworks.Road.realityLayer.At(at) || BuildingManager.instance.GetBuilding(at) == farm || BuildingManager.instance.GetBuilding(at) == warehouse);

        // The warehouse keeps the wheat for the buildings around it: the mill's own trucks fetch it and it grinds
        // (their trips take more or fewer days with the roads of the town).
        Assert.True(PlayedGame.RunUntil(() => mill.recipeUser.totalProduced >= 1));
        Assert.Equal(0, farm.storage.Count(wheat));
        // Each dispatch was paid for, and the production overview books it to the wheat.
        ProductionStatsTracker.instance.SetStatsTimeRange(GameDate.MIN_DATE, TimeManager.instance.today);
        Assert.True(ProductionStatsTracker.instance.GetDistributionCost(wheat) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheListOffersOnlyBuildingsThatTakeGoodsAndADestinationNoRoadReachesGetsTheSlotsErrorAndNoTruck()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var settlement = SettlementManager.instance.settlements.First();
        Building farm = PlayedGame.Place("WheatFarm", settlement.region.center);
        Building remote = PlayedGame.Place("Warehouse", settlement.region.center, offRoad: true);
        farm.storage.Put(wheat, 8);
        double money = MoneyManager.instance.GetBalance(Player.humanPlayer.money);

        // A town's house takes no goods: picking it leaves the slot as it was.
        var tab = PlayedGame.OpenTab(farm, "Destinations").GetComponent<DestinationsPanelViewModel>();
        // The farm, a warehouse client in the warehouse's range, starts in auto mode: the player switches to manual.
        Assert.True(tab.isAutoWarehouseModeActive);
        tab.ToggleAutoWarehouseMode();
        tab.BeginDestinationSelection(tab.slots[0]);
        // The destinations list pops up, its own refresh listing what takes wheat.
        TestPlayer.Run(20);
        Assert.True(tab.destinationSelectionUi.gameObject.activeInHierarchy);
        Assert.Contains(tab.destinationSelectionUi.groups.SelectMany(g => g.buildings), b => b.building == remote);
        tab.SelectDestination(BuildingManager.instance.buildingsList.First(b => !b.logistics));
        Assert.Null(tab.slots[0].destination);
        tab.SelectDestination(remote);
        Assert.Same(remote.logistics, tab.slots[0].destination);
        TestPlayer.Run(20);
        Assert.False(tab.destinationSelectionUi.gameObject.activeSelf);

        PlayedGame.RunDays(10);
        Assert.True(PlayedGame.RunUntil(() => tab.slots[0].hasError));
        Assert.Equal(PlayedGame.Asset<TransportErrorType>("NoRoute"), tab.slots[0].validationError.type);
        Assert.Equal(8, farm.storage.Count(wheat));
        Assert.Equal(0, VehicleManager.instance.activeVehicles);
        Assert.Equal(0, remote.storage.Count(wheat));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void GoodsSentBetweenTwoBuildingsThatShareOneRoadTileArriveAndTheTripIsPaid()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        Building warehousePrefab = PlayedGame.Asset<Building>("Warehouse"), farmPrefab = PlayedGame.Asset<Building>("WheatFarm");
        // A warehouse and a farm that face one road tile: the truck's road between them is that tile alone.
        (int tile, Direction rotation) farmSpot = default;
        var warehouseSpot = PlayedGame.FindSpot(warehousePrefab, SettlementManager.instance.settlements.First().region.center,
          also: (tile, rotation) => (farmSpot = FacingSpot(farmPrefab, warehousePrefab, tile, rotation)).tile >= 0);
        Building warehouse = PlayedGame.Place(warehousePrefab, warehouseSpot), farm = PlayedGame.Place(farmPrefab, farmSpot);
        farm.storage.Put(wheat, 8);
        PlayedGame.SendTo(farm, warehouse);
        GameDate start = TimeManager.instance.today;

        Assert.True(PlayedGame.RunUntil(() => warehouse.storage.Count(wheat) == 8));
        Assert.Equal(0, farm.storage.Count(wheat));
        Assert.True(PlayedGame.Expenses("TransportRoutes", start) > 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>Where a building fits with its road connection on the tile that another one, not yet placed, connects to.</summary>
    static (int tile, Direction rotation) FacingSpot(Building prefab, Building other, int otherTile, Direction otherRotation)
    {
      var taken = new List<int>();
      other.topology.GetAffectedTiles(otherTile, otherRotation, taken);
      var shared = new List<int>();
      other.topology.GetConnectionTiles(shared, otherTile, otherRotation);
      var affected = new List<int>();
      var connections = new List<int>();
      Tile.GetCoordinates(shared.Single(), out int cx, out int cy);
      for (int x = cx - 2; x <= cx + 2; x++)
        for (int y = cy - 2; y <= cy + 2; y++)
          foreach (Direction rotation in new[] { Direction.South, Direction.West, Direction.North, Direction.East })
          {
            if (!Tile.IsValid(x, y)) continue;
            int tile = Tile.GetIndex(x, y);
            affected.Clear();
            connections.Clear();
            prefab.topology.GetAffectedTiles(tile, rotation, affected);
            prefab.topology.GetConnectionTiles(connections, tile, rotation);
            if (connections.SequenceEqual(shared) && !affected.Any(t => t < 0 || taken.Contains(t) || ConnectivityNetworks.Road.realityLayer.At(t))
              && prefab.validator.ValidatePlacement(prefab, Player.humanPlayer, new PlacementContext(), tile, rotation, affected) == BuildingValidationResponse.VALID)
              return (tile, rotation);
          }
      return (-1, Direction.South);
    }
  }
}
