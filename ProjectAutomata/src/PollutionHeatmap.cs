/*
 * Declares the settings for a pollution heatmap effect that the post-processing stack runs after
 * the rest of the stack. The effect is listed under the menu path in the attribute and is allowed
 * in the scene view. Each field is a post-processing parameter, so volumes can override it, and
 * PollutionHeatmapRenderer renders with these values.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    // A new ScriptableObject containing the settings for PollutionHeatmapRenderer
    [Serializable]
    [PostProcess(typeof(PollutionHeatmapRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Pollution Heatmap", allowInSceneView: true)]
    public class PollutionHeatmap : PostProcessEffectSettings
    {
        [Tooltip("Is Pollution Heatmap Visible.")]
        public BoolParameter debug = new BoolParameter();

        [Tooltip("Is Pollution Heatmap Visible.")]
        public BoolParameter visible = new BoolParameter();

        [Tooltip("Heatmap colors representing pollution amount. 0 is up most left and 1 is up most right.")]
        public GradientParameter pollutionHeatmapColors = new GradientParameter();
        
        [Tooltip("Heatmap colors representing cleanup amount. 0 is up most left and 1 is up most right.")]
        public GradientParameter cleanupHeatmapColors = new GradientParameter();
        
        /// <summary>
        /// The scale and contrast parameters all default to 1 until a volume overrides them.
        /// </summary>
        [Tooltip("How much should pollution amount be scaled.")]
        public FloatParameter pollutionScale = new FloatParameter {value = 1};
        
        [Tooltip("How much should pollution rate be scaled.")]
        public FloatParameter pollutionRateScale = new FloatParameter {value = 1};
        
        [Tooltip("How much should cleanup amount be scaled.")]
        public FloatParameter cleanningScale = new FloatParameter {value = 1};
        
        [Tooltip("How much should ground cleanup amount be scaled.")]
        public FloatParameter cleanningScaleGround = new FloatParameter {value = 1};

        [Tooltip("The contrast of the cleanup amount.")]
        public FloatParameter cleanupContrast = new FloatParameter {value = 1};
        
        [Tooltip("Use point filtering on the heatmap.")]
        public BoolParameter pointFiltering = new BoolParameter();
        
        /// <summary>
        /// Defaults are half background brightness, 0.8 heatmap opacity and full effect opacity.
        /// </summary>
        [Tooltip("The brightness of the game scene."), Range(0,2)]
        public FloatParameter backgroundBrightness = new FloatParameter() { value = 0.5f };
        
        [Tooltip("The opacity of the heatmap. This value controls the blending of the heatmap and the game scene."), Range(0,2)]
        public FloatParameter heatmapOpacity = new FloatParameter() { value = 0.8f };

        [Tooltip("The opacity of the whole effect."), Range(0, 1)]
        public FloatParameter effectOpacity = new FloatParameter() { value = 1 };

        /// <summary>
        /// Rendering needs both the base check and visible, so setting debug alone does not enable
        /// the effect. Since visible defaults to false, the heatmap stays off until a volume turns
        /// it on.
        /// </summary>
        public override bool IsEnabledAndSupported(PostProcessRenderContext context) => base.IsEnabledAndSupported(context) && visible.value;
    }
}
