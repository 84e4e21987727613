/*
 * Holds a single staged WorldStartupParameters in a static field, which WorldInitializer takes
 * when it bootstraps. Stage replaces whatever was staged, Retrieve returns it and empties the
 * slot, and IsStaged tells whether one is waiting. The nested classes are the three source kinds:
 * generate a new world, load a save file, or load a scenario.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
    public partial class WorldStartupParameters {
        private static WorldStartupParameters _stagedInstance;

        /// <summary>
        /// Private, so instances exist only through Stage.
        /// </summary>
        private WorldStartupParameters(IWorldSource worldSource) {
            this.worldSource = worldSource;
        }
        
        public IWorldSource worldSource { get; }
        
        public static bool IsStaged() {
            return _stagedInstance != null;
        }

        public static void Stage(IWorldSource worldSource) {
            _stagedInstance = new WorldStartupParameters(worldSource);
        }

        /// <summary>
        /// A second call without a new Stage returns null.
        /// </summary>
        public static WorldStartupParameters Retrieve() {
            WorldStartupParameters retVal = WorldStartupParameters._stagedInstance;
            _stagedInstance = null;
            return retVal;
        }

        public class WorldSourceLoadScenario : IWorldSource {
            public readonly ScenarioDefinition scenario;
            public WorldSourceLoadScenario(ScenarioDefinition scenario) {
                this.scenario = scenario;
            }
        }
        
        public class WorldSourceLoad: IWorldSource {
            public readonly string fileName;

            public WorldSourceLoad(string fileName) {
                this.fileName = fileName;
            }
        }
        
        /// <summary>
        /// Unlike the other two sources, its fields are public and mutable. The optional
        /// constructor arguments default to no option selections, no scenario and the scenario
        /// editor off.
        /// </summary>
        public class WorldSourceGenerate : IWorldSource {
            public GameModule gameModule;
            public WorldParameters worldParameters;
            public DifficultyParameters difficultyParameters;
            public WGUserSpecification userSpecification;
            public List<KeyValuePair<string, int>> optionSelections;
            public ScenarioDefinition scenario;
            public bool scenarioEditorEnabled;

            public WorldSourceGenerate(GameModule gameModule, WorldParameters worldParameters,
                DifficultyParameters difficultyParameters, WGUserSpecification userSpecification,
                List<KeyValuePair<string, int>> optionSelections = null, ScenarioDefinition scenario = null, bool scenarioEditorEnabled = false) {
                this.gameModule = gameModule;
                this.worldParameters = worldParameters;
                this.difficultyParameters = difficultyParameters;
                this.userSpecification = userSpecification;
                this.optionSelections = optionSelections;
                this.scenario = scenario;
                this.scenarioEditorEnabled = scenarioEditorEnabled;
            }
        }
    }
}
