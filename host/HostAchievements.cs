// Achievements and statistics, which have no content model: the stats that the game's trackers report (the company's
// balance and month's profit, wheat grown, food sold in a shop in a month, the longest tunnel and bridge, the longest
// truck trip and the products trucks moved, a region without pollution) and the achievements earned when their stats
// reach their goals, made by the host as the base game's assets would hold them; the trackers on the grocery store and
// the truck; and, in the scene "game", the achievement manager's list, the trackers that listen to the calendar and to
// the player's paths, the logger of achievement progress and the recorder of play time.
using System.Linq;
using Achievements;
using ProjectAutomata;
using UnityEngine;

namespace Host {
  public static class HostAchievements {
    /// <summary>Makes the stats and achievements once the content folder is read, and puts the trackers on the shop and the truck.</summary>
    public static void Assets() {
      GameData data = GameData.instance;
      Stat("Balance", StatType.Float, false);
      Stat("MonthlyProfit", StatType.Float, false);
      Stat("WheatGrown", StatType.Int, true);
      Stat("FoodSoldInAMonth", StatType.Int, false);
      Stat("LongestTunnel", StatType.Int, false);
      Stat("LongestBridge", StatType.Int, false);
      Stat("LongestTruckTrip", StatType.Int, false);
      Stat("ProductsTrucked", StatType.Int, true);
      Stat("RegionCleaned", StatType.Int, false);
      Achievement("Farmer", ("WheatGrown", 8));
      Achievement("Tycoon", ("Balance", 10000000));

      var shop = data.GetAsset<Building>("GroceryStore").gameObject.AddComponent<ShopAchievementTracker>();
      shop.categoryStats = new[] { new ShopAchievementTracker.CategoryStats { productCat = data.GetAsset<DataCategory>("Food"), stat = data.GetAsset<Stat>("FoodSoldInAMonth") } };
      var truck = data.GetAsset<Vehicle>("Truck").gameObject.AddComponent<VehicleAchievementTracker>();
      truck.maxTruckDistance = data.GetAsset<Stat>("LongestTruckTrip");
      truck.productsMoved = data.GetAsset<Stat>("ProductsTrucked");
    }

    private static void Stat(string id, StatType type, bool accumulate) {
      var stat = ScriptableObject.CreateInstance<Stat>();
      stat.name = stat.statId = id;
      stat.type = type;
      stat.accumulate = accumulate;
      HostContent.Register(stat);
    }

    private static void Achievement(string name, params (string stat, float goal)[] goals) {
      var achievement = ScriptableObject.CreateInstance<Achievement>();
      achievement.name = name;
      achievement.stats.AddRange(goals.Select(g => GameData.instance.GetAsset<Stat>(g.stat)));
      achievement.statGoals.AddRange(goals.Select(g => g.goal));
      HostContent.Register(achievement);
    }
  }

  public static partial class HostScenes {
    /// <summary>The scene's achievements: the manager's list, the trackers of the calendar and of paths, the progress logger; the play time.</summary>
    private static void Achievements(AchievementManager manager) {
      manager.achievements = GameData.instance.GetAssets<Achievement>().ToList();
      MoneyAchievementTracker money = Add<MoneyAchievementTracker>(manager.gameObject);
      money.balanceStat = Asset<Stat>("Balance");
      money.profitStat = Asset<Stat>("MonthlyProfit");
      money.incomeCateogies = new[] { Asset<MoneyBillCategory>("ProductTrade"), Asset<MoneyBillCategory>("Contracts") };
      money.expenseCateogies = new[] { Asset<MoneyBillCategory>("Upkeep"), Asset<MoneyBillCategory>("VehicleUpkeep"), Asset<MoneyBillCategory>("TransportRoutes") };
      ProductionAchievementTracker wheat = Add<ProductionAchievementTracker>(manager.gameObject);
      wheat.product = Asset<ProductDefinition>("Wheat");
      wheat.stat = Asset<Stat>("WheatGrown");
      PathAchievementTracker paths = Add<PathAchievementTracker>(manager.gameObject);
      paths.tunnelsStat = Asset<Stat>("LongestTunnel");
      paths.bridgesStat = Asset<Stat>("LongestBridge");
      RegionCleanedAchievementTracker regions = Add<RegionCleanedAchievementTracker>(manager.gameObject);
      regions.pollutionThreshold = 0.1f;
      regions.stat = Asset<Stat>("RegionCleaned");
      Add<AchievementsProgressLogger>(manager.gameObject).achievements = manager.achievements.ToList();
      Add<PlaytimeRecorder>("PlaytimeRecorder");
    }
  }
}
