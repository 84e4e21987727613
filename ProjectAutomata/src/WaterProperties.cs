/*
 * Settings for the water look, run before transparent objects are drawn: colors for shallow, deep
 * and polluted water, the drape and foam tint, plus foam gradients. WaterPropertiesRenderer sends
 * them to all shaders as globals.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [Serializable]
    [PostProcess(typeof(WaterPropertiesRenderer), PostProcessEvent.BeforeTransparent, "Rise Of Industry/Water Properties")]
    public class WaterProperties : PostProcessEffectSettings
    {
        [Tooltip("Shallow water color.")] public ColorParameter shallowWaterColor = new ColorParameter();

        [Tooltip("Color of deep water.")] public ColorParameter deepWaterColor = new ColorParameter();

        [Tooltip("Color of polluted water.")] public ColorParameter pollutedWaterColor = new ColorParameter();

        /// <summary>
        /// HDR color picker with alpha, so values above 1 are allowed.
        /// </summary>
        [Tooltip("Color of the water drape.")]
        [ColorUsage(true, true)]
        public ColorParameter waterDrapeColor = new ColorParameter {value = Color.white};

        [Tooltip("Tint of the foam.")]
        public ColorParameter foamTint = new ColorParameter {value = Color.white};

        /// <summary>
        /// Baked into row 0 of the foam gradient texture; the polluted gradient below fills row 1.
        /// </summary>
        [Tooltip("Gradient of the foam.")]
        public GradientParameter foamGradient = new GradientParameter {value = new Gradient()};

        [Tooltip("Gradient of the foam when polluted.")]
        public GradientParameter foamGradientPolluted = new GradientParameter {value = new Gradient()};
    }
}
