/*
 * Serializable octave-noise settings; FormerlySerializedAs lets amplitude load data that was
 * stored under the name height.
 */
using UnityEngine.Serialization;

namespace ProjectAutomata {
    [System.Serializable]
    public class NoiseParameters {
        public int octaves;
        [FormerlySerializedAs("height")] public float amplitude;
        public float frequency;
        public float lacunarity;
        public float persistence;
        public float exponent;
    }
}
