using System.Linq;
using UI.DataBindings;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The screens that the HUD's toolbar opens: the State's market, the towns' shops, the production overview, the help
  /// panel and a running scenario's panel, each with what the running game gives it, as the player clicks their rows.
  /// </summary>
  public class ToolbarScreensTests
  {
    [Fact]
    public void TheStatesMarketListsTheGlobalMarketsPricesOfTheCategoryThePlayerPicks()
    {
      TestPlayer.StartGame();
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Run(30);
        using (var errors = new LoggedErrors())
        {
          TestPlayer.Toolbar("StateTradePanelButton");
          var market = Object.FindObjectOfType<StateTradeProductsPanelUI>();
          TestPlayer.ClickRow(market, TestPlayer.Rows<StateTradeProductsPanelUI.CategoryViewModel>(market).Single(c => c.categoryName == "Food"));
          TestPlayer.Run(30);
          GlobalMarketProductViewModel[] rows = TestPlayer.Rows<GlobalMarketProductViewModel>(market);
          Assert.Equal(new[] { "Bread", "Flour" }, rows.Select(r => r.productName).OrderBy(n => n));
          foreach (GlobalMarketProductViewModel row in rows)
          {
            Assert.True(row.price > 0);
            Assert.Equal(GlobalMarket.instance.GetPricingInfo(row.product).price, row.price);
          }
          Assert.Empty(errors);
        }
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheShopsOverviewListsEveryTownAndTheShopsOfTheTownThePlayerPicks()
    {
      TestPlayer.StartGame();
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Run(30);
        using (var errors = new LoggedErrors())
        {
          TestPlayer.Toolbar("ShopsOverviewButton");
          var shops = Object.FindObjectOfType<ShopsOverviewUIView>();
          TestPlayer.Run(30);
          SettlementSideBarCategory[] towns = TestPlayer.Rows<SettlementSideBarCategory>(shops);
          Assert.Equal(SettlementManager.instance.settlements.Select(s => s.settlementName), towns.Select(t => t.elementName));
          SettlementBase town = SettlementManager.instance.settlements.First(s => s.buildings.shops.Count > 0);
          TestPlayer.ClickRow(shops, towns.Single(t => t.elementName == town.settlementName));
          TestPlayer.Run(30);
          Assert.Equal(town.buildings.shops, TestPlayer.Rows<Shop>(shops));
          Assert.Empty(errors);
        }
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheProductionOverviewShowsWhatAFarmGrewItsValueAndTheFarmsUpkeep()
    {
      PlayedGame.NewGame();
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        Building farm = PlayedGame.Place("WheatFarm", SettlementManager.instance.settlements.First().region.center);
        PlayedGame.Place("WheatField", farm.tile, farm);
        PlayedGame.Place("WheatField", farm.tile, farm);
        GameDate start = TimeManager.instance.today;
        PlayedGame.RunDays(40);
        using (var errors = new LoggedErrors())
        {
          TestPlayer.Toolbar("ProductionPanelButton");
          Assert.True(WindowManager.instance.panels.economy.activeSelf);
          var products = Object.FindObjectOfType<ProductInfoUIView>();
          TestPlayer.Run(30);
          // The products half opens on its first category, with all its products.
          Assert.Equal(new[] { "Iron Ore", "Coal" }, TestPlayer.Rows<ProductAnalysisView>(products).Select(r => r.productName));
          ProductionUICategory Category(string name) => TestPlayer.Rows<ProductionUICategory>(products).Single(c => c.name == name);
          TestPlayer.ClickButton(products, "TimeFilterLifetime");
          TestPlayer.ClickRow(products, Category("Crops"));
          TestPlayer.Run(30);
          // The products half: the farm's crop (two fields of 4) over the game's lifetime, and what growing it cost.
          Assert.True(products.isLifetimeFilterSelected);
          ProductAnalysisView wheat = TestPlayer.Rows<ProductAnalysisView>(products).Single();
          Assert.Equal("Wheat", wheat.productName);
          Assert.Equal(8, wheat.producedAmount);
          Assert.True(wheat.productionCost > 0);

          // The buildings half, from the buildings' analysis: the farm's month of upkeep, what the player paid for it.
          var buildings = Object.FindObjectOfType<BuildingInfoUIView>();
          TestPlayer.ClickRow(buildings, Category("Farms"));
          TestPlayer.Run(30);
          BuildingAnalysisView[] rows = TestPlayer.Rows<BuildingAnalysisView>(buildings);
          Assert.Equal(3, rows.Length);
          BuildingAnalysisView farmRow = rows.Single(r => r.building == farm);
          double upkeep = PlayedGame.Expenses("Upkeep", start);
          Assert.True(upkeep > 0);
          Assert.Equal(Mathf.CeilToInt((float)upkeep), farmRow.lastMonthExpenses);
          Assert.InRange(farmRow.lastMonthEfficiency, 1, 100);

          // Months on, the lifetime figures still count every harvest since the first.
          PlayedGame.RunDays(60);
          Assert.Equal(farm.GetComponent<RecipeUser>().GetProducedInRange(wheat.definition, GameDate.MIN_DATE, TimeManager.instance.today), wheat.producedAmount);

          // The player leaves for the main menu with the screen open.
          MenuScreens.LeaveGame();
          Assert.True(TestPlayer.Run(600, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu"));
          Assert.Empty(errors);
        }
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheHelpPanelListsTheHelpTheAssistantOpensAndShowsTheEntryClicked()
    {
      SavegameTests.StartNewGame("42", new System.Collections.Generic.Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" }, { "Assistant", "On" } });
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Run(30);
        using (var errors = new LoggedErrors())
        {
          TestPlayer.Toolbar("HelpPanelButton");
          var help = Object.FindObjectOfType<HelpPanelViewModel>();
          TestPlayer.Run(30);
          // The assistant's first step opens the help on the map layers, under its category; none is selected yet.
          HelpPanelCategoryViewModel basics = Assert.Single(TestPlayer.Rows<HelpPanelCategoryViewModel>(help));
          Transform selected = help.transform.Find("SelectedEntries");
          Assert.Empty(TestPlayer.Rows<HelpPanelEntryViewModel>(selected));
          // A click on the entry shows its title and body; one on the category selects it.
          HelpPanelEntryViewModel clicked = Assert.Single(TestPlayer.Rows<HelpPanelEntryViewModel>(help));
          TestPlayer.ClickRow(help, clicked);
          TestPlayer.Run(30);
          Assert.Same(clicked.entry, Assert.Single(TestPlayer.Rows<HelpPanelEntryViewModel>(selected)).entry);
          Assert.Equal(clicked.body, Assert.Single(TestPlayer.Rows<HelpPanelEntryContentViewModel>(selected)).text);
          Assert.False(basics.isSelected);
          TestPlayer.ClickRow(help, basics);
          Assert.True(basics.isSelected);
          Assert.Empty(errors);
        }
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AScenariosPanelShowsItsObjectivesProgressItsEventsAndItsPropertiesInTheContentsLanguage()
    {
      string folder = System.IO.Path.GetDirectoryName(Application.dataPath), workingDirectory = System.Environment.CurrentDirectory;
      string mod = System.IO.Path.Combine(folder, "Mods", "ExportedScenarios");
      System.Environment.CurrentDirectory = folder;
      try
      {
        var (screen, entry) = CampaignAndTutorialTests.ExportAndRestart("hud-fortune", "Money", "2,500,000", new[] { "Road works", "Bread craze" });
        // The scenarios screen names the scenario's properties in the content's language.
        Assert.Equal(new[] { "Game", "Demolishing", "Bankruptcy", "Loans", "Starting money", "Prices", "Upkeep", "Terraforming" },
          screen.selectedScenarioProperties.Select(p => p.name));
        MenuScreens.Click(screen, "Play");
        SavegameTests.WaitForGame(null);
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TestPlayer.Run(30);
        using (var errors = new LoggedErrors())
        {
          TestPlayer.Toolbar("ScenarioPanelButton");
          PlayedGame.RunDays(1);
          var panel = Object.FindObjectOfType<ScenarioPanelViewModel>();
          ScenarioComponentEntryUIView objective = TestPlayer.Rows<ScenarioComponentEntryUIView>(panel).Single(r => r.description.StartsWith("Reach"));
          // The company's value (its starting money) is 80% of the objective's, with the deadline's days running out.
          Assert.Equal("Reach a company value of 2,500,000", objective.description);
          Assert.Equal("2,000,000 of 2,500,000", objective.status);
          Assert.Equal(ScenarioManager.instance.GetProgress(0), objective.progress);
          Assert.Equal(0.8f, objective.progress, 2);
          Assert.False(objective.completed);
          Assert.StartsWith("11 months", objective.constraintStatus);
          Assert.EndsWith("days left", objective.constraintStatus);
          Assert.Contains(TestPlayer.Rows<ScenarioPropertyUIView>(panel), p => p.name == "Demolishing" && p.value == "Enabled");
          // Its permanent events, under the events' category, in force from its start: bread sells dearer.
          Assert.Equal(new[] { "Money", "Events" }, TestPlayer.Rows<ScenarioCategoryUIView>(panel).Select(c => c.name));
          var events = panel.eventCategories.Single().elements;
          Assert.All(events, e => Assert.Contains(e, TestPlayer.Rows<ScenarioComponentEntryUIView>(panel)));
          Assert.Equal(new[] { "Bread craze", "Road works" }, events.Select(e => e.status));
          var bread = PlayedGame.Asset<ProductDefinition>("Bread");
          Assert.Equal(1.25f, GlobalMarket.instance.GetFinalPrice(bread, Player.humanPlayer) / GlobalMarket.instance.GetFinalPrice(bread), 3);
          // Money from the console meets the objective: the scenario ends with the panel open, and the player keeps
          // playing, then leaves for the main menu.
          Assert.True(DevConsole.Console.ExecuteCommand("smallloan 5000000"));
          TestPlayer.Speed(2);
          Assert.True(TestPlayer.Run(3 * 200, () => FullscreenPanelManager.instance.IsPanelOpen("ScenarioEnd")));
          Engine.Step();
          TestPlayer.ClickButton(Object.FindObjectOfType<ProjectAutomata.ScenarioEndPanel.ScenarioEndUIViewModel>(), "KeepPlaying");
          TestPlayer.Run(30);
          MenuScreens.LeaveGame();
          Assert.True(TestPlayer.Run(600, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu"));
          Assert.Empty(errors);
        }
      }
      finally
      {
        Engine.Reset();
        System.Environment.CurrentDirectory = workingDirectory;
        if (System.IO.Directory.Exists(mod)) System.IO.Directory.Delete(mod, true);
      }
    }
  }
}
