// The budget panel of the scene "game", closed until the player clicks its button on the HUD's toolbar (which shows
// once the headquarters stands; a second click closes it): the total, product and sales budget screens, a tab each,
// each shown while it is visible (its Hide, and its Show meanwhile).
// Each screen shows the entries it selects (BudgetEntriesViewModel: a row for each, whose click takes its line off the
// graph or puts it back), their graph (BudgetGraphViewModel: a line graph of money and one of amounts, blank art, and
// the hover that marks the line under the pointer and shows its figure in the hint tooltip) and the period toggles
// (BudgetTimelineViewModel: 3, 6 or 12 months, or all), which set the period of the screen's figures and of the graph.
// The product and sales screens narrow their figures by the rows the player picks: a product category, one of its
// products, then a shop that sells it; a town, one of its shops, then a product it sells (a second click goes back).
using System.Linq;
using ProjectAutomata;
using SVGImporter;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    /// <summary>
    /// The budget panel, closed, its button on the toolbar, which opens or closes it, and its screens, a tab each (the
    /// total budget's first), each with its entries, graph and period toggles.
    /// </summary>
    private static void BudgetPanel(Transform hud, Transform toolbar) {
      Transform panel = Child("BudgetPanel", hud, false).transform;
      Add<TabsController>(panel.gameObject);
      ToolbarButton(panel.gameObject, toolbar);
      TotalBudgetViewModel total = Add<TotalBudgetViewModel>(Child("Budget", panel, true));
      BudgetProductInfoViewModel products = Add<BudgetProductInfoViewModel>(Child("ProductBudget", panel, false));
      products.mainCollectionName = "Products";
      Picks(HostPanels.Bind<BudgetProductInfoViewModel>(products.gameObject), ("Categories", "productCategories", "SelectCategory"),
        ("Products", "budgetProducts", "SelectProduct"), ("Shops", "shops", "SelectShop"));
      TotalSalesViewModel sales = Add<TotalSalesViewModel>(Child("SalesBudget", panel, false));
      sales.mainCollectionName = "Sales";
      sales.SettlementCollectionName = "Towns";
      sales.ShopCollectionName = "Shops";
      sales.ProductCollectionName = "Products";
      sales.secondaryCollectionColors = new[] { Color.cyan, Color.magenta, Color.yellow, Color.white };
      Picks(HostPanels.Bind<TotalSalesViewModel>(sales.gameObject), ("Towns", "settlements", "SelectSettlement"),
        ("Shops", "shops", "SelectShop"), ("Products", "productsSold", "SelectProduct"));

      // The graph's lines: the graph makes one from this prefab for each entry it draws.
      var line = new GameObject("GraphLine", typeof(RectTransform));
      line.AddComponent<UILineRenderer>();
      UIGraphLine linePrefab = line.AddComponent<UIGraphLine>();
      Resources.Add("HostPrefabs/GraphLine", line);
      var grid = ScriptableObject.CreateInstance<UIGraphFixedGridLinesGenerator>();
      grid.maxGridLines = 5;
      BaseBudgetPanelScreen[] screens = { total, products, sales };
      HostPanels.Bind<TotalBudgetViewModel>(total.gameObject);
      foreach (BaseBudgetPanelScreen screen in screens) {
        screen.isVisible = true;
        // Its parts (its pickers above, the rest below), shown while the screen is visible: its Hide hides them, and its
        // Show, shown meanwhile, shows them again.
        Transform content = Child("Content", screen.transform, true).transform;
        foreach (Transform part in screen.transform.Cast<Transform>().Where(part => part != content).ToList()) part.SetParent(content, false);
        DataBinding visible = screen.GetComponent<DataBindingGameObjectComponentRoot>();
        HostPanels.Shown<BaseBudgetPanelScreen>(visible, "isVisible", content.gameObject);
        HostPanels.Shown<BaseBudgetPanelScreen>(visible, "isVisible", HostPanels.AddButton(screen.transform, "Show", screen.Show).gameObject)
          .switchEnableDisable = true;
        BudgetEntriesViewModel entries = Add<BudgetEntriesViewModel>(Child("Entries", content, true));
        GameObject collection = HostPanels.List(entries.transform, "Collections", HostPanels.Bind<BudgetEntriesViewModel>(entries.gameObject), "entries");
        GameObject entry = HostPanels.List(collection.transform, "Entries", collection.GetComponent<DataBindingListElement>(), "entries");
        Clicked(entry);
        // Hovered, a row marks its line on the graph.
        HostPanels.Hover(entry, entry.GetComponent<DataBindingListElement>(), "ToggleHover");
        HostPanels.AddButton(content, "Hide", screen.Hide);

        var area = GraphRect("Graph", content);
        BudgetGraphViewModel graph = Add<BudgetGraphViewModel>(area);
        graph._tooltipParent = Add<RectTransform>(Child("Tooltip", area.transform, true));
        graph.graphInfo = new[] { BudgetViewModelEntry.EntryType.Currency, BudgetViewModelEntry.EntryType.Amount }
          .Select(type => new BudgetGraphViewModel.GraphInfo { graph = Graph(type + "Graph", area.transform, linePrefab, grid), entryType = type }).ToArray();
        BudgetGraphHoverController hover = Add<BudgetGraphHoverController>(area);
        hover.graphs = graph.graphInfo.Select(info => info.graph).ToArray();
        hover._verticalLine = (RectTransform)HostNewGame.Node("Line", area.transform, false).transform;
        hover._handle = (RectTransform)HostNewGame.Node("Handle", area.transform, false).transform;
        hover._colorCircle = Add<SVGImage>(hover._handle.gameObject);
        hover.OnLineHovered.AddListener(graph.LineHovered);
        screen.OnModelSelected.AddListener(entries.SetBudgetEntries);
        screen.OnModelSelected.AddListener(graph.SetBudgetEntries);

        BudgetTimelineViewModel timeline = Add<BudgetTimelineViewModel>(Child("Period", content, true));
        timeline.timeSizeElements = new[] {
          new BudgetTimelineViewModel.TimelineSizeElement { months = 3, title = "3 months", enabled = true },
          new BudgetTimelineViewModel.TimelineSizeElement { months = 6, title = "6 months" },
          new BudgetTimelineViewModel.TimelineSizeElement { months = 12, title = "12 months" },
          new BudgetTimelineViewModel.TimelineSizeElement { isAllMonths = true, title = "All" }
        };
        // The screen's figures first, then the graph, which draws them.
        timeline.OnTimelineChanged.AddListener(screen.SetDataPeriod);
        timeline.OnTimelineChanged.AddListener(graph.SetDataPediod);
        Clicked(HostPanels.List(timeline.transform, "Toggles", HostPanels.Bind<BudgetTimelineViewModel>(timeline.gameObject), "timeSizeElements"));
      }
      // The tabs after the screens: the panel's objects go in their order with the scene, and a tab that goes selects
      // the next one, whose screen has gone before it.
      foreach (BaseBudgetPanelScreen screen in screens) {
        Tab tab = Add<Tab>(Child(screen.name + "Tab", panel, true));
        tab.Content = screen.gameObject;
        tab.StartSelected = screen == total;
        // The screens are the panel's: closing the panel hides them with it.
        tab.disableContentOnDisabled = false;
      }
    }

    /// <summary>
    /// The screen's pickers, each a list under the row of the one before (its name, the member of what that row holds
    /// that it lists, and the screen's method that its row's click calls with the row's item).
    /// </summary>
    private static void Picks(DataBinding screen, params (string name, string member, string method)[] levels) {
      Transform parent = screen.transform;
      DataBinding items = screen;
      foreach ((string name, string member, string method) in levels) {
        GameObject row = HostPanels.List(parent, name, items, member);
        items = row.GetComponent<DataBindingListElement>();
        HostPanels.Click(row, screen, method, items);
        parent = row.transform;
      }
    }

    private static UIGraph Graph(string name, Transform area, UIGraphLine line, UIGraphLinesGenerator grid) {
      UIGraph graph = Add<UIGraph>(GraphRect(name, area));
      graph.linePrefab = line;
      graph._verticalLinesGenerator = graph._horizontalLinesGenerator = grid;
      return graph;
    }

    /// <summary>The graph's area, its origin at its lower left corner as the graph draws its points and the hover reads the pointer.</summary>
    private static GameObject GraphRect(string name, Transform parent) {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent);
      var rect = (RectTransform)go.transform;
      rect.sizeDelta = new Vector2(400, 200);
      rect.pivot = Vector2.zero;
      return go;
    }

    /// <summary>The list's row is a button: its click toggles the row's item (its ToggleEnabled).</summary>
    private static void Clicked(GameObject row) => HostPanels.Click(row, row.GetComponent<DataBindingListElement>(), "ToggleEnabled");
  }
}
