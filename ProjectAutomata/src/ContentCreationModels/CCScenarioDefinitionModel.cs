/*
 * Converts scenario definitions between their runtime form and a JSON-friendly form in which asset
 * references are stored as names. LoadData and the nested Get methods resolve each name back to an
 * asset through ContentCreationUtil. The static FromRuntimeType methods go the other way, reading
 * name or id from each referenced object. OnConstructed records the mod folder so that LoadData
 * can turn the stored relative save path into a full one. The nested structs mirror the runtime
 * parameters, objective pairs, world events and build settings, each with a matching
 * FromRuntimeType and Get pair.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProjectAutomata;
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ScenarioDefinition))]
    public class CCScenarioDefinitionModel : CCSingleSOModel<ScenarioDefinition>
    {
        /// <summary>
        /// Also serves as the scenario object's name, through GetScriptableObjectName.
        /// </summary>
        public string                              id;
        public string                              category;
        public ScenarioParameters                  scenarioParameters;
        public ScenarioData                        scenarioData;
        public DifficultyParameters                difficultyParameters;
        public WorldParameters                     worldParameters;
        public List<KeyValuePair<string, int>>     optionSelections;
        /// <summary>
        /// Stored relative to the mod folder; LoadData prefixes it with the folder path.
        /// </summary>
        public string                              saveFilePath;
        public string                              heightmap;
        public string                              composition;
        public string                              gameModule;

        /// <summary>
        /// Set only in OnConstructed and read only in LoadData.
        /// </summary>
        private string modFolderPath;

        /// <summary>
        /// Builds a model from a loaded scenario. Category, composition and gameModule become null
        /// when unset and otherwise take their name or id. The save path is the caller's local path
        /// rather than the scenario's own, which matches how LoadData later combines it with the
        /// folder. The scenarioData, difficulty, world and option values are carried over as they
        /// are.
        /// </summary>
        public static CCScenarioDefinitionModel FromRuntimeType(ScenarioDefinition scenario, string localSaveFilePath)
        {
            return new CCScenarioDefinitionModel()
            {
                id                   = scenario.id,
                category             = scenario.category != null ? scenario.category.name : null,
                scenarioParameters   = ScenarioParameters.FromRuntimeType(scenario.scenarioParameters),
                scenarioData         = scenario.scenarioData,
                difficultyParameters = scenario.difficultyParameters,
                worldParameters      = scenario.worldParameters,
                saveFilePath         = localSaveFilePath,
                optionSelections     = scenario.optionSelections,
                heightmap            = scenario.heightmapName,
                composition          = scenario.composition != null ? scenario.composition.name : null,
                gameModule           = scenario.gameModule != null ? scenario.gameModule.id : null
            };
        }

        public override void LoadData()
        {
            this.obj.id                       = this.id;
            this.obj.category                 = ContentCreationUtil.ResolveGameDataAsset<ScenarioCategory>(this.category);
            // scenarioParameters must carry objectives and permanentEvents arrays, since Get
            // enumerates both directly.
            this.obj.scenarioParameters       = this.scenarioParameters.Get();
            this.obj.scenarioData             = this.scenarioData;
            this.obj.difficultyParameters     = this.difficultyParameters;
            this.obj.worldParameters          = this.worldParameters;
            // Requires OnConstructed to have run, because Path.Combine throws on a null folder.
            // For example, folder "mods/demo" and saveFilePath "start.sav" give
            // "mods/demo/start.sav" with the platform's separator; an absolute saveFilePath is
            // returned unchanged.
            this.obj.saveFilePath             = System.IO.Path.Combine(this.modFolderPath, this.saveFilePath);
            this.obj.optionSelections         = this.optionSelections;
            this.obj.heightmapName            = this.heightmap;
            this.obj.composition              = ContentCreationUtil.ResolveAsset<WGComposition>(this.composition);
            // The game module is looked up by id in the game module repository, not through
            // ContentCreationUtil.
            this.obj.gameModule               = CachedManagerBehaviour<GameModuleRepository>.instance.GetModule(this.gameModule);
        }

        /// <summary>
        /// Keeps the context's folder path for LoadData, which needs it to build the save path.
        /// </summary>
        protected override void OnConstructed(ContentCreationContext context)
        {
            this.modFolderPath = context.folderPath;
        }

        protected override string GetScriptableObjectName()
        {
            return this.id;
        }

        /// <summary>
        /// Name pair for one objective and its constraint. FromRuntimeType reads both names, so
        /// neither runtime reference may be null; Get resolves them back as ScenarioObjective and
        /// ScenarioConstraint assets.
        /// </summary>
        [System.Serializable]
        public struct ObjectiveConstraintPair
        {
            public string objective;
            public string constraint;
            
            public static ObjectiveConstraintPair FromRuntimeType(ProjectAutomata.ScenarioParameters.ObjectiveConstraintPair pair)
            {
                return new ObjectiveConstraintPair()
                {
                    objective  = pair.objective.name,
                    constraint = pair.constraint.name
                };
            }
            
            public ProjectAutomata.ScenarioParameters.ObjectiveConstraintPair Get()
            {
                return new ProjectAutomata.ScenarioParameters.ObjectiveConstraintPair()
                {
                    constraint = ContentCreationUtil.ResolveGameDataAsset<ScenarioConstraint>(this.constraint),
                    objective  = ContentCreationUtil.ResolveGameDataAsset<ScenarioObjective>(this.objective)
                };
            }
        }
        
        /// <summary>
        /// Name-based mirror of the runtime scenario parameters; the runtime constraints array is
        /// stored here as globalConstraints.
        /// </summary>
        [System.Serializable]
        public struct ScenarioParameters
        {
            public ObjectiveConstraintPair[] objectives;
            public string[]                  globalConstraints;
            public string                    scenarioName;
            public string                    scenarioDescription;
            public bool                      demolishing;
            public bool                      bankruptcy;
            
            public bool loans;
            
            /// <summary>
            /// Lets each event be written either as a plain name string or as a full object; see
            /// PermanentEventMigrator.
            /// </summary>
            [JsonProperty(ItemConverterType = typeof(PermanentEventMigrator))]
            public ScenarioWorldEvent[]      permanentEvents;
            
            /// <summary>
            /// Building and building-tag names, resolved as Building and BuildingTag assets in Get.
            /// </summary>
            public string[] restrictedBuildings;
            public string[] restrictedTags;
            public bool winOneMode;

            /// <summary>
            /// Every array on the runtime parameters is enumerated directly, so all five must be
            /// non-null.
            /// </summary>
            public static ScenarioParameters FromRuntimeType(ProjectAutomata.ScenarioParameters scenarioParameters)
            {
                return new ScenarioParameters()
                {
                    objectives          = scenarioParameters.objectives.Select(ObjectiveConstraintPair.FromRuntimeType).ToArray(),
                    globalConstraints   = scenarioParameters.constraints.Select(x => x.name).ToArray(),
                    scenarioName        = scenarioParameters.scenarioName,
                    scenarioDescription = scenarioParameters.scenarioDescription,
                    demolishing         = scenarioParameters.demolishing,
                    bankruptcy          = scenarioParameters.bankruptcy,
                    loans               = scenarioParameters.loans,
                    permanentEvents     = scenarioParameters.permanentEvents.Select(ScenarioWorldEvent.FromRuntimeType).ToArray(),
                    restrictedBuildings = scenarioParameters.restrictedBuildings.Select(x => x.name).ToArray(),
                    restrictedTags      = scenarioParameters.restrictedTags.Select(x => x.name).ToArray(),
                    winOneMode          = scenarioParameters.winOneMode,
                };
            }

            /// <summary>
            /// Rebuilds the runtime parameters by resolving each name. Objectives and
            /// permanentEvents go through their own Get methods, while constraints, buildings and
            /// tags are each resolved as an array in one call.
            /// </summary>
            public ProjectAutomata.ScenarioParameters Get()
            {
                return new ProjectAutomata.ScenarioParameters()
                {
                    objectives          = this.objectives.Select(x => x.Get()).ToArray(),
                    constraints         = ContentCreationUtil.ResolveGameDataAssets<ScenarioConstraint>(this.globalConstraints).ToArray(),
                    loans               = loans,
                    bankruptcy          = bankruptcy,
                    demolishing         = demolishing,
                    scenarioName        = scenarioName,
                    scenarioDescription = scenarioDescription,
                    permanentEvents     = this.permanentEvents.Select(e => e.Get()).ToArray(),
                    restrictedBuildings = ContentCreationUtil.ResolveGameDataAssets<Building>(restrictedBuildings).ToArray(),
                    restrictedTags      = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(restrictedTags).ToArray(),
                    winOneMode          = winOneMode
                };
            }

            /// <summary>
            /// The default Json writer seemed to have issues deserializing a string in place of an object.
            /// Just serialize it normally. I don't want to duplicate the code to the PermanentEvents
            /// </summary>
            public class PermanentEventMigrator : JsonConverter<ScenarioWorldEvent>
            {
                /// <summary>
                /// Always writes the object form, so an event read from a bare string is written
                /// back out with data and settings fields.
                /// </summary>
                public override void WriteJson(JsonWriter writer, ScenarioWorldEvent value, JsonSerializer serializer)
                {
                    serializer.Serialize(writer, value);
                }

                public override ScenarioWorldEvent ReadJson(JsonReader reader, System.Type objectType, ScenarioWorldEvent existingValue, bool hasExistingValue, JsonSerializer serializer)
                {
                    // A bare string is taken as the event's data name with no build settings; for
                    // example, "Drought" reads as data "Drought" with settings null.
                    if (reader.TokenType == JsonToken.String)
                    {
                        return new ScenarioWorldEvent()
                        {
                            data = (string)reader.Value,
                            settings = null
                        };
                    }
                    
                    
                    
                    // Any other token is read with the normal contract for ScenarioWorldEvent.
                    return serializer.Deserialize<ScenarioWorldEvent>(reader);
                }
            }
        }

        /// <summary>
        /// One permanent world event: a data asset name plus optional build settings, where null
        /// settings stay null in both directions.
        /// </summary>
        public struct ScenarioWorldEvent
        {
            public string data;
            public WorldEventBuildSettings[] settings;

            /// <summary>
            /// The event's data reference is read by name, so it must be set; settings may be null.
            /// </summary>
            public static ScenarioWorldEvent FromRuntimeType(ProjectAutomata.ScenarioWorldEvent e)
            {
                return new ScenarioWorldEvent()
                {
                    settings = e.settings?.Select(WorldEventBuildSettings.FromRuntimeType).ToArray(),
                    data     = e.data.name
                };
            }
            
            public ProjectAutomata.ScenarioWorldEvent Get()
            {
                var p = new ProjectAutomata.ScenarioWorldEvent()
                {
                    data     = ContentCreationUtil.ResolveGameDataAsset<StaticWorldEventData>(this.data),
                };
                // A JSON event without settings yields a runtime event whose settings are null,
                // not an empty array.
                p.settings = this.settings?.Select(s => s.Get()).ToArray();

                return p;
            }

        }

        /// <summary>
        /// Recipe, building and product names that a world event's build settings refer to. Each
        /// array converts on its own, and a null array stays null both ways.
        /// </summary>
        public struct WorldEventBuildSettings
        {
            public string[] recipes;
            public string[] buildings;
            public string[] products;

            public static WorldEventBuildSettings FromRuntimeType(WorldEventEffectBuildSettings settings)
            {
                return new WorldEventBuildSettings()
                {
                    recipes   = settings.recipes?.Select(r => r.name).ToArray(),
                    buildings = settings.buildings?.Select(b => b.name).ToArray(),
                    products  = settings.products?.Select(p => p.name).ToArray()
                };
            }

            /// <summary>
            /// The null checks keep ResolveGameDataAssets from being called with null here. For
            /// example, setting only products gives null recipes and buildings and a resolved
            /// ProductDefinition array.
            /// </summary>
            public WorldEventEffectBuildSettings Get()
            {
                return new WorldEventEffectBuildSettings()
                {
                    recipes        = recipes   != null ? ContentCreationUtil.ResolveGameDataAssets<Recipe>(recipes).ToArray() : null,
                    buildings      = buildings != null ? ContentCreationUtil.ResolveGameDataAssets<Building>(buildings).ToArray() : null,
                    products       = products  != null ? ContentCreationUtil.ResolveGameDataAssets<ProductDefinition>(products).ToArray() : null
                };
            }
        }
    }
}
