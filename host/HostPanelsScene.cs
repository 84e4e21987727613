// The panels of the scene "game" that a player opens beside the building panel: the tutorial's panel
// (shown once a tutorial starts: the step's objectives, its back and next buttons, at its end the next tutorial's and
// the menu's), the query tool's window (its rows, one
// for each of the query's parameters, filled by the query of what lies under the pointer), the world events' panel
// and status, the main view's buttons of the scenario editor (export, regenerate the map), and the scenario's end screen,
// a fullscreen panel over the paused game, with its results and buttons (keep playing, menu, share links). The camera: its tilted start, the flyby mode's raycaster, and the
// screenshot manager among its image effects. On the pause menu
// (the menu's root, kept in a game): the bug report form, whose send goes to the reporter's outside address.
using System.Linq;
using ProjectAutomata;
using ProjectAutomata.ScenarioEndPanel;
using TMPro;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Host {
  public static partial class HostScenes {
    private static void Panels(Transform hud) {
      GameObject tutorialPanel = Child("TutorialPanel", hud, false);
      TutorialViewModel tutorial = Add<TutorialViewModel>(tutorialPanel);
      TutorialButtons(tutorial);
      var activated = new UnityEvent();
      activated.AddListener(() => tutorialPanel.SetActive(true));
      SerializedData.Set(Object.FindObjectOfType<TutorialManager>(), "_onActivated", activated);

      QueryToolUI query = Add<QueryToolUI>(Child("QueryTool", hud, true));
      query.window = Child("Window", query.transform, false);
      query.listLeaf = HostPanels.List(query.window.transform, "Parameters", HostPanels.Bind<QueryToolUI>(query.gameObject), "parameters")
        .transform.parent.GetComponent<DataBindingListLeaf>();
      GlobalQueryProvider provider = Add<GlobalQueryProvider>(query.window);
      provider.terrainTitle = "Terrain";
      provider.networksTile = "Networks";
      foreach (object group in new object[] { provider.terrainParameters, provider.networkParameters, provider.buildingParameters,
                 provider.resourceNodeParameters, provider.recipeUserParameters })
        foreach (var field in group.GetType().GetFields().Where(f => f.FieldType == typeof(QueryParameter)))
          ((QueryParameter)field.GetValue(group))._name = Label(field.Name);
      provider.generalLocalizations = HostWorldRules.Localizations();
      provider.queryLocalizations = ScriptableObject.CreateInstance<QueryLocalizations>();
      provider.queryLocalizations.notOnMap = "Not on the map";
      provider.queryLocalizations.working = "Working";
      WorldEvents(hud);
      MainUi(hud);
    }

    /// <summary>
    /// The HUD's main view (MainUI): the money panel and the time controls shown once the player's headquarters stands
    /// (and not in the scenario editor), the tech tree button while the tech tree is on, which opens its screen, and the
    /// bug reporter's toggle, shown when the build enables the bug reporter.
    /// </summary>
    private static void MainUi(Transform hud) {
      MainUI main = Add<MainUI>(Child("MainUI", hud, true));
      main.localizations = HostWorldRules.Localizations();
      main.easyDialog = Dialog(main.transform);
      main.bugreporterToggleUiElement = Add<UnityEngine.UI.Toggle>(Child("BugReporterToggle", main.transform, true)).gameObject;
      OpenFullscreenPanel opener = null;
      UnityEngine.UI.Button techTree = HostPanels.AddButton(main.transform, "TechTreeButton", () => opener.Open("Tech Tree"));
      opener = Add<OpenFullscreenPanel>(techTree.gameObject);
      DataBinding binding = HostPanels.Bind<MainUI>(main.gameObject);
      HostPanels.Shown<MainUI>(binding, "isMonetPanelVisible", hud.Find("MoneyOverview").gameObject);
      HostPanels.Shown<MainUI>(binding, "areTimeControlsVisible", hud.Find("SpeedControls").gameObject);
      HostPanels.Shown<MainUI>(binding, "techTreeButtonVisible", techTree.gameObject);
      HostPanels.Shown<MainUI>(binding, "localPlayerExists", hud.Find("Toolbar").gameObject);
      // In the scenario editor, the buttons of its panel: export the scenario being made, regenerate its map.
      GameObject editorButtons = Child("ScenarioEditor", main.transform, true);
      ScenarioEditorViewModel editor = Object.FindObjectOfType<ScenarioEditorViewModel>();
      HostPanels.AddButton(editorButtons.transform, "ExportMap", editor.ExportMap);
      HostPanels.AddButton(editorButtons.transform, "RegenerateMap", editor.RegenerateMap);
      HostPanels.Shown<MainUI>(binding, "isScenarioEditorActive", editorButtons);
    }

    /// <summary>
    /// The tutorial panel's buttons, each shown while the step offers it: back, next, and at the tutorial's end the next
    /// tutorial and back to the menu; and the step's objectives.
    /// </summary>
    private static void TutorialButtons(TutorialViewModel tutorial) {
      DataBinding binding = HostPanels.Bind<TutorialViewModel>(tutorial.gameObject);
      foreach ((string button, UnityAction action, string shown) in new (string, UnityAction, string)[] {
                 ("Back", tutorial.Back, "backButtonVisible"), ("Next", tutorial.Next, "nextButtonVisible"),
                 ("NextTutorial", tutorial.NextTutorial, "nextTutorialButtonVisible"), ("EndTutorial", tutorial.EndTutorial, "tutorialCompleted") })
        HostPanels.Shown<TutorialViewModel>(binding, shown, HostPanels.AddButton(tutorial.transform, button, action).gameObject);
      HostPanels.List(tutorial.transform, "Objectives", binding, "objectives");
      HostPanels.FixedIntervals(tutorial.gameObject);
    }

    /// <summary>
    /// The world events on the HUD: the panel that lists the player's events (a view each, expanded on a click to show
    /// its effects, with a button that moves the camera to what it concerns) and the status of the running dynamic
    /// events' objectives.
    /// </summary>
    private static void WorldEvents(Transform hud) {
      WorldEventManagerViewModel events = Add<WorldEventManagerViewModel>(Child("WorldEvents", hud, true));
      events.townAdvancementEvent = Asset<StaticWorldEventData>("TownAdvanced");
      events.shareBundleAcquiredEvent = Asset<StaticWorldEventData>("ShareBundleAcquired");
      WorldEventStatusUI status = Add<WorldEventStatusUI>(Child("WorldEventStatus", hud, true));
      DataBinding binding = HostPanels.Bind<WorldEventManagerViewModel>(events.gameObject);
      GameObject view = HostPanels.List(events.transform, "Events", binding, "worldEvents");
      var viewBinding = view.GetComponent<DataBindingListElement>();
      HostPanels.Click(view, binding, "Expand", viewBinding);
      HostPanels.ClickChild(view.transform, "MoveCamera", viewBinding, "MoveCamera");
      GameObject effect = HostPanels.List(view.transform, "Effects", viewBinding, "effects");
      HostPanels.Shown<WorldEventViewModel>(viewBinding, "expanded", effect.transform.parent.gameObject);
      // Shown all game long, the lists update at a fixed interval: a random offset would draw from the game's random
      // sequence at each update.
      foreach (GameObject row in new[] { view, effect,
                 HostPanels.List(status.transform, "Objectives", HostPanels.Bind<WorldEventStatusUI>(status.gameObject), "objectiveStatuses") })
        row.transform.parent.GetComponent<DataBindingListLeaf>().randomUpdateOffset = false;
    }

    /// <summary>A query parameter's row name from its field: "regionOwnerParameter" is "Region owner".</summary>
    private static string Label(string field) {
      string name = System.Text.RegularExpressions.Regex.Replace(field.Replace("Parameters", "").Replace("Parameter", ""), "([A-Z])", " $1").ToLowerInvariant();
      return char.ToUpperInvariant(name[0]) + name.Substring(1);
    }

    /// <summary>The scenario's end screen: the results of its objectives, shown once it is completed or failed, with its buttons.</summary>
    private static FullscreenPanelManager.FullscreenPanelConfigEntry[] ScenarioEndPanel(Transform hud) {
      ScenarioEndUIViewModel end = Add<ScenarioEndUIViewModel>(Child("ScenarioEnd", hud, true));
      end.scenarioPanel = new GameObject("Panel", typeof(RectTransform));
      end.scenarioPanel.transform.SetParent(end.transform);
      end.scenarioPanel.SetActive(false);
      end.localizations = new ScenarioEndUIViewModel.Localizations { doneIn = "Done in {0}", notCompleted = "Not completed" };
      end.generalLocalizations = HostWorldRules.Localizations();
      // The results of the objectives by category, and the buttons: keep playing, back to the menu, and the links to share
      // the result and to the players' forum (the build configures no address: they open nothing).
      var results = Add<DataBindingStaticRoot>(end.scenarioPanel);
      results.boundObject = end;
      GameObject category = HostPanels.List(end.scenarioPanel.transform, "Results", results, "objectiveCategories");
      HostPanels.List(category.transform, "Entries", category.GetComponent<DataBindingListElement>(), "elements");
      HostPanels.AddButton(end.scenarioPanel.transform, "KeepPlaying", end.KeepPlaying);
      HostPanels.AddButton(end.scenarioPanel.transform, "ReturnToMainMenu", end.ReturnToMainMenu);
      HostPanels.AddButton(end.scenarioPanel.transform, "ToTwitter", end.ToTwitter);
      HostPanels.AddButton(end.scenarioPanel.transform, "ToDiscord", end.ToDiscord);
      return new[] {
        new FullscreenPanelManager.FullscreenPanelConfigEntry {
          id = "ScenarioEnd", panel = (RectTransform)end.scenarioPanel.transform, pauseGame = true, lockQuickSaveLoad = true, canCloseWithEscape = false,
          openAudioClip = new ThemedAudioEvent(null), closeAudioClip = new ThemedAudioEvent(null)
        }
      };
    }

    /// <summary>
    /// The camera starts tilted down, as its locked modes expect; its image effects; the flyby mode takes the pointer
    /// from the raycaster while it flies.
    /// </summary>
    private static void CameraControls(Camera camera) {
      camera.transform.rotation = Quaternion.Euler(45f, 45f, 0f);
      // Its image effects: the highlights read their settings from the camera's post-processing; the screenshots.
      camera.GetComponent<HighlightsEffect>().layer = camera.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
      Add<ScreenshotManager>(camera.gameObject);
      SerializedData.Set(camera.GetComponentInChildren<FlybyCameraMode>(), "_physicsRaycaster", Add<PhysicsRaycaster>(camera.gameObject));
    }

    /// <summary>The pause menu's bug report form, an entry of the menu's navigation shown in a game only.</summary>
    private static void BugReportForm(MainMenu menu, Transform shown) {
      GameObject form = Child("BugReport", shown, false);
      BugReporterUI reporter = Add<BugReporterUI>(form);
      reporter.bugreporter = Add<BugReporter>(form);
      reporter.canvasGroup = Add<CanvasGroup>(form);
      reporter.titleField = Add<TMP_InputField>(Child("Title", form.transform, true));
      reporter.nameField = Add<TMP_InputField>(Child("Name", form.transform, true));
      reporter.emailField = Add<TMP_InputField>(Child("Email", form.transform, true));
      reporter.descriptionField = Add<TMP_InputField>(Child("Description", form.transform, true));
      reporter.responseOkRect = (RectTransform)HostNewGame.Node("Sent", form.transform, false).transform;
      reporter.responseErrorRect = (RectTransform)HostNewGame.Node("Error", form.transform, false).transform;
      reporter.responseErrorText = Add<TextMeshProUGUI>(reporter.responseErrorRect.gameObject);
      // Its buttons: Send, Clear (the title and the text), and the toggle that attaches a screenshot.
      HostPanels.AddButton(form.transform, "Send", reporter.Send);
      HostPanels.AddButton(form.transform, "Clear", reporter.Clear);
      var screenshot = Add<UnityEngine.UI.Toggle>(Child("Screenshot", form.transform, true));
      UnityEditor.Events.UnityEventTools.AddPersistentListener(screenshot.onValueChanged, reporter.SetSendScreenshot);
      menu.mainNavigation.menu = menu.mainNavigation.menu
        .Concat(new[] { new NavigationMenuUI.MenuEntry { content = new[] { form }, onlyInGame = true } }).ToArray();
    }
  }
}
