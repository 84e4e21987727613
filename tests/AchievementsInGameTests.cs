using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Achievements and statistics in a played game: the scene's trackers report stats as the days end (in career games); the play time.</summary>
  public class AchievementsInGameTests
  {
    [Fact]
    public void WheatGrownOnTheFarmAdvancesItsStatUntilTheAchievementIsEarnedAndTheSessionAddsToThePlayTime()
    {
      PlayedGame.NewGame();
      try
      {
        var grown = PlayedGame.Asset<Stat>("WheatGrown");
        var balance = PlayedGame.Asset<Stat>("Balance");
        var farmer = PlayedGame.Asset<Achievement>("Farmer");
        Building farm = PlayedGame.Place("WheatFarm", SettlementManager.instance.settlements.First().region.center);
        PlayedGame.Place("WheatField", farm.tile, farm);
        PlayedGame.Place("WheatField", farm.tile, farm);

        // Each field's crop of 4 is counted on the day it is harvested; the company's best balance is kept.
        PlayedGame.RunDays(25);
        Assert.Equal(0, grown.value);
        Assert.Equal(2000000, balance.value, 0);
        Assert.False(farmer.achieved);
        PlayedGame.RunDays(15);
        Assert.Equal(8, grown.value);
        Assert.True(farmer.achieved);
        Assert.False(PlayedGame.Asset<Achievement>("Tycoon").achieved);

        // Back to the menu, the game's session is added to the module's play time.
        GameModule module = GameModuleRepository.instance.currentModule;
        Assert.Equal(TimeSpan.Zero, PlaytimeRecorder.GetTotalPlayTime(module));
        MainMenu.instance.ReturnToMainMenuImmediately();
        TestPlayer.Run(10);
        Assert.True(PlaytimeRecorder.GetTotalPlayTime(module) > TimeSpan.Zero);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AFreePlayGameEarnsNoAchievements()
    {
      TestPlayer.StartGame(freePlay: true);
      try
      {
        PlayedGame.RunDays(2);

        Assert.False(AchievementManager.instance.achievementsEnabled);
        Assert.Equal(0, PlayedGame.Asset<Stat>("Balance").value);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
