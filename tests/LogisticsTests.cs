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

        // Once the crop is in, a truck drives it along the roads.
        PlayedGame.RunDays(33);
        TestPlayer.Run(600, () => VehicleManager.instance.activeVehicles > 0);
        Vehicle truck = VehicleManager.instance.vehicles.Single();
        Vector3 from = truck.transform.position;
        for (int i = 0; i < 120; i++) Engine.Step();
        Assert.NotEqual(from, truck.transform.position);
        Assert.True(ConnectivityNetworks.Road.realityLayer.At(Tile.GetIndex(truck.transform.position)));

        // The warehouse keeps the wheat for the buildings around it: the mill's own trucks fetch it and it grinds
        // (their trips take more or fewer days with the roads of the town).
        for (int day = 0; day < 50 && mill.recipeUser.totalProduced < 1; day++) PlayedGame.RunDays(1);
        Assert.Equal(0, farm.storage.Count(wheat));
        Assert.True(mill.recipeUser.totalProduced >= 1);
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
        tab.SelectDestination(BuildingManager.instance.buildingsList.First(b => !b.logistics));
        Assert.Null(tab.slots[0].destination);
        tab.SelectDestination(remote);
        Assert.Same(remote.logistics, tab.slots[0].destination);

        PlayedGame.RunDays(10);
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
  }
}
