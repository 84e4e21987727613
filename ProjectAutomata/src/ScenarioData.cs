/*
 * Holds the per-scenario data for objectives, their paired constraints and the global constraints,
 * serialized polymorphically so each entry keeps its concrete type. ScenarioManager clones this
 * from the definition when a scenario starts, so the copy can change during play.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameSpecialSerialized]
    public class ScenarioData
    {
        [JsonConverter(typeof(PolymorphicJsonConverter))]
        [SavegameSerialized]
        public IScenarioObjectiveData[] objectivesData;
        [JsonConverter(typeof(PolymorphicJsonConverter))]
        [SavegameSerialized]
        public IScenarioConstraintData[] constraintsData;
        [JsonConverter(typeof(PolymorphicJsonConverter))]
        [SavegameSerialized]
        public IScenarioConstraintData[] globalConstraintsData;

        /// <summary>
        /// Deep-copies each array by cloning every element. A null array stays null rather than
        /// becoming empty, so later resizing code still sees it as missing.
        /// </summary>
        public ScenarioData Clone()
        {
            ScenarioData scenarioData = new ScenarioData();
            scenarioData.objectivesData = objectivesData?.Select((IScenarioObjectiveData d) => d.Clone()).ToArray();
            scenarioData.constraintsData = constraintsData?.Select((IScenarioConstraintData d) => d.Clone()).ToArray();
            scenarioData.globalConstraintsData = globalConstraintsData?.Select((IScenarioConstraintData d) => d.Clone()).ToArray();
            return scenarioData;
        }

        /// <summary>
        /// Nulls all three arrays instead of emptying them.
        /// </summary>
        public void Clear()
        {
            objectivesData = null;
            constraintsData = null;
            globalConstraintsData = null;
        }
    }
}
