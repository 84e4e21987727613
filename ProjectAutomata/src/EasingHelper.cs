/*
 * Maps normalized progress to eased progress. Ease clamps t to 0..1, looks up the function for the
 * ease type and scales its output from x to y. Any ease type not listed falls back to linear. Each
 * function is meant for t in 0..1 and returns 0 at t 0 and 1 at t 1. The elastic variants swing
 * outside that range in between.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public static class EasingHelper
    {
        private const float HalfPi = Mathf.PI / 2f;

        public static float Ease(EaseType easeType, float x, float y, float t)
        {
            t = Mathf.Clamp01(t);
            // Example: QuadraticEaseIn from 10 to 20 at t 0.5 gives 10 + 10 * 0.25 = 12.5.
            return x + (y - x) * GetEaseFunc(easeType)(t);
        }

        public static Func<float, float> GetEaseFunc(EaseType easeType)
        {
            switch (easeType)
            {
                case EaseType.QuadraticEaseIn:
                    return QuadraticEaseIn;

                case EaseType.QuadraticEaseOut:
                    return QuadraticEaseOut;

                case EaseType.QuadraticEaseInOut:
                    return QuadraticEaseInOut;

                case EaseType.QuarticEaseIn:
                    return QuarticEaseIn;

                case EaseType.QuarticEaseOut:
                    return QuarticEaseOut;

                case EaseType.QuarticEaseInOut:
                    return QuarticEaseInOut;

                case EaseType.ElasticEaseIn:
                    return ElasticEaseIn;

                case EaseType.ElasticEaseOut:
                    return ElasticEaseOut;

                case EaseType.ElasticEaseInOut:
                    return ElasticEaseInOut;
            }

            // Return linear by default
            return LinearEase;
        }

        public static float LinearEase(float t)
        {
            return t;
        }

        public static float QuadraticEaseIn(float t)
        {
            return t * t;
        }

        public static float QuadraticEaseOut(float t)
        {
            // Equals 2t − t², so t 0.5 gives 0.75.
            return -(t * (t - 2));
        }

        public static float QuadraticEaseInOut(float t)
        {
            // Both halves give 0.5 at t 0.5; t 0.75 gives −1.125 + 3 − 1 = 0.875.
            return (t < 0.5f) ? 2 * t * t : -2 * t * t + 4 * t - 1;
        }

        public static float QuarticEaseIn(float t)
        {
            return t * t * t * t;
        }

        public static float QuarticEaseOut(float t)
        {
            var u = t - 1;
            // With u = t − 1 this equals 1 − (t − 1)⁴, so t 0.5 gives 0.9375.
            return u * u * u * (1 - t) + 1;
        }

        public static float QuarticEaseInOut(float t)
        {
            if (t < 0.5f)
                return 8 * t * t * t * t;

            var u = t - 1;
            // Mirrors the first half; at t 0.5 both branches give 0.5.
            return -8 * (u) * u * u * u + 1;
        }

        public static float ElasticEaseIn(float t)
        {
            // At t 1 the sine is sin(6.5π) = 1 and the power is 1, giving 1; near 0 the power
            // shrinks the oscillation toward 0.
            return Mathf.Sin(13 * HalfPi * t) * Mathf.Pow(2, 10 * (t - 1));
        }

        public static float ElasticEaseOut(float t)
        {
            // At t 0 the sine is −1, giving 0; at t 1 the sine of −13π is 0, giving 1.
            return Mathf.Sin(-13 * HalfPi * (t + 1)) * Mathf.Pow(2, -10 * t) + 1;
        }

        public static float ElasticEaseInOut(float t)
        {
            // Runs the elastic ease-in on the first half and the ease-out on the second, each
            // squeezed into half the time and half the range.
            return (t < 0.5f)
                   ? 0.5f * Mathf.Sin(13 * HalfPi * (2 * t)) * Mathf.Pow(2, 10 * ((2 * t) - 1))
                   : 0.5f * (Mathf.Sin(-13 * HalfPi * ((2 * t - 1) + 1)) * Mathf.Pow(2, -10 * (2 * t - 1)) + 2);
        }
    }
}
