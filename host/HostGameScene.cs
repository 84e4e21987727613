// The scene "game", built in code as the engine would load it from the game's scene file: the WorldInitializer that
// generates or loads the world, the World object with its parts, the State and the human player, and the managers
// that a running game finds through their instances or by scanning the scene. Root objects come in the scene's order,
// which is the order in which World.FinishInitialization tells them that the world is ready.
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static partial class HostScenes {
    private static void BuildGame() {
      Texts(Add<LocalizedTextTable>("LocalizedTextTable"));
      Add<EventDispatcher>("EventDispatcher");
      Add<CustomUpdateManager>("CustomUpdateManager");
      CameraRig();
      ThemeManager themes = Add<ThemeManager>("ThemeManager");
      themes.colorRemapManager = Add<UIColorRemapManager>(themes.gameObject);
      Add<DemolishManager>("DemolishManager");
      // The building mode (idle until the player picks a building), whose placements the undo stack follows.
      BuildBuildingMode build = Add<BuildBuildingMode>("BuildBuildingMode");
      build.holoMaterial = new Material(Shader.Find("Hologram")) { name = "Hologram" };
      build.enabled = false;
      Add<BuildModeUndo>("BuildModeUndo");
      Add<GameParametersManager>("GameParametersManager");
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
      Add<TechTreeLogistics>(human.gameObject);
      Add<HumanPlayerContractsAgent>(human.gameObject);
      Add<AuctionsAgent>(human.gameObject);
      Add<WorldEventAgent>(human.gameObject).moneyTransfersBillCategory = Asset<MoneyBillCategory>("MoneyTransfers");
      Add<LogisticNetworkAgent>(human.gameObject).resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
      Add<ActorStatisticsAgent>(human.gameObject);
      Add<CompanyStats>(human.gameObject);
      Add<CompanySharesAgent>(human.gameObject).bundlePurchaseBillCategory = Asset<MoneyBillCategory>("SharePurchases");
      Add<RegionPurchaseAgent>(human.gameObject);
      Add<LocalPlayerPurchaseOfferAgent>(human.gameObject);
      Add<HqRelocation>(human.gameObject);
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
      Add<GlobalMarket>("GlobalMarket").priceModifierFormula = Asset<Formula>("MarketPriceModifier");
      Add<AuctionsManager>("AuctionsManager");
      AiPlayerManager ai = Add<AiPlayerManager>("AiPlayerManager");
      ai.defaultNameList = Asset<AiPlayerNameList>("DefaultCompanyNames");
      ai.schedulingStrategy = ScriptableObject.CreateInstance<RoundRobinAiSchedulingStrategy>();
      TechTreeManager techTree = Add<TechTreeManager>("TechTreeManager");
      techTree.config = ScriptableObject.CreateInstance<TechTreeManagerConfig>();
      techTree.config.researchCostsBillCategory = Asset<MoneyBillCategory>("Research");
      techTree.config.refundBillCategory = Asset<MoneyBillCategory>("ResearchRefund");
      Add<ScenarioManager>("ScenarioManager");
      Add<TutorialManager>("TutorialManager");
      Add<AchievementManager>("AchievementManager");
      Add<EndGameManager>("EndGameManager");
      Add<WorldEventManager>("WorldEventManager");
      Add<SeasonManager>("SeasonManager");
      PollutionManager pollution = Add<PollutionManager>("PollutionManager");
      pollution.pollutionStrategy = Add<DummyPollutionStrategy>(pollution.gameObject);
      Add<VehicleManager>("VehicleManager");
      Add<VehicleMovementManager>("VehicleMovementManager");
      Add<TrafficManager>("TrafficManager");
      TrafficHeatmapManager heatmap = Add<TrafficHeatmapManager>("TrafficHeatmapManager");
      heatmap.secondsToUpdate = 1f;
      heatmap.cooldownSpeed = 10;
      heatmap.heatupSpeed = 10;
      Add<PathRebuildManager>("PathRebuildManager");
      Add<PathValidationManager>("PathValidationManager");
      Add<ProductionStatsTracker>("ProductionStatsTracker");
      Add<PrAndMarketingManager>("PrAndMarketingManager");
      Add<ResourceRespawnManager>("ResourceRespawnManager");
      Add<SavegameManager>("SavegameManager");
      Add<QuicksaveManager>("QuicksaveManager");
      Add<AutosaveManager>("AutosaveManager");
      Add<UIManager>("UIManager");
      // The notifications panel lists the content's notification categories.
      var notifications = new GameObject("NotificationManager");
      notifications.SetActive(false);
      SerializedData.Set(Add<NotificationManager>(notifications), "_categorySpecifications", GameData.instance.GetAssets<NotificationCategorySpecification>().ToArray());
      notifications.SetActive(true);
      Add<AudioManager>("AudioManager");
      Add<ObjectIconManager>(Add<Canvas>("ObjectIcons").gameObject);
      Add<CullManager>("CullManager").camera = Camera.main;
      Add<OverpassManager>("OverpassManager");
      Add<PassivePollutionEffectManager>("PassivePollutionEffectManager");
      Add<PrefabPool>("PrefabPool");
      Add<MapOverlayManager>("MapOverlayManager");
      // The windows the game opens (building panels), on a grid over the screen.
      GameObject windowCanvas = new GameObject("Windows", typeof(RectTransform));
      windowCanvas.SetActive(false);
      WindowManager windows = Add<WindowManager>(windowCanvas);
      windows.canvas = Add<Canvas>(windowCanvas);
      windows.grid = new WindowManager.GridPositioningConfig { columnCount = 3, rowCount = 2, gridCellSize = new Vector2(400, 300), cascadeOffset = new Vector2(20, 20) };
      windows.windowOpenedEvent = new ThemedAudioEvent(null);
      windows.windowCLosedEvent = new ThemedAudioEvent(null);
      windowCanvas.SetActive(true);
      // The HUD parts a player reads and clicks: the speed buttons and the money overview.
      var hud = Add<Canvas>("Hud");
      SpeedControlsViewModel speedButtons = Add<SpeedControlsViewModel>(Child("SpeedControls", hud.transform, true));
      speedButtons.pauseButton = Add<LoopAnimationController>(Child("Pause", speedButtons.transform, true));
      Add<MoneyOverviewUI>(Child("MoneyOverview", hud.transform, true));
      Add<EscapeControl>("EscapeControl");
      var fullscreenPanels = new GameObject("FullscreenPanelManager");
      fullscreenPanels.SetActive(false);
      SerializedData.Set(Add<FullscreenPanelManager>(fullscreenPanels), "_entries", FullscreenPanels(hud.transform));
      fullscreenPanels.SetActive(true);
      Companies(human.gameObject, hud.transform);

      // Last: it wakes with the scene and starts the world's generation from what the menu staged.
      Add<WorldInitializer>("WorldInitializer");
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
      SerializedData.Set(cameras, "_lockedMode", LockedMode<LockedCameraMode>(camera.transform, CameraModeType.LOCKED));
      SerializedData.Set(cameras, "_topDownMode", LockedMode<TopDownCameraMode>(camera.transform, CameraModeType.TOPDOWN));
      var flyby = Add<FlybyCameraMode>(Child("Flyby", camera.transform, true));
      Mode(flyby, CameraModeType.FLYBY);
      SerializedData.Set(cameras, "_flybyMode", flyby);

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

    private static T LockedMode<T>(Transform camera, CameraModeType type) where T : LockedCameraMode {
      var mode = Add<T>(Child(type.ToString(), camera, true));
      Mode(mode, type);
      mode.rotationController = Add<CameraRotationController>(mode.gameObject);
      SerializedData.Set(mode.rotationController, "pitchAngles", new[] { 30f, 45f, 60f });
      SerializedData.Set(mode, "angles", new[] { 30f, 45f, 60f });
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
    private static T Asset<T>(string name) where T : Object => GameData.instance.GetAsset<T>(name);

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
