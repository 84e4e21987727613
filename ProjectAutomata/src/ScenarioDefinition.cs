/*
 * Asset describing one playable scenario: its world, difficulty and scenario parameters, plus the
 * objective data the game clones when the scenario starts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    [CreateAssetMenu(fileName = "New Scenario", menuName = "Rise of Industry/Scenarios/Scenario")]
    [SavegameGameDataObject(gameDataType = "scenarioDefinitions")]
    public class ScenarioDefinition : ScriptableObject
    {
        [NonLocalizedField]
        public string id;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory category;
        public GameModule gameModule;
        public string saveFilePath;
        /// <summary>
        /// Template data only: ScenarioManager clones it at scenario start, so play does not change
        /// the values stored in this asset.
        /// </summary>
        public ScenarioData scenarioData;
        public ScenarioParameters scenarioParameters;
        public DifficultyParameters difficultyParameters;
        public WorldParameters worldParameters;
        public List<KeyValuePair<string, int>> optionSelections;
        public string heightmapName;
        public WGComposition composition;
    }
}
