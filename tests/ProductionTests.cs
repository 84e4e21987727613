using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace ProjectAutomata.Tests
{
  /// <summary>A running game as the player plays it: a new game from the menu, buildings placed, days run.</summary>
  internal static class PlayedGame
  {
    /// <summary>Starts a new career game on a small map without competitors and waits until it is ready (paused).</summary>
    internal static void NewGame(string seed = "42")
    {
      HostStartTests.Start(600);
      var screen = Resources.FindObjectsOfTypeAll<DifficultyScreenViewModel>().Single();
      HostNewGame.Play(screen, seed, false, new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" } });
      for (int i = 0; i < 600 && !(TimeManager.instance && TimeManager.instance.IsInvoking("NewDay")); i++)
        Engine.Step();
      Assert.True(World.instance.isWorldReady);
    }

    /// <summary>A tile near the given one where the prefab fits, its road connection on a road tile.</summary>
    internal static (int tile, Direction rotation) FindSpot(Building prefab, int near, Building hub = null)
    {
      var context = new PlacementContext { hub = hub };
      var road = ConnectivityNetworks.Road.realityLayer;
      var affected = new List<int>();
      var connections = new List<int>();
      Tile.GetCoordinates(near, out int cx, out int cy);
      for (int r = 1; r < 30; r++)
        for (int x = cx - r; x <= cx + r; x++)
          for (int y = cy - r; y <= cy + r; y++)
          {
            if (Math.Max(Math.Abs(x - cx), Math.Abs(y - cy)) != r || !Tile.IsValid(x, y)) continue;
            int tile = Tile.GetIndex(x, y);
            foreach (Direction rotation in new[] { Direction.South, Direction.West, Direction.North, Direction.East })
            {
              affected.Clear();
              connections.Clear();
              prefab.topology.GetAffectedTiles(tile, rotation, affected);
              if (affected.Any(t => t < 0 || road.At(t))) continue;
              prefab.topology.GetConnectionTiles(connections, tile, rotation);
              if (!hub && connections.Count == 0 || !connections.All(t => t >= 0 && road.At(t))) continue;
              if (prefab.validator.ValidatePlacement(prefab, Player.humanPlayer, context, tile, rotation, affected) != BuildingValidationResponse.VALID) continue;
              return (tile, rotation);
            }
          }
      throw new InvalidOperationException($"No place for {prefab.name}");
    }

    internal static Building Place(string prefabName, int near, Building hub = null)
    {
      Building prefab = GameData.instance.GetAsset<Building>(prefabName);
      var (tile, rotation) = FindSpot(prefab, near, hub);
      Tile.GetCoordinates(tile, out int x, out int y);
      Building building = Building.Create(prefab, x, y, rotation, Player.humanPlayer, hub ? hub.gameObject : null);
      Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
      return building;
    }

    internal static void RunDays(int days)
    {
      GameDate end = TimeManager.instance.today.AddDays(days);
      if (SpeedControls.instance.isPaused) UnityEngine.Object.FindObjectOfType<SpeedControlsViewModel>().SetLevel(2);
      for (int i = 0; i < 100000 && TimeManager.instance.today < end; i++) Engine.Step();
    }
  }

  public class ProductionTests
  {
    private readonly ITestOutputHelper _out;
    public ProductionTests(ITestOutputHelper output) { _out = output; }

    [Fact]
    public void Scratch7()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = GameData.instance.GetAsset<ProductDefinition>("Bread");
        Console.WriteLine($"unlocked farm {Player.humanPlayer.techTree.IsBuildingUnlocked(GameData.instance.GetAsset<Building>("WheatFarm"))} bread {Player.humanPlayer.techTree.IsRecipeUnlocked(GameData.instance.GetAsset<Recipe>("Bread"))}");
        foreach (var st in SettlementManager.instance.settlements)
          Console.WriteLine($"{st.settlementName} pop {st.population} tier {st.tier.tierName} shops {st.buildings.shops.Count}: " + string.Join(";", st.buildings.shops.Select(sh => string.Join(",", sh.sold.Select(p => p.name + " demand " + sh.GetDemand(p, Player.humanPlayer))))));
        var town = SettlementManager.instance.settlements.First(st => st.buildings.shops.Count > 0);
        var shop = town.buildings.shops[0];
        var bakery = PlayedGame.Place("Bakery", shop.building.tile);
        bakery.recipeUser.productStorage.Put(GameData.instance.GetAsset<ProductDefinition>("Flour"), 20);
        var destinations = bakery.GetComponent<ManualDestinationManager>();
        destinations.slots[0].destination = shop.logistics;
        double money = MoneyManager.instance.GetBalance(Player.humanPlayer.money);
        int pop = town.population;
        PlayedGame.RunDays(90);
        Console.WriteLine($"bakery made {bakery.recipeUser.totalProduced}; shop bread {shop.storage.Count(bread)} sold {shop.GetSoldCount(bread, GamePeriod.year)}; pop {pop} -> {town.population}; money {money} -> {MoneyManager.instance.GetBalance(Player.humanPlayer.money)}");
      }
      finally { Engine.Reset(); }
    }

    [Fact]
    public void Scratch()
    {
      PlayedGame.NewGame();
      try
      {
        var settlement = SettlementManager.instance.settlements.First();
        Building mill = PlayedGame.Place("Mill", settlement.region.center);
        Building warehouse = PlayedGame.Place("Warehouse", settlement.region.center);
        var farm = PlayedGame.Place("WheatFarm", settlement.region.center);
        for (int i = 0; i < 2; i++) PlayedGame.Place("WheatField", farm.tile, farm);
        var destinations = farm.GetComponent<ManualDestinationManager>();
        Console.WriteLine($"mill {Tile.GetCoordinateString(mill.tile)} farm {Tile.GetCoordinateString(farm.tile)} slots {destinations.slots.Count}");
        var opener = farm.GetComponent<OpenContextBasedUIOnClick>();
        opener.Open();
        var panel = opener.alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
        Console.WriteLine("tabs: " + string.Join(",", panel.tabs.Select(t => t.name)));
        panel.SelectTab(panel.tabs.First(t => t.name == "Destinations"));
        var tab = panel.content.GetComponentInChildren<DestinationsPanelViewModel>();
        tab.BeginDestinationSelection(tab.slots[0]);
        Engine.Step();
        tab.SelectDestination(warehouse);
        Console.WriteLine($"slot dest {destinations.slots[0].destination}");
        PlayedGame.RunDays(70);
        var wheat = GameData.instance.GetAsset<ProductDefinition>("Wheat");
        Console.WriteLine($"farm produced {farm.recipeUser.totalProduced} stored {farm.recipeUser.productStorage.Count(wheat)}; mill wheat {mill.recipeUser.productStorage.Count(wheat)} produced {mill.recipeUser.totalProduced}; slot product {destinations.slots[0].product} error {destinations.slots[0].validationError}");
        Console.WriteLine($"warehouse {Tile.GetCoordinateString(warehouse.tile)} wheat {warehouse.storage.Count(wheat)} clients {warehouse.GetComponent<Warehouse>().GetClients().Count}");
        Console.WriteLine($"farm handler {destinations.paymentHandler} paid stats {ProductionStatsTracker.instance.GetDistributionCost(wheat)}");
        Console.WriteLine($"vehicles {VehicleManager.instance} money {MoneyManager.instance.GetBalance(Player.humanPlayer.money)}");
      }
      finally { Engine.Reset(); }
    }
  }
}
