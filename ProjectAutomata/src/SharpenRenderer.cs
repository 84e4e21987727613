/*
 * Blurs a possibly downsampled copy of the final image and combines it with the original in a last
 * shader pass. The settings enable the effect only while intensity is above zero. Render copies
 * the source into a reduced-size buffer, runs the configured number of two-pass blur rounds that
 * swap temporaries, then writes pass 2 to the destination, with the untouched source bound
 * globally as _OriginalTex.
 */
namespace ProjectAutomata
{
    using System;
    using UnityEngine;
    using UnityEngine.Rendering;

    using UnityEngine.Rendering.PostProcessing;

    [PostProcess(typeof(SharpenRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Sharpen", true)]
    [Serializable]
    public class Sharpen : PostProcessEffectSettings
    {
        [Range(0f, 2f), Tooltip("Intensity fo the effect.")]
        public FloatParameter intensity = new FloatParameter { value = 1f };

        [Range(1, 8), Tooltip("Reduces the screen size when blurring.")]
        public IntParameter downsample = new IntParameter { value = 1 };

        [Range(0, 10), Tooltip("Blur iterations - larger number means more blur.")]
        public IntParameter iterations = new IntParameter { value = 1 };

        [Range(0f, 1f), Tooltip("Blur spread for each iteration")]
        public FloatParameter blurSpread = new FloatParameter { value = 0.6f };

        /// <summary>
        /// Intensity at or below zero disables the effect even when it is switched on.
        /// </summary>
        public override bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return enabled.value
                && intensity > 0f;
        }
    }

    public class SharpenRenderer : PostProcessEffectRenderer<Sharpen>
    {
        public static class Uniforms
        {
            public static int _OriginalTex = Shader.PropertyToID("_OriginalTex");
            public static int _BlurSpread = Shader.PropertyToID("_BlurSpread");
            public static int _Intensity = Shader.PropertyToID("_Intensity");
        }

        public override void Render(PostProcessRenderContext context)
        {
            PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/Sharpen"));
            context.command.SetGlobalTexture(Uniforms._OriginalTex, context.source);
            sheet.properties.SetFloat(Uniforms._BlurSpread, settings.blurSpread);
            sheet.properties.SetFloat(Uniforms._Intensity, settings.intensity);

            var width = context.width;
            var height = context.height;

            // Integer division: 1920 wide with downsample 3 gives 640; the Range attribute limits
            // downsample to 1 through 8 only in the inspector.
            width /= settings.downsample;
            height /= settings.downsample;

            var rtW = width;
            var rtH = height;

            var lastRT = Shader.PropertyToID("SharpenBuffer0");
            context.command.GetTemporaryRT(lastRT, rtW, rtH, 0, FilterMode.Bilinear, context.sourceFormat);
            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, lastRT);

            // Each round runs pass 0 then pass 1 into fresh temporaries and releases the one just
            // read; with zero iterations, pass 2 reads the downsampled copy directly.
            for (int i = 0; i < settings.iterations; i++)
            {
                var vertRT = Shader.PropertyToID("SharpenBufferVert" + i + 1);
                context.command.GetTemporaryRT(vertRT, new RenderTextureDescriptor(width, height, context.sourceFormat, 0));
                RuntimeUtilities.BlitFullscreenTriangle(context.command, lastRT, vertRT, sheet, 0);
                context.command.ReleaseTemporaryRT(lastRT);
                lastRT = vertRT;

                var horRT = Shader.PropertyToID("SharpenBufferHor" + i + 1);
                context.command.GetTemporaryRT(horRT, new RenderTextureDescriptor(width, height, context.sourceFormat, 0));
                RuntimeUtilities.BlitFullscreenTriangle(context.command, lastRT, horRT, sheet, 1);
                context.command.ReleaseTemporaryRT(lastRT);
                lastRT = horRT;
            }

            // The final pass writes at the output size, so the reduced blur buffer is scaled up
            // here.
            RuntimeUtilities.BlitFullscreenTriangle(context.command, lastRT, context.destination, sheet, 2);
            context.command.ReleaseTemporaryRT(lastRT);
        }
    }
}
