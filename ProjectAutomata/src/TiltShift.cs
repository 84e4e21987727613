/*
 * Holds the tunable values for a tilt-shift blur applied after the post-processing stack.
 * TiltShiftRenderer reads them every frame to place the focus, scale the blur by camera zoom and
 * add noise.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [Serializable]
    [PostProcess(typeof(TiltShiftRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/TiltShift")]
    public class TiltShift : PostProcessEffectSettings
    {
        [Tooltip("The size and quality of the blur. The higher this value the more costly but with higher quality.")]
        public FloatParameter kernelSize = new FloatParameter
        {
            value = 10f
        };

        [Tooltip("The blur distance dependent on camera zoom.")]
        public AnimationCurveParameter blurDistance = new AnimationCurveParameter();

        [Tooltip("The global multiplier of blur distance. Not dependent on zoom level.")]
        public FloatParameter blurDistanceMultiplier = new FloatParameter
        {
            value = 1f
        };

        [Range(0, 1)]
        [Tooltip("How much far should the tilt shift focus follow the mouse pointer. 0 means static focus and 1 means focus is always on mouse pointer.")]
        public FloatParameter mouseControlAmount = new FloatParameter
        {
            value = 0.5f
        };
        
        [Tooltip("How much noise should there be in the blur to mask quality loss.")]
        public FloatParameter noiseAmount = new FloatParameter
        {
            value = 6
        };

        /// <summary>
        /// A kernel size of zero or less switches the effect off even when it is enabled.
        /// </summary>
        public override bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return base.IsEnabledAndSupported(context) && kernelSize.value > 0;
        }
    }
}
