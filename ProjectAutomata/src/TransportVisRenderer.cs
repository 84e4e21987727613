/*
 * Applies the transport visualisation in one fullscreen blit, passing the two brightness settings
 * to the hidden shader each frame.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class TransportVisRenderer : PostProcessEffectRenderer<TransportVis>
    {
        private static readonly int BackgroundBrightness = Shader.PropertyToID("_BackgroundBrightness");
        private static readonly int ForegroundBrightness = Shader.PropertyToID("_ForegroundBrightness");
        private Shader _transportVisShader;

        public override void Init() {
            _transportVisShader = Shader.Find("Hidden/TransportVis");
        }

        public override void Render(PostProcessRenderContext context)
        {
            // The property sheet is fetched for the shader found in Init.
            var sheet = context.propertySheets.Get(_transportVisShader);
            sheet.properties.SetFloat(BackgroundBrightness, settings.backgroundBrightness);
            sheet.properties.SetFloat(ForegroundBrightness, settings.foregroundBrightness);
            
            context.command.BeginSample("Transport Vis");
            // Pass 0 draws the source into the destination with the brightness values set above.
            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
            context.command.EndSample("Transport Vis");
        }
    }
}
