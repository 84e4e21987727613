// The screens that the HUD's toolbar (MainUIToolbar) opens beside the headquarters' overview, each closed until its
// button is clicked (a second click closes it): the running scenario's panel (its objectives with their progress, its
// properties and events; the button shows only in a scenario), the State's market (the global market's prices of each
// product category; the button shows while the State has connections), the shops of every town, and the production
// overview, the window manager's economy panel (its buildings half: each building's efficiency and expenses from its
// analysis; its products half: what was produced, its value and costs). The scenarios' texts (no content model): one
// asset that the scenarios screen and the scenario panel read, which the menu's localization table fills from the
// content's language (its keys: scenariolocalizations.scenario.*).
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    private static ScenarioLocalizations s_ScenarioTexts;

    /// <summary>The scenarios' texts: the names of a scenario's properties and the warnings of the scenarios screen.</summary>
    internal static ScenarioLocalizations ScenarioTexts() {
      if (!s_ScenarioTexts) s_ScenarioTexts = HostAssets.Create<ScenarioLocalizations>("Scenario");
      return s_ScenarioTexts;
    }

    /// <summary>The toolbar's screens on the HUD and their buttons, on the toolbar before it collects its buttons.</summary>
    private static void ToolbarScreens(Transform hud, Transform toolbar) {
      GameObject scenarioPanel = Child("ScenarioPanel", hud, false);
      ScenarioPanelViewModel scenario = Add<ScenarioPanelViewModel>(scenarioPanel);
      scenario.optionalCategory = Asset<ScenarioCategory>("Optional");
      scenario.eventsCategory = Asset<ScenarioCategory>("Events");
      scenario.colors = new ScenarioPanelViewModel.Colors { ObjectiveNormalColor = Color.white, ObjectiveCompletedColor = Color.green, ObjectiveCriticalColor = Color.red };
      SerializedData.Set(scenario, "scenarioLocalizations", ScenarioTexts());
      SerializedData.Set(scenario, "generalLocalizations", HostWorldRules.Localizations());
      DataBinding scenarioBinding = HostPanels.Bind<ScenarioPanelViewModel>(scenarioPanel);
      foreach (string categories in new[] { "objectiveCategories", "eventCategories" }) {
        GameObject category = HostPanels.List(scenarioPanel.transform, categories, scenarioBinding, categories);
        HostPanels.List(category.transform, "Entries", category.GetComponent<DataBindingListElement>(), "elements");
      }
      HostPanels.List(scenarioPanel.transform, "Properties", scenarioBinding, "properties");
      ToolbarButton(scenarioPanel, toolbar).onlyForScenario = true;

      GameObject market = Child("StateTradePanel", hud, false);
      StateTradeProductsPanelUI trade = Add<StateTradeProductsPanelUI>(market);
      DataBinding tradeBinding = HostPanels.Bind<StateTradeProductsPanelUI>(market);
      HostPanels.List(market.transform, "Categories", tradeBinding, "categoryViewModels");
      trade.listBinding = HostPanels.List(market.transform, "Products", tradeBinding, "productViewModels").transform.parent.GetComponent<DataBindingListLeaf>();
      trade.contentAnimationSet = Add<AnimationSet>(market);
      ToolbarButton(market, toolbar).onlyWithState = true;

      GameObject shops = Child("ShopsOverview", hud, false);
      Add<ShopsOverviewUIView>(shops);
      DataBinding shopsBinding = HostPanels.Bind<ShopsOverviewUIView>(shops);
      HostPanels.List(shops.transform, "Towns", shopsBinding, "settlements");
      HostPanels.List(shops.transform, "Shops", shopsBinding, "selectedShops");
      ToolbarButton(shops, toolbar);

      // The production overview: its halves on its object, the products half before the switch, which wakes it on its
      // first category.
      GameObject production = Child("ProductionPanel", hud, false);
      SerializedData.Set(Add<BuildingInfoUIView>(production), "analysisItems", new AnalysisItems {
        upkeep = Asset<AnalysisItemDefinition>("BuildingUpkeep"), dispatchCost = Asset<AnalysisItemDefinition>("DispatchCost"),
        produced = Asset<AnalysisItemDefinition>("UnitsProduced"), efficiency = Asset<AnalysisItemDefinition>("BuildingEfficiency")
      });
      Add<ProductInfoUIView>(production).entryColorPalette =
        new ProductInfoUIView.EntryColorPalette { zeroEntryColor = Color.white, positiveEntryColor = Color.green, negativeEntryColor = Color.red };
      Add<ProductionPanelUI>(production);
      foreach (DataBinding half in new[] { HostPanels.Bind<BuildingInfoUIView>(production), HostPanels.Bind<ProductInfoUIView>(production) }) {
        string prefix = half.targetType.type == typeof(BuildingInfoUIView) ? "Building" : "Product";
        HostPanels.List(production.transform, prefix + "Categories", half, prefix == "Building" ? "categories" : "allowedCategories");
        GameObject collection = HostPanels.List(production.transform, prefix + "s", half, "selectedCollections");
        HostPanels.List(collection.transform, "Rows", collection.GetComponent<DataBindingListElement>(), "views");
      }
      WindowManager windows = Object.FindObjectOfType<WindowManager>();
      windows.panels.economy = production;
      ToolbarButton(production, toolbar, () => windows.OpenStaticPanel(StaticPanelType.Economy));
    }

    /// <summary>The toolbar's button (the screen's name and "Button") that opens the screen, or closes it while it is open.</summary>
    private static MainUIToolButton ToolbarButton(GameObject screen, Transform toolbar, UnityAction open = null) {
      Button button = Add<Button>(Child(screen.name + "Button", toolbar, true));
      button.onClick.AddListener(() => {
        if (screen.activeSelf) screen.SetActive(false);
        else if (open != null) open();
        else screen.SetActive(true);
      });
      return Add<MainUIToolButton>(button.gameObject);
    }
  }
}
