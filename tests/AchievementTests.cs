using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Stats that the trackers report, kept by the AchievementManager in its local service and turned into unlocks.</summary>
  public class AchievementTests
  {
    static Stat NewStat(string id, StatType type, bool accumulate)
    {
      var stat = ScriptableObject.CreateInstance<Stat>();
      stat.statId = id;
      stat.type = type;
      stat.accumulate = accumulate;
      return stat;
    }

    [Fact]
    public void CountingStatsAddUpOthersKeepTheirBestAndTheAchievementUnlocksOnceEveryGoalIsMet()
    {
      Engine.Reset();
      PlayerPrefs.DeleteAll();
      Stat trips = NewStat("test_trips", StatType.Int, true);
      Stat balance = NewStat("test_balance", StatType.Float, false);
      var achievement = ScriptableObject.CreateInstance<Achievement>();
      achievement.name = "test_trucker";
      achievement.stats.AddRange(new[] { trips, balance });
      achievement.statGoals.AddRange(new[] { 3f, 500f });
      var manager = new GameObject("Achievements").AddComponent<AchievementManager>();
      manager.achievements.Add(achievement);
      float reported = -1;
      trips.onStatChanged.AddListener((id, value, type, local) => reported = value);

      // Nothing is recorded while achievements are off (a cheat or a mode without them).
      trips.SetValue(1, true, true);
      Assert.Equal(0, trips.value);
      Assert.Equal(-1, reported);

      manager.achievementsEnabled = true;
      trips.SetValue(1, true, true);
      trips.SetValue(1, true, true);
      balance.SetValue(700, true);
      balance.SetValue(200, true);
      Assert.Equal(2, trips.value);
      Assert.Equal(2, reported);
      Assert.Equal(700, balance.value);
      Assert.False(achievement.achieved);

      trips.SetValue(1, true, true);
      Assert.True(achievement.achieved);

      // Progress is saved: a new manager (the next game) reads it back.
      Object.DestroyImmediate(manager.gameObject);
      var next = new GameObject("Achievements").AddComponent<AchievementManager>();
      Assert.Equal(3, trips.value);
      Assert.True(achievement.achieved);
      Object.DestroyImmediate(next.gameObject);
    }
  }
}
