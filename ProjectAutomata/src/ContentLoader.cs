/*
 * Loads content creation files for a mod in two phases. The expected order is StartLoadingMod,
 * then LoadContent once per file, then FinishLoadingMod. For each file, LoadContent parses the
 * JSON and resolves the entity and model types. It deserializes the model, optionally deregisters
 * the asset it overrides, and validates and constructs the model. It registers every object the
 * model produced with GameData and queues the model together with its raw components.
 * FinishLoadingMod then runs LoadData and LoadComponents on the queued models in queue order, and
 * finally flushes GameData's name-only objects.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json.Linq;

using UnityEngine;

namespace ProjectAutomata {
    [RequireComponent(typeof(ModLoader))]
    public class ContentLoader : MonoBehaviour {
        /// <summary>
        /// Pairs a constructed model with its unparsed "components" array, so that LoadComponents
        /// can run in the second phase.
        /// </summary>
        private struct ContentCreationModel {
            public IContentCreationModel model;
            public JArray components;
        }

        private LazyComponentRef<ModLoader> _modLoader;

        /// <summary>
        /// Mod loader instance of the tree this loaded is in.
        /// </summary>
        public ModLoader modLoader => _modLoader.Get(this);

        /// <summary>
        /// Models queued by LoadContent for the current mod; StartLoadingMod clears them and
        /// FinishLoadingMod consumes them.
        /// </summary>
        private List<ContentCreationModel> contentCreationModels      = new List<ContentCreationModel>();
        /// <summary>
        /// Scratch buffer that Construct fills; it is emptied after each file so that each object
        /// is registered only once.
        /// </summary>
        private List<UnityEngine.Object>   loadedObjects              = new List<UnityEngine.Object>();

        /// <summary>
        /// Every object constructed across all files accumulates here and is serialized so it can
        /// be viewed in the inspector; this class never clears it.
        /// </summary>
        [SerializeField]
        private List<UnityEngine.Object> loadedObjects_Debug = new List<UnityEngine.Object>();

        /// <summary>
        /// Initialize before mod loaded
        /// </summary>
        public void StartLoadingMod() {
            // Only the model queue is reset here; loadedObjects_Debug keeps growing across mods.
            contentCreationModels.Clear();
        }

        public void LoadContent(string path, string folderPath) {
            try {
                var json = JObject.Parse(File.ReadAllText(path));

                // The "type" field may name either an entity type or a content creation model
                // type; the branch below handles both.
                var entityType = ReflectionHelper.GetTypeFast((string) json["type"]);
                if (entityType == null) {
                    Debug.LogError("Entity type in content creation file " + path +
                                   " could not be found! Aborting load!");
                    return;
                }

                Type modelType = null;
                // Example: if "type" names a model class implementing IContentCreationModel, that
                // class is the model and its entity type comes from the registry. Otherwise the
                // registry maps the entity type to its model type.
                if (!typeof(IContentCreationModel).IsAssignableFrom(entityType)) {
                    modelType = ContentCreationModelRegistry.GetModelTypeFor(entityType);

                    if (modelType == null) {
                        Debug.LogError("Content creation model type for content creation file " + path +
                                       " could not be found! Aborting load!");
                        return;
                    }
                }
                else {
                    modelType  = entityType;
                    entityType = ContentCreationModelRegistry.GetEntityTypeForModel(modelType);
                }

                // Newtonsoft deserializes the "object" node into the resolved model type.
                var model = json["object"].ToObject(modelType) as IContentCreationModel;

                // An "override" entry removes the existing asset of this entity type with that
                // name before the new one is constructed, so the new asset takes its place.
                if (json["override"] != null) {
                    var assetName = json["override"].ToString();
                    GameData.instance.DeRegisterAsset(GameData.instance.GetAsset(entityType, assetName));
                }

                // This inner try catches only CCModelException: the file is logged and skipped,
                // and loading continues. Any other exception reaches the outer catch.
                try {
                    model.Validate();

                    // Construct appends the objects it creates to loadedObjects; folderPath is
                    // passed so the model can resolve files relative to the mod folder.
                    model.Construct(new ContentCreationContext(loadedObjects, folderPath));
                    foreach (var obj in loadedObjects) {
                        GameData.instance.RegisterModAsset(obj);
                    }

                    loadedObjects_Debug.AddRange(loadedObjects);
                    // Cleared here so the next file starts with an empty buffer and does not
                    // register these objects again.
                    loadedObjects.Clear();

                    // Components are stored as a JArray, or null when the key is missing, and are
                    // applied only in FinishLoadingMod.
                    contentCreationModels.Add(new ContentCreationModel
                                              {
                                                  model      = model,
                                                  components = json["components"] == null
                                                      ? null
                                                      : (JArray) json["components"]
                                              });
                }
                catch (CCModelException ex) {
                    Debug.LogError($"Object model at path '{path}' is invalid.");
                    Debug.LogException(ex);
                }
            }
            catch (Exception ex) {
                Debug.LogError($"Error parsing content file {path}");
                Debug.LogException(ex);
                // After logging, the exception is rethrown unchanged, so the caller decides
                // whether the mod load fails.
                throw;
            }
        }

        /// <summary>
        /// Finalize after mod loaded
        /// </summary>
        public void FinishLoadingMod() {
            // LoadData runs before LoadComponents for each model, and the models are processed in
            // the order their files were loaded.
            foreach (var content in contentCreationModels) {
                content.model.LoadData();

                if (content.components != null)
                    content.model.LoadComponents(content.components);
            }

            // Runs once, after all queued models have loaded their data and components.
            GameData.instance.FlushNameOnlyObjects();
        }
    }
}
