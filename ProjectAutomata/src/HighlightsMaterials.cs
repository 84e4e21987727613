/*
 * Defines a highlight post-processing effect: Highlights holds the volume settings, and
 * HighlightsRenderer applies them after the post-processing stack. On each render, the outline
 * settings go to the Hidden/Highlights shader's property sheet. Several color multipliers are
 * published as global shader colors for other materials. The source image is then drawn to the
 * destination through pass 0 of that shader.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    /// <summary>
    /// Registers HighlightsRenderer for these settings, runs it after the rest of the stack, lists
    /// it under the given menu name, and also allows it in the scene view.
    /// </summary>
    [Serializable]
    [PostProcess(typeof(HighlightsRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Highlights", true)]
    public class Highlights : PostProcessEffectSettings
    {
        [Range(0f, 1f), Tooltip("How much is highlight fading affected by distance")]
        public FloatParameter distanceFadeMultiply = new FloatParameter
        {
            value = 1f
        };

        [Range(0f, 1f), Tooltip("How opaque is the highlight outline.")]
        public FloatParameter opacity = new FloatParameter
        {
            value = 1f
        };

        [Tooltip("Global outline size.")] public FloatParameter outlineSize = new FloatParameter
        {
            value = 1f
        };

        [ColorUsage(true, true), Tooltip("Global highlight color multiply.")]
        public ColorParameter outlineColorMultiply = new ColorParameter
        {
            value = Color.white
        };

        [ColorUsage(true, true),
         Tooltip("Building Demolish and colorpicker color multiplier.")]
        public ColorParameter demolishColorMultiply = new ColorParameter
        {
            value = Color.white
        };

        [ColorUsage(false, true), Tooltip("Building placement hologram color multiplier.")]
        public ColorParameter hologramColorMultiply = new ColorParameter
        {
            value = Color.white
        };

        [ColorUsage(true, true), Tooltip("Area of effect color multiplier.")]
        public ColorParameter aeoColorMultiply = new ColorParameter
        {
            value = Color.white
        };

        [ColorUsage(true, true), Tooltip("The border color multiplier.")]
        public ColorParameter borderColorMultiply = new ColorParameter
        {
            value = Color.white
        };

        [ColorUsage(true, true),
         Tooltip("The color multiplier for tranz. This will affect everything rendered by it.")]
        public ColorParameter transVizColorMultiply = new ColorParameter
        {
            value = Color.white
        };

        /// <summary>
        /// This parameter gets no initial value, so it starts at the FloatParameter default.
        /// </summary>
        [Tooltip("The post exposure value for trans vis camera.")]
        public FloatParameter transVisExposure = new FloatParameter();

        [ColorUsage(true, true), Tooltip("The color of transport lines.")]
        public ColorParameter transportLineColorMultiply = new ColorParameter
        {
            value = Color.white
        };
    }

    public class HighlightsRenderer : PostProcessEffectRenderer<Highlights>
    {
        private static readonly int depthFadeAmount = Shader.PropertyToID("_DepthFadeAmount");
        private static readonly int outlineOpacity = Shader.PropertyToID("_OutlineOpacity");
        private static readonly int outlineSize = Shader.PropertyToID("_OutlineSize");
        private static readonly int outlineColorMultiply = Shader.PropertyToID("_OutlineColorMultiply");

        private static readonly int globalTransportLineColor = Shader.PropertyToID("_GlobalTransportLineColor");
        private static readonly int globalAoEColor = Shader.PropertyToID("_GlobalAoEColor");
        private static readonly int globalBorderColor = Shader.PropertyToID("_GlobalBorderColor");
        private static readonly int globalDemolishColor = Shader.PropertyToID("_GlobalDemolishColor");
        private static readonly int globalHologramColor = Shader.PropertyToID("_GlobalHologramColor");
        
        private Shader _highlightShader;
        
        public override void Init()
        {
            // The shader is looked up by name once, when the renderer is created; Render reuses it
            // for every frame's property sheet.
            _highlightShader = Shader.Find("Hidden/Highlights");
        }

        public override void Render(PostProcessRenderContext context)
        {
            var sheet = context.propertySheets.Get(_highlightShader);

            // These four values are set on the sheet itself, so they reach only this effect's
            // blit.
            sheet.properties.SetFloat(depthFadeAmount, settings.distanceFadeMultiply);
            sheet.properties.SetFloat(outlineOpacity, settings.opacity);
            sheet.properties.SetFloat(outlineSize, settings.outlineSize);
            sheet.properties.SetColor(outlineColorMultiply, settings.outlineColorMultiply);

            // Colors are converted to linear space and set globally, so any shader that reads
            // these names sees them, not only the highlight pass.
            Shader.SetGlobalColor(globalHologramColor, settings.hologramColorMultiply.value.linear);
            Shader.SetGlobalColor(globalDemolishColor, settings.demolishColorMultiply.value.linear);
            Shader.SetGlobalColor(globalBorderColor, settings.borderColorMultiply.value.linear);
            Shader.SetGlobalColor(globalAoEColor, settings.aeoColorMultiply.value.linear);
            Shader.SetGlobalColor(globalTransportLineColor, settings.transportLineColorMultiply.value.linear);

            context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
        }
    }
}
