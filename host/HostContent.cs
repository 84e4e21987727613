// The parts of the base game's content that no content model expresses, added by the host once GameBootstrapper has
// read the content folder (when the menu first comes up), as the engine would load them with the base game's
// prefabs: the resource nodes' spawn rules
// and looks, the house component of the residential buildings, the looks of content objects in the theme, and the
// world-generation composition whose operations name content. Assets made here are registered in the game
// database the way the content loader registers its objects.
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostContent {
    private static GameData s_Completed;

    /// <summary>Completes the content that the content folder loaded into the game database, once.</summary>
    public static void Complete() {
      GameData data = GameData.instance;
      if (s_Completed == data) return;
      s_Completed = data;
      List<Object> loaded = data.assets.ToList();

      GameObject blank = (GameObject)HostAssets.baseAssets.assets.First(a => a.name == "BlankVisualization");
      foreach (ResourceNode node in loaded.OfType<ResourceNode>()) {
        node.generation = Generation(node.name);
        node.visuals = node.gameObject.AddComponent<ResourceNodeVisuals>();
        node.visuals.randomizeRotation = true;
        Register(Looks(node.name, node.gameObject, blank));
      }
      foreach (Building building in loaded.OfType<Building>()) {
        if (building.tags.Any(t => t && t.name == "Residential")) building.gameObject.AddComponent<ResidentialBuilding>();
        // A company's buildings (its headquarters and those it pays upkeep for) show, when a competitor's, the help on
        // buildings that an AI runs: no model adds their help provider.
        if (building.GetComponent<Headquarters>() || building.GetComponent<Upkeep>())
          building.gameObject.AddComponent<BuildingHelpProvider>().showAIControlInfo = true;
        // The State buys raw resources: the category its trading handler sells from has no field in the model.
        // A town centre plays its settlement's ambiance through an audio source that its model doesn't add.
        TownCenter townCenter = building.GetComponent<TownCenter>();
        if (townCenter) townCenter.ambianceSoundAudioSource = building.gameObject.AddComponent<ProximityBasedAudioSource>();
        StateTradingHandler trading = building.GetComponent<StateTradingHandler>();
        if (trading) {
          trading.rawResourcesCategory = GameData.instance.GetAsset<DataCategory>("Raw");
          // The State's storage holds any amount; it has no model either.
          building.gameObject.AddComponent<InfiniteStorage>();
        }
      }

      // A headquarters grants its owner the permit of the region it stands in (a field its model lacks).
      foreach (Headquarters hq in loaded.OfType<Building>().Select(b => b.GetComponent<Headquarters>()).Where(h => h))
        hq.permitGrantedWhenBuilt = data.GetAsset<PermitType>("FullPermit");
      // The first headquarters goes where nobody holds the permit, the next ones where the owner holds it (a field the
      // restriction's model lacks).
      data.GetAsset<OwnsPermitRestriction>("OwnsPermitOrFreeRegion").ignoreIfNoPermitsOwned = true;

      // Settlements build on the road network: their placement search and pathfinder name the content's road.
      var road = data.GetAsset<ConnectivityNetwork>("Road");
      foreach (Settlement settlement in loaded.OfType<Settlement>()) {
        SerializedData.Set(settlement, "_sharedPathfinder", HostWorld.Pathfinder(road));
        settlement.GetComponent<ActorBuildingQueue>().network = road;
        settlement.GetComponent<ActorPlacementFinder>().placementFinder = HostWorld.PlacementFinder(road);
        // Which buildings are the houses that the settlement plans: their model has no fields for these.
        var planner = settlement.GetComponent<SettlementUrbanPlanner>();
        planner.residentialCategory = data.GetAsset<BuildingCategory>("Residential");
        planner.housesTag = data.GetAsset<BuildingTag>("Residential");
        // The town's PR and marketing events, won at auction (no model).
        settlement.gameObject.AddComponent<PrAndMarketingEventSource>().notificationSpecification = data.GetAsset<NotificationSpecification>("PrAndMarketingEventStarted");
      }

      // The construction bar's terraforming menu (no content model): flatten, raise or lower, and iron ore deposits.
      Register(Terraforming("Flatten", TerraformingAction.Type.ENABLE_TERRAFORMING_MODE, TerraformingMode.FLATTEN, null, 0));
      Register(Terraforming("RaiseLower", TerraformingAction.Type.ENABLE_TERRAFORMING_MODE, TerraformingMode.OFFSET, null, 1));
      Register(Terraforming("IronOre", TerraformingAction.Type.ENABLE_RESOURCE_CREATION, TerraformingMode.FLATTEN,
        data.GetAsset<ResourceNode>("IronOreDeposit"), 2));

      // The sounds of demolishing (no content model): missing art, a silent event for each.
      var silence = ScriptableObject.CreateInstance<SimpleAudioEvent>();
      silence.name = "Silence";
      var demolishSounds = ScriptableObject.CreateInstance<SoundManagerClipSetBuildMode>();
      demolishSounds.name = "BuildModeSounds";
      Register(demolishSounds).demolishRoad = demolishSounds.demolishRail = demolishSounds.demolishTree = demolishSounds.demolishBuilding = silence;

      // The competitors: an AI player prefab whose brain runs a behaviour tree of the game's AI actions.
      Register(Personality());
      AiPlayer competitor = Register(AiPlayerPrefab(road, data.GetAsset<Building>("Headquarters")));

      HostScenes.ConstructionBarCommands();
      HostTransport.Complete(loaded);
      HostRail.Complete(loaded);
      HostIndustry.Complete(loaded);
      HostPanels.Complete(loaded);
      // The world events of the content folder take part in the daily roll, which draws the events whose trigger mode
      // is MANUAL: their model has no field for it. The seasons have no model at all.
      foreach (StaticWorldEventData worldEvent in loaded.OfType<StaticWorldEventData>()) worldEvent.triggerMode = WorldEventTriggerMode.MANUAL;
      Seasons(data.GetAsset<StaticWorldEventData>("WinterFrost"));
      HostWorldRules.Complete(loaded);
      // The in-game help, the assistant's campaign and the tutorial (no models).
      var mapLayersHelp = ScriptableObject.CreateInstance<HelpPanelEntry>();
      mapLayersHelp.name = mapLayersHelp.title = "Map layers";
      mapLayersHelp.body = "The map layers panel shows one overlay at a time on the map: pollution, traffic or the grid.";
      var help = ScriptableObject.CreateInstance<HelpPanelCategory>();
      ((Object)help).name = help.name = "Basics";
      help.entries.Add(Register(mapLayersHelp));
      Register(help);
      HostAssets.baseModule.assistantCampaign = Register(Assistant(mapLayersHelp));
      tutorial = Register(Tutorial(data.GetAsset<StaticWorldEventData>("RoadWorks")));
      tutorial.worldData = TutorialMap(data);
      tutorialComposition = ScriptableObject.CreateInstance<WGComposition>();
      tutorialComposition.name = "TutorialComposition";
      foreach (WGOperation op in new WGOperation[] {
        ScriptableObject.CreateInstance<TutorialWorldDataProviderWGOperation>(), ScriptableObject.CreateInstance<ImportTerrainWGOperation>(),
        ScriptableObject.CreateInstance<WorldFinishWGOperation>(), ScriptableObject.CreateInstance<ImportWorldWGOperation>()
      }) {
        op.name = op.GetType().Name;
        if (op is ImportWorldWGOperation import) import.statePrefab = data.GetAsset<Building>("StateBuilding");
        tutorialComposition.operations.Add(new WGComposition.OperationEntry { enabled = true, operation = op });
      }
      PrAndMarketing(data);
      // How a game is lost (no model): all towns dead, or the company taken over by a competitor.
      var allDead = ScriptableObject.CreateInstance<SettlementsAllDeadCondition>();
      allDead.name = "AllTownsDead";
      allDead.type = EndgameType.FAILURE;
      allDead.title = "Ghost towns";
      allDead.description = "Every town on the map has died.";
      Register(allDead);
      var takeover = ScriptableObject.CreateInstance<HostileTakeoverEventCondition>();
      takeover.name = "TakenOver";
      takeover.type = EndgameType.FAILURE;
      takeover.title = "Hostile takeover";
      takeover.description = "A competitor bought all of your company's shares.";
      Register(takeover);

      HostWorld.Compose(HostAssets.baseModule.standardComposition);
      HostNewGame.Assets();
      HostScenes.ScenarioEditorAssets();
      competitor.difficultyPreset = CompetitorsDifficulty(data);
      HostAchievements.Assets();
      data.FlushNameOnlyObjects();
      HostCompanies.Assets();
    }

    /// <summary>
    /// The AI player prefab: an actor with the agents a company has (money, loans, research, contracts, auctions,
    /// regions, shares, logistics) and the AI's own (building queue, zones, placement), thinking through a behaviour
    /// tree: make sure of a headquarters, take the free research, add product goals.
    /// </summary>
    private static AiPlayer AiPlayerPrefab(ConnectivityNetwork road, Building hq) {
      var go = new GameObject("AiPlayer");
      go.SetActive(false);
      var player = go.AddComponent<AiPlayer>();
      SerializedData.Set(player, "_sharedPathfinder", HostWorld.Pathfinder(road));
      player.brain = ScriptableObject.CreateInstance<BehaviourTreeAiPlayerBrain>();
      var tree = go.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
      tree.externalBehavior = ScriptableObject.CreateInstance<BehaviorDesigner.Runtime.ExternalBehavior>();
      tree.externalBehavior.rootTask = Turn(hq);

      HostScenes.Add<MoneyAgent>(go);
      Loans(HostScenes.Add<LoansAgent>(go));
      HostScenes.Add<BankruptcyAgent>(go);
      HostScenes.Add<ActorModifiers>(go);
      HostScenes.Add<TechTreeAgent>(go);
      HostScenes.Add<TechTreeLogistics>(go).tunnelsBridgesCostUnlockMultiplier = 1f;
      HostScenes.Add<AiPlayerContractsAgent>(go);
      HostScenes.Add<AutoBiddingAuctionsAgent>(go);
      HostScenes.Add<WorldEventAgent>(go);
      HostScenes.Add<LogisticNetworkAgent>(go).resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
      HostScenes.Add<ActorStatisticsAgent>(go);
      HostScenes.Add<CompanyStats>(go);
      HostScenes.Add<AiPlayerCompanySharesAgent>(go);
      HostScenes.Add<AiPlayerRegionPurchaseAgent>(go).billCategory = GameData.instance.GetAsset<MoneyBillCategory>("PermitPurchase");
      // Expanding: now and then an offer for one of the player's regions, or an auction of a free one.
      var expansion = HostScenes.Add<ExpansionAgent>(go);
      expansion.rawResourceCategory = GameData.instance.GetAsset<ProductCategory>("Raw");
      expansion.fullPermitType = GameData.instance.GetAsset<PermitType>("FullPermit");
      expansion.initialCooldown = new RangedInt(30, 60);
      expansion.cooldown = new RangedInt(30, 90);
      HostScenes.Add<RepurposingAgent>(go);
      HostScenes.Add<TransportPriorityOverride>(go);
      HostScenes.Add<PollutionEffectsHandler>(go);
      HostScenes.Add<AiPlayerComponent>(go);
      HostScenes.Add<AiRoadDemolishingAgent>(go);
      HostScenes.Add<AiPlayerBuildingQueue>(go).hq = hq;
      go.GetComponent<AiPlayerBuildingQueue>().network = road;
      go.GetComponent<AiPlayerBuildingQueue>().warehouse = GameData.instance.GetAsset<Building>("Warehouse");
      HostScenes.Add<ActorPlacementFinder>(go).placementFinder = HostWorld.PlacementFinder(road);
      var zones = HostScenes.Add<AiPlayerZoneManager>(go);
      zones.rawResourceCategory = GameData.instance.GetAsset<ProductCategory>("Raw");
      // What the zones hold: raw resources and processed goods in the industrial zone, crops in the rural one.
      zones.producerCategories = new[] { "Farms", "Factories", "GathererBuildings" }.Select(c => GameData.instance.GetAsset<BuildingCategory>(c)).ToList();
      zones.industrialProducts = new[] { "Raw", "Food" }.Select(c => GameData.instance.GetAsset<ProductCategory>(c)).ToList();
      zones.ruralProducts = new List<ProductCategory> { GameData.instance.GetAsset<ProductCategory>("Crops") };
      go.transform.SetParent(CachedManagerBehaviour<ModLoader>.instance.prefabsFolder, false);
      go.SetActive(true);
      return player;
    }

    /// <summary>
    /// The competitors' difficulty (AiPlayer.difficultyPreset, no model): a preset of the values they play at for the
    /// new-game options that the AI reads by id (prices, upkeep, dispatch). It sorts after the new-game screen's own
    /// preset, which stays the screen's first.
    /// </summary>
    private static Preset CompetitorsDifficulty(GameData data) {
      var preset = ScriptableObject.CreateInstance<Preset>();
      preset.name = "Competitors";
      preset.displayName = "Normal";
      preset.uiOrder = -1;
      foreach (string option in new[] { "prices", "upkeep", "dispatch" }) {
        var value = ScriptableObject.CreateInstance<PresetValue>();
        value.name = "Competitors" + option;
        value.preset = preset;
        value.option = data.GetAsset<NewGameOptionIndexable>(option);
        value.valueIndex = 1;
        Register(value);
      }
      return Register(preset);
    }

    /// <summary>A company's loans: the starter loan of the difficulty the player chose, and the bill categories.</summary>
    public static void Loans(LoansAgent loans) {
      GameData data = GameData.instance;
      loans.starterLoan = data.GetAsset<LoanInfo>("StarterLoan");
      loans.starterLoanBillCategory = data.GetAsset<MoneyBillCategory>("StarterLoan");
      loans.loansTakenRepayedBillCategory = data.GetAsset<MoneyBillCategory>("Loans");
      loans.loanPaymentsBillCategory = data.GetAsset<MoneyBillCategory>("LoanPayments");
    }

    /// <summary>
    /// A turn of the AI's behaviour tree: make sure of a headquarters, take the free research, settle the towns'
    /// advancements, add product goals, drop what no goal needs, route the goals' deliveries and the zones' transport,
    /// then build one step towards the most urgent goal (the deepest missing ingredient, in its zone, beside a
    /// warehouse) and set up its recipe and transport.
    /// </summary>
    private static BehaviorDesigner.Runtime.Tasks.Task Turn(Building hq) {
      GameData data = GameData.instance;
      var raw = data.GetAsset<ProductCategory>("Raw");
      var gatherers = data.GetAsset<BuildingCategory>("GathererBuildings");
      var goal = new SharedAiProductGoal { Name = "productGoal" };
      var goalZone = new SharedRegionZone { Name = "productGoalZone" };
      var product = new SharedProductDefinition { Name = "product" };
      var parentProduct = new SharedProductDefinition { Name = "parentProduct" };
      var whatToBuild = new SharedBuilding { Name = "whatToBuild" };
      var moduleOwner = new SharedBuilding { Name = "moduleOwner" };
      var whereToBuild = new SharedRegionZone { Name = "whereToBuild" };
      var built = new SharedBuilding { Name = "building" };
      var turn = new BehaviorDesigner.Runtime.Tasks.Sequence();
      foreach (AiPlayerAction action in new AiPlayerAction[] {
        new EnsureHeadquartersAction { hq = hq.gameObject }, new FreeUnlocksAction(), new AcceptAdvancementContractAction(),
        new AddProductGoalAction(), new DemolishUnusedBuildingsAction(), new SetupProductGoalsDeliveriesAction(),
        new SetupInterZoneTransportAction(),
        new ChooseProductGoalAction { result = goal }, new GetProductGoalProductionZoneAction { productGoal = goal, result = goalZone },
        new ChooseNextProductAction { productGoal = goal, result = product, parentProduct = parentProduct },
        new UnlockNextProductAction { product = product },
        new PrepareToBuildForNextProductAction {
          rawResourceCategory = raw, productGoal = goal, productGoalZone = goalZone, product = product, parentProduct = parentProduct,
          whatToBuild = whatToBuild, moduleOwner = moduleOwner, whereToBuild = whereToBuild
        },
        new EnsureZoneLogisticsAction { warehouse = data.GetAsset<Building>("Warehouse").gameObject, zone = whereToBuild },
        new BuildForNextProductAction { gathererCategory = gatherers, whatToBuild = whatToBuild, moduleOwner = moduleOwner, whereToBuild = whereToBuild, building = built },
        new SetRecipe { gathererCategory = gatherers, product = product, producer = built },
        new SetupTransportAction { gathererCategory = gatherers, productGoal = goal, productionZone = goalZone, lastBuilt = built, lastBuiltZone = whereToBuild }
      })
        turn.Children.Add(Action(action));
      return turn;
    }

    private static T Action<T>(T action) where T : AiPlayerAction {
      action.state = new SharedBehaviourTreeAiPlayerBrainState { Name = "state" };
      return action;
    }

    private static AiPlayerPersonality Personality() {
      var personality = ScriptableObject.CreateInstance<AiPlayerPersonality>();
      personality.name = "Balanced";
      personality.auctions = ScriptableObject.CreateInstance<AiAuctionsEvaluator>();
      return personality;
    }

    /// <summary>Registers an asset made here in the game database, as the content loader does.</summary>
    public static T Register<T>(T asset) where T : Object {
      GameData.instance.RegisterModAsset(asset);
      return asset;
    }

    private static TerraformingAction Terraforming(string name, TerraformingAction.Type type, TerraformingMode mode, ResourceNode node, int uiOrder) {
      var action = ScriptableObject.CreateInstance<TerraformingAction>();
      ((Object)action).name = action.name = name;
      action.type = type;
      action.mode = mode;
      action.node = node;
      action.uiOrder = uiOrder;
      return action;
    }

    /// <summary>Where and how many of a resource node world generation spawns.</summary>
    private static ResourceNodeGeneration Generation(string name) {
      var generation = ScriptableObject.CreateInstance<ResourceNodeGeneration>();
      generation.name = name + "Generation";
      generation.spawnType = ResourceNodeGeneration.SpawnType.Land;
      generation.minDensity = 4;
      generation.maxDensity = 8;
      generation.spawnRadius = new RangedInt(1, 4);
      generation.blockReason = BlockReason.ResourceNode;
      generation.initialAmountMap = new[] { new RangedInt(800, 1200), new RangedInt(500, 800), new RangedInt(300, 500) };
      generation.respawnRadius = new RangedInt(2, 6);
      generation.respawnTime = new RangedInt(60, 120);
      return generation;
    }

    /// <summary>
    /// PR and marketing (no models): an advertising campaign in a town, auctioned by the town; its winner terraforms
    /// for less for a month or two.
    /// </summary>
    private static void PrAndMarketing(GameData data) {
      var region = ScriptableObject.CreateInstance<RegionPrAndMarketingEventTargetType>();
      region.name = "TownRegion";
      var terraforming = ScriptableObject.CreateInstance<TerraformingCostPrAndMarketingEventEffectType>();
      terraforming.name = "TerraformingCost";
      // Actors' modifiers hold no regional values (ActorModifiers reads them all as global).
      terraforming.isGlobal = true;
      var campaign = ScriptableObject.CreateInstance<PrAndMarketingEventDefinition>();
      campaign.name = "AdvertisingCampaign";
      campaign.duration = new RangedInt(1, 2);
      campaign.eventDescription = "{town} spreads the word: your terraforming costs {discount}% less for {duration} months.";
      campaign.targets.Add(new PrAndMarketingEventDefinition.PrAndMarketingEventTargetDefinition { id = "town", type = Register(region) });
      campaign.effects.Add(new PrAndMarketingEventDefinition.PrAndMarketingEventEffectDefinition {
        id = "discount", target = "town", modifier = new RangedInt(-20, -10), type = Register(terraforming)
      });
      var auction = ScriptableObject.CreateInstance<PrAndMarketingAuctionDefinition>();
      auction.name = "AdvertisingAuction";
      auction.title = "Advertising campaign";
      auction.rewardEvent = Register(campaign);
      auction.duration = 3;
      auction.startingBid = 10000;
      var bids = ScriptableObject.CreateInstance<PrAndMarketingBidController>();
      bids.billCategory = data.GetAsset<MoneyBillCategory>("ProductTrade");
      bids.bidAmount = 5000;
      auction.bidController = bids;
      auction.customAuctionInfo = HostCompanies.Info<PrAndMarketingAuctionInfoUI>("PrAndMarketingAuctionInfo");
      Register(auction);
    }

    /// <summary>The tutorial that the menu starts (MainMenu.StartTutorial).</summary>
    public static Tutorial tutorial { get; private set; }

    /// <summary>The tutorials' world generation: the tutorial's own map imported (terrain, then regions and towns).</summary>
    public static WGComposition tutorialComposition { get; private set; }

    /// <summary>
    /// The tutorial's map (the size the menu gives tutorials, 256): flat land in two halves, a town in each, the
    /// State's building; each town with its town hall, houses and road.
    /// </summary>
    private static WorldData TutorialMap(GameData data) {
      const int size = 256;
      var map = ScriptableObject.CreateInstance<WorldData>();
      map.name = "TutorialMap";
      map.height = Enumerable.Repeat((byte)12, (size + 1) * (size + 1)).ToArray();
      map.water = new uint[size * size];
      map.biomes = Enumerable.Repeat((byte)Biome.GRASS, size * size).ToArray();
      map.regions = new[] { "Millbrook", "Ashford" }.Select((town, half) => new WorldData.ExportedRegion {
        center = (size / 2) * size + size / 4 + half * size / 2,
        tiles = Enumerable.Range(0, size * size).Where(t => t % size / (size / 2) == half).ToArray(),
        hasSettlement = true, settlementName = town, settlementPopulation = 800 + 400 * half,
        settlementType = data.GetAsset<SettlementType>("Town"), config = data.GetAsset<SettlementConfig>("TownConfig"),
        sites = new WorldData.ExportedResourceSite[0]
      }).ToArray();
      // Each town's buildings, as an exported map holds them: its town hall at the centre, houses for its people beside
      // it (a house holds 250), all facing the town's road along their south side.
      var buildings = new List<WorldData.ExportedBuilding>();
      map.roads = map.regions.Select(town => {
        int x = town.center % size, y = town.center / size, houses = (town.settlementPopulation + 249) / 250 + 1;
        var road = Enumerable.Range(x - 2, houses + 6).Select(rx => Tile.GetIndex(rx, y - 1, size)).ToArray();
        foreach (int at in new[] { x }.Concat(Enumerable.Range(x + 2, houses)))
          buildings.Add(new WorldData.ExportedBuilding {
            guid = town.settlementName + at, prefab = data.GetAsset<Building>(at == x ? "TownHall" : "House"), tile = Tile.GetIndex(at, y, size),
            settlement = town.settlementName, manualDestinations = new WorldData.ExportedJob[0], storage = new ProductDefinition[0]
          });
        return new WorldData.ExportedRoadList {
          settlement = town.settlementName, roads = road, tiers = road.Select(_ => 0).ToArray(),
          // Each tile joined to its east (bit 1) and west (bit 3) neighbours, the ends to the one they have.
          connectivity = road.Select((_, i) => (byte)((i < road.Length - 1 ? 2 : 0) | (i > 0 ? 8 : 0))).ToArray()
        };
      }).ToArray();
      map.buildings = buildings.ToArray();
      return map;
    }

    /// <summary>
    /// The assistant that a new game can have: a campaign whose steps ask the player to show the pollution, then the
    /// traffic overlay of the map.
    /// </summary>
    private static CampaignConfig Assistant(HelpPanelEntry help) {
      var config = ScriptableObject.CreateInstance<CampaignConfig>();
      config.name = config.campaignName = "Assistant";
      config.steps = new[] { "pollution", "traffic" }.Select(overlay => {
        var objective = ScriptableObject.CreateInstance<Campaign.Objectives.CampaignObjectiveShowMapOverlay>();
        objective.name = "Show " + overlay;
        objective.overlayID = overlay;
        objective.description = $"Show the {overlay} overlay from the map layers panel.";
        objective.associatedEntry = help;
        objective.InitializeLocalizationKey();
        var step = ScriptableObject.CreateInstance<Campaign.CampaignStep>();
        step.name = objective.name;
        step.description = $"Let's look at the map's {overlay}.";
        step.InitializeLocalizationKey();
        step.objectives = new Campaign.CampaignObjective[] { objective };
        return step;
      }).ToArray();
      return config;
    }

    /// <summary>
    /// The tutorial: a welcome the player reads and leaves with Next, a moment's wait, a world event shown to the
    /// player, and the last step, which completes it. No computer players; its map is generated.
    /// </summary>
    private static Tutorial Tutorial(StaticWorldEventData worldEvent) {
      var wait = ScriptableObject.CreateInstance<WaitTutorialObjective>();
      wait.waitTime = 1f;
      var trigger = ScriptableObject.CreateInstance<TriggerEventTutorialObjective>();
      trigger.eventData = worldEvent;
      var tutorial = ScriptableObject.CreateInstance<Tutorial>();
      tutorial.name = "Basics";
      tutorial.tutorialName = "The basics";
      tutorial.aiPlayerCount = 0;
      tutorial._tutorialStat = ScriptableObject.CreateInstance<Stat>();
      tutorial._tutorialStat.name = tutorial._tutorialStat.statId = "TutorialBasics";
      tutorial.steps = new[] {
        TutorialStep("Welcome", "Welcome! Press Next to begin."), TutorialStep("Wait", "Watch the calendar for a moment.", wait),
        TutorialStep("Events", "World events change prices and speeds for a while.", trigger), TutorialStep("Done", "That's all!")
      };
      return tutorial;
    }

    private static TutorialStep TutorialStep(string name, string description, params TutorialObjective[] objectives) {
      var step = ScriptableObject.CreateInstance<TutorialStep>();
      step.name = name;
      step.description = description;
      step.objectives = objectives;
      return step;
    }

    /// <summary>The calendar's four seasons, three months each from March; winter brings its frost event.</summary>
    private static void Seasons(StaticWorldEventData winterEvent) {
      string[] names = { "Spring", "Summer", "Autumn", "Winter" };
      for (int i = 0; i < names.Length; i++) {
        var season = ScriptableObject.CreateInstance<SeasonDefinition>();
        season.name = season.seasonName = names[i];
        season.startMonth = 3 + 3 * i;
        season.endMonth = season.startMonth % 12 + 3;
        season.description = "";
        season.postProcessProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
        if (names[i] == "Winter") season.seasonEvent = winterEvent;
        Register(season);
      }
    }

    /// <summary>The look of a content object in every theme: the blank placeholder.</summary>
    private static VisualizationGroup Looks(string name, Object target, GameObject visualization) {
      var group = ScriptableObject.CreateInstance<VisualizationGroup>();
      group.name = name + "Looks";
      group.fallback = true;
      group.target = target;
      group.visualizations.Add(visualization);
      return group;
    }
  }
}
