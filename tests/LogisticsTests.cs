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

        GameObject content = PlayedGame.OpenTab(farm, "Destinations");
        var tab = content.GetComponent<DestinationsPanelViewModel>();
        // The farm, a warehouse client in the warehouse's range, starts in auto mode: the player switches to manual.
        Assert.True(tab.isAutoWarehouseModeActive);
        TestPlayer.ClickButton(content.transform, "ToggleAutoWarehouseMode");
        Assert.True(tab.isManualModeActive);
        TestPlayer.ClickRow(content.transform, tab.slots[0], "BeginDestinationSelection");
        // The destinations list pops up, its own refresh listing what takes wheat; a town's house, which takes no
        // goods, is not in it.
        BuildingOverviewUI.BuildingViewModel[] Rows() => TestPlayer.Rows<BuildingOverviewUI.BuildingViewModel>(tab.destinationSelectionUi);
        Assert.True(TestPlayer.Run(100, () => Rows().Any(b => b.building == remote)));
        Assert.DoesNotContain(Rows(), b => !b.building.logistics);
        TestPlayer.ClickRow(tab.destinationSelectionUi, Rows().First(b => b.building == remote));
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
    public void APanelClosedTheFrameAfterItsPickLetsAnotherBuildingsPanelOpen()
    {
      PlayedGame.NewGame();
      try
      {
        int town = SettlementManager.instance.settlements.First().region.center;
        Building warehouse = PlayedGame.Place("Warehouse", town);
        Building farm = PlayedGame.Place("WheatFarm", town);
        PlayedGame.SendTo(farm, warehouse);
        // The frame after the pick's click, before the pick's deferred end of its block on building panels.
        TestPlayer.ClickButton(farm.GetComponent<OpenContextBasedUIOnClick>().alreadyExistingUI, "Close");
        float closed = Time.unscaledTime;
        Assert.True(TestPlayer.Until(() => Time.unscaledTime >= closed + 0.2f));

        var opener = warehouse.GetComponent<OpenContextBasedUIOnClick>();
        opener.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        Assert.True(opener.alreadyExistingUI != null);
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

    [Fact]
    public void AMillInAutomaticWarehouseDeliverySendsItsFlourToTheWarehousePickedInItsPanelNotTheNearest()
    {
      PlayedGame.NewGame();
      try
      {
        var flour = PlayedGame.Asset<ProductDefinition>("Flour");
        Building mill = PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
        GameObject content = PlayedGame.OpenTab(mill, "Destinations");
        var tab = content.GetComponent<DestinationsPanelViewModel>();
        Building[] warehouses = { PlayedGame.Place("Warehouse", mill.tile), PlayedGame.Place("Warehouse", mill.tile) };
        // The mill, a warehouse client, delivers to a warehouse by itself, the nearest unless the player picks one.
        Assert.True(tab.isAutoWarehouseModeActive);

        // The warehouses list pops up with the warehouses in the mill's range; the player picks the farther one.
        Building picked = warehouses.Single(w => w.GetComponent<Warehouse>() != tab.client.closestWarehouse);
        Assert.True(TestPlayer.Run(100, () => content.transform.Find("BeginWarehouseSelection").gameObject.activeSelf));
        TestPlayer.ClickButton(content.transform, "BeginWarehouseSelection");
        BuildingOverviewUI.BuildingViewModel[] Rows() => TestPlayer.Rows<BuildingOverviewUI.BuildingViewModel>(tab.warehouseSelectionUI);
        Assert.True(TestPlayer.Run(100, () => Rows().Length == 2));
        TestPlayer.ClickRow(tab.warehouseSelectionUI, Rows().Single(r => r.building == picked));
        Assert.Same(picked.GetComponent<Warehouse>(), tab.client.warehouse);

        mill.storage.Put(flour, 6, Player.humanPlayer);
        Assert.True(PlayedGame.RunUntil(() => picked.storage.Count(flour) == 6));
        Assert.Equal(0, warehouses.Single(w => w != picked).storage.Count(flour));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ASlotKeepsTheLeastTypedForItAtTheBuildingAndSendsNoMoreThanTheMostTypedForTheDestination()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        int town = SettlementManager.instance.settlements.First().region.center;
        Building farm = PlayedGame.Place("WheatFarm", town);
        Building warehouse = PlayedGame.Place("Warehouse", farm.tile);
        farm.storage.Put(wheat, 8);
        // Only the slot sends the farm's wheat: the player switches the farm from automatic warehouse delivery.
        GameObject content = PlayedGame.OpenTab(farm, "Destinations");
        TestPlayer.ClickButton(content.transform, "ToggleAutoWarehouseMode");
        Assert.True(content.GetComponent<DestinationsPanelViewModel>().isManualModeActive);
        ManualDestinationSlot slot = PlayedGame.SendTo(farm, warehouse);
        ManualDestinationSlotViewModel row = PlayedGame.SlotRow(farm, slot);
        void Until(int amount) => Assert.True(PlayedGame.RunUntil(() => warehouse.storage.Count(wheat) >= amount));

        // Five of the eight stay at the farm.
        MenuScreens.Type(row, slot, "MinAmount", "5");
        Until(3);
        PlayedGame.RunDays(3);
        Assert.Equal(3, warehouse.storage.Count(wheat));
        Assert.Equal(5, farm.storage.Count(wheat));

        // The warehouse takes four at most, and the farm keeps none.
        MenuScreens.Type(row, slot, "MaxAmount", "4");
        MenuScreens.Type(row, slot, "MinAmount", "0");
        Until(4);
        PlayedGame.RunDays(3);
        Assert.Equal(4, warehouse.storage.Count(wheat));
        Assert.Equal(4, farm.storage.Count(wheat));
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
