/*
 * Exports the running game as a user scenario mod. It writes a savegame of the current world and a
 * JSON description of the scenario into the mod's "content" folder. The path helpers create the
 * mod folder, its desc.json descriptor and the subfolder on first use, so every export or
 * duplicate check can assume they exist. Both file names come from the scenario name and id, so
 * exporting the same scenario again overwrites its earlier files.
 */
using ProjectAutomata.ContentCreationModels;
using UnityEngine;
using UnityEngine.Serialization;
using System.IO;
using static ProjectAutomata.ScenarioDefinition;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ProjectAutomata
{
    public class ScenarioExporter : MonoBehaviour
    {
        /// <summary>
        /// Both former names are kept so values serialized under either older field name still load
        /// into this field.
        /// </summary>
        [FormerlySerializedAs("userScenariosModName")]
        [FormerlySerializedAs("exportedScenariosModName")]
        public string userScenariosModFolder = "ExportedScenarios";
        public string userScenariosModName = "Exported Scenarios";
        public ScenarioCategory devCreatedCategory;

        /// <summary>
        /// Notice: this is called in the context of the DEV.
        /// </summary>
        public void ExportDevCreated(ScenarioDefinition definition)
        {
            definition.category = devCreatedCategory;
            Export(definition);
        }

        /// <summary>
        /// Notice: this is called in the context of the Game.
        /// </summary>
        public void Export(ScenarioDefinition definition)
        {
            string definitionName = GetDefinitionName(definition);

            // Path.Combine with a single argument returns that argument, so this is only the bare
            // file name. It is what the JSON model stores, while the file itself is written to the
            // absolute path below.
            string saveFilePath = System.IO.Path.Combine(definitionName + ".save");
            string adoptedSaveFilePath = GetExportedScenariosModPath("content", definitionName + ".save");
            Savegame savegame = ManagerBehaviour<SavegameManager>.instance.CreateSavegame();
            SavegameHeader header = SavegameHeader.Create(definitionName);
            File.WriteAllBytes(adoptedSaveFilePath, Savegame.Serialize(savegame, header));

            CCScenarioDefinitionModel modCCDefinition = CCScenarioDefinitionModel.FromRuntimeType(definition, saveFilePath);
            string adoptedJsonFilePath = GetExportedScenariosModPath("content", definitionName + ".json");
            JObject jObject = new JObject
            {
                ["type"] = typeof(ScenarioDefinition).FullName,
                ["object"] = JObject.FromObject(modCCDefinition)
            };
            File.WriteAllText(adoptedJsonFilePath, JsonConvert.SerializeObject(jObject, Formatting.Indented));
        }

        /// <summary>
        /// Looks for any file in the content folder whose path ends with the id followed by
        /// ".json". Calling this creates the mod and content folders if they are missing.
        /// </summary>
        public bool CheckDuplicateScenarioFiles(string id)
        {
            string fileToFind = id + ".json";
            var files = Directory.GetFiles(GetExportedScenariosModPath("content"));
            return files.Any(f => f.EndsWith(fileToFind));
        }

        /// <summary>
        /// Builds the mod path from the mod loader's user mods path and the configured folder name,
        /// placed under the parent of the Unity data folder. If the user mods path is absolute,
        /// Path.Combine returns it unchanged and the parent folder is ignored.
        /// </summary>
        public string GetExportedScenariosModPath(bool createModIfNotExisting = true)
        {
            // Get mod path
            string exportedScenariosModPath = CachedManagerBehaviour<ModLoader>.instance.userModsPath;
            exportedScenariosModPath = System.IO.Path.Combine(exportedScenariosModPath, userScenariosModFolder);
            // Application.dataPath uses forward slashes, so cutting at the last '/' gives its
            // parent folder.
            exportedScenariosModPath = System.IO.Path.Combine(Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')), exportedScenariosModPath);

            // Create mod if it doesn't exist
            if (createModIfNotExisting)
            {
                if (!Directory.Exists(exportedScenariosModPath))
                {
                    Directory.CreateDirectory(exportedScenariosModPath);
                }
                string descPath = System.IO.Path.Combine(exportedScenariosModPath, "desc.json");
                // An existing descriptor is never overwritten, so the mod name is only set when
                // the folder is first created.
                if (!File.Exists(descPath))
                {
                    ModDesc descriptor = new ModDesc()
                    {
                        name = userScenariosModName,
                        author = string.Empty,
                        dependencies = null,
                        description = "User created Scenarios.",
                        versionString = "2.3.0",
                        version = 230
                    };
                    File.WriteAllText(descPath, JsonConvert.SerializeObject(descriptor, Formatting.Indented));
                }
            }
            return exportedScenariosModPath;
        }

        private string GetDefinitionName(ScenarioDefinition definition)
        {
            // Illegal characters are replaced first and then spaces become underscores. For
            // example, scenario name "My Map" with id "abc" gives "My_Map-abc" if no other
            // character is changed.
            return Utils.ReplaceIllegalNameCharacters(definition.scenarioParameters.scenarioName + "-" + definition.id).Replace(' ', '_');
        }

        private string GetExportedScenariosModPath(string modSubfolder)
        {
            string exportedScenariosModPath = System.IO.Path.Combine(GetExportedScenariosModPath(), modSubfolder);
            if (!Directory.Exists(exportedScenariosModPath))
            {
                Directory.CreateDirectory(exportedScenariosModPath);
            }
            return exportedScenariosModPath;
        }

        /// <summary>
        /// Combines the subfolder path, which is created if missing, with the file name. The file
        /// itself is not created here.
        /// </summary>
        private string GetExportedScenariosModPath(string modSubfolder, string fileName) => System.IO.Path.Combine(GetExportedScenariosModPath(modSubfolder), fileName);
    }
}
