using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Company shares: the players panel's company view, buying a competitor's bundles, a takeover.</summary>
  public class CompanySharesTests
  {
    /// <summary>
    /// Opens the HUD's players panel and picks a company in its list, which shows each company in a view of its own.
    /// </summary>
    internal static PlayerInfoViewModel OpenCompany(IActor company)
    {
      PlayersInfoUIPanel panel = Resources.FindObjectsOfTypeAll<PlayersInfoUIPanel>().Single();
      if (!panel.gameObject.activeSelf) TestPlayer.ClickButton(panel.transform.parent, "PlayersButton");
      Engine.Step();
      ActorInfoElementViewModel[] views = panel.GetComponentsInChildren<ActorInfoElementViewModel>();
      Assert.Equal(panel.actorViewModels.Select(e => e.actor), views.Select(v => v.model.actor));
      return views.Single(v => v.model.actor == company).playerInfo;
    }

    [Fact]
    public void ThePlayerBuysACompetitorsSharesFromThePlayersPanelAndTakesItOverWithTheLastOne()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        IActor player = Player.humanPlayer;
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        // The competitor's headquarters stands and its region's zones are laid out (searches on the game's threads).
        Assert.True(TestPlayer.Until(() => ai.hqBuilt && ai.zones.TryGetZonesIfReady(ai.hq.region, out _)));
        Building aiHq = ai.hq;
        Building park = PlayedGame.Asset<Building>("Park");
        int spot = TestPlayer.FindSpot(park, aiHq.region, Direction.South, 0, PlayedGame.Asset<CanBuildAtRestriction>("CanBuildAt"));
        Tile.GetCoordinates(spot, out int x, out int y);
        Building aiPark = Building.Create(park, x, y, Direction.South, ai);
        var aiRegions = RegionManager.instance.regions.Where(r => PermitManager.instance.GetPermitOwner(r) == ai).ToList();
        GameDate today = TimeManager.instance.today;
        double money = TestPlayer.Money(player);

        // The list shows each company in its own view: the player's view holds the player's bundles, the competitor's its own.
        Assert.All(OpenCompany(player).companySharesViewModel.bundles, b => Assert.Same(player, b.bundle.company));
        PlayerInfoViewModel view = OpenCompany(ai);
        CompanySharesViewModel shares = view.companySharesViewModel;
        Assert.All(shares.bundles, b => Assert.Same(ai, b.bundle.company));
        Assert.Equal(10, shares.bundles.Count);
        Assert.All(shares.bundles, b => Assert.True(b.canPurchase));
        double paid = 0;
        foreach (SharesBundleViewModel bundle in shares.bundles)
        {
          // The bills with a competitor go with it: the player's expenses under the share-purchase bill are read before
          // the last one.
          if (bundle == shares.bundles.Last())
            Assert.Equal(paid, PlayedGame.Expenses("SharePurchases", new GameDate(today.Year, today.Month, 1)));
          int price = bundle.bundle.GetPrice();
          TestPlayer.ClickRow(view, bundle, "Purchase");
          paid += price;
          Assert.True(bundle.owns);
          Assert.Equal(money - paid, TestPlayer.Money(player));
        }

        // The last bundle made the player the owner of all: the competitor is gone, its headquarters demolished, its
        // regions and what it built there are the player's, who is offered to sell those buildings.
        Engine.Step();
        Assert.False(ai);
        Assert.Empty(AiPlayerManager.instance.aiPlayers);
        Assert.Null(BuildingManager.instance.GetBuilding(aiHq.tile));
        Assert.All(aiRegions, r => Assert.Same(player, PermitManager.instance.GetPermitOwner(r)));
        Assert.Same(player, aiPark.buildingOwner);
        var sell = Resources.FindObjectsOfTypeAll<SellCompanyBuildingsConfirmation>().Single();
        Assert.True(sell.gameObject.activeInHierarchy);
        // Its No hides the offer, and the buildings stay the player's.
        TestPlayer.ClickButton(sell, "No");
        Assert.False(sell.gameObject.activeSelf);
        Assert.Same(aiPark, BuildingManager.instance.GetBuilding(spot));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ABundleCostsItsShareOfTheCompanysValueRaisedByTheBundlesOthersHoldAndIsNotSoldBeforeTheHeadquartersOrWithoutTheMoney()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        IActor player = Player.humanPlayer;
        PlayerInfoViewModel view = OpenCompany(ai);
        List<SharesBundleViewModel> bundles = view.companySharesViewModel.bundles;
        double money = TestPlayer.Money(player);
        // The competitor has no headquarters until the player has one.
        TestPlayer.ClickRow(view, bundles[0], "Purchase");
        Assert.Same(ai, bundles[0].bundle.owner);
        Assert.Equal(money, TestPlayer.Money(player));

        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        Assert.True(TestPlayer.Until(() => ai.hqBuilt));
        // The competitor's value: the permit of its region (its headquarters cost it nothing).
        int value = PermitManager.instance.GetPermitCost(ai.hq.region);
        Assert.Equal(Mathf.RoundToInt(0.1f * value), bundles[0].bundle.GetPrice());
        for (int i = 0; i < 3; i++) TestPlayer.ClickRow(view, bundles[i], "Purchase");
        Assert.Equal(Mathf.RoundToInt(0.1f * value * 1.3f), bundles[3].bundle.GetPrice());

        // A bundle sold back goes for its share of the regions' value alone, to a competitor that pays it.
        double aiMoney = TestPlayer.Money(ai);
        money = TestPlayer.Money(player);
        Assert.True(bundles[0].canSell);
        TestPlayer.ClickRow(view, bundles[0], "Sell");
        Assert.Same(ai, bundles[0].bundle.owner);
        Assert.Equal(money + Mathf.RoundToInt(0.1f * value), TestPlayer.Money(player));
        Assert.Equal(aiMoney - Mathf.RoundToInt(0.1f * value), TestPlayer.Money(ai));

        // Without the money, nothing is bought.
        MoneyManager.instance.EasyMoneySend(player.money, State.instance.money, TestPlayer.Money(player) - 100, MoneyManager.instance.cheatCategory);
        TestPlayer.ClickRow(view, bundles[4], "Purchase");
        Assert.Same(ai, bundles[4].bundle.owner);
        Assert.Equal(100, TestPlayer.Money(player));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ACompetitorBuyingAllThePlayersSharesTakesTheCompanyOverAndTheGameIsLost()
    {
      HostStartTests.Start(600);
      // A competitor that tries to buy shares every day from the start.
      var tuning = GameData.instance.GetAssets<AiPlayer>().Single().GetComponent<AiPlayerCompanySharesAgent>();
      tuning.purchaseInitialCooldownInMonths = tuning.purchaseCooldownInMonths = new RangedInt(0, 0);
      HostNewGame.Play("42", false,
        new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" }, { "Rivers", "1" } });
      try
      {
        TestPlayer.Run(600, () => TimeManager.instance && TimeManager.instance.IsInvoking("NewDay"));
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        IActor player = Player.humanPlayer;
        // Before the headquarters stand, the competitor finds no shares on sale: days run (the developer console's
        // hyperspeed, as the HUD has no time controls yet), and the players panel shows the player's bundles still theirs.
        using (var errors = new LoggedErrors())
        {
          Assert.True(DevConsole.Console.ExecuteCommand("hyperspeed 2"));
          PlayedGame.RunDays(2);
          Assert.True(DevConsole.Console.ExecuteCommand("hyperspeed 0"));
          Assert.Empty(errors);
        }
        Assert.All(OpenCompany(player).companySharesViewModel.bundles, b => Assert.Same(player, b.bundle.owner));
        // The player's company, in the smallest region, is worth less than twice the competitor's.
        Building hq = TestPlayer.PlaceHq(RegionManager.instance.regions.OrderBy(r => r.tiles.count).First());
        Assert.True(TestPlayer.Until(() => ai.hqBuilt));
        var regions = RegionManager.instance.regions.Where(r => PermitManager.instance.GetPermitOwner(r) == player).ToList();
        double money = TestPlayer.Money(player);
        CompanySharesAgent shares = player.Get<CompanySharesAgent>();
        TestPlayer.Speed(2);

        // One bundle a day; the player is warned each time, the last warning replacing the one before.
        Assert.True(CompanyGame.Until(() => shares.CountBundlesOwnedByCompetition() == 9, 30));
        Assert.All(shares.bundles.Take(9), b => Assert.Same(ai, b.owner));
        Assert.True(TestPlayer.Money(player) > money);
        Assert.Single(player.worldEvents.GetActiveStaticEvents(), e => e.data.name == "ShareBundleAcquired");
        Assert.True(CompanyGame.Until(() => EndGameManager.instance.gameEnded, 5));

        var ui = FullscreenPanelManager.instance.GetPanelGameObject("End Game").GetComponent<EndGameUI>();
        Assert.True(ui.isFailure);
        Assert.Equal("Hostile takeover", ui.title);
        Assert.All(regions, r => Assert.Same(ai, PermitManager.instance.GetPermitOwner(r)));
        Assert.Null(BuildingManager.instance.GetBuilding(hq.tile));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
