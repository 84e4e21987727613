/*
 * Drives a running game's panels the way a player would, through button and row clicks, console
 * commands and pointer events, and checks what each panel shows and what it changes in the game's
 * managers. Each test builds its own game with TestPlayer.StartGame, PlayedGame.NewGame or
 * SavegameTests.StartNewGame and calls Engine.Reset in a finally block, so no world state carries
 * over to the next test. The helpers Figure, Demand and Pick read a budget screen's aggregated
 * entries, sum the shops' logged demand, and wait for a budget row before clicking it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Console = DevConsole.Console;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The windows of a running game that the player opens: a town hall's region and advancement tabs, the budget screens,
  /// the query tool, screenshots, the pause menu's bug report form, a panel whose building is demolished, and the panels
  /// of a house and a depot.
  /// </summary>
  public class GamePanelsTests
  {
    [Fact]
    public void ATownHallsRegionTabShowsTheRegionsWorthAndStartsTheAuctionOfItsPermit()
    {
      TestPlayer.StartGame();
      try
      {
        Region home = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        // Picks any region with a regional building other than the headquarters' own; First throws
        // if there is none.
        Region region = RegionManager.instance.regions.First(r => r.regionalBuilding && r != home);
        PermitType permit = PermitManager.instance.fullPermit;

        var tab = PlayedGame.OpenTab(region.regionalBuilding, "Region").GetComponent<RegionTabViewModel>();
        Assert.Same(region, tab.region);
        // The worth is compared as the displayed string, so it matches the permit cost only after
        // Currency.ToString formatting.
        Assert.Equal(Currency.ToString(PermitManager.instance.GetPermitCost(region, permit)), tab.regionWorth);
        Assert.True(tab.startAuctionUiVisible);
        // The two asserts after this click check both the manager's auction record and the tab's
        // switch to its already-auctioned state.
        TestPlayer.ClickButton(tab, "AuctionPermit");

        Assert.True(AuctionsManager.instance.HasPermitAuction(region, permit));
        Assert.True(tab.permitAlreadyAuctionedUiVisible);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AnAdvancingTownsContractIsPaidOffFromItsTownHallsAdvancementTab()
    {
      TestPlayer.StartGame();
      try
      {
        // First throws if no town can advance, so the test depends on the new game having at least
        // one such town.
        SettlementBase town = SettlementManager.instance.settlements.First(s => s.advancement.canAdvance);
        TestPlayer.PlaceHq(town.region);
        // The developer console starts the advancement that the town's growth would, accepted by the permit's owner.
        Assert.True(Console.ExecuteCommand("advance_town " + town.settlementName));
        Assert.True(town.advancement.isAdvancing);

        var tab = PlayedGame.OpenTab(town.region.regionalBuilding, "Advancement").GetComponent<SettlementAdvancementUIView>();
        ContractUIView contract = tab.contracts.Single();
        Assert.Equal("Bread", contract.productName);
        Assert.True(contract.canPayOut);
        double money = TestPlayer.Money(Player.humanPlayer);
        // The pay-off sum is read before the click, because the paid contract leaves the tab's
        // list afterwards.
        float payOff = ((AdvancementContract)contract.baseContract).payOutSum;
        Assert.True(payOff > 0);
        TestPlayer.ClickRow(tab, contract, "PayOutContract");

        // A precision of 0 rounds both balances to whole units before comparing them, so float
        // rounding in payOutSum cannot fail the check.
        Assert.Equal(money - payOff, TestPlayer.Money(Player.humanPlayer), 0);
        Assert.True(contract.baseContract.completed);
        Assert.Empty(tab.contracts);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheMoneyPanelAndTheTimeControlsShowOnceTheHeadquartersStandsAndTheTechTreeButtonOpensItsScreen()
    {
      TestPlayer.StartGame();
      try
      {
        MainUI main = Object.FindObjectOfType<MainUI>();
        Transform hud = main.transform.parent;
        // Both HUD checks come after the same Run(30), so the hidden and shown states are compared
        // after equal waits rather than on the first frame.
        TestPlayer.Run(30);
        Assert.False(hud.Find("SpeedControls").gameObject.activeSelf);
        Assert.False(hud.Find("MoneyOverview").gameObject.activeSelf);
        // This build's version has the bug reporter off.
        Assert.False(main.bugreporterToggleUiElement.activeSelf);
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Run(30);
        Assert.True(hud.Find("SpeedControls").gameObject.activeSelf);
        Assert.True(hud.Find("MoneyOverview").gameObject.activeSelf);

        TestPlayer.ClickButton(main, "TechTreeButton");
        Assert.True(FullscreenPanelManager.instance.IsPanelOpen("Tech Tree"));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheHeadquartersContractsTabListsTheAdvancingTownsContractsWhoseRowOpensTheTownHallAndAPaidOneLeavesItsView()
    {
      TestPlayer.StartGame();
      try
      {
        SettlementBase town = SettlementManager.instance.settlements.First(s => s.advancement.canAdvance);
        Building hq = TestPlayer.PlaceHq(town.region);
        Assert.True(Console.ExecuteCommand("advance_town " + town.settlementName));
        GameObject tab = PlayedGame.OpenTab(hq, "Contracts");
        // One step lets the newly opened Contracts tab fill its rows before they are read.
        Engine.Step();
        // This is a local function so that each call re-reads the tab's current rows; the final
        // check relies on that to see the paid row gone.
        ContractUIView[] Rows() => TestPlayer.Rows<ContractUIView>(tab.transform);
        ContractUIView row = Rows().Single();
        var contract = (AdvancementContract)row.baseContract;
        // The row text is the contract's amount followed by the product name.
        Assert.Equal($"{contract.amount} Bread", row.descriptionString);
        // The row's click opens the town hall's panel on its advancement tab.
        TestPlayer.ClickRow(tab.transform, row);
        // The opener on the regional building keeps the panel it created, which is how the town
        // hall panel opened by the row click is found.
        var hall = town.region.regionalBuilding.GetComponent<OpenContextBasedUIOnClick>().alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
        Assert.Equal("Advancement", hall.selectedModule.moduleName);
        double money = TestPlayer.Money(Player.humanPlayer);
        float payOff = contract.payOutSum;
        TestPlayer.ClickRow(tab.transform, row, "PayOutContract");
        // Thirty steps give the Contracts tab time to drop the paid row before Rows is read again.
        for (int i = 0; i < 30; i++) Engine.Step();
        Assert.Equal(money - payOff, TestPlayer.Money(Player.humanPlayer), 0);
        Assert.Empty(Rows());
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheProductAndSalesBudgetScreensNarrowTheirFiguresToTheRowsThePlayerPicks()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        SettlementBase town = SettlementManager.instance.settlements.First();
        Shop shop = town.buildings.shops.Single();
        // Ten bread owned by the human player go into the shop's storage, so the shop's sales
        // below count for that player.
        shop.storage.Put(bread, 10, Player.humanPlayer);
        GameDate start = TimeManager.instance.today;
        // Running one day past the town's consumption interval lets at least one consumption
        // interval pass, so the shop has a chance to sell from its storage.
        PlayedGame.RunDays(town.config.growth.consumeProductsInterval + 1);
        float sold = shop.GetSalesFigures(Player.humanPlayer, bread, start, TimeManager.instance.today);
        Assert.True(sold > 0);

        // The product screen: all products, then the raw category's (no shop sells them), then the food category's
        // bread, then the town's shop, whose demand is the shop's alone.
        // The player opens the budget panel from the toolbar, which shows once the headquarters stands (placed before
        // the days ran, as the time controls show only then).
        var products = EconomyTests.Budget<BudgetProductInfoViewModel>("ProductBudgetTab");
        // Sales are matched to one decimal place, while the demand sums are whole numbers and
        // compared exactly.
        Assert.Equal(sold, Figure(products, "Sales"), 1);
        // With nothing picked, the screen's demand must equal the bread demand summed over every
        // town's shops.
        Assert.Equal(Demand(SettlementManager.instance.settlements.SelectMany(s => s.buildings.shops), bread), Figure(products, "Demand"));
        Pick<BudgetProductInfoViewModel.BudgetProductCategoryViewModel>(products, c => c.name == "Raw");
        Assert.Equal(0, Figure(products, "Sales"));
        Pick<BudgetProductInfoViewModel.BudgetProductCategoryViewModel>(products, c => c.name == "Food");
        Pick<BudgetProductInfoViewModel.BudgetProductViewModel>(products, p => p.model == bread);
        Pick<BudgetProductInfoViewModel.BudgetShopViewModel>(products, s => s.model == shop);
        Assert.Equal(sold, Figure(products, "Sales"), 1);
        Assert.Equal(Demand(new[] { shop }, bread), Figure(products, "Demand"));

        // The sales screen: all towns, then another town (the player sold nothing there), then the town, its shop and
        // its bread.
        var sales = EconomyTests.Budget<TotalSalesViewModel>("SalesBudgetTab");
        Assert.Equal(sold, Figure(sales, "Sales"), 1);
        SettlementBase other = SettlementManager.instance.settlements.Last();
        Pick<TotalSalesViewModel.BudgetSettlementViewModel>(sales, s => s.model == other);
        Assert.Equal(0, Figure(sales, "Sales"));
        // The other town has no sales, yet its demand figure still reflects its shops' logged
        // bread demand.
        Assert.Equal(Demand(other.buildings.shops, bread), Figure(sales, "Demand"));
        Pick<TotalSalesViewModel.BudgetSettlementViewModel>(sales, s => s.model == town);
        Pick<TotalSalesViewModel.BudgetShopViewModel>(sales, s => s.model == shop);
        Pick<TotalSalesViewModel.BudgetProductViewModel>(sales, p => p.model == bread);
        Assert.Equal(sold, Figure(sales, "Sales"), 1);
        Assert.Equal(Demand(new[] { shop }, bread), Figure(sales, "Demand"));
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>The figure of the screen's first collection that the player reads (the last three months).</summary>
    static double Figure(BaseBudgetPanelScreen screen, string entry) =>
      screen.GetComponentInChildren<BudgetEntriesViewModel>().entries.First().entries.Single(e => e.name == entry).aggregatedData;

    /// <summary>The shops' demand for the product that they logged in the game.</summary>
    static int Demand(IEnumerable<Shop> shops, ProductDefinition product) =>
      shops.Sum(shop => shop.GetDemandRanged(product, GameDate.MIN_DATE, TimeManager.instance.today).Sum(day => day.amount));

    /// <summary>Clicks the screen's row of the item that the player picks, once the row shows.</summary>
    static void Pick<T>(BaseBudgetPanelScreen screen, System.Func<T, bool> item)
    {
      // Waits up to 60 runs for a matching row, since the rows after a pick may not show at once;
      // the test fails if none appears.
      Assert.True(TestPlayer.Run(60, () => TestPlayer.Rows<T>(screen).Any(item)));
      // Single throws if more than one row matches, so each predicate must pick out exactly one
      // item.
      TestPlayer.ClickRow(screen, TestPlayer.Rows<T>(screen).Single(item));
    }

    [Fact]
    public void TheQueryToolDescribesWhatLiesUnderThePointer()
    {
      PlayedGame.NewGame();
      try
      {
        QueryToolUI query = QueryToolUI.instance;
        Building shop = SettlementManager.instance.settlements.First().buildings.shops.Single().building;
        // The bar's commands wait for the headquarters.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        // The command opens the query tool window, which is checked before the pointer moves.
        TestPlayer.Command(ConstructionBarCommandBehaviour.START_QUERY_TOOL);
        Assert.True(query.window.activeSelf);
        TestPlayer.Point(shop.tile);
        // One step lets the tool read the tile under the pointer before its fields are checked.
        Engine.Step();

        Assert.Equal(shop.buildingName, query.currentInfoTile);
        Assert.Equal(shop.buildingName, query.parameters.Single(p => p.name == "Building name").value);
        Assert.Equal("Commercial", query.parameters.Single(p => p.name == "Building type").value);
        // Every parameter must have a matching representation in the window's list.
        Assert.Equal(query.parameters.Count, query.listLeaf.representations.Count);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ThePauseMenusBugReportFormRefusesAShortTitleAndSendsNothing()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        MainMenu.instance.Show();
        NavigationMenuUI navigation = MainMenu.instance.mainNavigation;
        // The bug report entry is found by its content holding a BugReporterUI rather than by a
        // fixed index; FindIndex returns -1 if no entry has one.
        int entry = System.Array.FindIndex(navigation.menu, e => e.content.Any(c => c.GetComponent<BugReporterUI>()));
        BugReporterUI form = MenuScreens.Select(navigation, entry).GetComponent<BugReporterUI>();
        Assert.True(form.gameObject.activeInHierarchy);

        // Only the title breaks a rule, at five characters, so the exact error text below names
        // the title rule alone.
        form.titleField.text = "Crash";
        form.nameField.text = "A patient tester";
        form.descriptionField.text = "The game stopped while I was placing a road.";
        TestPlayer.ClickButton(form, "Send");
        Engine.Step();

        Assert.True(form.responseErrorRect.gameObject.activeSelf);
        Assert.Equal("Invalid form data: 'Title' has to be at least 10 characters long", form.responseErrorText.text);
        // With no upload running and no success panel shown, the form was rejected before anything
        // was sent.
        Assert.False(form.isUploading);
        Assert.False(form.responseOkRect.gameObject.activeSelf);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ABuildingsOpenPanelGoesWithTheBuildingWhenThePlayerDemolishesIt()
    {
      TestPlayer.StartGame();
      // The value stays null until the logger is created, so the null-conditional dispose in
      // finally copes with a step that throws earlier.
      LoggedErrors errors = null;
      try
      {
        Region home = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        Building warehouse = PlayedGame.Place("Warehouse", home.center);
        PlayedGame.OpenTab(warehouse, "Destinations");
        ContextBasedUI panel = warehouse.GetComponent<OpenContextBasedUIOnClick>().alreadyExistingUI;
        TestPlayer.Run(2);
        // The logger is created only once the panel is open and two runs have passed, so it
        // captures errors from the demolition alone.
        errors = new LoggedErrors();
        // The player demolishes it with the panel open and confirms the refund.
        TestPlayer.Demolish(warehouse.tile, 5);
        // Unity's bool conversion is false for a destroyed object, so these asserts check that
        // both the building and its panel were destroyed.
        Assert.False(warehouse);
        Assert.False(panel);
        Assert.Empty(errors);
      }
      finally
      {
        errors?.Dispose();
        Engine.Reset();
      }
    }

    [Fact]
    public void ClickingATownsHouseOrAWarehousesAirfieldOpensItsBuildingPanel()
    {
      PlayedGame.NewGame();
      // The logger is created right after the new game, so the placements and both clicks fall
      // under the final error check.
      var errors = new LoggedErrors();
      try
      {
        Building house = BuildingManager.instance.buildingsList.First(b => b.prefab.name == "House");
        Building warehouse = PlayedGame.Place("Warehouse", SettlementManager.instance.settlements[0].region.center);
        // The airfield is placed on the warehouse's tile with the warehouse passed along, in the
        // same way the wheat fields are placed with their farm.
        Building airfield = PlayedGame.Place("Airfield", warehouse.tile, warehouse);
        foreach (Building building in new[] { house, airfield })
        {
          var opener = building.GetComponent<OpenContextBasedUIOnClick>();
          // A synthetic left-click event with no event system calls the opener directly, with no
          // raycast or input.
          opener.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
          // The panel the opener keeps must have a view model that points back to the clicked
          // building.
          Assert.Same(building, opener.alreadyExistingUI.GetComponent<BuildingPanelViewModel>().building);
        }
        Assert.Empty(errors);
      }
      finally
      {
        errors.Dispose();
        Engine.Reset();
      }
    }
  }
}
