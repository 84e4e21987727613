/*
 * Provides a CPU-only pollution strategy that stores pollution in the red channel of a world-sized
 * Texture2D. When the world is ready it allocates a native pixel array and regenerates the texture
 * from layered noise, unless noise is off and a matching preset texture is given. Each
 * UpdatePollution call can scroll the noise and regenerate. It then paints registered cleaner and
 * polluter tiles with fixed colours, polluters last so they win on shared tiles. Cleaning queries
 * return zero, and the rates, amounts and spreads passed when registering are ignored; only tile
 * coordinates are kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Try to make temp/pollution simulation without compute shader for editability for 2nd intern.
    /// </summary>
    public class DummyPollutionStrategy : PollutionStrategyBase
    {
        /// <summary>
        /// Filled only by GenerateTexure, so it does not show WritePollution edits or painted
        /// tiles.
        /// </summary>
        public override Unity.Collections.NativeArray<Color32> nativeData => _pixels;

        //UI Parameters
        [Header("Noise Parameters")]
        [Range(1, 20)]
        public int noiseOctaves;
        [Range(0, 10)]
        public float noisePersistance;
        [Range(-0.5f,0.5f)]
        public float colorOffset = 0.0f;
        [Range(0.1f,1f)]
        public float colorRange = 1.0f;
        /// <summary>
        /// Number of quantisation levels in GenerateTexure; 255 leaves the values unchanged.
        /// </summary>
        [Range(2,255)]
        public int colors = 255;
        public Vector2 noiseDirection = Vector2.up;
        
        public bool generateNoise;
        public Texture2D pollutionTexture;
        public Color cleanerColor;
        public Color polluterColor;

        #region Private behaviour variables
        private PerlinNoise _noise = new PerlinNoise();

        private Vector2 _noiseOffset = Vector2.zero;

        // cache the native array for direct data access
        private Unity.Collections.NativeArray<Color32> _pixels;

        // possibly used for debugging
        private Material _debugMaterial;

        private List<Vector2Int> _polluterTiles = new List<Vector2Int>();

        private List<Vector2Int> _cleanerTiles = new List<Vector2Int>();
        #endregion

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            _pixels = new Unity.Collections.NativeArray<Color32>(World.SizeIndex, Unity.Collections.Allocator.Persistent);

            // NOTE: If someone wants to hack around with a pre-set pollution texture, the noise could be disabled
            if (generateNoise || pollutionTexture == null || pollutionTexture.width != World.Size || pollutionTexture.height != World.Size)
            {
                Debug.LogWarning("Warning pollution texture doesn't fit to world or is not preset. Creating new texture");

                pollutionTexture = new Texture2D(World.Size, World.Size, TextureFormat.RGBA32, false);
                pollutionTexture.filterMode = FilterMode.Bilinear;
                GenerateTexure();
            }
            base.OnWorldBecameReady(isLoadedFromSavegame);
        }

        public override float GetPollution(int x, int y)
        {
            // Reads the CPU texture, so the value is the stored red channel in 0 to 1.
            return pollutionTexture.GetPixel(x, y).r;
        }

        public override void WritePollution(Vector2Int center, float amount, int radius)
        {
            // Offsets run from -radius to radius-1 and are then limited to distance below radius;
            // for radius 2 the offsets are -2 to 1.
            for (int i = -radius; i < radius; i++)
            {
                for (int j = -radius; j < radius; j++)
                {
                    Vector2Int coord = center + new Vector2Int(i, j);
                    if (Tile.IsValid(coord.x, coord.y))
                    {
                        if (Vector2Int.Distance(coord, center) < radius)
                        {
                            Color pixel = pollutionTexture.GetPixel(coord.x, coord.y);
                            // Added to the red channel only; an RGBA32 texture clamps the stored
                            // value to 0 to 1.
                            pixel.r += amount;

                            pollutionTexture.SetPixel(coord.x, coord.y, pixel);
                        }
                    }
                }
            }
            // A single Apply after the loops uploads all changed pixels at once.
            pollutionTexture.Apply();
        }

        public override Texture GetTexture()
        {
            return pollutionTexture;
        }

        public override void RegisterPolluter(List<Vector2Int> coords, float rate)
        {
            _polluterTiles.AddRange(coords);
        }

        public override void RegisterCleaner(List<Vector2Int> coords, float spread, float rate, PollutionManager.Terrain terrain)
        {
            _cleanerTiles.AddRange(coords);
        }

        public override void RemovePolluter(List<Vector2Int> list)
        {
            // Removes every occurrence, including duplicates from repeated registration.
            _polluterTiles.RemoveAll((Vector2Int v) => { return list.Contains(v); });
        }

        public override void RemoveCleaner(List<Vector2Int> affectedTiles, float amount, PollutionManager.Terrain terrain)
        {
            _cleanerTiles.RemoveAll((Vector2Int v) => { return affectedTiles.Contains(v); });
        }

        public override void RegisterCleanerSingleTile(Vector2Int coord, float amount)
        {
            _cleanerTiles.Add(coord);
        }

        public override void RemoveOneTileCleaner(Vector2Int coord, float amount)
        {
            // Removes only the first occurrence, so a tile registered twice is still painted.
            _cleanerTiles.Remove(coord);
        }


        public override void UpdateCleaning(GameDate gd)
        {
        }

        public override void UpdatePollution(GameDate gd)
        {
            // The _pixels check keeps regeneration from running before OnWorldBecameReady has
            // allocated the array.
            if (generateNoise && pollutionTexture != null && _pixels.IsCreated)
            {
                // Shifting the noise offset by noiseDirection on each update makes the regenerated
                // pattern drift.
                _noise.offset += noiseDirection;
                GenerateTexure();
            }

            foreach (var entry in _cleanerTiles)
            {
                pollutionTexture.SetPixel(entry.x, entry.y, cleanerColor);
            }

            foreach (var entry in _polluterTiles)
            {
                pollutionTexture.SetPixel(entry.x, entry.y, polluterColor);
            }

            pollutionTexture.Apply();
        }

        public override void Cleanup()
        {

        }

        public override float GetPassiveCleaning(int x, int y)
        {
            return 0.0f;
        }

        public override float GetCleaning(int x, int y)
        {
            return 0.0f;
        }

        private void GenerateTexure()
        {
            // Integer division: colors 4 gives steps 63 and colors 255 gives steps 1.
            var steps = 255 / colors;

            for (int i = 0; i < pollutionTexture.width; i++)
            {
                for (int j = 0; j < pollutionTexture.height; j++)
                {
                    // Noise is sampled at coordinates normalised to 0 to 1, shifted by colorOffset
                    // and clamped.
                    float value = Mathf.Clamp01(colorOffset + _noise.Sample((float)i / pollutionTexture.width, (float)j / pollutionTexture.height, noiseOctaves, noisePersistance));
                    // Stretches a window of width colorRange centred on 0.5 to 0 to 255; with
                    // colorRange 0.5, value 0.6 maps to 0.7, which is 178.
                    byte byteValue = (byte)(Mathf.InverseLerp(0.5f - colorRange * 0.5f, 0.5f + colorRange * 0.5f, value) * 255);
                    // Integer quantisation: with steps 63, 200 / 63 = 3, then 3 × 62 = 186.
                    byteValue = (byte)((byteValue / Mathf.Max(1, steps)) * Mathf.Max(steps - 1, 1));
                    Color32 color = new Color32(byteValue, byteValue, byteValue, byteValue);

                    // Row-major with j as the row, matching the texture's pixel order.
                    _pixels[j * pollutionTexture.width + i] = color;
                    pollutionTexture.SetPixel(i, j, color);
                }
            }

            pollutionTexture.Apply();
        }

        public override void SetTrafficData(Unity.Collections.NativeArray<float> trafficData)
        {
        }
    }
}
