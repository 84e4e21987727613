// The scene "game", built in code as the engine would load it from the game's scene file: the WorldInitializer that
// generates or loads the world, the World object with its parts, the State and the human player, and the managers
// that a running game finds through their instances or by scanning the scene. Root objects come in the scene's order,
// which is the order in which World.FinishInitialization tells them that the world is ready.
using System.Linq;
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host {
  public static partial class HostScenes {
    private static void BuildGame() {
      Texts(Add<LocalizedTextTable>("LocalizedTextTable"));
      // Before the dispatcher, whose events its conditions stop listening to as the scene goes.
      Add<EndGameManager>("EndGameManager").scoreFormula = Asset<Formula>("EndGameScore");
      Add<EventDispatcher>("EventDispatcher");
      // The script execution order: vehicles move first in a frame, so a move that starts later in the frame (a truck
      // just dispatched, whose Start runs next frame) is first driven in the next frame.
      Add<VehicleMovementManager>("VehicleMovementManager");
      // The custom updates (the dispatchers' among them) come after the vehicles': the menu's manager, kept across scenes,
      // gives way to the scene's.
      if (CustomUpdateManager.instance) Object.DestroyImmediate(CustomUpdateManager.instance.gameObject);
      Add<CustomUpdateManager>("CustomUpdateManager");
      ThemeManager themes = Add<ThemeManager>("ThemeManager");
      themes.colorRemapManager = Add<UIColorRemapManager>(themes.gameObject);
      Add<DemolishManager>("DemolishManager");
      // The building mode (idle until the player picks a building), whose placements the undo stack follows.
      BuildBuildingMode build = Add<BuildBuildingMode>("BuildBuildingMode");
      build.holoMaterial = new Material(Shader.Find("Hologram")) { name = "Hologram" };
      // Its hints beside the building being placed: rotate and keep building, rotate only, with modules.
      build.ui = Child("BuildHint", build.transform, false);
      build.uiRotateOnly = Child("RotateHint", build.transform, false);
      build.uiWithModules = Child("ModulesHint", build.transform, false);
      build.enabled = false;
      Add<BuildModeUndo>("BuildModeUndo");
      BuildModes();
      Add<GameParametersManager>("GameParametersManager");
      // Before the players (children of the ActorManager): a loaded game's running dynamic events find their objective's
      // checker when the players' event agents restart them (the world's ready call goes through the root objects in order).
      WorldEventObjectives();
      Add<ActorManager>("ActorManager");

      TimeManager time = Add<TimeManager>("TimeManager");
      time.secondsPerDay = HostWorld.SecondsPerDay;
      SpeedControls speed = Add<SpeedControls>("SpeedControls");
      speed.speedLevels = new[] { 1f, 2f, 4f };

      // The World object holds the World and all its parts, found with GetComponent on it.
      World world = Add<World>("World");
      Add<WorldHeight>(world.gameObject);
      Add<WorldBlock>(world.gameObject);
      Add<WorldBiomes>(world.gameObject);
      Add<WorldCollider>(world.gameObject);
      Add<WorldNetworks>(world.gameObject);
      Add<WorldResourceNodes>(world.gameObject);
      Add<Terraforming>(world.gameObject);
      WorldVisuals visuals = Add<WorldVisuals>(world.gameObject);
      visuals.regionMaterial = new Material(Shader.Find("Terrain")) { name = "Terrain" };
      visuals.regionMeshPrefab = HostWorld.MeshPrefab("RegionMesh");
      visuals.waterMeshPrefab = HostWorld.MeshPrefab("WaterMesh");
      visuals.drapePrefab = HostWorld.MeshPrefab("Drape");
      visuals.waterDrapePrefab = HostWorld.MeshPrefab("WaterDrape");
      Add<WorldWater>(world.gameObject);
      Add<WormholeManager>(world.gameObject);
      Add<StaticBatching>(world.gameObject);
      HostTransport.Networks();
      // After the World: the camera's first transition looks at the world's water level as it wakes.
      CameraRig();

      State state = Add<State>("State");
      state.pathfinder = Add<StatePathfinder>(state.gameObject);
      SerializedData.Set(Add<MoneyAgent>(state.gameObject), "_infiniteMoney", true);
      Add<DummyActorModifiers>(state.gameObject);
      Add<DummyWorldEventAgent>(state.gameObject);
      Add<FullyUnlockedTechTree>(state.gameObject);
      Add<FullyUnlockedTechTreeLogistics>(state.gameObject);

      HumanPlayer human = Add<HumanPlayer>("HumanPlayer");
      Add<MoneyAgent>(human.gameObject);
      HostContent.Loans(Add<LoansAgent>(human.gameObject));
      Add<BankruptcyAgent>(human.gameObject);
      Add<ActorModifiers>(human.gameObject);
      Add<TechTreeAgent>(human.gameObject);
      // Tunnels and bridges at their full price until research lowers it.
      Add<TechTreeLogistics>(human.gameObject).tunnelsBridgesCostUnlockMultiplier = 1f;
      Add<HumanPlayerContractsAgent>(human.gameObject);
      Add<AuctionsAgent>(human.gameObject);
      Add<WorldEventAgent>(human.gameObject).moneyTransfersBillCategory = Asset<MoneyBillCategory>("MoneyTransfers");
      Add<LogisticNetworkAgent>(human.gameObject).resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
      Add<ActorStatisticsAgent>(human.gameObject);
      Add<CompanyStats>(human.gameObject);
      Add<CompanySharesAgent>(human.gameObject).bundlePurchaseBillCategory = Asset<MoneyBillCategory>("SharePurchases");
      Add<RegionPurchaseAgent>(human.gameObject).billCategory = Asset<MoneyBillCategory>("PermitPurchase");
      Add<LocalPlayerPurchaseOfferAgent>(human.gameObject);
      SerializedData.Set(Add<HqRelocation>(human.gameObject), "_hqPrefab", Asset<Building>("Headquarters"));
      Add<TransportPriorityOverride>(human.gameObject);
      Add<PollutionEffectsHandler>(human.gameObject);

      Add<BuildingManager>("BuildingManager");
      Add<ConnectivityNetworkManager>("ConnectivityNetworkManager");
      RegionManager regions = Add<RegionManager>("RegionManager");
      SerializedData.Set(regions, "_regionPrefab", Asset<Region>("Region"));
      SerializedData.Set(regions, "_borderPrefab", HostWorld.BorderPrefab());
      Add<PermitManager>("PermitManager").fullPermit = Asset<PermitType>("FullPermit");
      SerializedData.Set(Add<SettlementManager>("SettlementManager"), "_config", Asset<SettlementConfig>("TownConfig"));
      MoneyManager money = Add<MoneyManager>("MoneyManager");
      money.buildingRefundCategory = Asset<MoneyBillCategory>("BuildingRefund");
      money.productTradeCategory = Asset<MoneyBillCategory>("ProductTrade");
      money.buildingConstructionCategory = Asset<MoneyBillCategory>("BuildingConstruction");
      money.cheatCategory = Asset<MoneyBillCategory>("Cheats");
      money.buildingBuyoutCategory = Asset<MoneyBillCategory>("BuildingBuyout");
      money.infrastructureConstructionCategory = Asset<MoneyBillCategory>("InfrastructureConstruction");
      money.rentCategory = Asset<MoneyBillCategory>("Rent");
      money.upkeepCategory = Asset<MoneyBillCategory>("Upkeep");
      money.vehicleCategory = Asset<MoneyBillCategory>("Vehicles");
      money.vehicleUpkeepCategory = Asset<MoneyBillCategory>("VehicleUpkeep");
      money.transportRouteCategory = Asset<MoneyBillCategory>("TransportRoutes");
      money.permitPurchaseCategory = Asset<MoneyBillCategory>("PermitPurchase");
      money.terraformingCategory = Asset<MoneyBillCategory>("Terraforming");
      money.contracts = Asset<MoneyBillCategory>("Contracts");
      GlobalMarket market = Add<GlobalMarket>("GlobalMarket");
      market.priceModifierFormula = Asset<Formula>("MarketPriceModifier");
      market.upkeepComponentFormula = Asset<Formula>("UpkeepPriceComponent");
      Add<AuctionsManager>("AuctionsManager");
      AiPlayerManager ai = Add<AiPlayerManager>("AiPlayerManager");
      ai.defaultNameList = Asset<AiPlayerNameList>("DefaultCompanyNames");
      ai.schedulingStrategy = ScriptableObject.CreateInstance<RoundRobinAiSchedulingStrategy>();
      TechTreeManager techTree = Add<TechTreeManager>("TechTreeManager");
      techTree.config = ScriptableObject.CreateInstance<TechTreeManagerConfig>();
      techTree.config.researchCostsBillCategory = Asset<MoneyBillCategory>("Research");
      techTree.config.refundBillCategory = Asset<MoneyBillCategory>("ResearchRefund");
      techTree.config.researchCompletedNotification = Asset<NotificationSpecification>("ResearchCompleted");
      // Before the ScenarioManager: its permanent events, applied once the world is ready, look up the targets that the
      // WorldEventManager caches then.
      Add<WorldEventManager>("WorldEventManager");
      // The scenario editor's panel: export the scenario being made.
      ScenarioEditorViewModel editor = Add<ScenarioEditorViewModel>(Child("ScenarioEditor", Add<ScenarioManager>("ScenarioManager").transform, true));
      editor.scenarioExporter = Add<ScenarioExporter>(editor.gameObject);
      editor.dialog = Dialog(editor.transform);
      editor.generalLocalizations = HostWorldRules.Localizations();
      // Its export dialog's texts, in the content's language (a localization table of the scene, as the menu's).
      var editorTexts = Add<UnityObjectLocalizationTable>(editor.gameObject);
      editorTexts.objects = new System.Collections.Generic.List<Object> { editor };
      editorTexts.InitializeTable();
      TutorialManager tutorial = Add<TutorialManager>("TutorialManager");
      SerializedData.Set(tutorial, "_targetIndicatorManager", Add<TargetIndicatorManager>(tutorial.gameObject));
      CampaignPanels();
      Achievements(Add<AchievementManager>("AchievementManager"));
      // The seasons blend their looks through two post-processing volumes.
      SeasonManager seasons = Add<SeasonManager>("SeasonManager");
      seasons.seasonVolumeCurrent = Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(seasons.gameObject);
      seasons.seasonVolumeLast = Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(seasons.gameObject);
      // Pollution on the CPU (the GPU strategies read back nothing here): a polluter's tile is at full pollution.
      PollutionManager pollution = Add<PollutionManager>("PollutionManager");
      var pollutionStrategy = Add<DummyPollutionStrategy>(pollution.gameObject);
      pollutionStrategy.polluterColor = Color.red;
      pollution.pollutionStrategy = pollutionStrategy;
      // The pools of the production and transport chain: storage reservations, transport requests, dispatch tickets,
      // logistic requests and their tickets.
      Add<StorageReservationManager>("StorageReservationManager");
      Add<TransportRequestManager>("TransportRequestManager");
      Add<VehicleDispatchTicketManager>("VehicleDispatchTicketManager");
      Add<LogisticRequestManager>("LogisticRequestManager");
      Add<LogisticTicketManager>("LogisticTicketManager");
      // The warehouses' automatic deliveries to the buildings that pull from them.
      Add<WarehouseDistributionSystem>("WarehouseDistributionSystem").shopTag = Asset<BuildingTag>("Shop");
      Add<VehicleManager>("VehicleManager");
      Add<TrafficManager>("TrafficManager");
      TrafficHeatmapManager heatmap = Add<TrafficHeatmapManager>("TrafficHeatmapManager");
      heatmap.secondsToUpdate = 1f;
      // A vehicle heats its tile faster than the tile cools, so a road that trucks drive stays warm for a while.
      heatmap.cooldownSpeed = 5;
      heatmap.heatupSpeed = 50;
      Add<PathRebuildManager>("PathRebuildManager");
      Add<PathValidationManager>("PathValidationManager");
      Add<ProductionStatsTracker>("ProductionStatsTracker");
      Add<PrAndMarketingManager>("PrAndMarketingManager");
      Add<ResourceRespawnManager>("ResourceRespawnManager");
      Add<SavegameManager>("SavegameManager");
      // The saving animations, shown while a quick or auto save is written.
      QuicksaveManager quicksave = Add<QuicksaveManager>("QuicksaveManager");
      quicksave.uiAnimation = Add<Animator>(Child("SavingAnimation", quicksave.transform, false));
      AutosaveManager autosave = Add<AutosaveManager>("AutosaveManager");
      autosave.uiAnimation = Add<Animator>(Child("SavingAnimation", autosave.transform, false));
      Add<UIManager>("UIManager");
      // The notifications panel lists the content's notification categories.
      SerializedData.Set(Add<NotificationManager>("NotificationManager"), "_categorySpecifications",
        GameData.instance.GetAssets<NotificationCategorySpecification>().ToArray());
      // The sounds of placing, rotating and building networks, and of the camera's rotation: missing art, one silent event.
      AudioManager audio = Add<AudioManager>("AudioManager");
      var silence = ScriptableObject.CreateInstance<SimpleAudioEvent>();
      silence.name = "Silence";
      silence.clips = new AudioClip[0];
      SerializedData.Set(Object.FindObjectOfType<CameraRotationController>(), "rotateAudioEvent", silence);
      foreach (var field in typeof(AudioManager).GetFields())
        if (field.FieldType == typeof(ThemedAudioEvent)) field.SetValue(audio, new ThemedAudioEvent(silence));
      Add<ObjectIconManager>(Add<Canvas>("ObjectIcons").gameObject);
      Add<CullManager>("CullManager").camera = Camera.main;
      Add<OverpassManager>("OverpassManager");
      Add<PassivePollutionEffectManager>("PassivePollutionEffectManager");
      Add<PrefabPool>("PrefabPool");
      Add<MapOverlayManager>("MapOverlayManager");
      MapOverlays(visuals.regionMaterial);
      // The windows the game opens (building panels), on a grid over the screen.
      GameObject windowCanvas = new GameObject("Windows", typeof(RectTransform));
      windowCanvas.SetActive(false);
      WindowManager windows = Add<WindowManager>(windowCanvas);
      windows.canvas = Add<Canvas>(windowCanvas);
      windows.grid = new WindowManager.GridPositioningConfig { columnCount = 3, rowCount = 2, gridCellSize = new Vector2(400, 300), cascadeOffset = new Vector2(20, 20) };
      windows.windowOpenedEvent = new ThemedAudioEvent(null);
      windows.windowCLosedEvent = new ThemedAudioEvent(null);
      windowCanvas.SetActive(true);
      // The HUD parts a player reads and clicks: the time controls (the pause button, which pauses or goes back to the
      // speed before, and a button for each speed) and the money overview.
      var hud = Add<Canvas>("Hud");
      SpeedControlsViewModel speedButtons = Add<SpeedControlsViewModel>(Child("SpeedControls", hud.transform, true));
      speedButtons.pauseButton = Add<LoopAnimationController>(HostPanels.AddButton(speedButtons.transform, "Pause", speed.TogglePause).gameObject);
      SpeedButtons(speedButtons, speed.speedLevels.Length);
      MoneyOverview(hud.transform);
      WorldNameField(hud.transform);
      // The window that shows a competitor's offer for one of the player's regions, closed until one comes.
      PurchaseOffer(Add<PermitPurchaseOfferWindowViewModel>(Child("PermitPurchaseOffer", hud.transform, false)), hud.transform);
      // The hints of the build modes follow the pointer, a place on the screen.
      Add<RectTransformMouseTrack>(Add<RectTransform>(Child("PointerHints", hud.transform, true)).gameObject);
      Tooltips(hud.transform);
      // The hint tooltip over a deposit of the content: the amount it has left, and the building that reserved it.
      ResourceNodeTooltipCaster deposits = Add<ResourceNodeTooltipCaster>("ResourceNodeTooltipCaster");
      deposits.validNodes = GameData.instance.GetAssets<ResourceNode>().ToArray();
      deposits.unreservedTooltip = "%a left";
      deposits.reservedTooltip = "%a left, mined by %r";
      // The construction bar's headquarters button, the player's first placement: its click starts placing the
      // headquarters (shown while the bar says so: before the headquarters stands, without the assistant).
      HQConstructionBarUIViewModel hqButton = Add<HQConstructionBarUIViewModel>(Child("HQButton", hud.transform, true));
      SerializedData.Set(hqButton, "_hqPrefab", Asset<Building>("Headquarters"));
      HostPanels.AddButton(hqButton.transform, "Build", hqButton.StartBuildMode);
      // The headquarters' overview (its relocate button, and its styles, listed as it wakes: a row each, whose click
      // gives the headquarters that look and whose button gives back the default look), opened by its button on the
      // HUD's toolbar (shown by the main view while the game has its local player, so not while a save loads), whose
      // buttons show once the headquarters stands.
      GameObject hqOverview = Child("HQOverview", hud.transform, false);
      HQOverviewUIViewModel overview = Add<HQOverviewUIViewModel>(hqOverview);
      HostPanels.AddButton(hqOverview.transform, "Relocate", overview.RelocateHq);
      GameObject style = HostPanels.List(hqOverview.transform, "Styles", HostPanels.Bind<HQOverviewUIViewModel>(hqOverview), "visualsEntries");
      HostPanels.Click(style, style.GetComponent<DataBindingListElement>(), "Select");
      HostPanels.ClickChild(style.transform, "RevertToDefault", style.GetComponent<DataBindingListElement>(), "RevertToDefault");
      GameObject toolbar = Child("Toolbar", hud.transform, false);
      ToolbarButton(hqOverview, toolbar.transform);
      ToolbarScreens(hud.transform, toolbar.transform);
      RecipeBook(hud.transform, toolbar.transform);
      BudgetPanel(hud.transform, toolbar.transform);
      Add<MainUIToolbar>(toolbar);
      ConstructionBar(hud.transform);
      MapLayers(hud.transform);
      Panels(hud.transform);
      HelpNotificationsAndTransportLines(hud.transform, silence);
      // The developer console, with the commands that act on the world.
      PAConsole console = Add<PAConsole>("DevConsole");
      console.tilePosDebugGameObject = Child("TileCoordinates", console.transform, false);
      console.pathfindingQueryDebugger = Child("PathfindingQueryDebugger", console.transform, false);
      console.iWorkedHardAchievement = ScriptableObject.CreateInstance<Achievement>();
      console.iWorkedHardAchievement.name = "IWorkedHard";
      Add<EscapeControl>("EscapeControl");
      // The fullscreen panels: the end of the game, over the paused game; the company's bankruptcy.
      FullscreenPanelManager panels = Add<FullscreenPanelManager>("FullscreenPanelManager");
      var endGamePanel = new GameObject("EndGamePanel", typeof(RectTransform));
      endGamePanel.transform.SetParent(hud.transform);
      endGamePanel.SetActive(false);
      EndGameUI endGame = Add<EndGameUI>(endGamePanel);
      // Its buttons: keep playing, back to the menu, and the links to share the score and to the players' forum (the
      // build configures no address: they open nothing).
      HostPanels.AddButton(endGamePanel.transform, "KeepPlaying", endGame.KeepPlaying);
      HostPanels.AddButton(endGamePanel.transform, "ReturnToMainMenu", endGame.ReturnToMainMenu);
      HostPanels.AddButton(endGamePanel.transform, "OpenTwitter", endGame.OpenTwitter);
      HostPanels.AddButton(endGamePanel.transform, "OpenDiscord", endGame.OpenDiscord);
      SerializedData.Set(panels, "_entries", new[] {
        new FullscreenPanelManager.FullscreenPanelConfigEntry {
          id = "End Game", panel = (RectTransform)endGamePanel.transform, pauseGame = true, lockQuickSaveLoad = true, canCloseWithEscape = false,
          openAudioClip = new ThemedAudioEvent(null), closeAudioClip = new ThemedAudioEvent(null)
        }
      }.Concat(FullscreenPanels(hud.transform)).Concat(ResearchPanels(hud.transform)).Concat(ScenarioEndPanel(hud.transform)).ToArray());
      Companies(human.gameObject, hud.transform);
      Shares(human.gameObject, hud.transform);
      StaticPanels(windows, hud.transform, toolbar.transform);
      HostInput.Game();

      // Last: it wakes with the scene and starts the world's generation from what the menu staged.
      Add<WorldInitializer>("WorldInitializer");
    }

    /// <summary>
    /// The construction bar's other tools, each idle until the player picks it: demolishing, the eyedropper,
    /// terraforming and painting resource nodes, roads and other networks, tunnels, overpasses and the State's
    /// connections at the map's border. Demolishing and terraforming ask for confirmation in one popup.
    /// </summary>
    private static void BuildModes() {
      ConfirmationPopup popup = Add<ConfirmationPopup>(Child("ConfirmationPopup", Add<Canvas>("Popups").transform, true));
      // Its OK and Cancel, shown while it asks (leaving the mode cancels it too).
      DataBinding asking = HostPanels.Bind<ConfirmationPopup>(popup.gameObject);
      HostPanels.Shown<ConfirmationPopup>(asking, "visible", HostPanels.AddButton(popup.transform, "Confirm", popup.Confirm).gameObject);
      HostPanels.Shown<ConfirmationPopup>(asking, "visible", HostPanels.AddButton(popup.transform, "Cancel", popup.Cancel).gameObject);
      DemolishBuildMode demolish = Mode<DemolishBuildMode>();
      demolish.popup = popup;
      demolish.demolishMaterial = new Material(Shader.Find("Demolish")) { name = "Demolish" };
      demolish.overdrawDemolishMaterial = demolish.demolishMaterial;
      BuildEyedropperMode eyedropper = Mode<BuildEyedropperMode>();
      eyedropper.replaceMaterial = new Material(Shader.Find("Hologram")) { name = "Eyedropper" };
      SerializedData.Set(eyedropper, "materialReplaceMask", (LayerMask)LayerMask.GetMask("Default"));
      TerraformingEditMode terraforming = Mode<TerraformingEditMode>();
      terraforming.requiresTerraforming = true;
      terraforming.confirmationPopup = popup;
      terraforming.edgeSelectionMesh = new Mesh();
      terraforming.edgeSelectionMaterial = terraforming.regionMaterial = terraforming.waterMaterial = terraforming.blockedMaterial =
        new Material(Shader.Find("Terrain")) { name = "TerraformingPreview" };
      terraforming.terraformingStat = ScriptableObject.CreateInstance<Stat>();
      terraforming.terraformingStat.statId = "Terraforming";
      terraforming.notificationThreshold = 100000;
      BuildResourceNodeBuildMode resources = Mode<BuildResourceNodeBuildMode>();
      resources.maxBrushSize = 5;
      resources.brushMaterial = new Material(Shader.Find("Hologram")) { name = "Brush" };
      Mode<BuildModeConnectivityNetwork>();
      Mode<BuildModeConnectivityWormholes>().highlightMaterial = new Material(Shader.Find("Hologram")) { name = "WormholeHighlight" };
      Mode<BuildModeOverPasses>();
      Mode<PlaceStateConnectionBuildMode>();
    }

    /// <summary>A tool of the construction bar: off until the player starts it.</summary>
    private static T Mode<T>() where T : EditMode {
      T mode = Add<T>(typeof(T).Name);
      mode.enabled = false;
      return mode;
    }

    /// <summary>
    /// The main camera with its effects and the camera manager's three modes (locked, top-down, flyby), each locked
    /// mode with its rotation, zoom and movement controllers; and the text popups drawn over it.
    /// </summary>
    private static void CameraRig() {
      Camera camera = Add<Camera>("Main Camera");
      camera.tag = "MainCamera";
      Add<HighlightsEffect>(camera.gameObject);
      var postProcessingLayer = Add<UnityEngine.Rendering.PostProcessing.PostProcessLayer>(camera.gameObject);
      var hbao = Add<HBAO>(camera.gameObject);
      CameraManager cameras = Add<CameraManager>(camera.gameObject);
      SerializedData.Set(cameras, "_targetCamera", camera);
      SerializedData.Set(cameras, "_techTreeUI", Child("TechTreeUI", camera.transform, false));
      SerializedData.Set(cameras, "_postProcessingVolume", Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(camera.gameObject));
      SerializedData.Set(cameras, "_overridePostProcessingVolume", Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(camera.gameObject));
      SerializedData.Set(cameras, "_postProcessingLayer", postProcessingLayer);
      SerializedData.Set(cameras, "_hbao", hbao);
      SerializedData.Set(cameras, "_sharpnessIntensity", new[] { 0.25f, 0.5f, 1f });
      SerializedData.Set(cameras, "tiltShiftDistanceValues", new[] { 0f, 1f, 2f });
      SerializedData.Set(cameras, "tiltShiftStrengthValues", new[] { 0f, 1f, 2f });
      // The locked modes share one rotation controller, a manager that the savegame keeps once.
      var rotation = Add<CameraRotationController>(camera.gameObject);
      SerializedData.Set(rotation, "pitchAngles", new[] { 30f, 45f, 60f });
      SerializedData.Set(cameras, "_lockedMode", LockedMode<LockedCameraMode>(camera.transform, CameraModeType.LOCKED, rotation));
      SerializedData.Set(cameras, "_topDownMode", LockedMode<TopDownCameraMode>(camera.transform, CameraModeType.TOPDOWN, rotation));
      var flyby = Add<FlybyCameraMode>(Child("Flyby", camera.transform, true));
      Mode(flyby, CameraModeType.FLYBY);
      SerializedData.Set(cameras, "_flybyMode", flyby);
      CameraControls(camera);

      var labelsRoot = new GameObject("ObjectLabels", typeof(RectTransform));
      labelsRoot.transform.SetParent(Add<Canvas>("Labels").transform);
      ObjectLabelManager labels = Add<ObjectLabelManager>(labelsRoot);
      var labelPrefab = new GameObject("ObjectLabel", typeof(RectTransform));
      Add<TrackGameObject>(labelPrefab);
      Add<TMPro.TextMeshProUGUI>(labelPrefab);
      Resources.Add("HostPrefabs/ObjectLabel", labelPrefab);
      labels.objectLabelPrefab = labelPrefab;
      // The map's name labels as the player left them in the map layers panel: all shown.
      labels.SetShowMode((ObjectLabelType)~0u, true);

      TextPopupManager popups = Add<TextPopupManager>(Child("TextPopups", Add<Canvas>("Overlay").transform, true));
      popups.initialPoolCapacity = 16;
      popups.animationTime = 1f;
      var popupPrefab = new GameObject("TextPopup", typeof(RectTransform));
      popups.textPopupPrefab = Add<PopupMessage>(popupPrefab);
      popups.textPopupPrefab.text = Add<TMPro.TextMeshProUGUI>(popupPrefab);
      Resources.Add("HostPrefabs/TextPopup", popupPrefab);
    }

    /// <summary>
    /// The campaign (the assistant's steps): its panel with the step's objectives and its buttons, the help entries it
    /// points at, and the help panel, closed until the player opens it.
    /// </summary>
    private static void CampaignPanels() {
      Campaign.CampaignController campaign = Add<Campaign.CampaignController>("CampaignController");
      campaign.campaignCanvas = Child("CampaignCanvas", campaign.transform, true);
      campaign.campaignPanel = Add<Campaign.CampaignPanel>(Child("CampaignPanel", campaign.campaignCanvas.transform, true));
      campaign.campaignPanel.closeConfirmationPopup = Child("CloseConfirmation", campaign.campaignPanel.transform, false);
      CampaignPanelControls(campaign);
      var helpEntries = Add<Campaign.CampaignHelpEntriesPanel>(Child("HelpEntries", campaign.campaignCanvas.transform, true));
      helpEntries.nextEntryButton = Add<Button>(Child("Next", helpEntries.transform, true));
      helpEntries.previousEntryButton = Add<Button>(Child("Previous", helpEntries.transform, true));
      campaign.helpEntriesPanel = helpEntries;
      campaign.helpPanelViewModel = Add<HelpPanelViewModel>(Child("HelpPanel", campaign.transform, false));
      campaign.stepCompletedAudioEvent = new ThemedAudioEvent(null);
      campaign.objectiveCompletedAudioEvent = new ThemedAudioEvent(null);
    }

    /// <summary>
    /// The campaign panel's rows: the step's objectives (a click opens an objective's help entry) and its help entries; its
    /// buttons: minimize, restore (while minimized) and close, which asks to end the assistant, and its confirmation's
    /// buttons: Yes ends it, No hides the question.
    /// </summary>
    private static void CampaignPanelControls(Campaign.CampaignController campaign) {
      Campaign.CampaignPanel panel = campaign.campaignPanel;
      DataBinding binding = HostPanels.Bind<Campaign.CampaignPanel>(panel.gameObject);
      GameObject objective = HostPanels.List(panel.transform, "Objectives", binding, "entries");
      HostPanels.Click(objective, objective.GetComponent<DataBindingListElement>(), "OpenHelpEntry");
      HostPanels.List(panel.transform, "HelpPanelEntries", binding, "helpPanelEntries");
      HostPanels.AddButton(panel.transform, "Minimize", panel.Minimize);
      HostPanels.Shown<Campaign.CampaignPanel>(binding, "isMinimized", HostPanels.AddButton(panel.transform, "Restore", panel.Restore).gameObject);
      HostPanels.AddButton(panel.transform, "Close", panel.Close);
      HostPanels.AddButton(panel.closeConfirmationPopup.transform, "Yes", campaign.CompleteCampaign);
      HostPanels.AddButton(panel.closeConfirmationPopup.transform, "No", () => panel.closeConfirmationPopup.SetActive(false));
      HostPanels.FixedIntervals(panel.gameObject);
    }

    /// <summary>
    /// The map's overlays, one shown at a time: pollution (a heatmap effect of the overlays' volume), traffic on the
    /// roads (a heatmap shader on the road's materials) and the grid that the build modes show (on the terrain).
    /// </summary>
    private static void MapOverlays(Material terrain) {
      var overlays = new GameObject("MapOverlays");
      var volume = Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(overlays);
      volume.sharedProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
      volume.sharedProfile.AddSettings<PollutionHeatmap>();
      volume.sharedProfile.AddSettings<PollutionFog>();
      PollutionOverlay pollution = Overlay<PollutionOverlay>(overlays, "pollution", "Pollution");
      pollution.overlaysVolume = volume;
      HeatmapOverlay traffic = Overlay<HeatmapOverlay>(overlays, "traffic", "Traffic");
      traffic.networkName = "Road";
      traffic.shader = Shader.Find("Heatmap");
      traffic.alpha = 0.8f;
      traffic.hotColor = Color.red;
      traffic.coldColor = Color.green;
      WorldGrid grid = Overlay<WorldGrid>(overlays, "grid", "Grid");
      grid.overridePost = volume;
      grid.postProcessLayer = Object.FindObjectOfType<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
      SerializedData.Set(grid, "material", terrain);
      SerializedData.Set(grid, "_fogFadingDuration", 0.5f);
    }

    /// <summary>
    /// The map layers panel: a row for each overlay, whose click shows it or hides it, and a button for each kind of the
    /// map's labels and icons, which shows or hides them; the HUD's button that shows or hides the panel.
    /// </summary>
    private static void MapLayers(Transform hud) {
      MapLayersUI layers = Add<MapLayersUI>(Child("MapLayers", hud, true));
      GameObject overlay = HostPanels.List(layers.transform, "Overlays", HostPanels.Bind<MapLayersUI>(layers.gameObject), "overlays");
      HostPanels.Click(overlay, overlay.GetComponent<DataBindingListElement>(), "Toggle");
      // Shown all game long: a random offset would draw from the game's random sequence at each update.
      overlay.transform.parent.GetComponent<DataBindingListLeaf>().randomUpdateOffset = false;
      foreach (UnityEngine.Events.UnityAction toggle in new UnityEngine.Events.UnityAction[] {
        layers.ToggleTownNames, layers.ToggleShopNames, layers.ToggleBuildingNames, layers.ToggleLogisticsNames, layers.ToggleReourceNames,
        layers.ToggleHeadquarters, layers.ToggleProduction, layers.ToggleVehicles, layers.ToggleVehicleProducts, layers.ToggleEfficiency
      }) HostPanels.AddButton(layers.transform, toggle.Method.Name, toggle);
      HostPanels.AddButton(hud, "MapLayersButton", layers.ToggleUI);
    }

    /// <summary>The time controls' speed buttons, one for each level (a click sets it), lit by the view model up to the level set.</summary>
    private static void SpeedButtons(SpeedControlsViewModel controls, int levels) {
      for (int i = 0; i < levels; i++) {
        int level = i;
        Add<SVGImporter.SVGImage>(HostPanels.AddButton(controls.transform, "Speed" + (level + 1), () => controls.SetLevel(level)).gameObject);
      }
    }

    /// <summary>
    /// The money overview: the balance and the month's flows, and its button that opens the breakdown, a row for each
    /// category of one-time and of recurring money with this month's and last month's sums.
    /// </summary>
    private static void MoneyOverview(Transform hud) {
      MoneyOverviewUI overview = Add<MoneyOverviewUI>(Child("MoneyOverview", hud, true));
      HostPanels.AddButton(overview.transform, "ToggleOverviewPanel", overview.ToggleOverviewPanel);
      DataBinding binding = HostPanels.Bind<MoneyOverviewUI>(overview.gameObject);
      GameObject breakdown = Child("Breakdown", overview.transform, false);
      HostPanels.Shown<MoneyOverviewUI>(binding, "panelOpen", breakdown);
      HostPanels.List(breakdown.transform, "OneTime", binding, "oneTimeCategories");
      HostPanels.List(breakdown.transform, "Recurring", binding, "reoccurringCategories");
    }

    private static T Overlay<T>(GameObject overlays, string id, string displayName) where T : MapOverlayBase {
      T overlay = Add<T>(Child(displayName, overlays.transform, true));
      overlay.overlayId = id;
      overlay._displayName = displayName;
      return overlay;
    }

    private static T LockedMode<T>(Transform camera, CameraModeType type, CameraRotationController rotation) where T : LockedCameraMode {
      var mode = Add<T>(Child(type.ToString(), camera, true));
      Mode(mode, type);
      mode.rotationController = rotation;
      // The top-down mode looks straight down; the locked mode tilts through its three pitches.
      SerializedData.Set(mode, "angles", type == CameraModeType.TOPDOWN ? new[] { 90f } : new[] { 30f, 45f, 60f });
      var zoom = Add<CameraZoomController>(mode.gameObject);
      SerializedData.Set(mode, "zoomController", zoom);
      var movement = Add<CameraMovementController>(mode.gameObject);
      SerializedData.Set(movement, "zoomController", zoom);
      SerializedData.Set(mode, "movementController", movement);
      return mode;
    }

    private static void Mode(CameraMode mode, CameraModeType type) {
      SerializedData.Set(mode, "_type", type);
      SerializedData.Set(mode, "_postProcessingProfile", ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>());
    }

    /// <summary>A content asset that the scene refers to, by name, from the game database.</summary>
    internal static T Asset<T>(string name) where T : Object => GameData.instance.GetAsset<T>(name);

    /// <summary>The texts of the loading screen and of the build modes' hints, as the scene's table holds them.</summary>
    private static void Texts(LocalizedTextTable t) {
      t.cannotAfford = "You cannot afford this.";
      t.cannotBuildHereError = "You cannot build here.";
      t.cannotConnectError = "Cannot connect {0} to {1}.";
      t.cannotPlaceStateConnectionError = "A state connection cannot be placed here.";
      t.cannotTerraform = "You cannot terraform here.";
      t.emptyPathError = "The path is empty.";
      t.invalidPlacement = "Invalid placement: {0}";
      t.logisticalPermitRequiredError = "A logistics permit is required.";
      t.missingPermit = "You need a permit for this region.";
      t.overpassBlockedError = "The overpass is blocked.";
      t.placingPath = "{0} tiles, {1} ({2})";
      t.terraformingBlocked = "Terraforming is blocked here.";
      t.checkingSavegameIntegrity = "Checking the savegame";
      t.creatingTheMap = "Creating the map ({0})";
      t.freeplayModeInit = "Starting free play";
      t.loadingInterface = "Loading the interface";
      t.makingSureTheMapIsOk = "Making sure the map is ok";
      t.managingTheMap = "Managing the map ({0}%)";
      t.mapCleanUp = "Cleaning up the map";
      t.placingObjects = "Placing objects";
      t.placingResources = "Placing resources";
      t.preparingWorld = "Preparing the world";
      t.startingUp = "Starting up";
    }
  }
}
