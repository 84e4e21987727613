using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// A new career game on a small map, started as the player starts it from the menu's new-game screen, for the tests
  /// of the companies' economy: the days pass at the fastest speed.
  /// </summary>
  internal static class CompanyGame
  {
    internal static void Start(int aiPlayers, string seed = "42")
    {
      SavegameTests.StartNewGame(seed, new Dictionary<string, string> { { "MapSize", "128" }, { "AiNumber", aiPlayers.ToString() } });
      TestPlayer.Speed(2);
    }

    /// <summary>Runs frames until the condition holds or the days have passed; returns whether it holds.</summary>
    internal static bool Until(System.Func<bool> condition, int days)
    {
      GameDate end = TimeManager.instance.today.AddDays(days);
      for (int frames = 0; !condition() && TimeManager.instance.today < end && frames < days * 200; frames++)
        Engine.Step();
      return condition();
    }
  }
}
