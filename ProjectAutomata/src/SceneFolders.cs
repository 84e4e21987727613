/*
 * Finds or creates named GameObjects used as scene folders, at the root or under a given parent,
 * and caches their transforms by name. Root names share one cache, and each parent gets its own
 * cache, created on first use.
 */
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
            // The parent-specific cache is chosen here and used for the lookups below.
            var folderCache = SceneFolders.folderCache;

            if (parent != null)
            {
                if (!SceneFolders.childFolderCache.TryGetValue(parent, out folderCache))
                {
                    folderCache = new Dictionary<string, Transform>();
                    SceneFolders.childFolderCache.Add(parent, folderCache);
                }
            }

            if (!folderCache.TryGetValue(name, out result))
            {
                // Under a parent, only that parent's children are searched by name; at the root,
                // GameObject.Find searches active objects across the scene.
                Transform existing = parent != null ? parent.Find(name) : null;
                GameObject folderObject = parent != null ? (existing != null ? existing.gameObject : null) : GameObject.Find(name);
                if (folderObject == null)
                {
                    // A new folder sits at the origin with no rotation; SetParent with null leaves
                    // it at the root.
                    folderObject = new GameObject(name);
                    result = folderObject.transform;
                    result.position = Vector3.zero;
                    result.rotation = Quaternion.identity;
                    result.SetParent(parent);
                }
                else
                {
                    result = folderObject.transform;
                }
                folderCache.Add(name, result);
            }

            // In Unity, a cached transform whose object was destroyed compares equal to null, so
            // the stale entry is dropped and the lookup runs again, finding or creating a new
            // folder.
            if (result == null)
            {
                folderCache.Remove(name);
                result = GetFolder(name, parent);
            }
            
            return result;
        }
    }
}
