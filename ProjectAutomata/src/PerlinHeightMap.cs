/*
 * Samples Unity's Perlin noise as a height for a tile. It uses a random origin picked in Init and
 * coordinates centred on the middle of the world, scaled by distance / 100. Init must run before
 * Get, once World.Size is known.
 */
using UnityEngine;

namespace ProjectAutomata {
    [System.Serializable]
    public class PerlinHeightMap {
        public float Get(int index) {
            return Get(index % World.Size, index / World.Size);
        }

        public float Get(int x, int y) {
            // Example: with distance 15, moving one tile moves the sample point by 0.15.
            return Mathf.PerlinNoise(ox + (x - dx) / 100f * distance, oy + (y - dy) / 100f * distance);
        }

        [Tooltip("The higher, the bigger are the terrain features (zoom)")]
        public float distance = 15.0f;
        
        [Tooltip("Specify an offset to the noise generated (map pan)")]
        public Vector2 offset;

        [Tooltip("Set this to not 0 to specify an overridden seed. Leave it at 0 for random seed.")]
        public int seed;
        
        private float ox, oy;
        private float dx, dy;
        private float[] data;

        public void Init() {
            var state = Random.state;
            // When a fixed seed is applied, the caller's random state is restored afterwards, so
            // seeding here does not change later random draws.
            if (seed != 0) Random.InitState(seed);

            ox = Random.Range(0f, 100000f) + offset.x;
            oy = Random.Range(0f, 100000f) + offset.y;
            dx = World.Size / 2;
            dy = World.Size / 2;

            if(seed != 0) { Random.state = state; }
        }
    }
}
