// The help, the notifications and the transport lines of the scene "game". The help manager at the scene's root (its
// critical category, the one help category, and the help on competitors' buildings, which it names, made here as they
// have no content model), the help pop-up on the HUD that shows the help the manager opens (closed
// with its button or a right click) and the main view's button that shows the last help again. The HUD's
// notifications: a row for each category that holds any (its button expands it, another clears it) with a row for each
// notification, whose click goes where the notification points (a finished research opens the tech tree). The
// transport visualization at the scene's root: a building's lines, their product icons and the grey world around them,
// toggled on the building panel and shown for one slot while the pointer is over its row in the destinations tab.
// Missing art: silent sounds, blank icons and lines, a grey-out profile with its effect's defaults.
using System.Collections.Generic;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    /// <summary>
    /// The help category and the help on competitors' buildings in it (no content models), which the help manager
    /// names.
    /// </summary>
    public static IEnumerable<ScriptableObject> HelpAssets() {
      var critical = HostAssets.Create<HelpCategory>("Critical");
      critical.categoryName = "Critical";
      critical.categoryGroupName = "helpCategories";
      var aiControlled = HostAssets.Create<HelpInfo>("AiControlledBuilding");
      aiControlled.guid = "fbb23a4b-839c-4a54-ab5d-f1b601f04125";
      aiControlled._category = critical;
      aiControlled.info = "A competitor owns this building and its AI runs it: you can look at it, but not change what it does.";
      return new ScriptableObject[] { critical, aiControlled };
    }

    private static void HelpNotificationsAndTransportLines(Transform hud, AudioEvent silence) {
      HelpManager help = Add<HelpManager>("HelpManager");
      help.criticalCategory = Asset<HelpCategory>("Critical");
      help.aiControlledBuilding = Asset<HelpInfo>("AiControlledBuilding");
      HelpInfoViewModel popup = Add<HelpInfoViewModel>(Child("HelpInfo", hud, true));
      popup.openAudioEvent = new ThemedAudioEvent(silence);
      popup.context = Child("Window", popup.transform, false);
      HostPanels.AddButton(popup.context.transform, "Close", popup.Close);
      HostPanels.AddButton(popup.context.transform, "DontShowAgain", popup.DismissGlobal);
      MainUI main = hud.Find("MainUI").GetComponent<MainUI>();
      HostPanels.AddButton(main.transform, "LastHelpButton", main.ShowLastHelp);

      GameObject notifications = Child("Notifications", hud, true);
      SerializedData.Set(Add<NotificationClickHandler>(notifications), "_researchCompletedNotification", Asset<NotificationSpecification>("ResearchCompleted"));
      NotificationManagerViewModel viewModel = Add<NotificationManagerViewModel>(notifications);
      viewModel.notificationAddedSound = new ThemedAudioEvent(silence);
      viewModel.colors = ScriptableObject.CreateInstance<NotificationPriorityColorPalette>();
      DataBinding binding = HostPanels.Bind<NotificationManagerViewModel>(notifications);
      GameObject category = HostPanels.List(notifications.transform, "Categories", binding, "categories");
      var categoryBinding = category.GetComponent<DataBindingListElement>();
      HostPanels.ClickChild(category.transform, "Toggle", binding, "ToggleCategory", categoryBinding);
      HostPanels.ClickChild(category.transform, "Clear", binding, "ClearCategory", categoryBinding);
      GameObject row = HostPanels.List(category.transform, "Notifications", categoryBinding, "notifications");
      HostPanels.Shown<NotificationCategoryViewModel>(categoryBinding, "displayExpanded", row.transform.parent.gameObject);
      var rowBinding = row.GetComponent<DataBindingListElement>();
      HostPanels.ClickChild(row.transform, "Open", rowBinding, "HandleClick");
      HostPanels.ClickChild(row.transform, "Dismiss", rowBinding, "DismissNotification");
      // Shown all game long: a random offset would draw from the game's random sequence at each update.
      foreach (GameObject element in new[] { category, row }) element.transform.parent.GetComponent<DataBindingListLeaf>().randomUpdateOffset = false;

      var lines = new GameObject("TransportLines");
      TransportVisualizationManager transport = Add<TransportVisualizationManager>(lines);
      transport.grayscaleProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
      transport.grayscaleProfile.AddSettings<TransportVis>();
      transport.overlayCamera = Add<Camera>(Child("OverlayCamera", Camera.main.transform, false));
      transport.transportLine = Add<TransportLine>(new GameObject("TransportLine"));
      transport.transportLine.lineRenderer = Add<LineRenderer>(transport.transportLine.gameObject);
      Resources.Add("HostPrefabs/TransportLine", transport.transportLine.gameObject);
      transport.transportIcon = HostIndustry.Icon<TransportIcon>("TransportIcon", OverlayIcon.IconType.Transport);
      transport.transportIcon.incomingArrow = HostIndustry.Child<SVGImporter.SVGImage>("IncomingArrow", transport.transportIcon.transform);
      transport.transportIcon.outgoingArrow = HostIndustry.Child<SVGImporter.SVGImage>("OutgoingArrow", transport.transportIcon.transform);
      transport.transportLineMaterial = new Material(Shader.Find("TransportLine")) { name = "TransportLine" };
      transport.transportLineAnimationSpeed = 0.01f;
      transport.transportLineUpdateInterval = 0.5f;
    }

    /// <summary>
    /// The building panel's buttons (a prefab's, so each copy calls its own panel): the building's help, shown while
    /// it has one, and the transport lines' toggle, shown while the building has lines to show.
    /// </summary>
    internal static void BuildingPanelButtons(BuildingPanelViewModel panel) {
      GameObject header = Child("Header", panel.transform, true);
      DataBinding binding = HostPanels.Bind<BuildingPanelViewModel>(header);
      header.GetComponent<DataBindingGameObjectRoot>().context = panel.gameObject;
      HostPanels.Shown<BuildingPanelViewModel>(binding, "hasBuildingHelp", HostPanels.AddButton(header.transform, "Help", panel.ShowBuildingHelp).gameObject);
      HostPanels.Shown<BuildingPanelViewModel>(binding, "canShowTransportViz", HostPanels.AddButton(header.transform, "TransportLines", panel.ToggleTransporViz).gameObject);
    }
  }
}
