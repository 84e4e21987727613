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

        // The welcome has no objective: the player reads it and presses Next.
        Assert.True(tutorial.CanAdvanceTutorial());
        tutorial.AdvanceTutorial();
        StepSeconds(0.1f);
        Assert.Equal("Wait", tutorial.step.name);
        Assert.False(tutorial.CanAdvanceTutorial());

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
  }
}
