using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The end of a game: its conditions, checked by EndGameManager, open the end-game panel.</summary>
  public class EndGameTests
  {
    [Fact]
    public void ACompanyTakenOverLosesTheGameOnTheEndGamePanelAndThePlayerGoesBackToTheMenu()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        TestPlayer.TimeControls().SetLevel(0);
        Engine.Step();
        FullscreenPanelManager panels = FullscreenPanelManager.instance;
        IActor competitor = AiPlayerManager.instance.aiPlayers.First();

        // A takeover of another company is not the player's end; of the player's own company, it is.
        EventDispatcher.instance.DispatchEvent(new HostileTakeoverEvent(competitor, Player.humanPlayer));
        Engine.Step();
        Assert.False(panels.IsAnyPanelOpen());
        EventDispatcher.instance.DispatchEvent(new HostileTakeoverEvent(Player.humanPlayer, competitor));
        Engine.Step();

        Assert.True(panels.IsPanelOpen("End Game"));
        Assert.True(EndGameManager.instance.gameEnded);
        var ui = panels.GetPanelGameObject("End Game").GetComponent<EndGameUI>();
        Assert.True(ui.isFailure);
        Assert.Equal("Hostile takeover", ui.title);
        // The panel pauses the game behind it.
        Engine.Step();
        Assert.True(SpeedControls.instance.isPaused);
        Assert.Equal(0f, Time.timeScale);

        ui.ReturnToMainMenu();
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
      }
      finally
      {
        Engine.Reset();
      }
    }

    static EndGameUI Panel() => FullscreenPanelManager.instance.GetPanelGameObject("End Game").GetComponent<EndGameUI>();

    [Fact]
    public void BreadSoldInTheTownsShopsOverTheYearWinsTheGame()
    {
      HostStartTests.Start(600);
      // The goal of a year's bread, made a dozen loaves: more than a town buys on one shopping day.
      var goal = GameData.instance.GetAsset<ProductSoldEndGameCondition>("BreadEmpire");
      Assert.Equal((500, 360), (goal.amount, goal.checkPeriod.CountDays()));
      goal.amount = 12;
      HostNewGame.Play("42", false,
        new System.Collections.Generic.Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "0" } });
      SavegameTests.WaitForGame(null);
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        Shop shop = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region.settlement.buildings.shops.Single();
        shop.storage.Put(bread, 20, Player.humanPlayer);
        TestPlayer.TimeControls().SetLevel(2);

        // The town buys the player's bread on its shopping days; the sales of the year add up to the goal.
        Assert.True(CompanyGame.Until(() => EndGameManager.instance.gameEnded, 60));
        GameDate today = TimeManager.instance.today;
        Assert.True(shop.GetSoldCount(Player.humanPlayer, bread, GamePeriod.year) >= 12);
        Assert.True(shop.GetSoldCount(Player.humanPlayer, bread, today, today) < 12);
        Assert.False(Panel().isFailure);
        Assert.Equal("Bread empire", Panel().title);
        Assert.Equal("Sell 12 Bread in the towns' shops within a year.", Panel().description);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ATownWhosePeopleAreAllGoneDiesAndWithTheLastTownTheGameIsLost()
    {
      PlayedGame.NewGame();
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        var towns = SettlementManager.instance.settlements.ToList();
        foreach (SettlementBase town in towns.Skip(1)) town.growth.ChangePopulation(-town.population);
        PlayedGame.RunDays(2);
        Assert.All(towns.Skip(1), t => Assert.True(t.isDead));
        Assert.All(towns.Skip(1), t => Assert.False(t.advancement.canAdvance));
        Assert.False(towns[0].isDead);
        Assert.False(EndGameManager.instance.gameEnded);

        towns[0].growth.ChangePopulation(-towns[0].population);
        Assert.True(CompanyGame.Until(() => EndGameManager.instance.gameEnded, 2));
        Assert.True(Panel().isFailure);
        Assert.Equal("Ghost towns", Panel().title);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
