/*
 * Exposes a building's analysis values to UI data bindings as a list of AnalysisItem rows. The
 * BuildingAnalysis component is looked up lazily on the current building. The first Update that
 * finds it creates one row per item definition, and every later Update refreshes each row's
 * last-month and overall values, which each row formats by its definition's type.
 */
using System.Linq;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata {
  public class BuildingAnalysisUIViewModel : BuildingPanelModuleViewModel {
    public AnalysisItem[] items = new AnalysisItem[0];

    private LazyComponentRef<BuildingAnalysis> _analysis;

    /// <summary>
    /// Null when no building is set, so Update does nothing until one is.
    /// </summary>
    public BuildingAnalysis analysis { get { return building ? _analysis.Get(building) : null; } }

    private void Update() {
      if (!analysis) {
        return;
      }

      // Rows are built only while the array is empty; after that, the same rows are reused every
      // frame.
      if (items == null || items.Length == 0) {
        items = analysis.GetAllAnalysisItemDefs()
          .Select(itemDef => {
            var item = new AnalysisItem(itemDef);
            item.Update(analysis);
            return item;
          }).ToArray();
      }

      foreach (var item in items) {
        item.Update(analysis);
      }
    }

    public class AnalysisItem {
      public AnalysisItemDefinition itemDef;
      public double lastMonth;
      public double overall;

      public string label { get { return itemDef.uiLabel; } }
      public string lastMonthStr { get { return GetString(lastMonth); } }
      public string overallStr { get { return GetString(overall); } }

      public AnalysisItem(AnalysisItemDefinition itemDef) {
        this.itemDef = itemDef;
      }

      public void Update(BuildingAnalysis analysis) {
        lastMonth = analysis.GetLastMonthValue(itemDef);
        overall = analysis.GetOverallValue(itemDef);
      }

      /// <summary>
      /// AMOUNT shows up to two decimals, so 3.5 gives 3.5 and 2 gives 2. PERCENTAGE truncates
      /// toward zero, so 45.9 gives 45%.
      /// </summary>
      private string GetString(double value) {
        switch (itemDef.type) {
          case AnalysisItemType.AMOUNT:
            return value.ToString("0.##");
          case AnalysisItemType.PERCENTAGE:
            return string.Format("{0}%", (int)value);
          case AnalysisItemType.CURRENCY:
            return Currency.ToString(value, CurrencyFormat.AUTO);
          default:
            return value.ToString();
        }
      }
    }
  }
}
