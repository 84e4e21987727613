// The world's rules whose content the models leave incomplete, completed by the host as the base game's assets would
// hold them: the dynamic world event's name, text, months and trigger mode (its model reads none of them), the period
// and title of the bread-selling way to win (its model reads neither), the towns' death manager (no model), and the
// starter loan's bill category, which a company with infinite money (the scenario editor's) books all the same (no
// field in its model), and the one asset of the screens' general texts (no model); in the scene "game", the
// manager that follows the dynamic events' objectives with its checker.
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostWorldRules {
    /// <summary>Completes the content objects that the content folder loaded.</summary>
    public static void Complete(List<Object> loaded) {
      GameData data = GameData.instance;
      // The daily roll draws the dynamic events of the month, in every month.
      foreach (DynamicWorldEventData worldEvent in loaded.OfType<DynamicWorldEventData>()) {
        worldEvent.triggerMode = WorldEventTriggerMode.MANUAL;
        worldEvent.when = 4095;
      }
      var race = data.GetAsset<DynamicWorldEventData>("GroceryRace");
      race.eventName = "Grocery race";
      race.description = "The towns want a grocery chain: research the grocery store within the month, and bread sells for more.";
      // It is the player's, in a region where the player builds: it waits for the headquarters.
      race.catalystBuildings = new List<Building> { data.GetAsset<Building>("Headquarters") };

      // Bread sold in the towns' shops over a year wins the game.
      var bread = data.GetAsset<ProductSoldEndGameCondition>("BreadEmpire");
      bread.checkPeriod = GamePeriod.year;
      bread.title = "Bread empire";

      // A town whose people are all gone dies; when all are dead, the game is lost.
      foreach (Settlement settlement in loaded.OfType<Settlement>())
        settlement.gameObject.AddComponent<SettlementDeathManager>().deadTownCenterNameFormat = "Ruins of {0}";

      // The starting loan is the company's money even while the scenario editor gives it infinite money, so that the
      // scenario it exports starts the player with it.
      data.GetAsset<MoneyBillCategory>("StarterLoan").infiniteMoneyHandleAnyway = true;
    }

    private static GeneralLocalizations s_Localizations;

    /// <summary>
    /// The general texts the screens use (no content model): one asset for every screen, which the menu's localization
    /// table fills from the content's language (its keys: generallocalizations.menu.*).
    /// </summary>
    public static GeneralLocalizations Localizations() {
      if (!s_Localizations) {
        s_Localizations = ScriptableObject.CreateInstance<GeneralLocalizations>();
        s_Localizations.name = "Menu";
      }
      return s_Localizations;
    }
  }

  public static partial class HostScenes {
    /// <summary>The dynamic events' objectives, followed by the checker of their kind (research, the content's).</summary>
    private static void WorldEventObjectives() {
      WolrdEventObjectiveManager objectives = Add<WolrdEventObjectiveManager>("WorldEventObjectiveManager");
      objectives._objectiveCheckers = objectives.transform;
      Add<WorldEventObjectiveCheckerResearch>(objectives.gameObject).statusString = "Researched:";
    }
  }
}
