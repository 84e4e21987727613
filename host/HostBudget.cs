// The budget panel of the scene "game", closed until the player clicks its button on the HUD's toolbar (which shows
// once the headquarters stands; a second click closes it): the total, product and sales budget screens, a tab each.
// Each screen shows the entries it selects (BudgetEntriesViewModel: a row for each, whose click takes its line off the
// graph or puts it back), their graph (BudgetGraphViewModel: a line graph of money and one of amounts, blank art, and
// the hover that marks the line under the pointer and shows its figure in the hint tooltip) and the period toggles
// (BudgetTimelineViewModel: 3, 6 or 12 months, or all), which set the period of the screen's figures and of the graph.
using System.Linq;
using ProjectAutomata;
using SVGImporter;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    /// <summary>The budget panel, closed, and its button on the toolbar, which opens or closes it.</summary>
    private static Transform BudgetPanel(Transform hud, Transform toolbar) {
      GameObject panel = Child("BudgetPanel", hud, false);
      Add<TabsController>(panel);
      ToolbarButton(panel, toolbar);
      return panel.transform;
    }

    /// <summary>
    /// The budget screens of the HUD in the budget panel, a tab each (the total budget's first), each with its
    /// entries, graph and period toggles.
    /// </summary>
    private static void BudgetScreens(Transform hud, Transform panel) {
      // The graph's lines: the graph makes one from this prefab for each entry it draws.
      var line = new GameObject("GraphLine", typeof(RectTransform));
      line.AddComponent<UILineRenderer>();
      UIGraphLine linePrefab = line.AddComponent<UIGraphLine>();
      Resources.Add("HostPrefabs/GraphLine", line);
      var grid = ScriptableObject.CreateInstance<UIGraphFixedGridLinesGenerator>();
      grid.maxGridLines = 5;
      string[] names = { "Budget", "ProductBudget", "SalesBudget" };
      foreach (string name in names) {
        var screen = hud.Find(name).GetComponent<BaseBudgetPanelScreen>();
        screen.transform.SetParent(panel);
        screen.gameObject.SetActive(name == "Budget");
        screen.isVisible = true;
        BudgetEntriesViewModel entries = Add<BudgetEntriesViewModel>(Child("Entries", screen.transform, true));
        GameObject collection = HostPanels.List(entries.transform, "Collections", HostPanels.Bind<BudgetEntriesViewModel>(entries.gameObject), "entries");
        Clicked(HostPanels.List(collection.transform, "Entries", collection.GetComponent<DataBindingListElement>(), "entries"));

        var area = GraphRect("Graph", screen.transform);
        BudgetGraphViewModel graph = Add<BudgetGraphViewModel>(area);
        graph._tooltipParent = Add<RectTransform>(Child("Tooltip", area.transform, true));
        graph.graphInfo = new[] { BudgetViewModelEntry.EntryType.Currency, BudgetViewModelEntry.EntryType.Amount }
          .Select(type => new BudgetGraphViewModel.GraphInfo { graph = Graph(type + "Graph", area.transform, linePrefab, grid), entryType = type }).ToArray();
        BudgetGraphHoverController hover = Add<BudgetGraphHoverController>(area);
        hover.graphs = graph.graphInfo.Select(info => info.graph).ToArray();
        hover._verticalLine = Rect("Line", area.transform);
        hover._handle = Rect("Handle", area.transform);
        hover._colorCircle = Add<SVGImage>(hover._handle.gameObject);
        hover.OnLineHovered.AddListener(graph.LineHovered);
        screen.OnModelSelected.AddListener(entries.SetBudgetEntries);
        screen.OnModelSelected.AddListener(graph.SetBudgetEntries);

        BudgetTimelineViewModel timeline = Add<BudgetTimelineViewModel>(Child("Period", screen.transform, true));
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
      foreach (string name in names) {
        Tab tab = Add<Tab>(Child(name + "Tab", panel, true));
        tab.Content = panel.Find(name).gameObject;
        tab.StartSelected = name == "Budget";
        // The screens are the panel's: closing the panel hides them with it.
        tab.disableContentOnDisabled = false;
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
