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
    static void StepSeconds(float seconds)
    {
      for (int i = 0; i < seconds / Engine.stepSeconds; i++) Engine.Step();
    }

    [Fact]
    public void TheAssistantGuidesThePlayerStepByStepUntilItsCampaignIsComplete()
    {
      SavegameTests.StartNewGame("42", new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" }, { "Assistant", "On" } });
      try
      {
        CampaignController campaign = CampaignController.instance;
        CampaignPanel panel = campaign.campaignPanel;
        var layers = Object.FindObjectOfType<MapLayersUI>();
        Assert.True(campaign.campaignIsActive);
        Assert.Equal("Let's look at the map's pollution.", panel.currentStepDescription);

        // Another overlay doesn't complete the step's objective; the one it asks for does, and the next step follows.
        layers.overlays.Single(o => o.overlay.id == "traffic").Toggle();
        StepSeconds(3f);
        Assert.Equal("Let's look at the map's pollution.", panel.currentStepDescription);
        layers.overlays.Single(o => o.overlay.id == "pollution").Toggle();
        StepSeconds(1f);
        Assert.True(panel.entries.Single().objective.isCompleted);
        StepSeconds(2f);
        Assert.Equal("Let's look at the map's traffic.", panel.currentStepDescription);

        // The last step's objective completes the campaign: its panel goes and the help is all open.
        layers.overlays.Single(o => o.overlay.id == "traffic").Toggle();
        StepSeconds(3f);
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
      MainMenu.instance.StartTutorial(0);
      SavegameTests.WaitForGame(null);
      try
      {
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
        panel.Next();
        StepSeconds(0.1f);
        Assert.Equal("Watch the calendar for a moment.", panel.stepDescription);
        Assert.False(panel.canAdvance);

        // Each step's objectives complete in turn and move the tutorial on: the wait, then the world event it shows.
        StepSeconds(3f);
        Assert.Contains(Player.humanPlayer.worldEvents.GetActiveStaticEvents(), e => e.data.name == "RoadWorks");
        StepSeconds(2f);
        Assert.Equal("Done", tutorial.step.name);
        Assert.True(tutorial.tutorialCompleted);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>
    /// The scenario the editor's setup screen makes and starts (ScenarioEditorGenerationOptions.StartGeneration): a
    /// company value to reach within a month, on a new map.
    /// </summary>
    internal static void StartScenarioEditor(string id, double value)
    {
      GameData data = GameData.instance;
      GameModule module = GameModuleRepository.instance.currentModule;
      var scenario = ScriptableObject.CreateInstance<ScenarioDefinition>();
      scenario.name = scenario.id = id;
      scenario.gameModule = module;
      scenario.worldParameters = new WorldParameters
      {
        composition = module.standardComposition, seed = 42, size = 128, regionSize = 1f, regions = true, riverCount = 1,
        settlementNames = data.GetAsset<SettlementNameList>("DefaultSettlementNames"), aiNames = data.GetAsset<AiPlayerNameList>("DefaultCompanyNames")
      };
      scenario.difficultyParameters = new DifficultyParameters
      {
        loan = 2, prices = 1, upkeep = 1, dispatch = 1, eventChanceModifier = 1, pollutionIntensity = 1, pollutionFalloff = 1,
        resourceDifficultyIndex = 1, scoreModifier = 1, terraforming = true, traffic = true
      };
      scenario.scenarioParameters = new ScenarioParameters
      {
        scenarioName = "Quick fortune", scenarioDescription = "Be worth more within a month.",
        objectives = new[] { new ScenarioParameters.ObjectiveConstraintPair(data.GetAsset<ScenarioObjective>("ProfitObjective"), data.GetAsset<ScenarioConstraint>("TimeConstraint")) },
        constraints = new ScenarioConstraint[0], permanentEvents = new ScenarioWorldEvent[0], restrictedBuildings = new Building[0], restrictedTags = new BuildingTag[0]
      };
      scenario.scenarioData = new ScenarioData
      {
        objectivesData = new IScenarioObjectiveData[] { new ScenarioProfitObjective.Data(value) },
        constraintsData = new IScenarioConstraintData[] { new ScenarioTimeConstraint.Data(default(GamePeriod).AddMonths(1)) }
      };
      scenario.optionSelections = new List<KeyValuePair<string, int>>();
      WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceGenerate(module, scenario.worldParameters, scenario.difficultyParameters,
        new WGUserSpecification(module.standardComposition), scenario.optionSelections, scenario, scenarioEditorEnabled: true));
      MainMenu.instance.StartGame();
      SavegameTests.WaitForGame(null);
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
        HostStartTests.Start(600);
        StartScenarioEditor("quick-fortune", 2500000);
        Assert.True(ScenarioManager.instance.isEditing);
        var editor = Object.FindObjectOfType<ScenarioEditorViewModel>();
        editor.ExportMap();
        // The game offers to restart; the player closes it and starts it again.
        editor.dialog.OnOption2Clicked();
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(mod, "desc.json")));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(mod, "content", "Quick_fortune-quick-fortune.json")));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(mod, "content", "Quick_fortune-quick-fortune.save")));

        HostStartTests.Start(600, keepSettings: true);
        var screen = Resources.FindObjectsOfTypeAll<ScenarioLoadUIViewModel>().Single();
        screen.gameObject.SetActive(true);
        ScenarioLoadUIViewModel.ScenarionUIEntry entry = screen.categories.SelectMany(c => c.scenarios).Single();
        Assert.Equal("Quick fortune", entry.name);
        Assert.True(entry.isValid);
        screen.LoadScenario(entry);
        SavegameTests.WaitForGame(null);

        // The scenario is played, not edited, on the exported map (the editor's company had no money of its own); its
        // objective isn't met and its month runs out.
        ScenarioManager scenario = ScenarioManager.instance;
        Assert.True(World.instance.isLoadedFromSavegame);
        Assert.False(scenario.isEditing);
        Assert.True(scenario.isScenarioActive);
        Assert.Equal(1, scenario.ObjectivesCount);
        SavegameTests.PlayDays(1);
        Assert.False(scenario.IsCompleted(0));
        Assert.Equal(0f, scenario.GetProgress(0));
        Assert.False(scenario.hasScenarioFailed);
        Object.FindObjectOfType<SpeedControlsViewModel>().SetLevel(2);
        Assert.True(TestPlayer.Run(31 * 200, () => scenario.hasScenarioFailed));

        // The scenario's end screen shows its objective's result over the paused game; the player may keep playing.
        var end = Object.FindObjectOfType<ProjectAutomata.ScenarioEndPanel.ScenarioEndUIViewModel>();
        Engine.Step();
        Assert.True(FullscreenPanelManager.instance.IsPanelOpen("ScenarioEnd"));
        Assert.True(end.scenarioPanel.activeInHierarchy);
        Assert.True(end.failedScenario);
        Assert.False(end.objectiveCategories.Single().elements.Single().completed);
        Assert.True(SpeedControls.instance.isPaused);
        end.KeepPlaying();
        Assert.False(end.scenarioPanel.activeInHierarchy);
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
