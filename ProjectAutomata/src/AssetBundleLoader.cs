/*
 * Loads a Unity asset bundle from disk and adds every asset in it to the caller's list. Asset
 * names are registered as they go, so an asset whose name is already taken is skipped and logged
 * as an error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "bundle")]
    public class AssetBundleLoader : IAssetLoader
    {
        /// <summary>
        /// Maps each asset name to the bundle it came from. The map lives as long as this loader
        /// instance, so name collisions are caught between bundles as well as inside one bundle.
        /// </summary>
        private Dictionary<string, AssetBundle> bundleObjectMapping = new Dictionary<string, AssetBundle>();

        public void Load(string file, List<Object> loadedAssets)
        {
            var bundle = AssetBundle.LoadFromFile(file);
            foreach (var asset in bundle.LoadAllAssets())
            {
                AssetBundle duplicateBundle = null;
                if (bundleObjectMapping.TryGetValue(asset.name, out duplicateBundle))
                {
                    Debug.LogError("Asset bundle asset name conflict! Conflicting asset: " + asset + ", in bundle " + bundle.name + ", colliding with bundle: " + duplicateBundle.name + " skipping asset registration!");
                }
                else
                {
                    bundleObjectMapping.Add(asset.name, bundle);
                    loadedAssets.Add(asset);
                }
            }
        }
    }
}
