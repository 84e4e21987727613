// The screens that the HUD's toolbar (MainUIToolbar) opens beside the headquarters' overview, each closed until its
// button is clicked (a second click closes it): the running scenario's panel (its objectives with their progress, its
// properties and events; the button shows only in a scenario), the State's market (the global market's prices of each
// product category; the button shows while the State has connections), the shops of every town, and the production
// overview, the window manager's economy panel (its buildings half: each building's efficiency and expenses from its
// analysis; its products half: what was produced, its value and costs). A click on a row of the market's categories, of
// the towns or of the overview's categories selects it; the overview's buttons pick the period and sort, switch and turn
// buildings on or off, as the scenario panel's pick its tab. The scenarios' texts (no content model): one
// asset that the scenarios screen and the scenario panel read, which the menu's localization table fills from the
// content's language (its keys: scenariolocalizations.scenario.*).
using System.Linq;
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
        HostPanels.Click(category, category.GetComponent<DataBindingListElement>(), "ToggleMinimized");
        HostPanels.List(category.transform, "Entries", category.GetComponent<DataBindingListElement>(), "elements");
      }
      HostPanels.List(scenarioPanel.transform, "Properties", scenarioBinding, "properties");
      HostPanels.AddButton(scenarioPanel.transform, "ObjectivesTab", scenario.OpenObjectivesTab);
      HostPanels.AddButton(scenarioPanel.transform, "PropertiesTab", scenario.OpenPropertiesTab);
      HostPanels.AddButton(scenarioPanel.transform, "Minimize", scenario.ToggleMinimized);
      ToolbarButton(scenarioPanel, toolbar).onlyForScenario = true;

      GameObject market = Child("StateTradePanel", hud, false);
      StateTradeProductsPanelUI trade = Add<StateTradeProductsPanelUI>(market);
      DataBinding tradeBinding = HostPanels.Bind<StateTradeProductsPanelUI>(market);
      GameObject tradeCategory = HostPanels.List(market.transform, "Categories", tradeBinding, "categoryViewModels");
      HostPanels.Click(tradeCategory, tradeBinding, "SelectCategory", tradeCategory.GetComponent<DataBindingListElement>());
      trade.listBinding = HostPanels.List(market.transform, "Products", tradeBinding, "productViewModels").transform.parent.GetComponent<DataBindingListLeaf>();
      trade.contentAnimationSet = Add<AnimationSet>(market);
      ToolbarButton(market, toolbar).onlyWithState = true;

      GameObject shops = Child("ShopsOverview", hud, false);
      Add<ShopsOverviewUIView>(shops);
      DataBinding shopsBinding = HostPanels.Bind<ShopsOverviewUIView>(shops);
      GameObject town = HostPanels.List(shops.transform, "Towns", shopsBinding, "settlements");
      HostPanels.Click(town, shopsBinding, "OnSettlementCategorySelected", town.GetComponent<DataBindingListElement>());
      HostPanels.List(shops.transform, "Shops", shopsBinding, "selectedShops");
      ToolbarButton(shops, toolbar);

      // The production overview: its halves on its object, the products half before the switch, which wakes it on its
      // first category. The products half shows all products, as the switch has it: it lists them as it wakes, before
      // the switch.
      GameObject production = Child("ProductionPanel", hud, false);
      SerializedData.Set(Add<BuildingInfoUIView>(production), "analysisItems", new AnalysisItems {
        upkeep = Asset<AnalysisItemDefinition>("BuildingUpkeep"), dispatchCost = Asset<AnalysisItemDefinition>("DispatchCost"),
        produced = Asset<AnalysisItemDefinition>("UnitsProduced"), efficiency = Asset<AnalysisItemDefinition>("BuildingEfficiency")
      });
      ProductInfoUIView products = Add<ProductInfoUIView>(production);
      products.entryColorPalette =
        new ProductInfoUIView.EntryColorPalette { zeroEntryColor = Color.white, positiveEntryColor = Color.green, negativeEntryColor = Color.red };
      products.ShowAllProducts = true;
      ProductionPanelUI panel = Add<ProductionPanelUI>(production);
      // Each half's categories, whose click selects one, and its collections of the category selected (a header button
      // for each column it sorts by), a row each.
      foreach (DataBinding half in new[] { HostPanels.Bind<BuildingInfoUIView>(production), HostPanels.Bind<ProductInfoUIView>(production) }) {
        string prefix = half.targetType.type == typeof(BuildingInfoUIView) ? "Building" : "Product";
        GameObject productionCategory = HostPanels.List(production.transform, prefix + "Categories", half, prefix == "Building" ? "categories" : "allowedCategories");
        HostPanels.Click(productionCategory, half, "SelectCategory", productionCategory.GetComponent<DataBindingListElement>(), "dataCategory");
        GameObject collection = HostPanels.List(production.transform, prefix + "s", half, "selectedCollections");
        var collectionBinding = collection.GetComponent<DataBindingListElement>();
        foreach (string method in collectionBinding.targetType.type.GetMethods().Where(m => m.Name.StartsWith("OrderBy")).Select(m => m.Name))
          HostPanels.ClickChild(collection.transform, method, collectionBinding, method);
        GameObject row = HostPanels.List(collection.transform, "Rows", collectionBinding, "views");
        // A product's row opens the product in the recipe book.
        if (prefix == "Product") HostPanels.Click(row, row.GetComponent<DataBindingListElement>(), "OpenRecipeBook");
        if (prefix != "Building") continue;
        // The buildings' switches: all of a collection's, and a row's building.
        foreach (string method in new[] { "ToggleAll", "EnableAll", "DisableAll" })
          HostPanels.ClickChild(collection.transform, method, collectionBinding, method);
        foreach (string method in new[] { "ToggleBuilding", "EnableBuilding", "DisableBuilding" })
          HostPanels.ClickChild(row.transform, method, row.GetComponent<DataBindingListElement>(), method);
      }
      // The switch between the halves, the products half's periods and its choice of all products or the player's.
      HostPanels.AddButton(production.transform, "ShowBuildings", panel.ShowBuildings);
      HostPanels.AddButton(production.transform, "ShowProducts", panel.ShowProducts);
      HostPanels.AddButton(production.transform, "TimeFilterLifetime", products.TimeFilterLifetime);
      HostPanels.AddButton(production.transform, "TimeFilterThisMonth", products.TimeFilterThisMonth);
      HostPanels.AddButton(production.transform, "TimeFilterLastMonth", products.TimeFilterLastMonth);
      HostPanels.AddButton(production.transform, "TimeFilterLastTwelveMonths", products.TimeFilterLastTwelveMonths);
      HostPanels.AddButton(production.transform, "ToggleShowAll", products.ToggleShowAll);
      ToolbarButton(production, toolbar, () => WindowManager.instance.OpenStaticPanel(StaticPanelType.Economy));
    }

    /// <summary>The toolbar's button (the screen's name and "Button") that opens the screen, or closes it while it is open.</summary>
    private static MainUIToolButton ToolbarButton(GameObject screen, Transform toolbar, UnityAction open = null) {
      Button button = HostPanels.AddButton(toolbar, screen.name + "Button", () => {
        if (screen.activeSelf) screen.SetActive(false);
        else if (open != null) open();
        else screen.SetActive(true);
      });
      return Add<MainUIToolButton>(button.gameObject);
    }
  }
}
