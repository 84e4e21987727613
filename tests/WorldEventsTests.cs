using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>World events, seasons and pollution in a running game.</summary>
  public class WorldEventsTests
  {
    [Fact]
    public void TheSeasonAndTheDailyRollBringTheContentsEventsWhoseEffectsLastTheirDays()
    {
      SavegameTests.StartNewGame("42", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" } });
      try
      {
        IActor player = Player.humanPlayer;
        var events = (WorldEventAgent)player.worldEvents;
        NetworkManager road = World.Networks.GetNetwork("Road");
        var wheat = GameData.instance.GetAsset<ProductDefinition>("Wheat");
        float WheatPriceRatio() => GlobalMarket.instance.GetFinalPrice(wheat, player) / GlobalMarket.instance.GetFinalPrice(wheat);

        // A new game starts in January: winter, whose frost slows the player's trucks on the roads.
        Assert.Equal("Winter", SeasonManager.instance.activeSeason.seasonName);
        Assert.Contains(events.GetActiveStaticEvents(), e => e.data.eventName == "Frost");
        Assert.Equal(0.9f, road.GetMovementCoefficient(0, 0, player), 3);

        // The daily roll draws the content's events; each one's effect holds from its start to its end.
        var seen = new List<string>();
        events.eventActivated += e => seen.Add($"{e.data.eventName}, wheat price x{WheatPriceRatio():0.00}");
        events.eventEnded += e => seen.Add($"end {e.data.eventName}, wheat price x{WheatPriceRatio():0.00}");
        // (Which events the roll draws, and when, follows the game's whole random sequence: play past winter, until the
        // first bumper harvest is over and road works have begun outside one.)
        for (int day = 0; day < 250 && !(seen.Contains("end Bumper harvest, wheat price x1.00") && seen.Contains("Road works, wheat price x1.00")
          && SeasonManager.instance.activeSeason?.seasonName is string season && season != "Winter"); day++) PlayedGame.RunDays(1);

        Assert.Contains("Bumper harvest, wheat price x0.80", seen);
        Assert.Contains("end Bumper harvest, wheat price x1.00", seen);
        Assert.Contains("Road works, wheat price x1.00", seen);
        // From March on, spring, and the frost is over.
        Assert.NotEqual("Winter", SeasonManager.instance.activeSeason.seasonName);
        Assert.Contains(seen, e => e.StartsWith("end Frost"));
        Assert.Equal(events.GetActiveStaticEvents().Any(e => e.data.eventName == "Road works") ? 0.75f : 1f, road.GetMovementCoefficient(0, 0, player), 3);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AnAdvertisingCampaignAuctionedByATownGivesItsWinnerTheTownsEvent()
    {
      SavegameTests.StartNewGame("42", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" } });
      try
      {
        // After its first quiet months, PR and marketing puts a town's campaign up for auction.
        AuctionsManager auctions = AuctionsManager.instance;
        TestPlayer.Speed(2);
        for (int i = 0; i < 20000 && !(auctions.currentAuction?.definition is PrAndMarketingAuctionDefinition); i++) Engine.Step();
        Auction auction = auctions.currentAuction;
        Assert.True(TimeManager.instance.today.CountDays() > 90);
        SettlementBase town = auction.auctioner as SettlementBase;
        Assert.NotNull(town);
        Assert.StartsWith(town.region.regionName + " spreads the word", auction.description);

        // The player bids on the HUD's auction panel, which shows the campaign; no one bids higher, and the auction
        // ends with the campaign the player's in that town.
        IActor player = Player.humanPlayer;
        double money = MoneyManager.instance.GetBalance(player.money);
        Assert.NotNull(AuctionUIPanel.instance.customAuctionInfo.GetComponentInChildren<PrAndMarketingAuctionInfoUI>());
        TestPlayer.ClickButton(AuctionUIPanel.instance, "MakeBid");
        for (int i = 0; i < 2000 && auctions.currentAuction == auction; i++) Engine.Step();
        var source = town.GetComponent<PrAndMarketingEventSource>();
        Assert.Equal(player, source.targetedActor);
        Assert.InRange(player.modifiers.GetTerraformingCostModifier(null), 0.8f, 0.9f);
        Assert.Equal(money - auction.startBid, MoneyManager.instance.GetBalance(player.money), 0);

        // The HUD's world events list it: a click on its row expands it (its effects shown), its button moves the
        // camera (looking at another town; a new game starts at the largest) to the town's hall.
        var panel = Object.FindObjectOfType<WorldEventManagerViewModel>();
        TestPlayer.Run(30);
        PrAndMarketingWorldEventViewModel view = TestPlayer.Rows<PrAndMarketingWorldEventViewModel>(panel).Single();
        GameObject effects = TestPlayer.Row(panel, view).transform.Find("Effects").gameObject;
        Assert.False(effects.activeSelf);
        TestPlayer.ClickRow(panel, view);
        Assert.True(view.expanded);
        Assert.True(TestPlayer.Run(30, () => effects.activeSelf));
        Vector3 hall = town.buildings.contractTarget.building.transform.position;
        CameraManager.instance.LookAt(SettlementManager.instance.settlements.First(s => s != town).region.center);
        Assert.True(Vector3.Distance(CameraManager.instance.activeMode.GetLookAtPosition(), hall) > 10f);
        TestPlayer.ClickRow(panel, view, "MoveCamera");
        Assert.True(TestPlayer.Run(300, () => Vector3.Distance(CameraManager.instance.activeMode.GetLookAtPosition(), hall) < 1f));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AWorkingMinePollutesItsTilesOnThePollutionLayer()
    {
      PlayedGame.NewGame();
      try
      {
        Building mine = PlayedGame.Place("IronMine", PlayedGame.IronOreByARoad());
        var tiles = new List<int>();
        mine.topology.GetAffectedTiles(tiles);
        PollutionManager pollution = PollutionManager.instance;
        Assert.All(tiles, t => Assert.Equal(0f, pollution.GetPollution(t)));

        // Once its shaft mines, the mine pollutes the ground it stands on, from the next day on; the layer's map
        // shows it there and nowhere else.
        PlayedGame.Place("IronOreHarvester", mine.tile, mine);
        Assert.True(CompanyGame.Until(() => mine.IsStateFlagSet(BuildingStateFlags.IsWorking), 15));
        PlayedGame.RunDays(1);
        var layer = (Texture2D)pollution.AsTexture();
        foreach (int tile in tiles)
        {
          Tile.GetCoordinates(tile, out int x, out int y);
          Assert.Equal(1f, pollution.GetPollution(tile));
          Assert.Equal(1f, layer.GetPixel(x, y).r);
        }
        Assert.Equal(tiles.Count, Enumerable.Range(0, World.SizeIndex).Count(t => pollution.GetPollution(t) > 0));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheDailyRollsDynamicEventSetsTheResearchOfTheGroceryStoreAndItsCompletionMakesBreadDearer()
    {
      PlayedGame.NewGame();
      try
      {
        var events = (WorldEventAgent)Player.humanPlayer.worldEvents;
        var unlock = PlayedGame.Asset<TechTreeUnlock>("UnlockGroceryStore");
        // Without the headquarters the player builds nowhere, and no dynamic event is drawn.
        Assert.False(WorldEventManager.instance.TriggerRandomDynamicEvent(TimeManager.instance.today));
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());

        // The daily roll's dynamic draw: the race for the grocery store, for a month.
        Assert.True(WorldEventManager.instance.TriggerRandomDynamicEvent(TimeManager.instance.today));
        DynamicWorldEvent race = Assert.Single(events.GetActiveDynamicEvents());
        Assert.Equal("Finish 1 research: the grocery store.", race.dynamicEventData.objective.Description(race));
        // The HUD's world events panel shows it in a view of the list, and the status its objective.
        for (int i = 0; i < 30; i++) Engine.Step();
        var panel = Object.FindObjectOfType<WorldEventManagerViewModel>();
        WorldEventViewModel view = TestPlayer.Rows<WorldEventViewModel>(panel).Single(row => row.worldEvent == race);
        Assert.True(view.hasObjectives);
        var status = Object.FindObjectOfType<WorldEventStatusUI>();
        Assert.Same(race, TestPlayer.Rows<WorldEventObjectiveStatusViewModelBase>(status).Single().worldEvent);

        // Researched within the month, it is won, and its reward follows at the next day's start.
        Player.humanPlayer.techTree.research.ResearchUnlock(unlock);
        PlayedGame.RunDays(12);
        Assert.True(Player.humanPlayer.techTree.IsUnlocked(unlock));
        Assert.Empty(events.GetActiveDynamicEvents());
        Assert.True(race.completed);
        Assert.Contains(events.GetActiveStaticEvents(), e => e.data.name == "BreadCraze");
        Assert.DoesNotContain(panel.worldEvents, e => e == view);
        Assert.Empty(status.objectiveStatuses);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AGroceryRacesBreadCrazeWonBesideARolledOneIsRefusedAndBreadsPriceIsAsItWasOnceTheCrazeEnds()
    {
      PlayedGame.NewGame();
      try
      {
        IActor player = Player.humanPlayer;
        var events = (WorldEventAgent)player.worldEvents;
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        float BreadPriceRatio() => GlobalMarket.instance.GetFinalPrice(bread, player) / GlobalMarket.instance.GetFinalPrice(bread);
        bool Craze() => events.GetActiveStaticEvents().Any(e => e.data.name == "BreadCraze");
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());

        // The race for the grocery store is on, and the roll brings a bread craze beside it.
        Assert.True(WorldEventManager.instance.TriggerRandomDynamicEvent(TimeManager.instance.today));
        DynamicWorldEvent race = Assert.Single(events.GetActiveDynamicEvents());
        Assert.True(WorldEventManager.instance.TriggerStaticEvent(PlayedGame.Asset<StaticWorldEventData>("BreadCraze"), events));
        Assert.Equal(1.25f, BreadPriceRatio(), 3);

        // Won, the race's reward is a bread craze too: a repeat of the one running, it is refused and adds nothing.
        player.techTree.research.ResearchUnlock(PlayedGame.Asset<TechTreeUnlock>("UnlockGroceryStore"));
        TestPlayer.Speed(2);
        Assert.True(CompanyGame.Until(() => race.completed && events.GetActiveDynamicEvents().Count() == 0, 15));
        PlayedGame.RunDays(1);
        Assert.Single(events.GetActiveStaticEvents(), e => e.data.name == "BreadCraze");
        Assert.Equal(1.25f, BreadPriceRatio(), 3);

        // Once the craze ends, bread sells at the market's price again.
        Assert.True(CompanyGame.Until(() => !Craze(), 40));
        Assert.Equal(1f, BreadPriceRatio(), 3);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
