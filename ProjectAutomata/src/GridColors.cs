/*
 * Builds a world-sized terrain tint texture from seeded Perlin noise when the world becomes ready.
 * It publishes that texture and the world size as global shader values. The noise offset comes
 * from a System.Random seeded with the world seed, so the same world gives the same texture. Each
 * pixel either takes one of the terrain colors in equal bands or becomes a grey between minValue
 * and maxValue.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class GridColors : MonoBehaviour, IWorldReadyListener
    {
        private static readonly int globalTerrainColorTex = Shader.PropertyToID("_GlobalTerrainColorTex");
        private static readonly int worldSize = Shader.PropertyToID("_WorldSize");

        [Header("Noise")]
        public int octaves = 1;
        public float persistance = 1f;
        public Color[] terrainColors = { Color.white };

        [Header("Smooth Noise")]
        [Tooltip("Does not work with color banding")]
        [Range(0, 1)] public float minValue = 0.7f;
        [Range(0, 1)][Tooltip("Does not work with color banding")] public float maxValue = 1f;

        public Material regionMaterial;
        public bool useColorBanding = false;

        [Header("Banded Noise")]
        [Range(-0.5f, 0.5f)] public float colorShift = 0f;

        public bool keepUpdating = true;
        public float updateTime = 2f;
        private float updateTimer = 0;

        PerlinNoise perlinNoise = new PerlinNoise();

        private Texture2D colorTex;

        public void OnWorldBecameReady(bool isLoadedFromSavegame) 
        {
            // Order matters: the texture is built before UpdateTexture binds it.
            UpdateColors();
            UpdateTexture();
        }

        private void Start()
        {
            updateTimer = updateTime;
        }


        private void UpdateTexture()
        {
            Shader.SetGlobalFloat(worldSize, World.Size);
            Shader.SetGlobalTexture(globalTerrainColorTex, colorTex);
        }

        private void UpdateColors()
        {
            System.Random prng = new System.Random(World.seed);

            perlinNoise.offset = new Vector2Int(prng.Next(0, World.Size), prng.Next(0, World.Size));

            Vector2Int size = new Vector2Int(World.Size, World.Size);


            // Point filtering and clamping give each texel a flat value, with no blending between
            // neighbours and no wrap at the edges.
            colorTex = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false)
            {
                anisoLevel = 0,
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };

            // With 4 colors the band width is 0.25: a value of 0.6 gives floor(2.4) = 2, and 1.0
            // gives 4, which Min clamps to index 3.
            float step = 1f / terrainColors.Length;

            Color[] pixels = new Color[size.x * size.y];

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    // Both coordinates are divided by the width, which matches the height because
                    // the texture is square.
                    float value = Mathf.Clamp01(perlinNoise.Sample(x / (float)size.x, y / (float)size.x, octaves, persistance));

                    // The shift applies in both modes and is clamped back into 0 to 1.
                    value = Mathf.Clamp01(value + colorShift);
                    
                    if (useColorBanding)
                    {
                        int index = Mathf.Min(terrainColors.Length - 1, Mathf.FloorToInt(value / step));
                        
                        // Row-major index, matching the layout SetPixels expects.
                        pixels[x + y * size.x] = terrainColors[index];
                    }
                    else
                    {
                        // Example: minValue 0.7, maxValue 1 and noise 0.5 give a grey of 0.85.
                        value = Mathf.Lerp(minValue, maxValue, value);

                        pixels[x + y * size.x] = new Color(value, value, value);
                    }
                }
            }

            colorTex.SetPixels(pixels);

            // Apply uploads the pixels; without it the GPU texture stays unfilled.
            colorTex.Apply();
        }
    }
}
