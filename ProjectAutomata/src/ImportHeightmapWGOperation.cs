/*
 * Loads a grayscale texture by name and turns it into edge heights around base level 12, setting
 * every tile's biome to grass. With no texture name set it does nothing. It records on the
 * blackboard whether a texture was obtained, and HeightmapImported lets the base land and
 * coastline operations skip their own generation.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Import Heightmap")]
    public class ImportHeightmapWGOperation : WGOperation
    {
        public GeneralLocalizations localizations;
        public string textureName;
        public int maxHeight;
        public int waterLevel;
        private byte[,] _heightMap;

        public const string HEIGHTMAP_IMPORTED_BLACKBOARD_ID = "HEIGHTMAP_IMPORTED_BLACKBOARD_ID";

        public override WGResult Execute(WGBlackboard blackboard)
        {
            if (string.IsNullOrEmpty(textureName))
            {
                return WGResult.Success();
            }
            
            Texture2D texture;
            try
            {
                texture = blackboard.textureMapImporter.LoadTexture(textureName);
            }
            catch (Exception e)
            {
                return WGResult.Fail($"Could not load texture with name {textureName} because '{e.Message}'");
            }


            // Uses Unity's object-to-bool conversion, which gives false for a missing object.
            blackboard[HEIGHTMAP_IMPORTED_BLACKBOARD_ID] = (bool) texture;

            _heightMap = new byte[World.Size, World.Size];
            for (var i = 0; i < World.Size; i++)
            {
                for (var j = 0; j < World.Size; j++)
                {
                    // Samples at (j / Size, i / Size), so the texture is stretched over the whole
                    // world whatever its resolution.
                    var col = texture.GetPixelBilinear((float) j / World.Size, (float) i / World.Size);
                    // For example, grayscale 0.5 gives 127.5. With waterLevel 100 and maxHeight 20
                    // that is 27.5 / 255 * 20 ≈ 2.16, so the height is 12 + 2 = 14. Gray darker
                    // than waterLevel / 255 falls below 12.
                    var height = (col.grayscale * 255 - waterLevel) / 255 * maxHeight;

                    _heightMap[j, i] = (byte) (12 + Mathf.RoundToInt(height));
                    
                }
            }

            for (var i = 0; i < World.Size; i++)
            {
                for (var j = 0; j < World.Size; j++)
                {
                    world.height.SetEdgeHeight(j, i, _heightMap[j, i]);
                }
            }
            for (var i = 0; i < World.SizeIndex; i++)
            {
                world.biomes.biomes[i] = Biome.GRASS;
            }

            return WGResult.Success();
        }


        public static bool HeightmapImported(WGBlackboard blackboard)
        {
            // A missing key counts as not imported.
            return blackboard.TryGetValue(HEIGHTMAP_IMPORTED_BLACKBOARD_ID, out bool isImported) && isImported;
        }
    }
}
