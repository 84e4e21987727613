/*
 * Builds a SimpleAudioEvent from a JSON file holding clip names plus volume and pitch ranges.
 * Clips are resolved by name from the mod loader's asset store, so the named clips have to be
 * there when this file loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "sae", order = 1000)]
    public class SimpleAudioEventLoader : IAssetLoader
    {
        private class AssetModel
        {
            public string[] clips;
            public RangedFloat volume;
            public RangedFloat pitch;
        }
    
        public void Load(string file, List<Object> loadedAssets)
        {
            AssetModel assetModel = JsonConvert.DeserializeObject<AssetModel>(File.ReadAllText(file));
        
            SimpleAudioEvent audioEvent = ScriptableObject.CreateInstance<SimpleAudioEvent>();
            // A missing "clips" array gives an empty clip array. An empty name becomes a null
            // entry.
            audioEvent.clips = ContentCreationUtil.ResolveAssets<AudioClip>(assetModel.clips).ToArray();
            audioEvent.volume = assetModel.volume;
            audioEvent.pitch = assetModel.pitch;
            
            loadedAssets.Add(audioEvent);
        }
    }
}
