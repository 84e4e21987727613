// The construction bar of the scene "game", as the game's code builds it: the bar's commands (ConstructionBarCommand,
// no content model: made here and registered in the game database), the HUD's bar (ConstructionBarViewModel, its
// commands and the menu a command opens), the built-in behaviours that register what each command does (a menu of
// buildings by category, the networks, bridges and tunnels, terraforming, resource nodes; demolishing, the eyedropper,
// undo, the query tool, the blueprints panel) and the bar's hotkeys (the commands' input buttons, the terraforming
// tools' keys; a right click reopens the last menu).
// The blueprints: the panel that the bar's blueprints command opens (its buttons, the delete popup, the cost panel and
// the upload screen), the create mode with its screenshot camera and the place mode.
using BuildModes;
using Blueprints;
using System.Linq;
using ProjectAutomata;
using UI.BlueprintsPanel;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    /// <summary>
    /// The bar's commands in their order on the bar: id, name, behaviour and the input button of its hotkey (undo has
    /// none: the undo stack reads that button itself).
    /// </summary>
    private static readonly (string id, string name, ConstructionBarCommandBehaviour behaviour, string hotkey)[] s_BarCommands = {
      ("administrative", "Headquarters", ConstructionBarCommandBehaviour.OPEN_ADMINISTRATIVE_BUILDINGS_MENU, null),
      ("gatherers", "Gatherers", ConstructionBarCommandBehaviour.OPEN_GATHERERS_MENU, "GatherersMenu"),
      ("farms", "Farms", ConstructionBarCommandBehaviour.OPEN_FARMS_MENU, "FarmsMenu"),
      ("factories", "Factories", ConstructionBarCommandBehaviour.OPEN_FACTORIES_MENU, "FactoriesMenu"),
      ("logistics", "Logistics", ConstructionBarCommandBehaviour.OPEN_LOGISTICS_MENU, "LogisticsMenu"),
      ("decorations", "Decorations", ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU, null),
      ("shops", "Shops", ConstructionBarCommandBehaviour.OPEN_SHOPS_MENU, "ShopsMenu"),
      ("networks", "Networks", ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU, "NetworksMenu"),
      ("bridges-tunnels", "Bridges & tunnels", ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU, "OverpassesAndTunnelsMenu"),
      ("terraforming", "Terraforming", ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU, "TerraformingMenu"),
      ("resources", "Resources", ConstructionBarCommandBehaviour.OPEN_RESOURCE_NODES_MENU, "ResourceNodesMenu"),
      ("demolish", "Demolish", ConstructionBarCommandBehaviour.START_DEMOLISH_MODE, "Demolish"),
      ("eyedropper", "Eyedropper", ConstructionBarCommandBehaviour.START_EYEDROPPER_MODE, "Eyedropper"),
      ("undo", "Undo", ConstructionBarCommandBehaviour.UNDO, null),
      ("query", "Query tool", ConstructionBarCommandBehaviour.START_QUERY_TOOL, "QueryTool"),
      ("blueprints", "Blueprints", ConstructionBarCommandBehaviour.TOGGLE_BLUEPRINTS_MENU, "Blueprints"),
    };

    /// <summary>Registers the bar's commands in the game database, once it holds the content.</summary>
    internal static void ConstructionBarCommands() {
      for (int i = 0; i < s_BarCommands.Length; i++) {
        var command = ScriptableObject.CreateInstance<ConstructionBarCommand>();
        command.name = "ConstructionBar_" + s_BarCommands[i].id;
        command.commandId = s_BarCommands[i].id;
        command.commandName = s_BarCommands[i].name;
        command.behaviour = s_BarCommands[i].behaviour;
        command.uiOrder = i;
        if (s_BarCommands[i].hotkey != null) command.hotkeyButton = GameData.instance.GetAsset<InputButton>(s_BarCommands[i].hotkey);
        HostContent.Register(command);
      }
    }

    /// <summary>The bar on the HUD, with its behaviours and hotkeys.</summary>
    private static void ConstructionBar(Transform hud) {
      ConstructionBarViewModel bar = Add<ConstructionBarViewModel>(Child("ConstructionBar", hud, true));
      // Every command fits on the bar.
      bar.maxCommandCount = s_BarCommands.Length;
      ConstructionBarBuiltInBehaviours behaviours = Add<ConstructionBarBuiltInBehaviours>(bar.gameObject);
      behaviours.constructionBar = bar;
      behaviours.hqBuilding = Asset<Building>("Headquarters");
      behaviours.administrativeCategory = Asset<DataCategory>("Administrative");
      behaviours.gatherersCategory = Asset<DataCategory>("GathererBuildings");
      behaviours.farmsCategory = Asset<DataCategory>("Farms");
      behaviours.factoriesCategory = Asset<DataCategory>("Factories");
      behaviours.logisticsCategory = Asset<DataCategory>("Logistics");
      behaviours.pollutionCategory = Asset<DataCategory>("Decorations");
      behaviours.shopsCategory = Asset<DataCategory>("Commercial");
      behaviours.openAdministrativeMenuCommand = Command("administrative");
      behaviours.defaultOpenMenuCommand = Command("factories");
      behaviours.scenarioEditorOpenMenuCommand = Command("resources");
      behaviours.standardNetworksMenuName = "Networks";
      behaviours.bridgesMenuName = "Bridges";
      behaviours.tunnelsMenuName = "Tunnels";
      behaviours.terraformingMenuName = "Terraforming";
      behaviours.resourcesMenuName = "Resources";
      ConstructionBarHotkeys hotkeys = Add<ConstructionBarHotkeys>(bar.gameObject);
      hotkeys.constructionBar = bar;
      hotkeys.constructionBarBehaviours = behaviours;
      // The terraforming tools' own hotkeys, which open the terraforming menu.
      BuildModeHotkeys toolHotkeys = Add<BuildModeHotkeys>(bar.gameObject);
      toolHotkeys.openTerraformingMenuCommand = Command("terraforming");
      toolHotkeys.flattenHotkeyButton = Asset<InputButton>("TerraformFlatten");
      toolHotkeys.raiseLowerHotkeyButton = Asset<InputButton>("TerraformRaiseLower");
      toolHotkeys.buildResourceeHotkeyButton = Asset<InputButton>("TerraformBuildResource");
      ConstructionBarButtons(bar, behaviours, hud);
      BlueprintsPanel(hud);
      BuildingToTargetLine(hud);
    }

    /// <summary>
    /// The bar's buttons: one for each of its commands (a click runs it: opens its menu or starts its tool) between the
    /// bar's scroll buttons; and the menu a command opens, shown while it is open: its groups, each with its entries (a
    /// click on one starts its build mode), its scroll buttons and its help button (shown while the menu has help). The
    /// headquarters button shows while the bar's area before the headquarters does.
    /// </summary>
    private static void ConstructionBarButtons(ConstructionBarViewModel bar, ConstructionBarBuiltInBehaviours behaviours, Transform hud) {
      DataBinding binding = HostPanels.Bind<ConstructionBarViewModel>(bar.gameObject);
      HostPanels.Shown<ConstructionBarViewModel>(binding, "preHqAreaVisible", hud.Find("HQButton").gameObject);
      HostPanels.AddButton(bar.transform, "ScrollLeft", bar.ScrollLeft);
      GameObject command = HostPanels.List(bar.transform, "Commands", binding, "commands");
      HostPanels.Click(command, command.GetComponent<DataBindingListElement>(), "Execute");
      HostPanels.AddButton(bar.transform, "ScrollRight", bar.ScrollRight);
      GameObject menuPanel = Child("Menu", bar.transform, false);
      DataBinding menu = HostPanels.Node(binding, "menu");
      HostPanels.Shown<ConstructionBarMenuViewModel>(menu, "isOpen", menuPanel);
      HostPanels.ClickChild(menuPanel.transform, "ScrollLeft", menu, "ScrollLeft");
      GameObject group = HostPanels.List(menuPanel.transform, "Groups", menu, "groups");
      GameObject entry = HostPanels.List(group.transform, "Entries", group.GetComponent<DataBindingListElement>(), "entries");
      HostPanels.Click(entry, entry.GetComponent<DataBindingListElement>(), "Invoke");
      HostPanels.ClickChild(menuPanel.transform, "ScrollRight", menu, "ScrollRight");
      HostPanels.Shown<ConstructionBarBuiltInBehaviours>(HostPanels.Bind<ConstructionBarBuiltInBehaviours>(bar.gameObject), "hasHelp",
        HostPanels.AddButton(menuPanel.transform, "ShowHelp", behaviours.ShowHelp).gameObject);
      // Shown all game long (the menus most of it), the lists update at a fixed interval: a random offset would draw from
      // the game's random sequence at each update.
      foreach (GameObject row in new[] { command, group, entry }) row.transform.parent.GetComponent<DataBindingListLeaf>().randomUpdateOffset = false;
    }

    /// <summary>
    /// The blueprints panel (active as the scene wakes, it hides itself), the mode that selects buildings and roads for
    /// a new blueprint, with the camera that takes its screenshot, and the mode that places a blueprint.
    /// </summary>
    private static void BlueprintsPanel(Transform hud) {
      var selection = new Material(Shader.Find("Hologram")) { name = "BlueprintSelection" };
      BlueprintCreateMode create = Mode<BlueprintCreateMode>();
      create.edgeSelectionMesh = new Mesh();
      create.edgeSelectionMaterial = create.objectSelectionMaterial = selection;
      // The screenshot camera, off until a screenshot is asked for, with its ground plane and light; the scene's suns
      // are off while it takes one.
      Camera camera = Add<Camera>(Child("BlueprintScreenshotCamera", create.transform, true));
      BlueprintScreenshotMaker screenshots = Add<BlueprintScreenshotMaker>(camera.gameObject);
      screenshots.groundPlane = Child("GroundPlane", camera.transform, true);
      screenshots.screenshotLightSource = Add<Light>(Child("ScreenshotLight", camera.transform, true)).gameObject;
      screenshots.sun1 = Add<Light>("Sun").gameObject;
      screenshots.sun2 = Add<Light>("Sun2").gameObject;
      screenshots.connectivityTilesMatColor = Color.white;
      create.screenshotMaker = screenshots;
      BlueprintPlaceMode place = Mode<BlueprintPlaceMode>();
      place.validObjectMaterial = new Material(Shader.Find("Hologram")) { name = "BlueprintValid" };
      place.invalidObjectMaterial = new Material(Shader.Find("Hologram")) { name = "BlueprintInvalid" };
      place.rotateHint = Child("BlueprintRotateHint", hud, false);
      SerializedData.Set(place, "_rotateButton", Asset<InputButton>("RotateBuilding"));
      SerializedData.Set(place, "_rotateBuildingAxis", Asset<InputButton>("RotateBuildingAxis"));
      place.holdButtonsToContinuePlacing.Add(KeyCode.LeftShift);

      var panel = Add<UI.BlueprintsPanel.BlueprintsPanel>(Child("BlueprintsPanel", hud, true));
      panel.newBlueprintButton = Add<Button>(Child("NewBlueprint", panel.transform, true));
      panel.saveBlueprintButton = Add<Button>(Child("SaveBlueprint", panel.transform, true));
      panel.deleteLayoutPopUp = Child("DeleteLayoutPopUp", panel.transform, false);
      panel.deleteLayoutYesButton = Add<Button>(Child("Yes", panel.deleteLayoutPopUp.transform, true));
      panel.deleteLayoutNoButton = Add<Button>(Child("No", panel.deleteLayoutPopUp.transform, true));
      panel.costPanel = Add<BlueprintCostPanel>(Child("CostPanel", panel.transform, true));
      panel.costPanel.totalCostEnoughColor = panel.costPanel.amountLimitNormalColor = Color.white;
      panel.costPanel.totalCostNotEnoughColor = panel.costPanel.amountLimitRestrictedColor = Color.red;
      panel.uploadScreen = Child("UploadScreen", panel.transform, false);
      Add<Animator>(panel.uploadScreen);
      // Its close button; the saved blueprints, a row each, whose click picks it to place, whose name field renames it at
      // the end of an edit and whose delete button opens the delete popup; the cost panel's lines (all, the buildings',
      // the networks' and what can't be placed).
      HostPanels.AddButton(panel.transform, "Close", panel.OnCloseButtonPressed);
      DataBinding blueprints = HostPanels.Bind<UI.BlueprintsPanel.BlueprintsPanel>(panel.gameObject);
      GameObject entry = HostPanels.List(panel.transform, "Blueprints", blueprints, "entries");
      DataBinding row = entry.GetComponent<DataBindingListElement>();
      HostPanels.Click(entry, blueprints, "SelectForPlacing", row);
      BlueprintNameInputField name = HostIndustry.Child<BlueprintNameInputField>("Name", entry.transform);
      HostPanels.Leaf(row, null, name, "blueprintUiEntry");
      UnityEditor.Events.UnityEventTools.AddPersistentListener(Add<TMPro.TMP_InputField>(name.gameObject).onEndEdit, name.OnInputEndEdit);
      HostPanels.ClickChild(entry.transform, "Delete", blueprints, "OpenDeleteConfirmationPopUp", row);
      DataBinding costs = HostPanels.Bind<BlueprintCostPanel>(panel.costPanel.gameObject);
      foreach (string lines in new[] { "entries", "buildingsEntries", "connectivityEntries", "invalidObjectEntries" })
        HostPanels.List(panel.costPanel.transform, lines, costs, lines);
    }

    /// <summary>
    /// The line a building's destinations selection draws to the destination picked, with its distance (the
    /// selection reads its colour once the building's outline lights it up).
    /// </summary>
    private static void BuildingToTargetLine(Transform hud) {
      var linePrefab = new GameObject("ConnectionLine");
      CurvedConnectionLine line = Add<CurvedConnectionLine>(linePrefab);
      line.lineRenderer = Add<LineRenderer>(linePrefab);
      line.lineRenderer.sharedMaterial = new Material(Shader.Find("Line")) { name = "ConnectionLine" };
      Resources.Add("HostPrefabs/ConnectionLine", linePrefab);
      linePrefab.SetActive(false);
      BuildingToTargetLine target = Add<BuildingToTargetLine>(Child("BuildingToTargetLine", hud, true));
      target.linePrefab = line;
      target.distanceTextfield = Add<TMPro.TextMeshProUGUI>(Child("Distance", target.transform, true));
      target.defaultColor = Color.white;
      target.snappedColor = Color.green;
    }

    private static ConstructionBarCommand Command(string id) => Asset<ConstructionBarCommand>("ConstructionBar_" + id);

    /// <summary>The region with the most tiles, where the player puts the headquarters.</summary>
    public static Region LargestRegion() => RegionManager.instance.regions.OrderByDescending(r => r.tiles.count).First();

    /// <summary>
    /// The tiles of the region, away from the map's edges, where a rule (by default all the prefab's placement rules)
    /// lets the player build the prefab (in a context, such as the hub of a module).
    /// </summary>
    public static System.Collections.Generic.IEnumerable<int> Spots(Building prefab, Region region, Direction rotation,
        IBuildingPlacementRestriction rule = null, PlacementContext context = null) {
      var validator = rule ?? prefab.GetComponent<BuildingPlacementValidator>();
      var tiles = new System.Collections.Generic.List<int>();
      foreach (int tile in region.tiles) {
        Tile.GetCoordinates(tile, out int x, out int y);
        if (x < 3 || y < 3 || x > World.Size - 4 || y > World.Size - 4) continue;
        tiles.Clear();
        prefab.topology.GetAffectedTiles(tile, rotation, tiles);
        if (validator.ValidatePlacement(prefab, Player.activeActor, context ?? new PlacementContext(), tile, rotation, tiles, null)
            == BuildingValidationResponse.VALID) yield return tile;
      }
    }

    /// <summary>
    /// The player's first placement, before the time controls show: a click on the headquarters button (with the
    /// assistant, which hides it, on the headquarters in the menu a new game opens), then on the first spot of the region
    /// where the headquarters may stand. Returns the region's town, or null when there is none.
    /// </summary>
    public static string PlaceHeadquarters(Region region) {
      Button button = null;
      for (int i = 0; i < 120 && button == null; i++) {
        Engine.Run(1);
        button = Object.FindObjectOfType<HQConstructionBarUIViewModel>()?.GetComponentInChildren<Button>() ?? Object.FindObjectOfType<ConstructionBarViewModel>()
          .GetComponentsInChildren<DataBindingListElement>().FirstOrDefault(e => (e.cachedObject as IConstructionBarMenuEntry)?.name == "Headquarters")?.GetComponent<Button>();
      }
      if (button == null) return null;
      button.onClick.Invoke();
      Engine.Run(1);
      foreach (int tile in Spots(BuildBuildingMode.instance.currentPrefab, region, BuildBuildingMode.instance.rotation)) {
        MousePos.tileIndex = tile;
        Tile.GetCoordinates(tile, out MousePos.tileX, out MousePos.tileY);
        MousePos.terrainPos = World.Pos(tile);
        Engine.Run(1);
        Input.PressMouseButton(0, true);
        Engine.Run(1);
        Input.PressMouseButton(0, false);
        // Until it stands and the time controls show.
        for (int i = 0; i < 120 && !Object.FindObjectOfType<SpeedControlsViewModel>(); i++) Engine.Run(1);
        break;
      }
      return Player.humanPlayer.hqBuilt ? region.settlement.settlementName : null;
    }
  }
}
