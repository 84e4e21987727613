// The rows and buttons of the main menu's scenarios screen, of the scenario editor's setup and of the mod manager, as the
// menu scene wires them: a click on a row or on one of its buttons calls the screen's handler. The scenarios screen: its
// scenarios by category (a click picks one), Play, the objectives and properties tabs with what the picked scenario
// holds, the exported scenarios' folder. The editor's setup: Start, the heightmaps' folder (on the world page), and the
// rows of its objectives, events and restricted-buildings panels with their switches, steppers and fields, and the pick
// of an event's target. The mod manager: a row per mod (its switch, Up and Down where the row allows them, its details)
// and Back.
using System;
using ProjectAutomata;
using TMPro;
using UI.DataBindings;
using UI.DataBindings.Variables;
using UnityEngine;

namespace Host {
  public static partial class HostScenes {
    /// <summary>The scenarios screen's lists and buttons: the picked scenario's objectives and events on the objectives tab, its properties on the other.</summary>
    private static void ScenariosScreen(ScenarioLoadUIViewModel screen) {
      Transform shown = screen.transform;
      DataBinding binding = HostPanels.Bind<ScenarioLoadUIViewModel>(screen.gameObject);
      GameObject category = HostPanels.List(shown, "Categories", binding, "categories");
      GameObject scenario = HostPanels.List(category.transform, "Scenarios", category.GetComponent<DataBindingListElement>(), "scenarios");
      HostPanels.Click(scenario, binding, "SetSelectedScenario", scenario.GetComponent<DataBindingListElement>());
      HostPanels.AddButton(shown, "Play", screen.LoadSelectedScenario);
      HostPanels.AddButton(shown, "ObjectivesTab", screen.SelectObjectivesTab);
      HostPanels.AddButton(shown, "PropertiesTab", screen.SelectPropertiesTab);
      HostPanels.AddButton(shown, "ScenariosFolder", screen.OpenScenariosFolder);
      GameObject objectives = Child("Objectives", shown, true), properties = Child("Properties", shown, false);
      foreach (string categories in new[] { "selectedObjectiveCategories", "selectedEventCategories" }) {
        GameObject row = HostPanels.List(objectives.transform, categories, binding, categories);
        HostPanels.List(row.transform, "Entries", row.GetComponent<DataBindingListElement>(), "elements");
      }
      HostPanels.List(properties.transform, "Properties", binding, "selectedScenarioProperties");
      HostPanels.Shown<ScenarioLoadUIViewModel>(binding, "objectivesTabSelected", objectives);
      HostPanels.Shown<ScenarioLoadUIViewModel>(binding, "objectivesTabSelected", properties).switchEnableDisable = true;
    }

    /// <summary>The setup screen's Start, and its button that opens the heightmaps' folder, shown on the world page.</summary>
    private static void ScenarioEditorButtons(ScenarioEditorGenerationOptions editor) {
      HostPanels.AddButton(editor.transform, "Start", editor.StartGeneration);
      HostPanels.Shown<ScenarioEditorGenerationOptions>(HostPanels.Bind<ScenarioEditorGenerationOptions>(editor.gameObject), "canOpenHeightmapsFolder",
        HostPanels.AddButton(editor.transform, "HeightmapsFolder", editor.OpenHeightmapsFolder).gameObject);
    }

    /// <summary>
    /// The objectives panel: win by one objective or all; a row per category, whose click folds or unfolds its objectives;
    /// an objective's click includes it, its buttons make it optional and its deadline a year later or sooner, and its
    /// fields take the amount and the years typed.
    /// </summary>
    private static void ObjectiveRows(ScenarioObjectivesListViewUI panel) {
      DataBinding binding = HostPanels.Bind<ScenarioObjectivesListViewUI>(panel.gameObject);
      HostPanels.AddButton(panel.transform, "WinOneMode", panel.ToggleWinOneMode);
      GameObject category = HostPanels.List(panel.transform, "Categories", binding, "categories");
      var categoryRow = category.GetComponent<DataBindingListElement>();
      HostPanels.Click(category, categoryRow, "ToggleMinimized");
      GameObject objective = HostPanels.List(category.transform, "Objectives", categoryRow, "objectiveEntries");
      HostPanels.Shown<ScenarioObjectivesListViewUI.ObjectiveCat>(categoryRow, "minimized", objective.transform.parent.gameObject).switchEnableDisable = true;
      var row = objective.GetComponent<DataBindingListElement>();
      HostPanels.Click(objective, row, "ToggleSelected");
      HostPanels.ClickChild(objective.transform, "Optional", row, "ToggleOptional");
      var year = objective.AddComponent<DataBindingIntVariable>();
      year.value = 1;
      foreach (string step in new[] { "IncreaseTime", "DecreaseTime" })
        HostPanels.ClickChild(objective.transform, step, row, step, year, "value");
      EndEdit(HostIndustry.Child<TMP_InputField>("Amount", objective.transform), row, "SetAmountParsed");
      EndEdit(HostIndustry.Child<TMP_InputField>("Years", objective.transform), row, "SetTimeParsed");
    }

    /// <summary>
    /// The events panel: an event's click includes it; the button of an event whose target is one at random (shown for
    /// such events) opens the pick of its targets beside it: a tab per effect, the categories of the tab picked and
    /// their objects, whose click adds or removes one.
    /// </summary>
    private static void EventRows(ScenarioEventsListViewUI panel) {
      DataBinding binding = HostPanels.Bind<ScenarioEventsListViewUI>(panel.gameObject);
      GameObject worldEvent = HostPanels.List(panel.transform, "Events", binding, "events");
      var row = worldEvent.GetComponent<DataBindingListElement>();
      HostPanels.Click(worldEvent, row, "ToggleSelected");
      GameObject targets = HostIndustry.Child<RectTransform>("Targets", worldEvent.transform).gameObject;
      DataBindingInvoker open = HostPanels.Invoker(targets, binding, "OpenProductSelection", null, (row, null), (HostPanels.Bind<RectTransform>(targets), null));
      UnityEditor.Events.UnityEventTools.AddPersistentListener(targets.AddComponent<UnityEngine.UI.Button>().onClick, open.Invoke);
      HostPanels.Shown<ScenarioEventsListViewUI.ScenarioEventEntry>(row, "hasSettings", targets);
      panel.effectTypeCategories = new System.Collections.Generic.List<ScenarioEventsListViewUI.WorldEventEffectCat>();
      foreach (WorldEventEffectType type in Enum.GetValues(typeof(WorldEventEffectType))) {
        var effect = HostAssets.Create<DataCategory>(type.ToString());
        effect.categoryName = type.ToString();
        effect.categoryGroupName = "worldEventEffectCategory";
        panel.effectTypeCategories.Add(new ScenarioEventsListViewUI.WorldEventEffectCat { type = type, category = effect });
      }

      // The pick: active as the panel wakes, which closes it until an event's button opens it.
      GenericSelectionTooltip pick = HostIndustry.Child<GenericSelectionTooltip>("Pick", panel.transform);
      panel.selectionTooltip = pick;
      DataBinding picking = HostPanels.Bind<GenericSelectionTooltip>(pick.gameObject);
      GameObject tab = HostPanels.List(pick.transform, "Tabs", picking, "tabs");
      HostPanels.Click(tab, picking, "SelectTab", tab.GetComponent<DataBindingListElement>(), "index");
      GameObject category = HostPanels.List(pick.transform, "Categories", picking, "currentCategories");
      HostPanels.Click(category, picking, "SelectCategory", category.GetComponent<DataBindingListElement>());
      GameObject target = HostPanels.List(pick.transform, "Objects", picking, "currentProducts");
      HostPanels.Click(target, picking, "SelectObject", target.GetComponent<DataBindingListElement>(), "obj");
      HostPanels.AddButton(pick.transform, "Close", pick.Close);
    }

    /// <summary>The restricted-buildings panel: a row per category, whose click folds or unfolds it; a building's click allows or forbids it.</summary>
    private static void BuildingRows(ValueMaskListViewUIBuildings panel) {
      panel.blacklistedBuildingCategories = new DataCategory[0];
      GameObject category = HostPanels.List(panel.transform, "Categories", HostPanels.Bind<ValueMaskListViewUIBuildings>(panel.gameObject), "categories");
      var categoryRow = category.GetComponent<DataBindingListElement>();
      HostPanels.Click(category, categoryRow, "ToggleMinimized");
      GameObject building = HostPanels.List(category.transform, "Buildings", categoryRow, "elements");
      HostPanels.Shown<ValueMaskListViewUI.ValueMaskCategory>(categoryRow, "minimized", building.transform.parent.gameObject).switchEnableDisable = true;
      HostPanels.Click(building, building.GetComponent<DataBindingListElement>(), "ToggleSelected");
    }

    /// <summary>The field's end of edit calls the method of what the target binding holds with the text typed (through the game's input field helper).</summary>
    private static void EndEdit(TMP_InputField field, DataBinding target, string method) {
      var typed = field.gameObject.AddComponent<DataBindingInputFieldHelper>();
      typed.invoker = HostPanels.Invoker(field.gameObject, target, method, null, (typed, "value"));
      UnityEditor.Events.UnityEventTools.AddPersistentListener(field.onEndEdit, typed.OnInputFieldEndEdit);
    }

    /// <summary>The mod manager: a row per mod with its switch, Up and Down (shown where the row allows them), its details button and what it needs; the details with their hide button; Back.</summary>
    private static void ModManager(ModManagerViewModel manager) {
      DataBinding binding = HostPanels.Bind<ModManagerViewModel>(manager.gameObject);
      GameObject mod = HostPanels.List(manager.transform, "Mods", binding, "mods");
      var row = mod.GetComponent<DataBindingListElement>();
      HostPanels.ClickChild(mod.transform, "Enabled", row, "ToggleEnabledState");
      foreach (string move in new[] { "Up", "Down" }) {
        GameObject button = HostPanels.ClickChild(mod.transform, move, binding, "MoveMod" + move, row);
        HostPanels.Shown<ModViewModel>(row, "canMove" + move, button);
      }
      HostPanels.ClickChild(mod.transform, "Details", binding, "ShowDetailsForMod", row);
      HostPanels.List(mod.transform, "Dependencies", row, "dependencies");
      GameObject details = Child("Details", manager.transform, false);
      HostPanels.Shown<ModManagerViewModel>(binding, "hasSelectedMod", details);
      HostPanels.AddButton(details.transform, "Hide", manager.HideModDetails);
      HostPanels.AddButton(manager.transform, "Back", manager.GoBack);
    }
  }
}
