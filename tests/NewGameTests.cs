using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>A new game as the player starts it from the menu's new-game screen, generated and run by the game.</summary>
  public class NewGameTests
  {
    [Fact]
    public void ANewGameGeneratesItsWorldFromTheSeedAndItsCalendarAdvancesADayOnTheGamesSchedule()
    {
      // The new-game screen's Play: WorldInitializer runs World.Generate, GenerateMeshes and FinishInitialization,
      // whose late listeners start the calendar; a new game starts paused.
      var choices = new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", "1" }, { "Rivers", "1" } };
      SavegameTests.StartNewGame("42", choices);
      try
      {
        string world = Print();
        Assert.Equal("game", SceneManager.GetActiveScene().name);
        Assert.True(World.instance.isWorldReady);
        Assert.Equal(42, World.seed);
        Assert.Equal(128, World.Size);
        Assert.True(SpeedControls.instance.isPaused);

        // Terrain with water, regions each with a settlement built up around its town centre, resource sites,
        // the State's roads out to the map's edges and its building, and the AI player chosen on the screen.
        Assert.Contains(Enumerable.Range(0, World.SizeIndex), World.Water.IsWater);
        var regions = RegionManager.instance.regions.ToList();
        Assert.True(regions.Count >= 3);
        Assert.All(regions, r => Assert.NotNull(r.settlement));
        Assert.All(SettlementManager.instance.settlements, s => Assert.True(s.population > 0));
        Assert.Contains(regions, r => r.resourceSites.Count > 0);
        Assert.True(State.instance.stateConnections.count > 0);
        Assert.NotNull(State.instance.stateBuilding);
        Assert.Equal(1, AiPlayerManager.instance.aiPlayers.count);
        Assert.Equal(2000000, MoneyManager.instance.GetBalance(Player.humanPlayer.money), 0);

        // Unpaused at the first speed, a day lasts the calendar's secondsPerDay of game time.
        GameDate start = TimeManager.instance.today;
        TestPlayer.TimeControls().SetLevel(0);
        int frames = 0;
        while (TimeManager.instance.today == start && frames < 1000)
        {
          Engine.Step();
          frames++;
        }
        Assert.Equal(start.AddDays(1), TimeManager.instance.today);
        Assert.InRange(frames, TimeManager.instance.secondsPerDay / Engine.stepSeconds - 2, TimeManager.instance.secondsPerDay / Engine.stepSeconds + 2);

        // The same seed and choices make the same world again, down to the houses the towns built.
        SavegameTests.StartNewGame("42", choices);
        Assert.Equal(world, Print());
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>What the host prints of the world (Host.HostReport), and where each building stands.</summary>
    static string Print()
    {
      var printed = new System.IO.StringWriter();
      System.IO.TextWriter console = System.Console.Out;
      System.Console.SetOut(printed);
      Host.HostReport.World();
      System.Console.SetOut(console);
      return printed + string.Join(" ", BuildingManager.instance.buildingsList.Select(b => $"{b.prefab.name}@{b.tile}").OrderBy(b => b));
    }
  }
}
