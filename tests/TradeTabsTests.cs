using System.Linq;
using UnityEngine;
using Xunit;
using Console = DevConsole.Console;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The building panel's tabs of trade and storage, opened by clicking the building: a shop's products, a town hall's
  /// town, a warehouse's dispatches and pull mode, a building's stored goods.
  /// </summary>
  public class TradeTabsTests
  {
    [Fact]
    public void AShopsTabShowsWhatItsProductsSellForAndTheStockThatTheTownBuys()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        SettlementBase town = SettlementManager.instance.settlements.First();
        Shop shop = town.buildings.shops.Single();
        shop.storage.Put(bread, 10, Player.humanPlayer);

        GameObject tab = PlayedGame.OpenTab(shop.building, "Shop");
        Engine.Step();
        ShopProductViewModel row = TestPlayer.Rows<ShopProductViewModel>(tab.transform).Single(r => r.product == bread);
        Assert.Equal(10, row.storedByPlayer);
        Assert.Equal(30, row.storageCapacity);
        Assert.True(row.demand > 0);
        Assert.Equal(Currency.ToString(shop.GetPrice(bread, Player.humanPlayer)), row.priceString);
        // The town buys from the shop: the row shows what is left.
        PlayedGame.RunDays(town.config.growth.consumeProductsInterval + 1);
        Assert.InRange(row.storedByPlayer, 0, 9);
        Assert.Equal(shop.storage.Count(bread), row.storedByPlayer);
        // A product's click opens the recipe book at it.
        TestPlayer.ClickRow(tab.transform, row);
        Assert.Equal("Bread", RecipeBookUI.instance.recipeUi.recipe.name);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ATownHallsTownTabShowsTheTownsGrowthTheGoodsItWantsAndTheCampaignThePlayerWon()
    {
      TestPlayer.StartGame();
      try
      {
        SettlementBase town = SettlementManager.instance.settlements.First(s => s.advancement.canAdvance);
        TestPlayer.PlaceHq(town.region);
        Assert.True(Console.ExecuteCommand("advance_town " + town.settlementName));
        var tab = PlayedGame.OpenTab(town.region.regionalBuilding, "Town").GetComponent<SettlementUiViewModel>();
        Assert.Equal(town.population, tab.population);
        // The town has bought no goods yet: it stagnates.
        Assert.Equal(tab.stagnatingText, tab.prosperity);
        Assert.Equal("Bread", tab.seekedProduct.Single().productName);
        Assert.False(tab.isPrAndMarketingEventActive);
        Engine.Step();
        Assert.False(tab.transform.Find("Event").gameObject.activeSelf);

        // The town auctions an advertising campaign; the player's bid wins it, and the tab shows it.
        Assert.True(Console.ExecuteCommand("trigger_pr_event AdvertisingAuction"));
        Auction auction = AuctionsManager.instance.currentAuction;
        TestPlayer.ClickButton(AuctionUIPanel.instance, "MakeBid");
        TestPlayer.Speed(2);
        for (int i = 0; i < 3000 && AuctionsManager.instance.currentAuction == auction; i++) Engine.Step();
        SettlementBase winner = (SettlementBase)auction.auctioner;
        tab = PlayedGame.OpenTab(winner.region.regionalBuilding, "Town").GetComponent<SettlementUiViewModel>();
        Assert.True(tab.isPrAndMarketingEventActive);
        Assert.True(tab.isPrAndMarketingEventForPlayer);
        Assert.StartsWith(winner.region.regionName + " spreads the word", tab.prAndMarketingEventDescription);
        Assert.True(tab.transform.Find("Event").gameObject.activeSelf);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AWarehousesDispatchTabListsItsClientsAndItsPullModeStopsAndRestartsWhatTheyTake()
    {
      PlayedGame.NewGame();
      LoggedErrors errors = null;
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        int town = SettlementManager.instance.settlements.First().region.center;
        Building warehouse = PlayedGame.Place("Warehouse", town);
        Building mill = PlayedGame.Place("Mill", town);
        warehouse.storage.Put(wheat, 10, Player.humanPlayer);

        errors = new LoggedErrors();
        GameObject tab = PlayedGame.OpenTab(warehouse, "Dispatch");
        Engine.Step();
        WarehouseDispatchViewModel Row(string section) =>
          TestPlayer.Rows<WarehouseDispatchViewModel>(tab.transform.Find(section)).Single(d => d.targetBuilding == mill);
        // The mill brings its flour and takes its wheat, among the factories.
        Assert.Equal("Flour", Row("PUSH").productName);
        Assert.Contains(Row("PULL"), tab.GetComponentsInChildren<WarehouseUIViewModel>().Single(v => v.dispatchType == Warehouse.Operation.PULL)
          .dispatchCategories.Single(c => c.categoryType == DispatchCategoryType.Factories).dispatches);
        Assert.True(Row("PULL").enabled);
        // The pointer over the row shows its transport's line.
        var hover = tab.GetComponentsInChildren<UI.ShowTransportLineOnHover>().Single(h => h.warehouseDispatchViewModel == Row("PULL"));
        hover.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.True(TransportVisualizationManager.instance.visible);
        hover.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.False(TransportVisualizationManager.instance.visible);

        // The player turns the pull mode off: the mill gets none of the wheat.
        ClickPullMode(tab, "Off");
        Assert.Equal(Warehouse.AwhPullMode.ALL_OFF, warehouse.GetComponent<Warehouse>().awhPullMode);
        Engine.Step();
        Assert.False(Row("PULL").enabled);
        PlayedGame.RunDays(5);
        Assert.Equal(10, warehouse.storage.Count(wheat));

        // Equally again: the mill's trucks fetch the wheat.
        ClickPullMode(tab, "Equally");
        Assert.True(PlayedGame.RunUntil(() => warehouse.storage.Count(wheat) < 10));
        Assert.Empty(errors);
      }
      finally
      {
        errors?.Dispose();
        Engine.Reset();
      }
    }

    [Fact]
    public void ABuildingsStorageTabDumpsAGoodAndSendsAnotherToTheClosestWarehouse()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var flour = PlayedGame.Asset<ProductDefinition>("Flour");
        int town = SettlementManager.instance.settlements.First().region.center;
        Building warehouse = PlayedGame.Place("Warehouse", town);
        Building mill = PlayedGame.Place("Mill", town);
        // The mill's goods go where the player sends them, not to the warehouse by itself.
        TestPlayer.ClickButton(PlayedGame.OpenTab(mill, "Destinations").transform, "ToggleAutoWarehouseMode");
        mill.storage.Put(wheat, 4, Player.humanPlayer);
        mill.storage.Put(flour, 6, Player.humanPlayer);

        GameObject tab = PlayedGame.OpenTab(mill, "Storage");
        Engine.Step();
        ProductStorageUIView.ProductUIViewModel Row(ProductDefinition product) =>
          TestPlayer.Rows<ProductStorageUIView.ProductUIViewModel>(tab.transform).Single(r => r.product == product);
        Assert.Equal(6, Row(flour).amount);
        TestPlayer.ClickRow(tab.transform, Row(wheat), "Dump");
        Assert.Equal(0, mill.storage.Count(wheat));

        // Once the mill's road to the warehouse is found (a search on the game's threads), the flour goes there.
        Assert.True(TestPlayer.Until(() => mill.GetComponent<BuildingTransportManager>().HasPath(warehouse.logistics, ConnectivityNetworks.Road)));
        TestPlayer.ClickRow(tab.transform, Row(flour), "SendToWarehouse");
        Assert.True(PlayedGame.RunUntil(() => warehouse.storage.Count(flour) == 6));
        Assert.Equal(0, mill.storage.Count(flour));

        // Picking a destination for a good: the destinations tab opens with a free slot set to it and the list to pick from.
        mill.storage.Put(flour, 2, Player.humanPlayer);
        tab = PlayedGame.OpenTab(mill, "Storage");
        Engine.Step();
        TestPlayer.ClickRow(tab.transform, Row(flour), "PickDestination");
        var destinations = mill.GetComponent<OpenContextBasedUIOnClick>().alreadyExistingUI.GetComponentInChildren<DestinationsPanelViewModel>();
        Assert.Same(flour, destinations.selectedSlot.product);
        Assert.True(destinations.destinationSelectionPopupVisible);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>Clicks the option of the given name among the pull modes of the warehouse's dispatch tab.</summary>
    static void ClickPullMode(GameObject tab, string mode) =>
      TestPlayer.ClickRow(tab.transform, TestPlayer.Rows<WarehouseUIViewModel.AWHPullModeOption>(tab.transform).Single(o => o.name == mode));
  }
}
