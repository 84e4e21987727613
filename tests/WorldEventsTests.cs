using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>World events, seasons and pollution in a running game.</summary>
  public class WorldEventsTests
  {
    [Fact]
    public void TheSeasonAndTheDailyRollBringTheContentsEventsWhoseEffectsLastTheirDays()
    {
      SavegameTests.StartNewGame("42");
      try
      {
        IActor player = Player.humanPlayer;
        var events = (WorldEventAgent)player.worldEvents;
        NetworkManager road = World.Networks.GetNetwork("Road");
        var wheat = GameData.instance.GetAsset<ProductDefinition>("Wheat");
        float WheatPriceRatio() => GlobalMarket.instance.GetFinalPrice(wheat, player) / GlobalMarket.instance.GetFinalPrice(wheat);

        // A new game starts in January: winter, whose frost slows the player's trucks on the roads.
        Assert.Equal("Winter", SeasonManager.instance.activeSeason.seasonName);
        Assert.Contains(events.GetActiveStaticEvents(), e => e.data.eventName == "Frost");
        Assert.Equal(0.9f, road.GetMovementCoefficient(0, 0, player), 3);

        // The daily roll draws the content's events; each one's effect holds from its start to its end.
        var seen = new List<string>();
        events.eventActivated += e => seen.Add($"{e.data.eventName}, wheat price x{WheatPriceRatio():0.00}");
        events.eventEnded += e => seen.Add($"end {e.data.eventName}, wheat price x{WheatPriceRatio():0.00}");
        SavegameTests.PlayDays(62);

        Assert.Contains("Bumper harvest, wheat price x0.80", seen);
        Assert.Contains("end Bumper harvest, wheat price x1.00", seen);
        Assert.Contains("Road works, wheat price x1.00", seen);
        // March: spring, and the frost is over.
        Assert.Equal("Spring", SeasonManager.instance.activeSeason.seasonName);
        Assert.Contains(seen, e => e.StartsWith("end Frost"));
        Assert.Equal(1f, road.GetMovementCoefficient(0, 0, player), 3);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
