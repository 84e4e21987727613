using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The AI competitors in a new game (128 tiles, seed 42, one competitor): handed a region once the player's
  /// headquarters stands, they take a turn of their behaviour tree every seventh day.
  /// </summary>
  public class AiCompetitorTests
  {
    static AiPlayer Competitor() => AiPlayerManager.instance.aiPlayers[0];

    /// <summary>A slot of one of the competitor's warehouses that sends goods to a shop.</summary>
    static ManualDestinationSlot ShopDelivery(AiPlayer ai) =>
      ai.buildings.Where(b => b.GetComponent<Warehouse>()).SelectMany(b => b.manualDestinations.slots)
        .FirstOrDefault(s => s.destination && s.destination.GetComponent<Shop>());

    [Fact]
    public void ACompetitorSetsItselfAShopGoalAndBuildsItsChainWithRoadsAndTransportPayingTheUpkeep()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        AiPlayer ai = Competitor();
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Speed(2);
        GameDate start = TimeManager.instance.today;
        double money = TestPlayer.Money(ai);

        // Turn by turn it builds towards its goal until its goods have a way to the shop.
        Assert.True(TestPlayer.Until(() => ShopDelivery(ai) != null));

        Region region = Assert.Single(ai.ownedRegions);
        var goal = Assert.IsType<AiShopDeliveryProductGoal>(Assert.Single(ai.GetState<BehaviourTreeAiPlayerBrainState>().productGoals));
        Assert.Equal("Bread", goal.product.name);
        Assert.Same(region, goal.destination.building.region);
        Assert.Same(goal.destination.logistics, ShopDelivery(ai).destination);
        // Its wheat farm with fields and its mill stand in its region, each beside a warehouse of its own.
        Building farm = ai.buildings.First(b => b.name.StartsWith("Wheat Farm"));
        Assert.True(farm.moduleOwner.moduleCount > 0);
        Building mill = ai.buildings.First(b => b.name.StartsWith("Mill"));
        var warehouses = ai.buildings.Select(b => b.GetComponent<Warehouse>()).Where(w => w).ToList();
        Assert.True(warehouses.Count >= 2);
        Assert.All(new[] { farm, mill }.Concat(warehouses.Select(w => w.building)), b => Assert.Same(region, b.region));
        Assert.Contains(warehouses, w => w.IsWithinRange(farm.tile));
        Assert.Contains(warehouses, w => w.IsWithinRange(mill.tile));
        // The farm's warehouse sends the wheat on to the mill's.
        Assert.Contains(warehouses.SelectMany(w => w.building.manualDestinations.slots),
          s => s.product && s.product.name == "Wheat" && s.destination && s.destination.GetComponent<Warehouse>().IsWithinRange(mill.tile));
        // The roads it laid are its own.
        var road = ConnectivityNetworks.Road.realityLayer;
        Assert.Contains(road.GetAllTiles(), t => road.GetOwner(t) == (IActor)ai);
        // Its own money pays the upkeep of what it built.
        double upkeep = ((MoneyAgent)ai.money).GetExpenses(start, TimeManager.instance.today, PlayedGame.Asset<MoneyBillCategory>("Upkeep"));
        Assert.True(upkeep > 0);
        Assert.True(TestPlayer.Money(ai) <= money - upkeep);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>The resources of the region that none of the competitor's regions has.</summary>
    static IEnumerable<ProductDefinition> Lacking(AiPlayer ai, Region region) =>
      region.availableResources.Keys.Where(p => !ai.ownedRegions.Any(r => r.IsResourceAvailable(p)));

    [Fact]
    public void ACompetitorWhoseRegionsLackARawResourceAuctionsARegionThatHasItOrOffersForThePlayersWithinAYear()
    {
      // A world where the competitor's region lacks a raw resource that a free region has: searched, seed by seed.
      AiPlayer ai = null;
      for (int seed = 1; ai == null; seed++)
      {
        Assert.True(seed < 20);
        SavegameTests.StartNewGame(seed.ToString(), new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" } });
        if (AiPlayerManager.instance.aiPlayers.count == 1)
        {
          TestPlayer.PlaceHq(TestPlayer.LargestRegion());
          ai = Competitor();
          // Its region is its once its headquarters stands (a search on the game's threads).
          Assert.True(TestPlayer.Until(() => ai.ownedRegions.count == 1));
          if (RegionManager.instance.regions.Any(r => PermitManager.instance.GetPermitOwner(r) == null && Lacking(ai, r).Any()))
            break;
        }
        ai = null;
        Engine.Reset();
      }
      try
      {
        var offers = Player.humanPlayer.Get<LocalPlayerPurchaseOfferAgent>();
        Auction PermitAuction() => AuctionsManager.instance.auctionQueue.Append(AuctionsManager.instance.currentAuction)
          .FirstOrDefault(a => a?.reward is AssetsAuctionReward r && r.regions.count > 0);
        TestPlayer.Speed(2);

        Assert.True(CompanyGame.Until(() => PermitAuction() != null || offers.HasOffer(), 365));
        // It opened the auction with its bid (or made the offer), for a region with the resource its own lack.
        Auction auction = PermitAuction();
        Region region = auction != null ? ((AssetsAuctionReward)auction.reward).regions[0] : offers.currentOffer.region;
        Assert.Same(ai, auction != null ? auction.bids.Last().bidder : offers.currentOffer.offeringActor);
        Assert.NotEmpty(Lacking(ai, region));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheCompetitorsTakeTurnsInTheirOrderOneEverySeventhDay()
    {
      TestPlayer.StartGame(ai: 2);
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        ReadOnlyList<AiPlayer> players = AiPlayerManager.instance.aiPlayers;
        Assert.Equal(2, players.count);
        // Their headquarters are placed first (a search on the game's threads), before the calendar runs.
        Assert.True(TestPlayer.Until(() => players[0].hqBuilt && players[1].hqBuilt));
        TestPlayer.Speed(2);
        int Goals(int player) => players[player].GetState<BehaviourTreeAiPlayerBrainState>().productGoals.count;

        // The first turn is the first competitor's; its goal is the first thing its turn sets.
        Assert.True(CompanyGame.Until(() => Goals(0) > 0, 10));
        int first = TimeManager.instance.today.CountDays();
        Assert.Equal(0, Goals(1));
        Assert.True(CompanyGame.Until(() => Goals(1) > 0, 10));
        Assert.Equal(first + 7, TimeManager.instance.today.CountDays());
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ASavedCompetitorGoesOnFromItsGoalAndZonesOnceLoaded()
    {
      string saves = System.IO.Path.Combine(Application.persistentDataPath, "TestSaves");
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saves);
      typeof(SavegameStorage).GetField("savegamePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      TestPlayer.StartGame(ai: 1);
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        PlayedGame.RunDays(25, pause: true);
        AiPlayer ai = Competitor();
        var saved = ai.buildings.Select(b => b.tile).OrderBy(t => t).ToList();
        var goal = ai.GetState<BehaviourTreeAiPlayerBrainState>().productGoals[0];
        SavegameTests.PressKey("QuickSave");
        SavegameStorage.WaitSavingCompleted();

        World previous = World.instance;
        SavegameTests.PressKey("QuickLoad");
        SavegameTests.WaitForGame(previous);

        ai = Competitor();
        Assert.Equal(saved, ai.buildings.Select(b => b.tile).OrderBy(t => t));
        var loaded = Assert.Single(ai.GetState<BehaviourTreeAiPlayerBrainState>().productGoals);
        Assert.Equal((goal.product, goal.destination.building.tile), (loaded.product, loaded.destination.building.tile));
        Assert.True(ai.zones.TryGetZonesIfReady(ai.ownedRegions[0], out RegionZones zones));
        Assert.NotNull(zones.ruralZone.lastWarehouse ?? zones.industrialZone.lastWarehouse);
        // Its next turns build on.
        TestPlayer.Speed(2);
        Assert.True(TestPlayer.Until(() => ai.buildings.Count() > saved.Count));
      }
      finally
      {
        Engine.Reset();
        if (System.IO.Directory.Exists(saves)) System.IO.Directory.Delete(saves, true);
      }
    }

    [Fact]
    public void ACompetitorPlaysAtItsOwnDifficultyWhateverThePlayerChose()
    {
      SavegameTests.StartNewGame("42", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" }, { "upkeep", "High" }, { "prices", "Low" } });
      try
      {
        DifficultyParameters player = GameParametersManager.instance.GetDifficultyParameters(Player.humanPlayer);
        DifficultyParameters competitor = GameParametersManager.instance.GetDifficultyParameters(Competitor());
        Assert.Equal((1.25f, -0.25f, 1f), (player.upkeep, player.prices, player.dispatch));
        Assert.Equal((1f, 0f, 1f), (competitor.upkeep, competitor.prices, competitor.dispatch));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheBuildingQueueHandlesOneRequestAtATimeAndTheZoneRemembersWhatFoundNoPlace()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        AiPlayer ai = Competitor();
        Region playerRegion = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        RegionZones zones = null;
        Assert.True(TestPlayer.Until(() => ai.hqBuilt && ai.zones.TryGetZonesIfReady(ai.ownedRegions[0], out zones)));
        RegionZone zone = zones.industrialZone;
        AiPlayerBuildingQueue queue = ai.buildingQueue;
        var handled = new List<BuildingQueueRequestHandledDelegateArgs>();
        queue.requestHandled += handled.Add;

        // A producer goes beside its zone's warehouse, and the zone has none yet.
        Assert.Throws<InvalidOperationException>(() => queue.BuildProducer(PlayedGame.Asset<Building>("Mill"), zone));

        // The zone's warehouse, then a park in the player's region, whose permit the competitor lacks.
        Building park = PlayedGame.Asset<Building>("Park");
        var parkContext = new PlacementContext { owner = ai, zone = zone, placementArea = new RegionPlacementArea(playerRegion, -1) };
        queue.BuildWarehouse(zone);
        queue.RequestBuilding(park, parkContext);
        Assert.Equal(2, queue.pendingRequestCount);
        Assert.True(queue.HasRequestForBuilding(park));
        Assert.True(TestPlayer.Until(() => handled.Count == 2));

        Assert.Equal(BuildingQueueRequestState.SUCCEEDED, handled[0].state);
        Building warehouse = handled[0].building;
        Assert.Same(ai, warehouse.buildingOwner);
        Assert.Same(warehouse.GetComponent<Warehouse>(), zone.lastWarehouse);
        Assert.True(zone.Contains(warehouse));
        // The road from the warehouse's connection, and the ring around it, are the competitor's.
        var road = ConnectivityNetworks.Road.realityLayer;
        var ring = new List<int>();
        warehouse.topology.GetPathAroundBuilding(ring);
        Assert.Contains(ring, t => road.At(t) && road.GetOwner(t) == (IActor)ai);
        Assert.True(road.At(warehouse.topology.GetRoadConnection()));

        Assert.Equal(BuildingQueueRequestState.FAILED, handled[1].state);
        Assert.Null(handled[1].building);
        Assert.Equal(0, queue.pendingRequestCount);
        Assert.False(zone.CanBuild(park));
        Assert.True(zone.CanBuild(warehouse.prefab));

        // Asked again, the same request is refused without a search.
        var finder = ai.Get<ActorPlacementFinder>();
        queue.RequestBuilding(park, parkContext);
        Assert.True(TestPlayer.Run(10, () => { Assert.NotEqual(PlacementFinderState.SEARCHING, finder.state); return handled.Count == 3; }));
        Assert.Equal(BuildingQueueRequestState.FAILED, handled[2].state);
        Assert.Empty(ai.buildings.Where(b => b.prefab == park));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
