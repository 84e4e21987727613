using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Research in a played career game (the tech tree is on): the tech tree screen, the research queue, its daily costs.</summary>
  public class ResearchTests
  {
    [Fact]
    public void AResearchStartedOnTheTechTreeScreenIsPaidDailyAndUnlocksItsBuildingOnTheConstructionBar()
    {
      PlayedGame.NewGame();
      try
      {
        var unlock = PlayedGame.Asset<TechTreeUnlock>("UnlockGroceryStore");
        Building store = PlayedGame.Asset<Building>("GroceryStore");
        var entry = new BuildingConstructionBarMenuEntryViewModel(store, null);
        Assert.True(entry.isLocked);
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        var started = new List<LocalPlayerResearchStartEvent>();
        EventDispatcher.instance.AddReceiver<LocalPlayerResearchStartEvent>(this, started.Add);

        // The HUD's button opens the tech tree screen on its first tree, laid out on the grid.
        TechTreeUnlockGrid grid = OpenTechTree();
        Assert.Equal(9, TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Count(c => !c.empty));
        TechTreeUnlockUIViewModel cell = TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Single(c => c.unlock == unlock);
        Assert.True(cell.locked);
        // A tier-2 research can't take the free unlock points: it is researched, 10 days at 2,000 a day.
        Assert.False(cell.canBeUnlockedWithPoints);
        Assert.True(cell.canBeResearched);
        Assert.Equal(10, cell.researchTime);
        Assert.Equal(Currency.ToString(20000f), cell.totalCost);
        // Every cell shows its time and cost: the unlocks the game starts with are tier 0, free and immediate.
        Assert.All(grid.unlocks.Where(c => !c.empty && c.unlock.unlockedByDefault), c => Assert.Equal((0, Currency.ToString(0f)), (c.researchTime, c.totalCost)));

        TestPlayer.ClickRow(grid, cell);

        var queue = Object.FindObjectOfType<ResearchUIViewModel>();
        Assert.Same(unlock, queue.activeUnlock);
        Assert.Equal(10, queue.remainingTime);
        Assert.True(cell.researching);
        Assert.False(Assert.Single(started).unlockedFromPoints);
        FullscreenPanelManager.instance.ClosePanel();
        GameDate start = TimeManager.instance.today;

        PlayedGame.RunDays(5);
        Assert.InRange(queue.researchProgress, 0.4f, 0.6f);
        Assert.True(entry.isLocked);
        PlayedGame.RunDays(7);

        Assert.True(Player.humanPlayer.techTree.IsUnlocked(unlock));
        Assert.Null(queue.activeUnlock);
        Assert.True(cell.unlocked);
        // Each day of research is billed at the day's end, the day it completes too.
        Assert.InRange(PlayedGame.Expenses("Research", start), 20000, 22000);
        Assert.False(entry.isLocked);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TwoResearchesQueuedOnTheTechTreeScreenFinishOneAfterTheOther()
    {
      PlayedGame.NewGame();
      try
      {
        var grocery = PlayedGame.Asset<TechTreeUnlock>("UnlockGroceryStore");
        var general = PlayedGame.Asset<TechTreeUnlock>("UnlockGeneralStore");
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TechTreeUnlockGrid grid = OpenTechTree();
        TechTreeUnlockUIViewModel first = TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Single(c => c.unlock == grocery);
        TechTreeUnlockUIViewModel second = TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Single(c => c.unlock == general);
        // The general store requires the grocery store, a tier above it: 15 days at 3,000 a day.
        Assert.Equal((15, Currency.ToString(45000f)), (second.researchTime, second.totalCost));

        TestPlayer.ClickRow(grid, first);
        TestPlayer.ClickRow(grid, second);

        // The queue shows the grocery store under way and the general store waiting in its list.
        var queue = Object.FindObjectOfType<ResearchUIViewModel>();
        Assert.Same(grocery, queue.activeUnlock);
        Assert.True(TestPlayer.Run(60, () => TestPlayer.Rows<ResearchUIViewModel.TechTreeUnlockViewModel>(queue).Any()));
        Assert.Same(general, Assert.Single(TestPlayer.Rows<ResearchUIViewModel.TechTreeUnlockViewModel>(queue)).unlock);
        Assert.True(second.researching);
        FullscreenPanelManager.instance.ClosePanel();

        PlayedGame.RunDays(12);
        Assert.True(Player.humanPlayer.techTree.IsUnlocked(grocery));
        Assert.False(Player.humanPlayer.techTree.IsUnlocked(general));
        Assert.Same(general, queue.activeUnlock);
        Assert.Empty(queue.unlockQueue);
        PlayedGame.RunDays(16);
        Assert.True(Player.humanPlayer.techTree.IsUnlocked(general));
        Assert.Null(queue.activeUnlock);
        Assert.True(Player.humanPlayer.techTree.IsBuildingUnlocked(PlayedGame.Asset<Building>("GeneralStore")));
        // Each finished research's notification names it.
        Assert.Equal("Grocery Store is researched.", NotificationManager.instance.GetNotificationForContext(grocery).GetDescription());
        Assert.Equal("General Store is researched.", NotificationManager.instance.GetNotificationForContext(general).GetDescription());
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AStoppedResearchCostsNothingAndACancelledResearchKeepsItsProgress()
    {
      PlayedGame.NewGame();
      try
      {
        var unlock = PlayedGame.Asset<TechTreeUnlock>("UnlockGroceryStore");
        TechTreeAgentResearchState research = Player.humanPlayer.techTree.research;
        GameDate start = TimeManager.instance.today;
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TechTreeUnlockGrid grid = OpenTechTree();
        // Stopped (the efficiency slider at 0), it takes forever and costs nothing.
        var queue = Object.FindObjectOfType<ResearchUIViewModel>();
        TestPlayer.ClickButton(queue, "Efficiency0");
        TestPlayer.ClickRow(grid, TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Single(c => c.unlock == unlock));
        FullscreenPanelManager.instance.ClosePanel();
        PlayedGame.RunDays(3);
        Assert.Equal(0, research.researchProgress);
        Assert.Equal(float.PositiveInfinity, research.remainingTime);
        Assert.Equal(0, PlayedGame.Expenses("Research", start));

        OpenTechTree();
        TestPlayer.ClickButton(queue, "Efficiency1");
        FullscreenPanelManager.instance.ClosePanel();
        PlayedGame.RunDays(2);
        float progress = research.researchProgress;
        Assert.InRange(progress, 0.1f, 0.3f);
        OpenTechTree();
        TestPlayer.ClickButton(queue, "CancelActive");

        Assert.Null(research.activeUnlock);
        Assert.True(research.CanResearchUnlock(unlock));
        Assert.Equal(progress, research.GetResearchProgress(unlock));
        Assert.False(Player.humanPlayer.techTree.IsUnlocked(unlock));
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>Clicks the HUD's tech tree button; the screen's grid once it shows the first tree's unlocks.</summary>
    internal static TechTreeUnlockGrid OpenTechTree()
    {
      TestPlayer.ClickButton(Object.FindObjectOfType<MainUI>(), "TechTreeButton");
      var grid = Object.FindObjectOfType<TechTreeUnlockGrid>();
      Assert.True(TestPlayer.Run(60, () => TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Any()));
      return grid;
    }
  }
}
