/*
 * Holds the serializable settings of one scenario. These are its name and description, objectives
 * paired with constraints, extra constraints, rule toggles, permanent world events, and the
 * buildings, tags and categories it restricts. Fields that hold game data carry a
 * GameDataObjectProperty attribute naming their type, and the class is marked as a savegame game
 * data object of type "scenarios".
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [SavegameGameDataObject(gameDataType = "scenarios")]
    [LocalizedType]
    public class ScenarioParameters
    {
        [System.Serializable]
        public struct ObjectiveConstraintPair
        {
            [GameDataObjectProperty(typeof(ScenarioObjective))]
            public ScenarioObjective objective;

            [GameDataObjectProperty(typeof(ScenarioConstraint))]
            public ScenarioConstraint constraint;

            public ObjectiveConstraintPair(ScenarioObjective objective, ScenarioConstraint constraint)
            {
                this.objective = objective;
                this.constraint = constraint;
            }
        }

        public string scenarioName;
        [TextArea]
        public string scenarioDescription;
        public ObjectiveConstraintPair[] objectives;

        [GameDataObjectProperty(typeof(ScenarioConstraint))]
        public ScenarioConstraint[] constraints;

        public bool winOneMode;
        /// <summary>
        /// Demolishing, bankruptcy and loans start as true on a new instance, so they stay allowed
        /// unless a scenario turns them off.
        /// </summary>
        public bool demolishing = true;
        public bool bankruptcy = true;
        public bool loans = true;
        public ScenarioWorldEvent[] permanentEvents;

        [GameDataObjectProperty(typeof(Building))]
        public Building[] restrictedBuildings;

        [GameDataObjectProperty(typeof(BuildingTag))]
        public BuildingTag[] restrictedTags;

        [GameDataObjectProperty(typeof(DataCategory))]
        public DataCategory[] restrictedBuildingCategories;
    }

    [System.Serializable]
    public class ScenarioWorldEvent
    {
        [GameDataObjectProperty(typeof(StaticWorldEventData))]
        public StaticWorldEventData data;
        /// <summary>
        /// Settings may be null, so readers must check before iterating.
        /// </summary>
        [CanBeNull]
        public WorldEventEffectBuildSettings[] settings;
    }
}
