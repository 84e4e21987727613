/*
 * Creates a WorldData asset named after the file and fills it through WorldDataSerializer. If
 * filling throws, the error is logged with the world's name and the partly built asset is
 * destroyed instead of added.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding="world")]
    public class WorldDataLoader : IAssetLoader
    {
        public void Load(string file, List<Object> loadedAssets)
        {
            var world = ScriptableObject.CreateInstance<WorldData>();
            try
            {
                // The name is set before Populate so the error message can report it.
                world.name = System.IO.Path.GetFileNameWithoutExtension(file);
                WorldDataSerializer.Populate(file, world);
                loadedAssets.Add(world);
            }
            catch(System.Exception e)
            {
                Debug.LogError("There was a problem while loading world data with id: " + world.name);
                Debug.LogException(e);
                Object.Destroy(world);
            }
        }
    }
}
