// The base game module's world generation: its composition (WGComposition) of the game's WG operations with their
// tuning, as the module's asset would hold it, made in code since operations have no content model. The operations
// that refer to content (resource nodes, settlement types, the state building) are filled in once the content
// folder has been read, when the menu comes up: before that the assets they name don't exist.
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostWorld {
    /// <summary>Seconds of game time (scaled) that a day lasts on TimeManager's calendar.</summary>
    public const float SecondsPerDay = 2f;

    /// <summary>Fills the module's composition with its operations, in the order they run, once.</summary>
    public static void Compose(WGComposition composition) {
      if (composition.operations.Count > 0) return;

      // The heightmap the player picked on the new-game screen, if any: its terrain, which the next steps leave as it is.
      var heightmap = Op<ImportHeightmapWGOperation>(composition);
      heightmap.maxHeight = 20;
      heightmap.localizations = HostWorldRules.Localizations();
      // Terrain: land with hills, mountains and lakes; coasts on the sides the player asks for; rivers; smoothing.
      var baseLand = Op<BaseLandWGOperation>(composition);
      baseLand.lakesFeature = Feature(0.8f, 3f, 0.02f);
      baseLand.mountainsFeature = Feature(0.75f, 6f, 0.015f);
      baseLand.hillsFeature = Feature(0.6f, 3f, 0.03f);

      var coasts = Op<CoastlinesWGOperation>(composition);
      coasts.coastAmount = CoastlinesWGOperation.CoastAmount.None;
      coasts.coastlines = new[] {
        new CoastlinesWGOperation.CoastlineParameters {
          minWorldSize = 128, shoreLength = 2, minSegmentIterations = 5, coastLength = 10,
          noiseParameters = new NoiseParameters { octaves = 2, amplitude = 4f, frequency = 0.05f, lacunarity = 2f, persistence = 0.5f, exponent = 1f }
        }
      };

      var rivers = Op<RiverWGOperation>(composition);
      rivers.straightness = 0.5f;
      rivers.pathfinderNoisyCost = new NoiseParameters { octaves = 3, amplitude = 1f, frequency = 0.02f, lacunarity = 2f, persistence = 0.5f, exponent = 1f };
      rivers.minWidth = 2;
      rivers.maxWidth = 4;
      rivers.maxDepth = 3;

      var smooth = Op<SmoothWGOperation>(composition);
      smooth.borderKeepSize = 1;
      smooth.passes = 2;

      Op<FlattenTilesNearWaterWGOperation>(composition).radius = 2;
      // Slopes of one level at most, then every tile updated: water, blocking, slopes.
      Op<WorldFinishWGOperation>(composition);

      var biomes = Op<WetBiomesWGOperation>(composition);
      biomes.biomes.Add(new WetBiomesWGOperation.BiomeDefinition {
        biome = Biome.FOREST, frequency = 0.15f, minWetness = 8, maxWetness = 15, idealWetness = 12, minTilesPerPatch = 20, maxTilesPerPatch = 200
      });
      biomes.wetnessNoiseFrequency = 0.02f;
      biomes.biomesGenerationPanic = 200;

      // Regions, named from the settlement name list the player picked, shuffled first.
      Op<InitializeNameGeneratorWGOperation>(composition);
      var regions = Op<RegionsWGOperation>(composition);
      regions.minRegionCount = 3;
      regions.regionCount = new List<RegionsWGOperation.RegionCountInfo> {
        new RegionsWGOperation.RegionCountInfo { mapSize = 128, count = new RangedInt(4, 5) },
        new RegionsWGOperation.RegionCountInfo { mapSize = 256, count = new RangedInt(9, 12) },
        new RegionsWGOperation.RegionCountInfo { mapSize = 512, count = new RangedInt(20, 25) }
      };

      // Resource sites per region; the difficulty picks how many of each. Some regions have iron ore, some coal, some
      // both or neither: a competitor whose regions lack one wants a region that has it (ExpansionAgent).
      var resources = Op<ResourcesWGOperation>(composition);
      resources.amountMap = new List<float> { 0.5f, 1f, 1.5f };
      resources.amountIndex = 1;
      resources.resourceFrequency = new List<RangedInt> { new RangedInt(2, 3), new RangedInt(1, 2), new RangedInt(1, 1) };
      resources.minDistanceToRegionCenter = 8;
      resources.regionTypes = new List<ResourcesWGOperation.RegionType> {
        new ResourcesWGOperation.RegionType {
          settlementType = HostScenes.Asset<SettlementType>("Town"), minCoverage = 1f,
          resources = new List<ResourcesWGOperation.ResourceSpawnInfo> {
            new ResourcesWGOperation.ResourceSpawnInfo { resource = HostScenes.Asset<ResourceNode>("IronOreDeposit"), chance = 0.6f, minAmount = 0 },
            new ResourcesWGOperation.ResourceSpawnInfo { resource = HostScenes.Asset<ResourceNode>("CoalDeposit"), chance = 0.4f, minAmount = 0 }
          }
        }
      };
      Op<FindAvailableResourcesWGOperation>(composition);

      // A settlement in every region, of the type its resources gave it.
      var settlements = Op<SettlementsWGOperation>(composition);
      settlements._generatorConfig = ScriptableObject.CreateInstance<SettlementGeneratorConfig>();
      SerializedData.Set(settlements._generatorConfig, "_initialPopulation", new[] {
        new SettlementPopulationRange { coverage = 0.7f, minPopulation = 800, maxPopulation = 2000 },
        new SettlementPopulationRange { coverage = 0.3f, minPopulation = 2500, maxPopulation = 4500 }
      });
      settlements.settlementGenerationFrequency = 1f;

      // The State's roads between the regions and out to the map's edges, and the State's building.
      var connections = Op<ConnectionsWGOperation>(composition);
      connections.statePrefab = HostScenes.Asset<Building>("StateBuilding");
      connections.sharedPathfinder = Pathfinder(HostScenes.Asset<ConnectivityNetwork>("Road"));
    }

    /// <summary>The pathfinder that plans roads for the State, settlements and AI players.</summary>
    public static AiSharedPathfinder Pathfinder(ConnectivityNetwork road) {
      var pathfinder = ScriptableObject.CreateInstance<AiSharedPathfinder>();
      pathfinder.name = "RoadPathfinder";
      pathfinder.network = road;
      pathfinder.defaultCostParameters = new AiSharedPathfinder.CostParameters {
        buildRoadPenalty = 10, buildTurnPenalty = 5, buildRampPenalty = 5, buildWormholePenaltyPerTile = 20
      };
      return pathfinder;
    }

    /// <summary>The search for a place to build, with the game's plain validator and evaluator.</summary>
    public static PlacementFinder PlacementFinder(ConnectivityNetwork road) {
      var finder = ScriptableObject.CreateInstance<BreadthFirstSearchPlacementFinder>();
      finder.name = "PlacementFinder";
      finder.validator = ScriptableObject.CreateInstance<PlacementValidator>();
      finder.validator.network = road;
      finder.evaluator = ScriptableObject.CreateInstance<PlacementEvaluator>();
      return finder;
    }

    private static BaseLandWGOperation.FeatureParameters Feature(float threshold, float amplitude, float frequency) =>
      new BaseLandWGOperation.FeatureParameters {
        threshold = threshold, amplitude = amplitude, frequency = frequency, octaves = 3, lacunarity = 2f, persistence = 0.5f, exponent = 1f
      };

    private static T Op<T>(WGComposition composition) where T : WGOperation {
      var op = ScriptableObject.CreateInstance<T>();
      op.name = typeof(T).Name;
      composition.operations.Add(new WGComposition.OperationEntry { enabled = true, operation = op });
      return op;
    }

    /// <summary>A blank placeholder for a mesh prefab (terrain, water): a MeshFilter and a MeshRenderer.</summary>
    public static GameObject MeshPrefab(string name) {
      var go = new GameObject(name);
      go.AddComponent<MeshFilter>();
      go.AddComponent<MeshRenderer>();
      Resources.Add("HostPrefabs/" + name, go);
      return go;
    }

    /// <summary>The region border prefab: a line along the border, drawn by nobody.</summary>
    public static RegionBorderRenderer BorderPrefab() {
      var go = new GameObject("RegionBorder");
      var border = go.AddComponent<RegionBorderRenderer>();
      SerializedData.Set(border, "renderer", go.AddComponent<LineRenderer>());
      Resources.Add("HostPrefabs/RegionBorder", go);
      return border;
    }
  }
}
