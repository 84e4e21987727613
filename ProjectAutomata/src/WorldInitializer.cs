/*
 * Starts a game world when the scene's object wakes. It takes the staged WorldStartupParameters,
 * staging its own from the inspector's debug settings when none exist, and turns the world source
 * into an ordered array of load steps: generation for a new world, or savegame restore for a
 * scenario or save file. Before any step runs, the chosen path configures the shared manager
 * singletons, such as the module repository, game parameters, World size and flags, and the
 * scenario. The steps then go to the loading screen, or run in a coroutine when there is none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Random = System.Random;

namespace ProjectAutomata {
    public class WorldInitializer : MonoBehaviour {
        [Serializable]
        public struct DebugParameters {
            public bool loadSavegame;
            public string savegamePath;

            public GameModule module;
            public WGComposition compositionOverride;
            public Tutorial tutorial;
            public CampaignConfig campaign;
            public ScenarioDefinition scenario;
            public WorldParameters worldParameters;
            public DifficultyParameters difficultyParameters;
        }

        public DebugParameters debug;
        
        private Theme _oldTheme;

        private void Awake() {
            BootstrapGame();
        }

        /// <summary>
        /// Retrieve clears the staged slot, so each set of parameters is consumed by one bootstrap.
        /// For an unrecognised source type, the method logs and returns before ScenarioManager
        /// receives the parameters, and no loading starts.
        /// </summary>
        private void BootstrapGame() {
            if (!WorldStartupParameters.IsStaged()) {
                PrepareDebugGame();
            }

            WorldStartupParameters worldStartupParameters = WorldStartupParameters.Retrieve();

            var wgActions = GetWgActions(worldStartupParameters);
            
            if (wgActions == null) {
                Debug.LogError("Invalid source type!");
                return;
            }

            // Assigned before loading starts, so it is already set when the first step runs.
            ManagerBehaviour<ScenarioManager>.instance.worldStartupParameters = worldStartupParameters;

            if (WorldLoadingScreen.instance != null) {
                WorldLoadingScreen.instance.StartLoading(wgActions);
            } else {
                StartCoroutine(LoadWithoutLoadingScreenRoutine(wgActions));
            }
        }

        /// <summary>
        /// Pattern matching picks the path from the concrete source type; a source that is none of
        /// the three leaves the result null.
        /// </summary>
        private IEnumerator<WorldLoadState>[] GetWgActions(WorldStartupParameters startupParameters) {
            IEnumerator<WorldLoadState>[] wgActions = null;
            if (startupParameters.worldSource is WorldStartupParameters.WorldSourceGenerate worldSourceGenerate) {
                wgActions = InitializeNewGame(worldSourceGenerate);
            } else if (startupParameters.worldSource is WorldStartupParameters.WorldSourceLoadScenario sourceLoadScenario) {
                wgActions = InitializeScenario(sourceLoadScenario);
            } else if (startupParameters.worldSource is WorldStartupParameters.WorldSourceLoad worldSourceLoad) {
                wgActions = InitializeLoading(worldSourceLoad);
            }

            return wgActions;
        }

        private void PrepareDebugGame() {
            if (debug.loadSavegame) {
                WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoad(debug.savegamePath));
                return;
            }

            // When a scenario asset is assigned, it supplies the module, world parameters and
            // difficulty. The debug tutorial and campaign are copied into the world parameters
            // only when no scenario is set.
            GameModule debugModule = debug.scenario ? debug.scenario.gameModule : debug.module;
            WorldParameters debugWorldParameters = debug.scenario ? debug.scenario.worldParameters : debug.worldParameters;
            if (!debug.scenario) {
                debugWorldParameters.tutorial = debug.tutorial;
                debugWorldParameters.campaign = debug.campaign;
            }
            DifficultyParameters debugDifficultyParameters = debug.scenario ? debug.scenario.difficultyParameters : debug.difficultyParameters;
            WGUserSpecification debugUserSpecification = new WGUserSpecification(debug.compositionOverride);
            // optionSelections is passed as null, and scenarioEditorEnabled keeps its default of
            // false.
            WorldStartupParameters.Stage(new
                WorldStartupParameters.WorldSourceGenerate(debugModule,
                    debugWorldParameters,
                    debugDifficultyParameters,
                    debugUserSpecification,
                    null,
                    debug.scenario));
        }

        /// <summary>
        /// The module is set first, and World.size and isLoadedFromSavegame are assigned before
        /// PrepareWorld. With a campaign enabled, the tutorial is forced off, and a warning is
        /// logged if one was configured. The returned steps generate the world from the user
        /// specification and seed, build the meshes, then finish initialization with no savegame
        /// updater.
        /// </summary>
        private IEnumerator<WorldLoadState>[] InitializeNewGame(WorldStartupParameters.WorldSourceGenerate worldSourceGenerate) {
            // before WG
            CachedManagerBehaviour<GameModuleRepository>.instance.SetModule(worldSourceGenerate.gameModule);

            State.Create(-1);
            WorldParameters worldParameters = worldSourceGenerate.worldParameters;
            HumanPlayer.Create(-1);

            ManagerBehaviour<GameParametersManager>.instance.world = worldParameters;
            ManagerBehaviour<GameParametersManager>.instance.difficulty = worldSourceGenerate.difficultyParameters;
            ManagerBehaviour<GameParametersManager>.instance.optionSelections = worldSourceGenerate.optionSelections;

            // Stamps the world with the current build text.
            ManagerBehaviour<World>.instance.creationSavegameBuild = GameVersion.Get().buildWithAppendedText;
            ManagerBehaviour<World>.instance.size = worldParameters.size;
            ManagerBehaviour<World>.instance.isLoadedFromSavegame = false;

            ManagerBehaviour<World>.instance.PrepareWorld();

            ManagerBehaviour<PermitManager>.instance.permitManagementEnabled = worldParameters.regions;
            ManagerBehaviour<TechTreeManager>.instance.isEnabled = worldParameters.techTree;

            if (!worldParameters.campaignEnabled) {
                ManagerBehaviour<TutorialManager>.instance.tutorial = worldParameters.tutorial;
                ManagerBehaviour<TutorialManager>.instance.isTutorialActive = worldParameters.tutorialEnabled;
            } else {
                if (worldParameters.tutorial) {
                    Debug.Log("Warning! Cannot activate tutorial when campaign enabled!");
                }

                ManagerBehaviour<TutorialManager>.instance.isTutorialActive = false;
            }

            ManagerBehaviour<ScenarioManager>.instance.SetScenario(worldSourceGenerate.scenario);
            ManagerBehaviour<ScenarioManager>.instance.isEditing = worldSourceGenerate.scenarioEditorEnabled;
            
            // A missing AchievementManager only logs a warning, and generation continues.
            if (AchievementManager.instance) {
                AchievementManager.instance.achievementsEnabled = worldParameters.enableAchievements;
            } else {
                Debug.LogWarning($"{typeof(AchievementManager)} null during WG.");
            }

            WGUserSpecification userSpecification = worldSourceGenerate.userSpecification;
            int seed = worldParameters.seed;

            return new IEnumerator<WorldLoadState>[] {
                ManagerBehaviour<World>.instance.Generate(userSpecification, seed),
                ManagerBehaviour<World>.instance.GenerateMeshes(),
                ManagerBehaviour<World>.instance.FinishInitialization(null)
            };
        }

        /// <summary>
        /// Reads the scenario's save file synchronously, then resolves and sets the game module
        /// named in the savegame. Next it runs the updater system on the savegame before any world
        /// data is read. Unlike InitializeLoading, it registers the scenario with ScenarioManager
        /// before PrepareWorld, and the same updater instance is passed on to FinishInitialization.
        /// </summary>
        private IEnumerator<WorldLoadState>[] InitializeScenario(WorldStartupParameters.WorldSourceLoadScenario sourceLoadScenario) {
            byte[] bytes = File.ReadAllBytes(sourceLoadScenario.scenario.saveFilePath);
            Savegame savegame = Savegame.Deserialize(bytes);

            GameModule gameModule = CachedManagerBehaviour<GameModuleRepository>.instance.GetModule(savegame.module);
            CachedManagerBehaviour<GameModuleRepository>.instance.SetModule(gameModule);

            var savegameUpdater =
                new SavegameUpdaterSystem(new ReflectionBasedSavegameUpdaterLocator());
            savegameUpdater.UpdateSavegame(savegame);

            SavegameWorldData savegameWorldData = savegame.worldData;
            World world = ManagerBehaviour<World>.instance;
            world.isLoadedFromSavegame = true;
            // World size is taken from sizeX alone.
            world.size = savegameWorldData.sizeX;
            
            ManagerBehaviour<ScenarioManager>.instance.SetScenario(sourceLoadScenario.scenario);
            world.PrepareWorld();

            return new IEnumerator<WorldLoadState>[] {
                LoadSavegame(world, savegameWorldData, savegame),
                ManagerBehaviour<World>.instance.FinishInitialization(savegameUpdater)
            };
        }

        /// <summary>
        /// Follows the same sequence as InitializeScenario, but reads the file path from the
        /// startup parameters and sets no scenario.
        /// </summary>
        private IEnumerator<WorldLoadState>[] InitializeLoading(WorldStartupParameters.WorldSourceLoad worldSourceLoad) {
            byte[] bytes = File.ReadAllBytes(worldSourceLoad.fileName);
            Savegame savegame = Savegame.Deserialize(bytes);

            GameModule gameModule = CachedManagerBehaviour<GameModuleRepository>.instance.GetModule(savegame.module);
            CachedManagerBehaviour<GameModuleRepository>.instance.SetModule(gameModule);

            var savegameUpdater =
                new SavegameUpdaterSystem(new ReflectionBasedSavegameUpdaterLocator());
            savegameUpdater.UpdateSavegame(savegame);

            SavegameWorldData savegameWorldData = savegame.worldData;
            World world = ManagerBehaviour<World>.instance;
            world.isLoadedFromSavegame = true;
            world.size = savegameWorldData.sizeX;
            
            world.PrepareWorld();

            return new IEnumerator<WorldLoadState>[] {
                LoadSavegame(world, savegameWorldData, savegame),
                ManagerBehaviour<World>.instance.FinishInitialization(savegameUpdater)
            };
        }

        /// <summary>
        /// Progress is reported in bands: 0 for cleanup, 0.1 for resources, 0.25 to 0.75 for mesh
        /// generation and 0.75 to 1.0 for the savegame manager's load. Example: mesh progress 0.5
        /// reports 0.25 + 0.5 × 0.5 = 0.5, and savegame progress 0.4 reports 0.75 + 0.4 × 0.25 =
        /// 0.85.
        /// </summary>
        private IEnumerator<WorldLoadState> LoadSavegame(World world, SavegameWorldData worldData, Savegame savegame) {
            yield return new WorldLoadState(LocalizedTextTable.instance.mapCleanUp, 0);

            // Height and water arrays pass through Utils.CopyArray rather than being handed over
            // directly. Biomes become a new array built by casting each stored byte.
            world.height.SetHeightData(Utils.CopyArray(worldData.height));
            world.biomes.biomes = Array.ConvertAll(worldData.biomes, byteBiome => (Biome) byteBiome);
            world.water.SetWaterData(Utils.CopyArray(worldData.water));

            world.worldName = worldData.worldName;

            // The private seed state of System.Random is overwritten by reflection so the restored
            // generator continues the saved sequence; this relies on the Mono field name
            // _seedArray.
            world.deterministicRandom = new Random();
            typeof(Random).GetField("_seedArray", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(world.deterministicRandom, Utils.CopyArray(worldData.randomState));

            // Replaces the world parameters with those stored in the savegame.
            ManagerBehaviour<GameParametersManager>.instance.world = savegame.worldParameters;
            
            yield return new WorldLoadState(LocalizedTextTable.instance.placingResources, 0.1f);
            foreach (var sd_ResourceNodeListByType in worldData.resourceNodes) {
                string resourceNodeType = sd_ResourceNodeListByType.Key;
                // Entries with a null or empty type key are skipped. Each remaining key names the
                // ResourceNode prefab used for every node in its list.
                if (String.IsNullOrEmpty(resourceNodeType)) {
                    continue;
                }

                ResourceNode resourceNodePrefab = GameData.instance.GetAsset<ResourceNode>(resourceNodeType);
                foreach (SavegameResourceNodeData sd_ResourceNodeData in sd_ResourceNodeListByType.Value) {
                    ResourceNode.Create(resourceNodePrefab, sd_ResourceNodeData);
                }
            }
            
            // Meshes are generated after terrain and resource nodes are in place and before the
            // savegame manager restores the rest.
            var generateMeshes = world.GenerateMeshes();
            while (generateMeshes.MoveNext()) {
                yield return new WorldLoadState(generateMeshes.Current.stateText, 0.25f + generateMeshes.Current.percentage * 0.5f);
            }
            
            var loadSavegame = ManagerBehaviour<SavegameManager>.instance.LoadSavegame(savegame);
            while (loadSavegame.MoveNext()) {
                yield return new WorldLoadState(loadSavegame.Current.stateText, 0.75f + loadSavegame.Current.percentage * 0.25f);
            }
            
            // A final pass over all tiles with the no-visuals mask, once everything else has
            // loaded.
            ManagerBehaviour<World>.instance.UpdateAllTiles(WorldUpdateMask.ALL_NOVISUALS, true);
        }
        
        /// <summary>
        /// Fallback when no loading screen exists. Steps run in array order, each driven to
        /// completion and advanced once per end of frame, and the yielded WorldLoadState values are
        /// discarded.
        /// </summary>
        private IEnumerator LoadWithoutLoadingScreenRoutine(IEnumerator<WorldLoadState>[] actions) {
            foreach (var action in actions) {
                while (action.MoveNext()) {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    /// <summary>
    /// Carries whether the world was restored from a savegame.
    /// </summary>
    public struct WorldReadyEvent {
        public readonly bool isLoadedFromSavegame;

        public WorldReadyEvent(bool isLoadedFromSavegame) {
            this.isLoadedFromSavegame = isLoadedFromSavegame;
        }
    }
}
