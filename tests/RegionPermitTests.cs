using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// Regions and their permits in a career game with one competitor: building needs the region's permit, and a
  /// competitor's offer for one of the player's regions is answered in the offer window.
  /// </summary>
  public class RegionPermitTests
  {
    /// <summary>
    /// Starts a career game, places the headquarters in the largest region and gives the player another region's
    /// permit, as a won permit auction does; returns that region.
    /// </summary>
    static Region StartWithASecondRegion()
    {
      TestPlayer.StartGame(ai: 1);
      Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
      Building park = PlayedGame.Asset<Building>("Park");
      Region second = RegionManager.instance.regions.First(r => PermitManager.instance.GetPermitOwner(r) == null && TestPlayer.FindSpot(park, r, Direction.South, 0,
        PlayedGame.Asset<CanBuildAtRestriction>("CanBuildAt")) >= 0);
      Assert.NotEqual(hq.region, second);
      PermitManager.instance.GrantPermitToActor(second, null, Player.humanPlayer);
      return second;
    }

    [Fact]
    public void AWarehouseOrTheHeadquartersIsRefusedInACompetitorsRegionAndAWarehouseBuiltInThePlayersOwn()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        Assert.True(TestPlayer.Until(() => ai.hqBuilt));
        Building warehouse = PlayedGame.Asset<Building>("Warehouse");
        var ground = PlayedGame.Asset<CanBuildAtRestriction>("CanBuildAt");
        double money = TestPlayer.Money(Player.humanPlayer);

        // Free ground in the competitor's region: the warehouse needs that region's permit.
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_LOGISTICS_MENU, "Warehouse");
        int theirs = TestPlayer.FindSpot(warehouse, ai.hq.region, BuildBuildingMode.instance.rotation, 0, ground);
        TestPlayer.Click(theirs);
        Assert.Null(BuildingManager.instance.GetBuilding(theirs));
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));
        int ours = TestPlayer.FindSpot(warehouse, hq.region, BuildBuildingMode.instance.rotation);
        TestPlayer.Click(ours);
        Assert.Same(Player.humanPlayer, BuildingManager.instance.GetBuilding(ours).buildingOwner);
        Assert.Equal(money - warehouse.baseCost, TestPlayer.Money(Player.humanPlayer));

        // Moved through its overview on the HUD, the headquarters can't go to the competitor's region either.
        BuildBuildingMode.instance.StopMode();
        TestPlayer.Run(2);
        TestPlayer.Toolbar("HQOverviewButton");
        TestPlayer.ClickButton(Object.FindObjectOfType<HQOverviewUIViewModel>(), "Relocate");
        TestPlayer.Run(2);
        TestPlayer.Click(TestPlayer.FindSpot(BuildBuildingMode.instance.currentPrefab, ai.hq.region, BuildBuildingMode.instance.rotation, 0, ground));
        Assert.False(Player.humanPlayer.hqBuilt);
        Assert.Same(ai, PermitManager.instance.GetPermitOwner(ai.hq.region));
      }
      finally
      {
        Engine.Reset();
      }
    }

    static PermitPurchaseOfferWindowViewModel Window => Resources.FindObjectsOfTypeAll<PermitPurchaseOfferWindowViewModel>().Single();

    [Fact]
    public void AcceptingACompetitorsOfferSellsTheRegionWithItsBuildingsAndRoadsForItsValue()
    {
      Region region = StartWithASecondRegion();
      try
      {
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        Building park = BuildingManager.instance.GetBuilding(TestPlayer.Place(PlayedGame.Asset<Building>("Park"), region));
        Assert.NotNull(park);
        int roadTile = park.topology.GetAnyConnectionTile(park.tile, park.rotation, "Road");
        Assert.Same(Player.humanPlayer, ConnectivityNetworks.Road.realityLayer.GetOwner(roadTile));
        Assert.False(Window.isOpen);

        // The competitor's offer (the developer console's force_permit_offer makes the one its expansion would).
        Player.humanPlayer.Get<LocalPlayerPurchaseOfferAgent>().DebugForceRandomOffer();
        TestPlayer.Run(2);

        Assert.True(Window.isOpen);
        Assert.Equal(region, Window.region);
        Assert.Same(ai, Window.offeringActor);
        // The region's permit price and three quarters of what the player paid for building there.
        int value = PermitManager.instance.GetPermitCost(region) + (int) (0.75 * park.paidToBuildAmount);
        Assert.Equal(value, Window.offeredAmount);
        double money = TestPlayer.Money(Player.humanPlayer), aiMoney = TestPlayer.Money(ai);

        TestPlayer.ClickButton(Window, "AcceptOffer");
        TestPlayer.Run(2);

        Assert.False(Window.isOpen);
        Assert.Same(ai, PermitManager.instance.GetPermitOwner(region));
        Assert.Equal(money + value, TestPlayer.Money(Player.humanPlayer));
        Assert.Equal(aiMoney - value, TestPlayer.Money(ai));
        Assert.Same(ai, park.buildingOwner);
        Assert.DoesNotContain(park, Player.humanPlayer.buildings);
        Assert.Same(ai, ConnectivityNetworks.Road.realityLayer.GetOwner(roadTile));
        // The player can no longer build there.
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU, "Park");
        Assert.Equal(-1, TestPlayer.FindSpot(PlayedGame.Asset<Building>("Park"), region, BuildBuildingMode.instance.rotation));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AFarmSoldWithItsRegionLeavesTheProductionOverviewsBuildings()
    {
      Region region = StartWithASecondRegion();
      try
      {
        Building farm = BuildingManager.instance.GetBuilding(TestPlayer.Place(PlayedGame.Asset<Building>("WheatFarm"), region, 0, ConstructionBarCommandBehaviour.OPEN_FARMS_MENU));
        BuildBuildingMode.instance.StopMode();
        TestPlayer.Toolbar("ProductionPanelButton");
        var buildings = Object.FindObjectOfType<BuildingInfoUIView>();
        TestPlayer.Run(30);
        TestPlayer.ClickRow(buildings, TestPlayer.Rows<ProductionUICategory>(buildings).Single(c => c.name == "Farms"));
        TestPlayer.Run(30);
        Assert.Contains(TestPlayer.Rows<BuildingAnalysisView>(buildings), r => r.building == farm);

        // The player accepts a competitor's offer for the region: the farm is the competitor's, and off the list.
        Player.humanPlayer.Get<LocalPlayerPurchaseOfferAgent>().DebugForceRandomOffer();
        TestPlayer.Run(2);
        TestPlayer.ClickButton(Window, "AcceptOffer");
        TestPlayer.Run(30);
        Assert.Same(AiPlayerManager.instance.aiPlayers[0], farm.buildingOwner);
        Assert.True(WindowManager.instance.panels.economy.activeSelf);
        Assert.DoesNotContain(TestPlayer.Rows<BuildingAnalysisView>(buildings), r => r.building == farm);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AnOfferStillOpenAfterAQuickSaveAndLoadIsPaidForItsValueWhenAccepted()
    {
      StartWithASecondRegion();
      try
      {
        Player.humanPlayer.Get<LocalPlayerPurchaseOfferAgent>().DebugForceRandomOffer();
        TestPlayer.Run(2);
        int value = Window.offeredAmount;
        Assert.True(value > 0);
        // The player closes the window, quick-saves and quick-loads, and opens the offer again from the HUD's button.
        TestPlayer.ClickButton(Window, "Close");
        SavegameTests.PressKey("QuickSave");
        SavegameStorage.WaitSavingCompleted();
        World played = World.instance;
        SavegameTests.PressKey("QuickLoad");
        SavegameTests.WaitForGame(played);
        Transform reopen = Window.transform.parent.Find("PermitPurchaseOfferButton");
        Assert.True(TestPlayer.Run(60, () => reopen.GetComponentsInChildren<UnityEngine.UI.Button>().Any()));
        TestPlayer.ClickButton(reopen, "Open");
        Assert.Equal(value, Window.offeredAmount);
        double money = TestPlayer.Money(Player.humanPlayer);

        TestPlayer.ClickButton(Window, "AcceptOffer");
        TestPlayer.Run(2);
        Assert.Equal(money + value, TestPlayer.Money(Player.humanPlayer));
      }
      finally
      {
        Engine.Reset();
        System.IO.File.Delete(SavegameStorage.GetSavegamePath("Quicksave"));
      }
    }

    [Fact]
    public void ARejectedOfferChangesNothingAndAnUnansweredOneIsRejectedAfterItsDays()
    {
      Region region = StartWithASecondRegion();
      try
      {
        var offers = Player.humanPlayer.Get<LocalPlayerPurchaseOfferAgent>();
        double money = TestPlayer.Money(Player.humanPlayer);

        offers.DebugForceRandomOffer();
        TestPlayer.Run(2);
        TestPlayer.ClickButton(Window, "RejectOffer");
        TestPlayer.Run(2);
        Assert.False(Window.isOpen);
        Assert.False(offers.HasOffer());
        Assert.Same(Player.humanPlayer, PermitManager.instance.GetPermitOwner(region));
        Assert.Equal(money, TestPlayer.Money(Player.humanPlayer));

        // Left open, the offer lapses at the end of its last day.
        offers.DebugForceRandomOffer();
        TestPlayer.Run(2);
        Assert.True(Window.isOpen);
        TestPlayer.Speed(2);
        GameDate start = TimeManager.instance.today;
        Assert.True(TestPlayer.Run(20000, () => !Window.isOpen));
        Assert.Equal(offers.autoRejectAfterDays, TimeManager.instance.today.CountDays() - start.CountDays());
        Assert.Same(Player.humanPlayer, PermitManager.instance.GetPermitOwner(region));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AnOfferMadeFromTheRegionTabForACompetitorsRegionBuysItWhenTheCompetitorAccepts()
    {
      TestPlayer.StartGame(ai: 1);
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        Assert.True(TestPlayer.Until(() => ai.hqBuilt));
        // A region of the competitor's besides its headquarters', as a won permit auction gives it.
        Region region = RegionManager.instance.regions.First(r => r.regionalBuilding && PermitManager.instance.GetPermitOwner(r) == null);
        PermitManager.instance.GrantPermitToActor(region, null, ai);
        // The competitor lays the region out in its zones (a search on the game's threads) before it is offered for it.
        Assert.True(TestPlayer.Until(() => ai.zones.TryGetZonesIfReady(region, out _)));
        double money = TestPlayer.Money(Player.humanPlayer), aiMoney = TestPlayer.Money(ai);

        GameObject tab = PlayedGame.OpenTab(region.regionalBuilding, "Region");
        int value = (int)tab.GetComponent<RegionTabViewModel>().permitPurchaseCost;
        Assert.True(value > 0);
        Assert.True(TestPlayer.Run(100, () => tab.transform.Find("Purchase").gameObject.activeSelf));
        TestPlayer.ClickButton(tab.transform, "MakePermitPurchaseOffer");

        Assert.Same(Player.humanPlayer, PermitManager.instance.GetPermitOwner(region));
        Assert.Equal(money - value, TestPlayer.Money(Player.humanPlayer));
        Assert.Equal(aiMoney + value, TestPlayer.Money(ai));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
