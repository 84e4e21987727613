// The research part of the scene "game": the tech tree screen, a fullscreen panel ("Tech Tree", the id under which the
// notifications and the recipe book open it) whose view model lists the content's tech tree categories (a click selects
// one) with their trees (a click selects one), and its search field; its grid of unlocks, which shows the tree the
// player selected (a data binding hands the selected tree to the grid), with the lines between unlocks, a cell for each
// unlock with its ingredients (a click researches it; the pointer over it shows its tooltip); the research queue beside
// the tree: the research under way and its cancel button, the queued ones (each cancelled with its button, or dragged
// before another), and the buttons of the efficiency levels. The camera stops taking input while the screen is open.
// The sounds of unlocks by tier are missing art: silence.
using System.Linq;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    private static FullscreenPanelManager.FullscreenPanelConfigEntry[] ResearchPanels(Transform hud) {
      var screen = new GameObject("TechTree", typeof(RectTransform));
      screen.transform.SetParent(hud);
      screen.SetActive(false);
      TechTreeMainUIViewModel techTree = Add<TechTreeMainUIViewModel>(screen);
      var root = Add<DataBindingGameObjectRoot>(screen);
      root.context = screen;
      var binding = Add<DataBindingGameObjectComponentRoot>(screen);
      binding.root = root;
      binding.componentType = SerializableType.Get(typeof(TechTreeMainUIViewModel));

      var gridObject = new GameObject("Grid", typeof(RectTransform));
      gridObject.transform.SetParent(screen.transform);
      var layout = Add<GridLayoutGroup>(gridObject);
      layout.cellSize = new Vector2(100, 100);
      TechTreeUnlockGrid grid = Add<TechTreeUnlockGrid>(gridObject);
      SerializedData.Set(grid, "_columnCount", 7);
      var lines = Add<TechTreeUnlockGridLineRenderer>(Child("Lines", gridObject.transform, true));
      SerializedData.Set(lines, "_grid", layout);
      SerializedData.Set(lines, "_lineRenderer", Add<UILineRenderer>(lines.gameObject));
      SerializedData.Set(grid, "_lineRenderer", lines);
      var selectedTree = Add<DataBindingGenericLeaf>(gridObject);
      selectedTree.dataBinding = binding;
      selectedTree.targetField = SerializableFieldPropertyInfo.Get(typeof(TechTreeMainUIViewModel).GetProperty("selectedTree"));
      selectedTree.genericTargetObject = grid;
      selectedTree.genericTargetField = SerializableFieldPropertyInfo.Get(typeof(TechTreeUnlockGrid).GetProperty("selectedTechTree"));
      SerializedData.Set(techTree, "_grid", grid);
      SerializedData.Set(techTree, "_unlockTooltip", Add<TechTreeUnlockTooltipViewModel>(Child("Tooltip", screen.transform, true)));
      HostPanels.Shown<TechTreeMainUIViewModel>(binding, "unlockTooltipVisible", screen.transform.Find("Tooltip").gameObject);
      TechTreeLists(screen, binding, grid);
      ResearchQueue(Add<ResearchUIViewModel>(Child("ResearchQueue", screen.transform, true)));
      HostPanels.FixedIntervals(screen);

      var cameras = Object.FindObjectOfType<CameraManager>();
      Object.DestroyImmediate(cameras.transform.Find("TechTreeUI").gameObject);
      SerializedData.Set(cameras, "_techTreeUI", screen);
      var silence = ScriptableObject.CreateInstance<SimpleAudioEvent>();
      silence.clips = new AudioClip[0];
      Object.FindObjectOfType<AudioManager>()._techTreeTierUnlockEvents = Enumerable.Repeat(new ThemedAudioEvent(silence), 5).ToList();
      return new[] {
        new FullscreenPanelManager.FullscreenPanelConfigEntry {
          id = "Tech Tree", panel = (RectTransform)screen.transform, toggleInputButton = HostInput.Button("TechTree"),
          openAudioClip = new ThemedAudioEvent(null), closeAudioClip = new ThemedAudioEvent(null)
        }
      };
    }

    /// <summary>
    /// The screen's categories (those the search keeps; a click selects one) with their trees (a click selects one), its
    /// search field, and the grid's cells: each unlock's ingredients; a click researches it, and the pointer over it
    /// selects it, which shows its tooltip at the cell.
    /// </summary>
    private static void TechTreeLists(GameObject screen, DataBinding binding, TechTreeUnlockGrid grid) {
      GameObject category = HostPanels.List(screen.transform, "Categories", binding, "filteredCategories");
      var categoryBinding = category.GetComponent<DataBindingListElement>();
      HostPanels.Click(category, binding, "SelectCategory", categoryBinding);
      GameObject tree = HostPanels.List(category.transform, "Trees", categoryBinding, "filteredTrees");
      HostPanels.Click(tree, categoryBinding, "SelectTree", tree.GetComponent<DataBindingListElement>());
      var search = HostIndustry.Child<TMPro.TMP_InputField>("Search", screen.transform);
      UnityEditor.Events.UnityEventTools.AddPersistentListener(search.onValueChanged, screen.GetComponent<TechTreeMainUIViewModel>().Filter);

      GameObject cell = HostPanels.List(grid.transform, "Unlocks", HostPanels.Bind<TechTreeUnlockGrid>(grid.gameObject), "unlocks");
      var cellBinding = cell.GetComponent<DataBindingListElement>();
      HostPanels.List(cell.transform, "Ingredients", cellBinding, "ingredients");
      HostPanels.Click(cell, cellBinding, "Research");
      var anchor = Add<UI.DataBindings.Variables.DataBindingUnityObjectVariable>(cell);
      anchor.value = cell.transform;
      var hover = Add<MouseEnterExitEventTrigger>(cell);
      UnityEditor.Events.UnityEventTools.AddPersistentListener(hover.onEnter, HostPanels.Invoker(cell, binding, "SelectUnlock", null, (cellBinding, null), (anchor, "value")).Invoke);
    }

    /// <summary>
    /// The research queue: the button that cancels the research under way, a row for each queued research with its cancel
    /// button (a row dragged onto another moves its research before that one), and a button for each efficiency level.
    /// </summary>
    private static void ResearchQueue(ResearchUIViewModel queue) {
      DataBinding binding = HostPanels.Bind<ResearchUIViewModel>(queue.gameObject);
      HostPanels.ClickChild(queue.transform, "CancelActive", binding, "CancelResearch", binding, "activeUnlock");
      GameObject row = HostPanels.List(queue.transform, "Queue", binding, "unlockQueue");
      var rowBinding = row.GetComponent<DataBindingListElement>();
      HostPanels.ClickChild(row.transform, "Cancel", binding, "CancelResearch", rowBinding, "unlock");
      var drag = Add<EventTrigger>(row);
      foreach ((EventTriggerType type, string method) in new[] { (EventTriggerType.BeginDrag, "StartDrag"), (EventTriggerType.Drop, "Drop"), (EventTriggerType.EndDrag, "EndDrag") }) {
        var entry = new EventTrigger.Entry { eventID = type };
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(entry.callback, HostPanels.Invoker(row, binding, method, null, (rowBinding, "unlock")).Invoke);
        drag.triggers.Add(entry);
      }
      for (int level = 0; level < Object.FindObjectOfType<TechTreeManager>().config.efficiencyValues.Length; level++) {
        GameObject button = HostIndustry.Child<RectTransform>("Efficiency" + level, queue.transform).gameObject;
        var index = Add<UI.DataBindings.Variables.DataBindingIntVariable>(button);
        index.value = level;
        HostPanels.Click(button, binding, "SetEfficiency", index, "value");
      }
    }
  }
}
