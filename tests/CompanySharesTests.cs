using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Company shares: the players panel's company view, buying a competitor's bundles, a takeover.</summary>
  public class CompanySharesTests
  {
    /// <summary>
    /// Opens the HUD's players panel and shows a company in it as the panel's list does: a view made from the list's
    /// element for the company's entry.
    /// </summary>
    static PlayerInfoViewModel OpenCompany(IActor company)
    {
      PlayersInfoUIPanel panel = Resources.FindObjectsOfTypeAll<PlayersInfoUIPanel>().Single();
      if (!panel.gameObject.activeSelf) panel.TogglePanel();
      var element = panel.GetComponentInChildren<ActorInfoElementViewModel>(true);
      var view = Object.Instantiate(element.gameObject, panel.transform).GetComponent<ActorInfoElementViewModel>();
      view.gameObject.SetActive(true);
      view.model = panel.actorViewModels.Single(e => e.actor == company);
      return view.playerInfo;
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
        Assert.True(TestPlayer.Run(600, () => ai.hqBuilt));
        Building aiHq = ai.hq;
        Building park = TestPlayer.Asset<Building>("Park");
        int spot = TestPlayer.FindSpot(park, aiHq.region, Direction.South, 0, TestPlayer.Asset<CanBuildAtRestriction>("CanBuildAt"));
        Tile.GetCoordinates(spot, out int x, out int y);
        Building aiPark = Building.Create(park, x, y, Direction.South, ai);
        var aiRegions = RegionManager.instance.regions.Where(r => PermitManager.instance.GetPermitOwner(r) == ai).ToList();
        GameDate today = TimeManager.instance.today;
        double money = TestPlayer.Money(player);

        CompanySharesViewModel shares = OpenCompany(ai).companySharesViewModel;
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
          bundle.Purchase();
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
        Assert.True(Resources.FindObjectsOfTypeAll<SellCompanyBuildingsConfirmation>().Single().gameObject.activeInHierarchy);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
