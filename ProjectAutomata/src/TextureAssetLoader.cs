/*
 * Two loaders, one for .jpg and one for .png, with the same body. Each creates an empty texture,
 * fills it from the file's bytes with LoadImage and names it after the file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding="jpg")]
    public class TextureJpgAssetLoader : IAssetLoader
    {
        public void Load(string file, List<Object> loadedAssets)
        {
            // The 0×0 size does not matter, because LoadImage resizes the texture to the decoded
            // image.
            var tex = new Texture2D(0, 0);
            Load(file, tex);
            tex.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(tex);
        }
    
        /// <summary>
        /// Lets a caller load a file's pixels into a texture it already holds.
        /// </summary>
        public void Load(string file, Texture2D into)
        {
            into.LoadImage(File.ReadAllBytes(file));
        }
    }
    
    [AssetLoader(fileEnding="png")]
    public class TexturePNGAssetLoader : IAssetLoader
    {
        public void Load(string file, List<Object> loadedAssets)
        {
            var tex = new Texture2D(0, 0);
            Load(file, tex);
            tex.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(tex);
        }
    
        public void Load(string file, Texture2D into)
        {
            into.LoadImage(File.ReadAllBytes(file));
        }
    }
}
