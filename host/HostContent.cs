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
      }

      // The competitors: an AI player prefab whose brain runs a behaviour tree of the game's AI actions.
      Register(Personality());
      Register(AiPlayerPrefab(road, data.GetAsset<Building>("Headquarters")));

      HostWorld.Compose(HostAssets.baseModule.standardComposition);
      HostNewGame.Assets();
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
      var turn = new BehaviorDesigner.Runtime.Tasks.Sequence();
      turn.Children.Add(Action(new EnsureHeadquartersAction { hq = hq.gameObject }));
      turn.Children.Add(Action(new FreeUnlocksAction()));
      turn.Children.Add(Action(new AddProductGoalAction()));
      tree.externalBehavior.rootTask = turn;

      Part<MoneyAgent>(go);
      Loans(Part<LoansAgent>(go));
      Part<BankruptcyAgent>(go);
      Part<ActorModifiers>(go);
      Part<TechTreeAgent>(go);
      Part<TechTreeLogistics>(go);
      Part<AiPlayerContractsAgent>(go);
      Part<AutoBiddingAuctionsAgent>(go);
      Part<WorldEventAgent>(go);
      Part<LogisticNetworkAgent>(go).resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
      Part<ActorStatisticsAgent>(go);
      Part<CompanyStats>(go);
      Part<AiPlayerCompanySharesAgent>(go);
      Part<AiPlayerRegionPurchaseAgent>(go);
      Part<RepurposingAgent>(go);
      Part<TransportPriorityOverride>(go);
      Part<PollutionEffectsHandler>(go);
      Part<AiPlayerComponent>(go);
      Part<AiRoadDemolishingAgent>(go);
      Part<AiPlayerBuildingQueue>(go).hq = hq;
      go.GetComponent<AiPlayerBuildingQueue>().network = road;
      Part<ActorPlacementFinder>(go).placementFinder = HostWorld.PlacementFinder(road);
      var zones = Part<AiPlayerZoneManager>(go);
      zones.rawResourceCategory = GameData.instance.GetAsset<ProductCategory>("Raw");
      go.transform.SetParent(CachedManagerBehaviour<ModLoader>.instance.prefabsFolder, false);
      go.SetActive(true);
      return player;
    }

    /// <summary>A company's loans: the starter loan of the difficulty the player chose, and the bill categories.</summary>
    public static void Loans(LoansAgent loans) {
      GameData data = GameData.instance;
      loans.starterLoan = data.GetAsset<LoanInfo>("StarterLoan");
      loans.starterLoanBillCategory = data.GetAsset<MoneyBillCategory>("StarterLoan");
      loans.loansTakenRepayedBillCategory = data.GetAsset<MoneyBillCategory>("Loans");
      loans.loanPaymentsBillCategory = data.GetAsset<MoneyBillCategory>("LoanPayments");
    }

    private static T Action<T>(T action) where T : AiPlayerAction {
      action.state = new SharedBehaviourTreeAiPlayerBrainState { Name = "state" };
      return action;
    }

    private static T Part<T>(GameObject go) where T : Component => go.AddComponent<T>();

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
