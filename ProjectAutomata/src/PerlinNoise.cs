/*
 * Sums several octaves of Unity's Perlin noise, doubling frequency and scaling amplitude by
 * persistance each time. It then divides by the summed amplitudes, giving a weighted average.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PerlinNoise
    {
        public Vector2 offset = Vector2.zero;

        public float Sample(float x, float y, int octaves, float persistance)
        {
            float total = 0;
            float frequency = 1;
            float amplitude = 1;
            float maxValue = 0;

            for(var i = 0; i < octaves; i++)
            {
                total += Mathf.PerlinNoise((x + offset.x) * frequency, (y + offset.y) * frequency) * amplitude;
                maxValue += amplitude;
                amplitude *= persistance;
                frequency *= 2;
            }

            // Example: 2 octaves with persistance 0.5 give maxValue 1.5.
            return total/maxValue;
        }
    }
}
