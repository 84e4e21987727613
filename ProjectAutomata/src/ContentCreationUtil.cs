/*
 * Turns asset names written in content files into Unity objects, looked up in either the game's
 * built-in data or the mod loader's asset store. It can also place a visualization prefab under a
 * logical object. The Resolve methods return null for null or empty names instead of looking them
 * up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public static class ContentCreationUtil
    {
        public static IEnumerable<T> ResolveGameDataAssets<T>(string[] assets) where T : Object
        {
            // A null array yields an empty sequence. Select is lazy, so each lookup runs only when
            // the result is enumerated.
            return assets?.Select(a => ResolveGameDataAsset<T>(a)) ?? new T[0];
        }

        public static T ResolveGameDataAsset<T>(string asset) where T : Object
        {
            return string.IsNullOrEmpty(asset) ? null : GameData.instance.GetAsset<T>(asset);
        }
        
        public static IEnumerable<T> ResolveAssets<T>(string[] assets) where T : Object
        {
            return assets?.Select(a => ResolveAsset<T>(a)) ?? new T[0];
        }

        public static T ResolveAsset<T>(string asset) where T : Object
        {
            return string.IsNullOrEmpty(asset) ? null : CachedManagerBehaviour<ModLoader>.instance.assets.GetObject<T>(asset);
        }

        /// <summary>
        /// Unlike the Resolve methods, this does no null-or-empty check before the lookup.
        /// </summary>
        public static bool HasAsset<T>(string asset) where T : Object
        {
            return CachedManagerBehaviour<ModLoader>.instance.assets.HasObject<T>(asset);
        }
        
        public static bool HasAsset(string asset)
        {
            return CachedManagerBehaviour<ModLoader>.instance.assets.HasObject(asset);
        }

        public static void AddVisualization(string visualization, GameObject logicalObject)
        {
            // The copy is parented after instantiation, and its local pose is then zeroed. It
            // therefore sits exactly on the logical object's origin, whatever pose the prefab was
            // saved with.
            var go = Object.Instantiate(ResolveAsset<GameObject>(visualization));
            go.transform.parent = logicalObject.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
        }
    }
}
