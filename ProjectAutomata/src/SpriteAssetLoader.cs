/*
 * Creates a sprite from a JSON description and names it after the file. The description names a
 * texture already in the mod loader's asset store, a pixel rectangle within it and a pivot.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding="sprite", order=1000)]
    public class SpriteAssetLoader : IAssetLoader
    {
        private class SpriteAssetModel
        {
            public string textureName;
            public Vector2 rectPos;
            public Vector2 rectSize;
            public Vector2 pivot;
        }
    
        public void Load(string file, List<Object> loadedAssets)
        {
            SpriteAssetModel model = JsonConvert.DeserializeObject<SpriteAssetModel>(File.ReadAllText(file));

            // For example, rectPos (0,0) with rectSize (64,32) cuts the 64×32 block at the
            // texture's lower-left corner. A pivot of (0.5,0.5) centres the sprite on that
            // rectangle.
            Sprite sprite = Sprite.Create(
                CachedManagerBehaviour<ModLoader>.instance.assets.
                    GetObject<Texture2D>(model.textureName),
                new Rect(model.rectPos, model.rectSize),
                model.pivot
            );
            sprite.name = System.IO.Path.GetFileNameWithoutExtension(file);

            loadedAssets.Add(sprite);
        }
    }
}
