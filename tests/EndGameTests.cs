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
        TestPlayer.Speed(0);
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

        TestPlayer.ClickButton(ui, "ReturnToMainMenu");
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AfterACompanyTakenOverThePlayerKeepsPlayingAndTheEndGamePanelStaysClosed()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        Engine.Step();
        EventDispatcher.instance.DispatchEvent(new HostileTakeoverEvent(Player.humanPlayer, AiPlayerManager.instance.aiPlayers.First()));
        Assert.True(TestPlayer.Until(() => FullscreenPanelManager.instance.IsPanelOpen("End Game"), 30));
        int day = TimeManager.instance.today.CountDays();

        // Keep playing closes the panel; the game's days run on with it closed.
        TestPlayer.ClickButton(Panel(), "KeepPlaying");
        Assert.True(PlayedGame.RunUntil(() => TimeManager.instance.today.CountDays() > day, 60));
        Assert.False(FullscreenPanelManager.instance.IsAnyPanelOpen());
        Assert.True(EndGameManager.instance.gameEnded);
      }
      finally
      {
        Engine.Reset();
      }
    }

    static EndGameUI Panel() => FullscreenPanelManager.instance.GetPanelGameObject("End Game").GetComponent<EndGameUI>();

    [Fact]
    public void BreadOfOneFarmMillAndBakerySoldInTheNearestTownsShopsWinsTheGameWithinTheYear()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        var goal = GameData.instance.GetAsset<ProductSoldEndGameCondition>("BreadEmpire");
        Assert.Equal((12, 360), (goal.amount, goal.checkPeriod.CountDays()));
        // One chain in the headquarters' town: a farm with its four fields, a mill and a bakery, each sending its goods
        // on from its destinations tab, the bread to the shops of the three nearest towns.
        int town = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region.settlement.buildings.shops.Single().building.tile;
        Building farm = PlayedGame.Place("WheatFarm", town);
        for (int i = 0; i < 4; i++) PlayedGame.Place("WheatField", farm.tile, farm);
        Building mill = PlayedGame.Place("Mill", town);
        Building bakery = PlayedGame.Place("Bakery", town);
        PlayedGame.SendTo(farm, mill);
        PlayedGame.SendTo(mill, bakery);
        var shops = SettlementManager.instance.settlements.Select(s => s.buildings.shops.Single())
          .OrderBy(s => Tile.DistanceSq(s.building.tile, bakery.tile)).Take(3).ToList();
        foreach (Shop shop in shops) PlayedGame.SendTo(bakery, shop.building);
        int Sold(GameDate day) => shops.Sum(s => s.GetSoldCount(Player.humanPlayer, bread, day - goal.checkPeriod, day));
        GameDate reached = default;

        // The chain's bread, sold on the towns' shopping days, adds up to the goal within a year before the day the game
        // ends; it had not ended before the goal was reached, and ends at the next check (every second of the game's
        // clock: two days at the fastest speed).
        Assert.True(PlayedGame.RunUntil(() =>
        {
          if (reached == default && Sold(TimeManager.instance.today) >= goal.amount) reached = TimeManager.instance.today;
          return EndGameManager.instance.gameEnded;
        }, 900));
        Assert.True(Sold(TimeManager.instance.today) >= goal.amount);
        Assert.NotEqual(default(GameDate), reached);
        Assert.InRange(TimeManager.instance.today.CountDays() - reached.CountDays(), 0, 2);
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
