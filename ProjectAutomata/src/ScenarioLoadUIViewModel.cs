/*
 * Drives the scenario picker. On enable it groups every scenario definition by category and
 * validates each one's objectives, keeping invalid ones listed but not loadable. Selecting an
 * entry makes it the only selected one and, when valid, fills the objective, event and property
 * views; an invalid selection clears them. Loading resolves the scenario's game module, stops with
 * a warning if it differs from the current one, and otherwise stages the scenario as the world
 * source before starting the game. Awake must create the properties factory first, since OnEnable
 * and selection both use it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class ScenarioLoadUIViewModel : MonoBehaviour
    {
        /// <summary>
        /// Groups the scenario entries shown under one category.
        /// </summary>
        public class ScenarioCategoryUIEntry
        {
            public ScenarioCategory category;
            public List<ScenarionUIEntry> scenarios;

            public string name => category.categoryName;
        }

        /// <summary>
        /// One listed scenario. isValid comes from objective validation in BuildScenarioEntry and
        /// gates loading, and description already includes any red warning lines.
        /// </summary>
        public class ScenarionUIEntry
        {
            public ScenarioDefinition scenarioDefinition;
            public bool isSelected;
            public bool isValid;
            public string name => scenarioDefinition.scenarioParameters.scenarioName;
            public string description { get; set; }
            public bool winOneMode => scenarioDefinition.scenarioParameters.winOneMode;
        }
        
        /// <summary>
        /// Objective groups for the selected scenario, rebuilt by RegisterObjectives.
        /// </summary>
        public List<ScenarioCategoryUIView> selectedObjectiveCategories = new List<ScenarioCategoryUIView>();
        /// <summary>
        /// Holds at most one group, the events category, filled by RegisterEvents.
        /// </summary>
        public List<ScenarioCategoryUIView> selectedEventCategories = new List<ScenarioCategoryUIView>();
        public bool objectivesTabSelected { get; set; } = true;

        public List<ScenarioCategoryUIEntry> categories = new List<ScenarioCategoryUIEntry>();

        [SerializeField]
        private ScenarioLocalizations scenarioLocalizations;
        [SerializeField]
        private GeneralLocalizations generalLocalizations;
        public TMP_Text scenarioTitle;
        public TMP_Text scenarioInfo;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory optionalObjectiveCategory;
        public ScenarioExporter scenarioExporter;
        public WGComposition loadSaveComposition;
        /// <summary>
        /// Category for scenarios that have none of their own.
        /// </summary>
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory userScenarioCategory;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory eventsCategory;
        public EasyDialog dialog;

        public ScenarionUIEntry selectedScenario { get; set; }

        public bool hasSelectedScenario => selectedScenario != null;

        public List<ScenarioPropertyUIView> selectedScenarioProperties => scenarioPropertiesViewFactory.properties;
        
        /// <summary>
        /// Scratch list reused by BuildScenarioEntry and cleared at the start of each build, so it
        /// only holds the latest scenario's warnings.
        /// </summary>
        private List<string> warnings = new List<string>();

        /// <summary>
        /// An invalid scenario can still be selected for viewing but cannot be loaded.
        /// </summary>
        public bool canLoadSelectedScenario => selectedScenario != null && selectedScenario.isValid;

        private ScenarioPropertiesViewFactory scenarioPropertiesViewFactory;
        
        public void OpenScenariosFolder()
        {
            Application.OpenURL(scenarioExporter.GetExportedScenariosModPath(true));
        }

        public void LoadSelectedScenario()
        {
            // Uses the isSelected flags rather than selectedScenario; nothing happens when no
            // entry is flagged.
            ScenarionUIEntry selected = categories.SelectMany(c => c.scenarios).FirstOrDefault(s => s.isSelected);
            if (selected != null)
            {
                LoadScenario(selected);
            }
        }

        public void LoadScenario(ScenarionUIEntry entry)
        {
            ScenarioDefinition scenarioDefinition = entry.scenarioDefinition;
            
            // A scenario without its own module uses the repository's default module.
            GameModule module = scenarioDefinition.gameModule ? 
                scenarioDefinition.gameModule : 
                CachedManagerBehaviour<GameModuleRepository>.instance.defaultModule;

            // A scenario from another module is not loaded into the current one: the player only
            // gets a warning with a cancel button, and nothing is staged.
            if (module != CachedManagerBehaviour<GameModuleRepository>.instance.currentModule)
            {
                dialog.Open(
                    generalLocalizations.ui.warning,
                    string.Format(scenarioLocalizations.warnings.differentModule, module.displayName),
                    generalLocalizations.ui.cancel,
                    null,
                    () => { },
                    null);
                return;
            }

            if (!DlcManager.CanLoadGameModule(module))
            {
                dialog.Open(
                    generalLocalizations.ui.warning,
                    string.Format(scenarioLocalizations.warnings.missingModule, module.displayName),
                    generalLocalizations.ui.cancel,
                    null,
                    () => { },
                    null);
            }

            // Staging comes before StartGame so the scenario source is already set when the game
            // starts.
            WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoadScenario(scenarioDefinition));
            
            CachedManagerBehaviour<MainMenu>.instance.StartGame();
        }

        public void SetSelectedScenario(ScenarionUIEntry entry)
        {
            // Clears every flag first so at most one entry is selected, which LoadSelectedScenario
            // relies on.
            categories.ForEach(c => c.scenarios.ForEach(s => s.isSelected = false));
            entry.isSelected = true;
            selectedScenario = entry;

            // Only valid scenarios fill the views. For an invalid one they are cleared so nothing
            // from the previous selection stays visible, while the selection itself is kept.
            if (entry.isValid)
            {
                RegisterObjectives(entry.scenarioDefinition);
                RegisterEvents(entry.scenarioDefinition);
                scenarioPropertiesViewFactory.RegisterProperties(entry.scenarioDefinition);
            }
            else
            {
                scenarioPropertiesViewFactory.Clear();
                selectedEventCategories.Clear();
                selectedObjectiveCategories.Clear();
            }
        }

        public void SelectObjectivesTab() => objectivesTabSelected = true;

        public void SelectPropertiesTab() => objectivesTabSelected = false;

        private void Awake()
        {
            // Created in Awake because OnEnable, which Unity calls after it, clears this factory
            // through ClearSelectedScenario.
            scenarioPropertiesViewFactory = new ScenarioPropertiesViewFactory(scenarioLocalizations, generalLocalizations);
        }

        private void OnEnable()
        {
            // Rebuilds the whole list from the game data on every enable.
            Dictionary<ScenarioCategory, List<ScenarionUIEntry>> entries = new Dictionary<ScenarioCategory, List<ScenarionUIEntry>>();
            
            foreach (ScenarioDefinition scenario in GameData.instance.GetAssets<ScenarioDefinition>())
            {
                // Scenarios with no category fall into userScenarioCategory.
                ScenarioCategory category = scenario.category != null ? scenario.category : userScenarioCategory;
                if (!entries.TryGetValue(category, out List<ScenarionUIEntry> enties))
                {
                    enties = new List<ScenarionUIEntry>();
                    entries.Add(category, enties);
                }

                enties.Add(BuildScenarioEntry(scenario));
                
                // Resorted after each add so every category stays ordered by name. The ordinal
                // comparison goes by character code and is case-sensitive, so Zeta sorts before
                // alpha.
                enties.Sort((lhs, rhs) => string.CompareOrdinal(lhs.name, rhs.name));
            }
            
            // Only scenarios inside a category are sorted; categories follow the dictionary's
            // enumeration.
            categories.Clear();
            foreach (KeyValuePair<ScenarioCategory,List<ScenarionUIEntry>> pair in entries)
            {
                ScenarioCategoryUIEntry entry = new ScenarioCategoryUIEntry
                {
                    category = pair.Key,
                    scenarios = pair.Value
                };
                categories.Add(entry);
            }
            
            // The entries are new objects, so any earlier selection is dropped and the views and
            // texts are reset.
            ClearSelectedScenario();
        }

        /// <summary>
        /// Validates every objective against its stored data, or against null when the scenario has
        /// no objective data, and collects the warnings. All objectives are checked even after one
        /// fails, so the description lists every problem.
        /// </summary>
        private ScenarionUIEntry BuildScenarioEntry(ScenarioDefinition scenario)
        {
            warnings.Clear();
            bool valid = true;
            // Objectives
            for (int i = 0; i < scenario.scenarioParameters.objectives.Length; i++)
            {
                var data = scenario.scenarioData?.objectivesData?[i];
                if (!scenario.scenarioParameters.objectives[i].objective.Validate(data, scenarioLocalizations, warnings))
                {
                    valid = false;
                }
            }

            // Each warning is wrapped in a red color tag and put on its own line, e.g. description
            // D with warnings A and B becomes D, then A, then B on separate lines. With no
            // warnings the description still ends in a newline followed by an empty string.
            var warningsMessage = string.Join("\n", warnings.Select(w => $"<color=\"red\">{w}</color>"));
            return new ScenarionUIEntry
            {
                scenarioDefinition = scenario,
                isValid = valid,
                description = string.Join("\n", new []
                {
                    scenario.scenarioParameters.scenarioDescription,
                    warningsMessage
                })
            };
        }

        /// <summary>
        /// Rebuilds the objective groups as a preview. Each objective uses its stored data or fresh
        /// data from CreateData; optional ones go under optionalObjectiveCategory, the rest under
        /// their own category, and objectives whose category is null are left out. Groups appear in
        /// the order of their first objective.
        /// </summary>
        private void RegisterObjectives(ScenarioDefinition scenarioDefinition)
        {
            selectedObjectiveCategories.Clear();
            
            for (int i = 0; i < scenarioDefinition.scenarioParameters.objectives.Length; i++)
            {
                ScenarioParameters.ObjectiveConstraintPair pair = scenarioDefinition.scenarioParameters.objectives[i];
                var objectiveData = scenarioDefinition.scenarioData.objectivesData?[i] ?? pair.objective.CreateData();
                bool isOptional = pair.objective.GetBoolLogic(objectiveData) == ScenarioObjectiveBoolLogicType.Optional;
                var category = isOptional ? optionalObjectiveCategory : pair.objective.category;
                if (category == null)
                    continue;

                var existing = selectedObjectiveCategories.Find(e => e.category == category);
                if (existing == null)
                {
                    existing = new ScenarioCategoryUIView
                    {
                        name = category.categoryName,
                        category = category
                    };
                    selectedObjectiveCategories.Add(existing);
                }
                
                var objectiveDescription = pair.objective.GetDescription(objectiveData);
                // Constraint data uses the same fallback and the same index i as its objective.
                var constraintData = scenarioDefinition.scenarioData.constraintsData?[i] ?? pair.constraint.CreateData();
                var constraintDescription = pair.constraint.GetDescription(constraintData);

                // Preview values: full progress, no constraint progress and not completed. index
                // keeps the objective's position in the scenario's list, and status repeats the
                // description.
                existing.elements.Add(new ScenarioComponentEntryUIView
                {
                    progress = 1,
                    constraintProgress = 0,
                    icon = pair.objective.GetIcon(objectiveData),
                    completed = false,
                    index = i,
                    description = objectiveDescription,
                    status = objectiveDescription,
                    constraintStatus = constraintDescription,
                    optional = isOptional
                });
            }
        }
        
        /// <summary>
        /// Adds the events category only when there are permanent events, with one element per
        /// event in scenario order showing its name as status.
        /// </summary>
        private void RegisterEvents(ScenarioDefinition scenarioDefinition)
        {
            selectedEventCategories.Clear();

            if (scenarioDefinition.scenarioParameters.permanentEvents.Length > 0)
            {
                var category = new ScenarioCategoryUIView
                {
                    name = eventsCategory.categoryName,
                    category = eventsCategory
                };
                selectedEventCategories.Add(category);

                for (int i = 0; i < scenarioDefinition.scenarioParameters.permanentEvents.Length; i++)
                {
                    ScenarioWorldEvent scenarioWorldEvent = scenarioDefinition.scenarioParameters.permanentEvents[i];
                    category.elements.Add(new ScenarioComponentEntryUIView
                    {
                        index = i,
                        icon = scenarioWorldEvent.data.icon,
                        description = scenarioWorldEvent.data.description,
                        status = scenarioWorldEvent.data.eventName,
                    });
                }
            }
        }

        /// <summary>
        /// Same lookup as LoadSelectedScenario: the first entry whose flag is set, or null.
        /// </summary>
        ScenarionUIEntry GetSelected()
        {
            return categories.SelectMany(c => c.scenarios).FirstOrDefault(s => s.isSelected);
        }

        /// <summary>
        /// Picks the world composition by precedence: a heightmap name gives the current module's
        /// standard composition, otherwise a save file path gives loadSaveComposition, otherwise
        /// the scenario's own composition, and failing all of these the standard one.
        /// </summary>
        private WGComposition GetWorldComposition(ScenarioDefinition definition)
        {
            if (!string.IsNullOrEmpty(definition.heightmapName))
            {
                return CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.standardComposition;
            }
            
            if (!string.IsNullOrEmpty(definition.saveFilePath))
            {
                return loadSaveComposition;
            }

            if (definition.composition != null)
            {
                return definition.composition;
            }

            return CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.standardComposition;
        }

        /// <summary>
        /// Resets all selection state, the views and the title and info texts; OnEnable calls it
        /// after rebuilding the list.
        /// </summary>
        void ClearSelectedScenario()
        {
            scenarioPropertiesViewFactory.Clear();
            selectedEventCategories.Clear();
            selectedObjectiveCategories.Clear();
            categories.ForEach(c => c.scenarios.ForEach(s => s.isSelected = false));
            scenarioTitle.text = "";
            scenarioInfo.text = "";
            selectedScenario = null;
        }
    }
}
