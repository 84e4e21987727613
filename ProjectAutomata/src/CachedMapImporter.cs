/*
 * Caches textures loaded through the base importer by name, so repeated requests for one name
 * return the same Texture2D. Dispose destroys every cached texture and empties the cache, after
 * which later loads create fresh ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class CachedMapImporter : TextureMapImporter, IDisposable
    {
        private readonly Dictionary<string, Texture2D> loadedTextures = new Dictionary<string, Texture2D>();

        public override Texture2D LoadTexture(string textureName)
        {
            if (string.IsNullOrEmpty(textureName))
                throw new Exception("Texture name is null");

            if (loadedTextures.TryGetValue(textureName, out var t))
            {
                return t;
            }
            // Only a cache miss reaches the base loader, and its result is stored under the same
            // name.
            t = base.LoadTexture(textureName);
            loadedTextures.Add(textureName, t);
            return t;
        }

        public void Dispose()
        {
            foreach(var tex in loadedTextures)
            {
                UnityEngine.Object.Destroy(tex.Value);
            }
            loadedTextures.Clear();
        }
    }
}
