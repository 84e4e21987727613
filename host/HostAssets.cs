// The assets that the game loads with Resources.Load and that have no model in ContentCreationModels, made in code
// in their plainest working form: the version asset ("Version") and the game database ("GDB/GDB") with its
// manifests, the game modules, and what the database must hold for the menu. Content with a model ships as JSON
// under StreamingAssets/DevMods and is read by the game's own ModLoader.
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace Host {
  public static class HostAssets {
    /// <summary>The base game's module: the one id that DlcManager lets load without a store.</summary>
    public const string BaseModuleId = "92a10bbb-99f4-4aef-96e1-fdac26417c81";

    /// <summary>The DLC module (MainMenu's module2130): it stays behind DlcManager's store check.</summary>
    public const string DlcModuleId = "50d8d32f-4e87-4b6d-86a2-903d8149eb35";

    public static GameModule baseModule { get; private set; }
    public static GameModule dlcModule { get; private set; }

    /// <summary>The base game's assets that content files name (ModLoader's assets): visualizations and effects.</summary>
    public static AssetManifest baseAssets { get; private set; }

    /// <summary>Makes the assets and registers those the game loads by path.</summary>
    public static void Register() {
      var version = Create<GameVersion>("Version");
      version.releaseType = GameVersion.ReleaseType.PUBLIC;
      version.major = 1;
      version.build = "1";
      version.commitHash = "0";
      version.savegameVersion = 2302;
      Resources.Add("Version", version);

      var theme = Create<Theme>("Default");
      theme.displayName = "Default";
      var currencyFormatter = Create<DefaultCurrencyFormatter>("Dollar");

      baseModule = Create<GameModule>("Base");
      baseModule.id = BaseModuleId;
      baseModule.displayName = "Base Game";
      baseModule.shortName = "Base";
      baseModule.theme = theme;
      baseModule.currencyFormatter = currencyFormatter;
      baseModule.standardComposition = Create<WGComposition>("StandardComposition");

      dlcModule = Create<GameModule>("2130");
      dlcModule.id = DlcModuleId;
      dlcModule.displayName = "2130";
      dlcModule.shortName = "2130";
      dlcModule.currencyFormatter = currencyFormatter;

      var playerColors = Create<PlayerColors>("PlayerColors");
      playerColors.colors = new[] {
        new Color(0.2f, 0.4f, 0.9f), new Color(0.9f, 0.3f, 0.2f), new Color(0.3f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f),
        new Color(0.6f, 0.3f, 0.8f), new Color(0.2f, 0.8f, 0.8f), new Color(0.9f, 0.5f, 0.1f), new Color(0.6f, 0.6f, 0.6f)
      };

      // The common manifest is always enabled; the base module's manifest only while that module is set.
      var common = Create<GameDataManifest>("Common");
      common.assets.Add(Create<RecipeDatabase>("RecipeDatabase"));
      common.assets.Add(playerColors);
      // Product categories: the game reads them as ProductCategory (its price and growth multipliers), a kind of
      // category that has no content model; the products of the content folder name them.
      foreach (string category in new[] { "Raw", "Crops", "Food" }) {
        var productCategory = Create<ProductCategory>(category);
        productCategory.categoryName = category;
        productCategory.categoryGroupName = "productCategories";
        productCategory.visibleInProductionPanel = true;
        common.assets.Add(productCategory);
      }
      common.assets.Add(Create<ProductCategoryModifierInfo>("ProductCategoryModifiers"));
      common.assets.AddRange(HostIndustry.Assets());
      common.assets.AddRange(HostInput.Categories());
      common.assets.AddRange(HostPanels.Assets());
      common.assets.AddRange(HostScenes.HelpAssets());
      // The permit that a region's owner holds (no content model).
      var fullPermit = Create<PermitType>("FullPermit");
      fullPermit.displayName = "Region permit";
      common.assets.Add(fullPermit);
      // Building categories (no content model) that the buildings of the content folder name (the warehouse's
      // dispatch panel looks up Farms, Factories, GathererBuildings and Commercial by name). A company's buildings
      // need the permit of the regions they stand in; the towns' (houses, town halls, shops) need none.
      foreach (string category in new[] { "Administrative", "Residential", "Civic", "Farms", "Factories", "GathererBuildings", "Commercial", "Logistics" }) {
        var buildingCategory = Create<BuildingCategory>(category);
        buildingCategory.categoryName = category;
        buildingCategory.categoryGroupName = "buildingCategories";
        if (category != "Residential" && category != "Civic" && category != "Commercial") buildingCategory.requiredPermit = fullPermit;
        // The production overview lists the player's producers.
        buildingCategory.visibleInProductionPanel = category == "Farms" || category == "Factories" || category == "GathererBuildings";
        common.assets.Add(buildingCategory);
      }
      // Decorations: a player's building needs the permit of the region it stands in.
      var decorations = Create<BuildingCategory>("Decorations");
      decorations.categoryName = "Decorations";
      decorations.categoryGroupName = "buildingCategories";
      decorations.requiredPermit = fullPermit;
      common.assets.Add(decorations);
      // What scenarios are made of, which exported scenarios name (no models): the categories of their objectives and
      // events, the objective to reach a company value and the deadline that goes with it, as the scenario editor
      // pairs them.
      foreach (string name in new[] { "Money", "Optional", "UserScenarios", "Events" }) {
        var category = Create<ScenarioCategory>(name);
        category.categoryName = name;
        category.categoryGroupName = "objectiveCategories";
        category.uiDescriptionFormat = "Reach a company value of {0:N0}";
        category.uiStatusFormat = "{0:N0} of {1:N0}";
        common.assets.Add(category);
      }
      var profit = Create<ScenarioProfitObjective>("ProfitObjective");
      profit.category = (ScenarioCategory)common.assets.First(a => a.name == "Money");
      profit.defaultData = new ScenarioProfitObjective.Data(5000000);
      profit.maxScoreReward = 1000;
      var deadline = Create<ScenarioTimeConstraint>("TimeConstraint");
      // The deadline's text names the time left, in its own category.
      deadline.category = Create<ScenarioCategory>("Time");
      deadline.category.categoryName = "Time";
      deadline.category.uiDescriptionFormat = "Within {0}";
      deadline.category.uiStatusFormat = "{0} left";
      common.assets.Add(deadline.category);
      deadline.defaultData = new ScenarioTimeConstraint.Data(default(GamePeriod).AddYears(1));
      deadline.maxScorePenalty = 500;
      common.assets.Add(profit);
      common.assets.Add(deadline);
      common.assets.AddRange(HostScenes.ScenarioAssets());
      var baseManifest = Create<GameDataManifest>("BaseModule");
      baseManifest.gameModule = baseModule;
      // The theme is the module's, and the player's choice before a module is set: always loaded.
      common.assets.Add(theme);

      var gameData = Create<GameData>("GDB");
      gameData.commonManifest = common;
      SerializedData.Set(gameData, "_manifests", new List<GameDataManifest> { common, baseManifest });
      Resources.Add("GDB/GDB", gameData);

      // Missing art: a blank visualization for every building and resource node, and a dust effect without particles.
      baseAssets = Create<AssetManifest>("BaseAssets");
      baseAssets.assets.Add(Prefab("BlankVisualization", true, typeof(MeshFilter), typeof(MeshRenderer)));
      baseAssets.assets.Add(Prefab("Dust", true, typeof(ParticleSystem)));
      baseAssets.assets.AddRange(HostIndustry.PanelContents());
      baseAssets.assets.AddRange(HostPanels.PanelContents());
      baseAssets.assets.AddRange(HostTransport.Assets());
      // A network piece for each of the 16 ways a road tile connects to its four neighbours.
      var roadVisualizations = Create<ConnectivityNetworkVisualizationList>("RoadVisualizations");
      GameObject roadPiece = Prefab("RoadPiece", true);
      SerializedData.Set(roadVisualizations, "visualizations", Enumerable.Repeat(roadPiece, 16).ToArray());
      baseAssets.assets.Add(roadVisualizations);
      // And one for each of the 256 ways a rail tile connects to its eight neighbours.
      var railVisualizations = Create<ConnectivityNetworkVisualizationList>("RailVisualizations");
      SerializedData.Set(railVisualizations, "visualizations", Enumerable.Repeat(roadPiece, 256).ToArray());
      baseAssets.assets.Add(railVisualizations);

      // The prototypes that content files for buildings and settlements are cloned from.
      // Buildings are kept inactive until Building.Create has placed them.
      Resources.Add("Prototypes/BuildingPrototype", Prefab("BuildingPrototype", false, typeof(Building), typeof(BuildingConnectionManager),
        typeof(BuildingTopology), typeof(OpenBuildingPanelOnClick), typeof(BuildingPlacementValidator), typeof(BuildingNameGenerator),
        typeof(StandardDemolishableRenderer)));
      Resources.Add("Prototypes/SettlementPrototype", Prefab("SettlementPrototype", true, typeof(Settlement), typeof(SettlementContractManager),
        typeof(ActorBuildingQueue), typeof(ActorPlacementFinder), typeof(UrbanAreaInitialBuilder), typeof(SettlementAdvancement), typeof(DummyActorModifiers),
        typeof(DummyWorldEventAgent), typeof(FullyUnlockedTechTree), typeof(FullyUnlockedTechTreeLogistics)));
    }

    /// <summary>A prefab asset holding the components, their serialized fields empty as in a new prefab.</summary>
    private static GameObject Prefab(string name, bool active, params System.Type[] components) {
      var go = new GameObject(name);
      go.SetActive(false);
      foreach (System.Type type in components) go.AddComponent(type);
      Resources.Add("HostPrefabs/" + name, go);
      go.SetActive(active);
      return go;
    }

    internal static T Create<T>(string name) where T : ScriptableObject {
      var asset = ScriptableObject.CreateInstance<T>();
      asset.name = name;
      return asset;
    }
  }
}
