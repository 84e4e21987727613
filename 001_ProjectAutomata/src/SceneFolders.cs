using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public static class SceneFolders
    {
        private static Dictionary<string, Transform>                        folderCache = new Dictionary<string, Transform>();
        private static Dictionary<Transform, Dictionary<string, Transform>> childFolderCache = new Dictionary<Transform, Dictionary<string, Transform>>();

        public static Transform GetFolder(string name, Transform parent = null)
        {
            Transform result = null;
            // The parent-specific cache is chosen here, but lookups below always use the global
            // name cache.
            var folderCache = SceneFolders.folderCache;

            if (parent != null)
            {
                if (!SceneFolders.childFolderCache.TryGetValue(parent, out folderCache))
                {
                    folderCache = new Dictionary<string, Transform>();
                    SceneFolders.childFolderCache.Add(parent, folderCache);
                }
            }

            if (!SceneFolders.folderCache.TryGetValue(name, out result))
            {
                // An existing object with this name is reused before a new one is created.
                GameObject folderObject = GameObject.Find(name);
                if (folderObject == null)
                {
                    folderObject = new GameObject(name);
                    result = folderObject.transform;
                    result.position = Vector3.zero;
                    result.rotation = Quaternion.identity;
                }
                else
                {
                    result = folderObject.transform;
                }
                SceneFolders.folderCache.Add(name, result);
            }

            // A cached folder that was destroyed compares equal to null, so it is evicted and
            // looked up again.
            if (result == null)
            {
                SceneFolders.folderCache.Remove(name);
                result = GetFolder(name);
            }
            
            return result;
        }
    }
}
