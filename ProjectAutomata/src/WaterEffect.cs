/*
 * Keeps a per-tile water tint texture that shaders read as _WaterTintMap. OnWorldPrepared creates
 * it at one texel per tile, filled with white. Tint writes single texels and marks the texture
 * dirty, and Update uploads it at most once per frame.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WaterEffect : ManagerBehaviour<WaterEffect>, IWorldPreparedListener
    {
        private Texture2D waterTint;
        /// <summary>
        /// Lets many Tint calls in a frame share one GPU upload.
        /// </summary>
        private bool waterTintNeedsUpdate;

        /// <summary>
        /// Needs OnWorldPrepared to have run first, since waterTint does not exist before then.
        /// </summary>
        public void Tint(int x, int y, Color color)
        {
            waterTint.SetPixel(x, y, color);
            waterTintNeedsUpdate = true;
        }

        public void Update()
        {
            if (Camera.main != null)
            {
                // Asks the main camera for a depth texture every frame.
                Camera.main.depthTextureMode |= DepthTextureMode.Depth;
            }

            if (waterTintNeedsUpdate)
            {
                // Uploads the changed pixels and rebuilds the mipmaps.
                waterTint.Apply(true);
                waterTintNeedsUpdate = false;
            }
        }

        private void FillTexture(Texture2D tex , Color color)
        {
            // One color per texel, written in a single SetPixels call.
            var arr = new Color[tex.width * tex.height];
            for (var i = 0; i < arr.Length; i++)
            {
                arr[i] = color;
            }
            
            tex.SetPixels(arr);
            tex.Apply();
        }
        
        public void OnWorldPrepared(bool isLoadedFromSavegame)
        {
            // One texel per world tile, RGB with mipmaps; a new world replaces the texture this
            // field refers to.
            waterTint = new Texture2D(World.Size, World.Size, TextureFormat.RGB24, true);
            FillTexture(waterTint , Color.white);
            Shader.SetGlobalTexture("_WaterTintMap", waterTint);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Destroy(waterTint);
        }
    }
}
