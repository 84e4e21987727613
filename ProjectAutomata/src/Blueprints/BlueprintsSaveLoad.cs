/*
 * Stores blueprints as binary-serialized .layout files in a Layouts folder under streaming assets
 * and keeps the in-memory list of loaded blueprints in step with that folder. Saving as new picks
 * a unique file name, writes the file and appends the blueprint to the list. Deleting removes the
 * file and its screenshot, reloads the whole list and then raises onBlueprintDeleted. Loading
 * reads every .layout file and keeps only blueprints whose version matches the current game module
 * id; a separate Temp folder holds a single copy for uploading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints {
    public static class BlueprintsSaveLoad {

        public const string layoutFileExtension = ".layout";
        public static string saveFilesPath => Path.Combine(Application.streamingAssetsPath, "Layouts");

        public static System.Action onBlueprintDeleted;

        /// <summary>
        /// One formatter is shared by all reads and writes; each write assigns the surrogate
        /// selector before serializing.
        /// </summary>
        static readonly BinaryFormatter binaryFormatter = new BinaryFormatter();
        static readonly SurrogateSelector surrogateSelector = new SurrogateSelector();

        public static readonly List<Blueprint> loadedBlueprints = new List<Blueprint>();

        static readonly List<Blueprint> _blueprintsToCheckTheyStillInWorkshop = new List<Blueprint>();

        /// <summary>
        /// Pool of reusable creation data objects, created on demand.
        /// </summary>
        public static readonly ObjectPool<BlueprintCreationData> blueprintsPool = new ObjectPool<BlueprintCreationData>(() => new BlueprintCreationData());

        /// <summary>
        /// Builds a Blueprint from creation data, saves it under a unique name and returns it, so
        /// the caller sees the final name.
        /// </summary>
        public static Blueprint SaveToDiskAsNew(BlueprintCreationData blueprintData) {
            Blueprint blueprint = Blueprint.Create(blueprintData);
            SaveToDiskAsNew(blueprint);
            return blueprint;
        }

        public static void SaveToDiskAsNew(Blueprint blueprint) {

            //ensure that the file path exists
            if (!Directory.Exists(saveFilesPath)) {
                Directory.CreateDirectory(saveFilesPath);
            }

            // The blueprint is renamed before writing, so its name, its file name and its list
            // entry all agree.
            string newBlueprintName = GenerateUniqueBlueprintName(blueprint.name);
            blueprint.SetName(newBlueprintName);

            string path = Path.Combine(saveFilesPath, blueprint.name + layoutFileExtension);

            Debug.Log($"Saving blueprint to: {path}");

            binaryFormatter.SurrogateSelector = surrogateSelector;
            using (FileStream fileStream = new FileStream(path, FileMode.Create)) {
                binaryFormatter.Serialize(fileStream, blueprint);
            }

            loadedBlueprints.Add(blueprint);
        }

        /// <summary>
        /// Appends " (2)", " (3)" and so on until no .layout file of that name exists. For example,
        /// if "Farm" and "Farm (2)" exist, it returns "Farm (3)". Only files on disk are checked,
        /// not loadedBlueprints.
        /// </summary>
        public static string GenerateUniqueBlueprintName(string blueprintName) {
            string blueprintNameOriginal = blueprintName;
            string path = Path.Combine(saveFilesPath, blueprintName + layoutFileExtension);
            int counter = 2;
            while (File.Exists(path)) {
                blueprintName = blueprintNameOriginal + $" ({counter})";
                path = Path.Combine(saveFilesPath, blueprintName + layoutFileExtension);
                counter++;
            }

            return blueprintName;
        }

        /// <summary>
        /// Overwrites an existing layout only: if the folder or the file is missing, nothing is
        /// written. The blueprint is not added to loadedBlueprints.
        /// </summary>
        public static void RewriteExistingOnDisk(Blueprint blueprint) {
            if (!Directory.Exists(saveFilesPath)) {
                return;
            }

            string path = Path.Combine(saveFilesPath, blueprint.name + layoutFileExtension);

            if (!File.Exists(path)) {
                return;
            }

            File.Delete(path);

            binaryFormatter.SurrogateSelector = surrogateSelector;
            using (FileStream fileStream = new FileStream(path, FileMode.Create)) {
                binaryFormatter.Serialize(fileStream, blueprint);
            }
        }

        /// <summary>
        /// The screenshot is deleted first, even when no layout matches. After a match, the list is
        /// rebuilt from disk rather than edited, and the event fires after that reload, so
        /// listeners see the updated list.
        /// </summary>
        public static void DeleteFromDisk(string blueprintName) {

            DeleteBlueprintScreenshot(blueprintName);

            if (!Directory.Exists(saveFilesPath)) {
                return;
            }

            string[] files = Directory.GetFiles(saveFilesPath);

            foreach (var file in files) {
                if (file.EndsWith(layoutFileExtension)) {
                    // Compares against the name derived from the file path, the same name
                    // LoadBlueprint gives local blueprints.
                    if (GetBlueprintNameFromFilePath(file) == blueprintName) {
                        File.Delete(file);
                        Debug.Log("Blueprint " + blueprintName + " deleted");

                        LoadAllBlueprints();

                        onBlueprintDeleted?.Invoke();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds loadedBlueprints from scratch; a missing folder leaves it empty. Every
        /// blueprint loaded here is marked as not coming from the workshop.
        /// </summary>
        public static void LoadAllBlueprints() {
            Debug.Log("Loading only local blueprints");

            loadedBlueprints.Clear();
            _blueprintsToCheckTheyStillInWorkshop.Clear();

            if (Directory.Exists(saveFilesPath)) {
                string[] files = Directory.GetFiles(saveFilesPath);
                foreach (var file in files) {
                    if (file.EndsWith(layoutFileExtension)) {
                        LoadBlueprint(file, false);
                    }
                }
            }
        }

        static void LoadBlueprint(string filePath, bool isLoadedFromWorkshop) {
            using (Stream stream = File.Open(filePath, FileMode.Open)) {
                Blueprint blueprint = (Blueprint)binaryFormatter.Deserialize(stream);
                blueprint.isLoadedFromWorkshop = isLoadedFromWorkshop;

                // Blueprints whose version differs from the current game module id are dropped and
                // never reach the list.
                if (blueprint.version != GameModuleRepository.instance.currentModule.id) {
                    return;
                }

                if (isLoadedFromWorkshop) {
                    blueprint.isInTheWorkshop = true;
                } 

                // Local blueprints take their name from the file name, so renaming a file renames
                // the blueprint.
                if (!isLoadedFromWorkshop) {
                    blueprint.SetName(GetBlueprintNameFromFilePath(filePath));
                }

                loadedBlueprints.Add(blueprint);
            }
        }

        /// <summary>
        /// Strips the extension to get the name: "Layouts/Farm (2).layout" gives "Farm (2)". A path
        /// without the extension logs an error and yields an empty string.
        /// </summary>
        static string GetBlueprintNameFromFilePath(string filePath) {
            if (filePath.EndsWith(layoutFileExtension)) {
                return Path.GetFileName(filePath).Replace(layoutFileExtension, "");
            }
            Debug.LogError("Path must contain file with .layout extension" + $" ({filePath})");
            return string.Empty;
        }


        /// <summary>
        /// Always starts from an emptied Temp folder, so it holds exactly one layout; returns the
        /// folder path for the upload step.
        /// </summary>
        public static string GenerateContentFolderForUploading(Blueprint blueprint) {
            RemoveContentFolderForUploading();

            string tempFolderPath = Path.Combine(saveFilesPath, "Temp");
            if (!Directory.Exists(tempFolderPath)) {
                Directory.CreateDirectory(tempFolderPath);
            }

            string layoutFilePath = Path.Combine(tempFolderPath, blueprint.name + layoutFileExtension);

            binaryFormatter.SurrogateSelector = surrogateSelector;
            using (FileStream fileStream = new FileStream(layoutFilePath, FileMode.Create)) {
                binaryFormatter.Serialize(fileStream, blueprint);
            }

            return tempFolderPath;
        }

        /// <summary>
        /// Deletes the top-level files before removing the folder itself.
        /// </summary>
        public static void RemoveContentFolderForUploading() {
            string tempFolderPath = Path.Combine(saveFilesPath, "Temp");
            if (Directory.Exists(tempFolderPath)) {

                string[] files = Directory.GetFiles(tempFolderPath);

                foreach (var file in files) {
                    File.Delete(file);
                }

                Directory.Delete(tempFolderPath);
            }
        }

        /// <summary>
        /// Matches the screenshot by exact file name; a missing folder or no match does nothing.
        /// </summary>
        public static void DeleteBlueprintScreenshot(string blueprintName) {
            if (!Directory.Exists(BlueprintScreenshotMaker.saveFilesPath)) {
                return;
            }

            string[] files = Directory.GetFiles(BlueprintScreenshotMaker.saveFilesPath);
            string blueprintScreenshotName = blueprintName + BlueprintScreenshotMaker.screenshotFileExtension;


            foreach (var file in files) {
                if (Path.GetFileName(file) == blueprintScreenshotName) {
                    File.Delete(file);
                    Debug.Log("Screenshot " + blueprintScreenshotName + " deleted");
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the screenshot within its folder to the new name; if there is no match, nothing
        /// changes.
        /// </summary>
        public static void RenameBlueprintScreenshot(string previousBlueprintName, string newBlueprintName) {
            string[] files = Directory.GetFiles(BlueprintScreenshotMaker.saveFilesPath);
            string blueprintScreenshotName = previousBlueprintName + BlueprintScreenshotMaker.screenshotFileExtension;

            foreach (var file in files) {
                if (Path.GetFileName(file) == blueprintScreenshotName) {
                    string newName = Path.Combine(Path.GetDirectoryName(file), newBlueprintName + BlueprintScreenshotMaker.screenshotFileExtension);
                    File.Move(file, newName);
                    break;
                }
            }
        }
    }
}
