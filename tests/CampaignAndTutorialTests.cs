using System.Collections.Generic;
using System.Linq;
using Campaign;
using Host;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The assistant's campaign and the tutorial, started from the menu and followed through a running game.</summary>
  public class CampaignAndTutorialTests
  {
    [Fact]
    public void TheAssistantGuidesThePlayerStepByStepUntilItsCampaignIsComplete()
    {
      SavegameTests.StartNewGame("42", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" }, { "Assistant", "On" } });
      try
      {
        CampaignController campaign = CampaignController.instance;
        CampaignPanel panel = campaign.campaignPanel;
        Assert.True(campaign.campaignIsActive);
        Assert.Equal("Let's look at the map's pollution.", panel.currentStepDescription);
        // The panel's Close asks first; the question's No hides it, and the assistant goes on.
        TestPlayer.ClickButton(panel, "Close");
        Assert.True(panel.closeConfirmationPopup.activeSelf);
        TestPlayer.ClickButton(panel, "No");
        Assert.False(panel.closeConfirmationPopup.activeSelf);

        // Another overlay doesn't complete the step's objective; the one it asks for does, and the next step follows.
        TestPlayer.Overlay("traffic");
        CameraAndOverlaysTests.StepSeconds(3f);
        Assert.Equal("Let's look at the map's pollution.", panel.currentStepDescription);
        TestPlayer.Overlay("pollution");
        CameraAndOverlaysTests.StepSeconds(1f);
        Assert.True(panel.entries.Single().objective.isCompleted);
        CameraAndOverlaysTests.StepSeconds(2f);
        Assert.Equal("Let's look at the map's traffic.", panel.currentStepDescription);

        // The last step's objective completes the campaign: its panel goes and the help is all open.
        TestPlayer.Overlay("traffic");
        CameraAndOverlaysTests.StepSeconds(3f);
        Assert.False(campaign.campaignIsActive);
        Assert.False(campaign.campaignCanvas.activeSelf);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ATutorialStartedFromTheMenuRunsItsStepsAndObjectivesToItsEnd()
    {
      HostStartTests.Start(600);
      // The second town was exported without its config: the import gives it one that applies to its type.
      HostContent.tutorial.worldData.regions[1].config = null;
      var warnings = new List<string>();
      Application.LogCallback log = (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
      Application.logMessageReceived += log;
      MenuScreens.Click(MainMenu.instance.tutorials[0].name);
      SavegameTests.WaitForGame(null);
      Application.logMessageReceived -= log;
      try
      {
        Assert.DoesNotContain(warnings, w => w.Contains("reverting to global"));
        TutorialManager tutorial = TutorialManager.instance;
        Assert.True(tutorial.isTutorialActive);
        Assert.Equal(HostContent.tutorial, tutorial.tutorial);
        Assert.Equal(0, AiPlayerManager.instance.aiPlayers.count);
        Assert.Equal("Welcome", tutorial.step.name);

        // The tutorial's panel opened with it. The welcome has no objective: the player reads it and presses Next.
        TutorialViewModel panel = Resources.FindObjectsOfTypeAll<TutorialViewModel>().Single();
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.Equal("Welcome! Press Next to begin.", panel.stepDescription);
        Assert.True(panel.nextButtonVisible);
        TestPlayer.ClickButton(panel, "Next");
        CameraAndOverlaysTests.StepSeconds(0.1f);
        Assert.Equal("Watch the calendar for a moment.", panel.stepDescription);
        Assert.False(panel.canAdvance);

        // Each step's objectives complete in turn and move the tutorial on: the wait, then the world event it shows.
        CameraAndOverlaysTests.StepSeconds(3f);
        Assert.Contains(Player.humanPlayer.worldEvents.GetActiveStaticEvents(), e => e.data.name == "RoadWorks");
        CameraAndOverlaysTests.StepSeconds(2f);
        Assert.Equal("Done", tutorial.step.name);
        Assert.True(tutorial.tutorialCompleted);

        // The map's towns stand with their town halls and people in houses, and live on from day to day.
        using (var errors = new LoggedErrors())
        {
          PlayedGame.RunDays(2);
          Assert.Empty(errors);
        }
        Assert.Equal(2, SettlementManager.instance.settlements.Count);
        foreach (SettlementBase town in SettlementManager.instance.settlements)
        {
          Assert.True(town.region.regionalBuilding.GetComponent<TownCenter>());
          Assert.InRange(town.population, 1, int.MaxValue);
          Assert.Contains(town.buildings, b => b.GetComponent<ResidentialBuilding>());
        }
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheScenarioEditorShowsTheObjectivesDescriptionWhileTheirListIsOpenAndNoneOnceItIsClosed()
    {
      try
      {
        HostStartTests.Start(600);
        GameObject screen = MenuScreens.Open(2);
        var description = screen.GetComponentInChildren<ScenarioOptionDescription>(true);
        ActionOptionUI objectives = MenuScreens.Row<ActionOptionUI>(screen, "Objectives");
        objectives.toggle.isOn = true;
        Assert.True(description.headline.gameObject.activeSelf);
        objectives.toggle.isOn = false;
        Assert.False(description.headline.gameObject.activeSelf);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>
    /// The player opens the menu's scenario editor, names the scenario, picks an objective (the company value, "Money", or
    /// a product) with its amount to reach within a year on a small map and starts the editor
    /// (ScenarioEditorGenerationOptions.StartGeneration); with world events, picks them among the scenario's events too
    /// (and the product of an event whose target is one at random).
    /// </summary>
    internal static void StartScenarioEditor(string id, string objective, string value, params string[] worldEvents)
    {
      GameObject screen = MenuScreens.Open(2);
      MenuScreens.Row<StringOptionUI>(screen, "Name").field.text = "Quick fortune";
      MenuScreens.Row<StringOptionUI>(screen, "Id").field.text = id;
      MenuScreens.Row<StringOptionUI>(screen, "Description").field.text = "Be worth more within a year.";
      MenuScreens.Row<ActionOptionUI>(screen, "Objectives").toggle.isOn = true;
      var objectives = screen.GetComponentInChildren<ScenarioObjectivesListViewUI>();
      for (int i = 0; i < 600 && !objectives.IsInitialized; i++) Engine.Step();
      // The objective's row, under its category unfolded: a click includes it; the amount typed, the deadline stepped down.
      ScenarioObjectivesListViewUI.ObjectiveCat category = objectives.categories.Single(c => c.objectiveEntries.Any(e => e.name == objective));
      if (category.minimized) MenuScreens.ClickRow(objectives, category);
      ScenarioObjectivesListViewUI.ObjectiveEntry picked = category.objectiveEntries.Single(e => e.name == objective);
      MenuScreens.ClickRow(objectives, picked);
      MenuScreens.Type(objectives, picked, "Amount", value);
      while (picked.time > 1) MenuScreens.ClickRow(objectives, picked, "DecreaseTime");
      if (worldEvents?.Length > 0)
      {
        MenuScreens.Row<ActionOptionUI>(screen, "Events").toggle.isOn = true;
        var events = screen.GetComponentInChildren<ScenarioEventsListViewUI>();
        for (int i = 0; i < 600 && !events.IsInitialized; i++) Engine.Step();
        foreach (string worldEvent in worldEvents)
        {
          // "Name: Product" also picks the product that the event's effect targets (else one at random) in its row's pick.
          string[] named = worldEvent.Split(':');
          ScenarioEventsListViewUI.ScenarioEventEntry entry = events.events.Single(e => e.name == named[0]);
          MenuScreens.ClickRow(events, entry);
          if (named.Length == 1) continue;
          MenuScreens.ClickRow(events, entry, "Targets");
          GenericSelectionTooltip pick = events.selectionTooltip;
          var product = GameData.instance.GetAsset<ProductDefinition>(named[1].Trim());
          MenuScreens.ClickRow(pick, pick.currentCategories.Single(c => c.category == product.category.TopLevelCategory()));
          MenuScreens.ClickRow(pick, pick.currentProducts.Single(p => p.obj == product));
        }
      }
      TestPlayer.ClickButton(screen.transform, "NextCategory");
      MenuScreens.Choose(screen, "Map size", "128");
      MenuScreens.Click(screen.transform, "Start");
      SavegameTests.WaitForGame(null);
    }

    /// <summary>
    /// Makes a scenario in the editor (as StartScenarioEditor) and exports it to the player's mods; the caller may then
    /// look at the editor and its open dialog (exported). At the next start (the settings kept), the scenarios screen
    /// shows it selected.
    /// </summary>
    internal static (ScenarioLoadUIViewModel screen, ScenarioLoadUIViewModel.ScenarionUIEntry entry) ExportAndRestart(
      string id, string objective, string value, string[] worldEvents = null, System.Action<ScenarioEditorViewModel> exported = null)
    {
      HostStartTests.Start(600);
      StartScenarioEditor(id, objective, value, worldEvents);
      var editor = Object.FindObjectOfType<ScenarioEditorViewModel>();
      Assert.True(TestPlayer.Run(60, () => Object.FindObjectOfType<MainUI>().transform.Find("ScenarioEditor").gameObject.activeSelf));
      TestPlayer.ClickButton(Object.FindObjectOfType<MainUI>(), "ExportMap");
      exported?.Invoke(editor);
      return Restart();
    }

    /// <summary>The next start (the settings kept): the scenarios screen shows the exported scenario selected.</summary>
    static (ScenarioLoadUIViewModel screen, ScenarioLoadUIViewModel.ScenarionUIEntry entry) Restart()
    {
      HostStartTests.Start(600, keepSettings: true);
      var screen = MenuScreens.Open(1).GetComponent<ScenarioLoadUIViewModel>();
      ScenarioLoadUIViewModel.ScenarionUIEntry entry = screen.categories.SelectMany(c => c.scenarios).Single();
      MenuScreens.ClickRow(screen, entry);
      return (screen, entry);
    }

    [Fact]
    public void AScenarioMadeInTheEditorIsExportedAsAModThatTheScenariosScreenLoadsAndPlays()
    {
      // The game runs from its folder, where the player's mods are.
      string folder = System.IO.Path.GetDirectoryName(Application.dataPath), workingDirectory = System.Environment.CurrentDirectory;
      string mod = System.IO.Path.Combine(folder, "Mods", "ExportedScenarios");
      System.Environment.CurrentDirectory = folder;
      try
      {
        var (screen, entry) = ExportAndRestart("quick-fortune", "Money", "2,500,000", exported: editor =>
        {
          Assert.True(ScenarioManager.instance.isEditing);
          // The game offers to restart, in the content's language; the player closes it and starts it again.
          Assert.Equal("Scenario exported", editor.dialog.headlineText.text);
          Assert.Equal("Restart", editor.dialog.option1Text.text);
          TestPlayer.ClickButton(editor.dialog, "Option2");
        });
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(mod, "desc.json")));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(mod, "content", "Quick_fortune-quick-fortune.json")));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(mod, "content", "Quick_fortune-quick-fortune.save")));

        Assert.Equal("Quick fortune", entry.name);
        Assert.True(entry.isValid);
        // Selected, it shows its objective with its deadline on the objectives tab, and its properties on the other.
        ScenarioComponentEntryUIView objective = screen.selectedObjectiveCategories.Single().elements.Single();
        MenuScreens.ShownRow(screen, objective);
        Assert.Equal("Within 1 year", objective.constraintStatus);
        MenuScreens.Click(screen, "PropertiesTab");
        MenuScreens.ShownRow(screen, screen.selectedScenarioProperties.First());
        var errors = new LoggedErrors();
        MenuScreens.Click(screen, "Play");
        SavegameTests.WaitForGame(null);
        errors.Dispose();

        // The scenario is played, not edited, on the exported map, with the money the editor set (its starting loan);
        // its objective (a company value of 2.5M) isn't met, and its year has begun to run out.
        ScenarioManager scenario = ScenarioManager.instance;
        Assert.Empty(errors);
        Assert.Equal(2000000, MoneyManager.instance.GetBalance(Player.humanPlayer.money), 0);
        Assert.True(World.instance.isLoadedFromSavegame);
        Assert.False(scenario.isEditing);
        Assert.True(scenario.isScenarioActive);
        Assert.Equal(1, scenario.ObjectivesCount);
        PlayedGame.RunDays(1);
        Assert.False(scenario.IsCompleted(0));
        Assert.Equal(0.8f, scenario.GetProgress(0), 2);
        Assert.False(scenario.hasScenarioFailed);
        Assert.InRange(scenario.GetConstraintProgress(0), 0.001f, 0.01f);
        // Money from the console lifts the company's value over the objective's: the scenario's end screen shows the
        // objective reached over the paused game; the player may keep playing.
        Assert.True(DevConsole.Console.ExecuteCommand("smallloan 5000000"));
        TestPlayer.Speed(2);
        var end = Object.FindObjectOfType<ProjectAutomata.ScenarioEndPanel.ScenarioEndUIViewModel>();
        Assert.True(TestPlayer.Run(3 * 200, () => FullscreenPanelManager.instance.IsPanelOpen("ScenarioEnd")));
        Engine.Step();
        Assert.True(end.scenarioPanel.activeInHierarchy);
        Assert.False(end.failedScenario);
        Assert.True(end.objectiveCategories.Single().elements.Single().completed);
        Assert.True(SpeedControls.instance.isPaused);
        // While the end screen shows, the quick-save key saves nothing.
        SavegameTests.PressKey("QuickSave");
        SavegameStorage.WaitSavingCompleted();
        Assert.False(SavegameStorage.SavegameExists("Quicksave"));
        TestPlayer.ClickButton(end, "KeepPlaying");
        Assert.False(end.scenarioPanel.activeInHierarchy);

        // The player quick-saves the scenario with its objective met and quick-loads it: the scenario goes on, its
        // objective and deadline read again (the game tells completion anew once the world is ready).
        errors = new LoggedErrors();
        GameDate completedOn = scenario.GetCompletionTime(0);
        SavegameTests.PressKey("QuickSave");
        SavegameStorage.WaitSavingCompleted();
        World played = World.instance;
        SavegameTests.PressKey("QuickLoad");
        SavegameTests.WaitForGame(played);
        // The objective met before the save is still met, on its day, once loaded.
        Assert.True(ScenarioManager.instance.IsCompleted(0));
        Assert.Equal(completedOn, ScenarioManager.instance.GetCompletionTime(0));
        TestPlayer.Run(120);
        errors.Dispose();
        Assert.Empty(errors);
        Assert.True(World.instance.isLoadedFromSavegame);
        Assert.Equal(scenario.scenario.name, ScenarioManager.instance.scenario.name);
        Assert.True(ScenarioManager.instance.isScenarioActive);
        Assert.InRange(ScenarioManager.instance.GetConstraintProgress(0), 0.001f, 0.1f);
      }
      finally
      {
        Engine.Reset();
        System.Environment.CurrentDirectory = workingDirectory;
        if (System.IO.Directory.Exists(mod)) System.IO.Directory.Delete(mod, true);
        System.IO.File.Delete(SavegameStorage.GetSavegamePath("Quicksave"));
      }
    }

    [Fact]
    public void AnExportedProductScenarioLoadsAfterTheGamesDataAlsoOnceAnOrderIsSavedAndCountsEachDaysOutputOnceAlsoAcrossASaveAndALoad()
    {
      string folder = System.IO.Path.GetDirectoryName(Application.dataPath), workingDirectory = System.Environment.CurrentDirectory;
      string mod = System.IO.Path.Combine(folder, "Mods", "ExportedScenarios");
      System.Environment.CurrentDirectory = folder;
      try
      {
        // The player saves a load order in the mod manager that puts the exported scenarios ahead of the game's data:
        // at the next start the game's data still loads first, and the scenario names a known product.
        ExportAndRestart("wheat-farm", "Wheat", "10", new[] { "Market boom: Flour" });
        var manager = MenuScreens.Open((int)MainMenu.ViewId.MOD_MANAGER).GetComponent<ModManagerViewModel>();
        MenuScreens.ClickRow(manager, manager.mods.Single(m => m.name == "Base"), "Down");
        var (screen, entry) = Restart();
        Assert.True(entry.isValid, entry.description);
        Assert.Equal("Make 10 Wheat", screen.selectedObjectiveCategories.Single().elements.Single().description);
        MenuScreens.Click(screen, "Play");
        SavegameTests.WaitForGame(null);
        // The scenario's market boom raises the price of the product picked for it.
        StaticWorldEvent boom = Player.humanPlayer.worldEvents.GetActiveStaticEvents().Single(e => e.data.name == "MarketBoom");
        Assert.Equal("Flour", boom.effects.Single().products.Single().name);

        // A wheat farm's harvest counts once towards the objective, also when the player quick-saves the day after a
        // harvest and quick-loads.
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        PermitManager.instance.GrantAllPermitsToPlayer();
        Building farm = PlayedGame.Place("WheatFarm", SettlementManager.instance.settlements.First().region.center);
        PlayedGame.Place("WheatField", farm.tile, farm);
        PlayedGame.Place("WheatField", farm.tile, farm);
        int Made(GameDate from) => Player.humanPlayer.buildings.recipeUsers.Sum(r => r.GetProducedInRange(PlayedGame.Asset<ProductDefinition>("Wheat"), from, TimeManager.instance.today));
        bool loaded = false;
        // (Played day by day: a completed scenario's end screen pauses the game.)
        for (int day = 0; day < 45 && !ScenarioManager.instance.IsCompleted(0); day++)
        {
          PlayedGame.RunDays(1);
          if (loaded || Made(TimeManager.instance.today.AddDays(-1)) == Made(TimeManager.instance.today)) continue;
          SavegameTests.PressKey("QuickSave");
          SavegameStorage.WaitSavingCompleted();
          World played = World.instance;
          SavegameTests.PressKey("QuickLoad");
          SavegameTests.WaitForGame(played);
          loaded = true;
        }
        Assert.True(loaded);
        int made = Made(GameDate.MIN_DATE);
        Assert.InRange(made, 1, 9);
        // (A day counted twice may meet the objective, which ends the scenario.)
        Assert.True(ScenarioManager.instance.isScenarioActive);
        Assert.Equal(made / 10f, ScenarioManager.instance.GetProgress(0));
        Assert.False(ScenarioManager.instance.IsCompleted(0));
      }
      finally
      {
        Engine.Reset();
        System.Environment.CurrentDirectory = workingDirectory;
        if (System.IO.Directory.Exists(mod)) System.IO.Directory.Delete(mod, true);
        System.IO.File.Delete(SavegameStorage.GetSavegamePath("Quicksave"));
      }
    }
  }
}
