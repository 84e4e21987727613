/*
 * Reads a JSON file listing audio event names with weights and builds a CompositeAudioEvent from
 * them. Each name is resolved to an AudioEvent through the mod loader's asset store. The attribute
 * gives this loader an order value of 1100, against 1000 for the .sae loader.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "cae", order = 1100)]
    public class CompositeAudioEventLoader : IAssetLoader
    {
        private class AssetModel
        {
            public CompositeEntry[] events;

            [System.Serializable] 
            public struct CompositeEntry
            {
                public string Event;
                public float Weight;

                /// <summary>
                /// Converts one JSON entry. A null or empty Event name resolves to a null event
                /// instead of triggering a lookup.
                /// </summary>
                public CompositeAudioEvent.CompositeEntry Get()
                {
                    return new CompositeAudioEvent.CompositeEntry()
                    {
                        Event = ContentCreationUtil.ResolveAsset<AudioEvent>(Event),
                        Weight = Weight
                    };
                }
            }
        }
    
        public void Load(string file, List<Object> loadedAssets)
        {
            AssetModel assetModel = JsonConvert.DeserializeObject<AssetModel>(File.ReadAllText(file));
        
            CompositeAudioEvent audioEvent = ScriptableObject.CreateInstance<CompositeAudioEvent>();
            // The JSON must contain an "events" array. Without it, events stays null and Select
            // throws.
            audioEvent.Entries = assetModel.events.Select(e => e.Get()).ToArray();
            
            loadedAssets.Add(audioEvent);
        }
    }
}
