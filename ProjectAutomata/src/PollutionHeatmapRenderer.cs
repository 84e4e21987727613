/*
 * Draws a full-screen pollution heatmap over the camera image as a post-processing step. Each
 * frame the pollution manager's texture is blurred by a compute pass into one temporary and copied
 * unblurred into another. Both are bound globally, along with two gradient textures rebuilt from
 * the settings, before the heatmap shader is blitted from source to destination. Init must run
 * before Render because it creates the gradient textures and looks up the shader; Release destroys
 * those textures.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.PostProcessing;

    public class PollutionHeatmapRenderer : PostProcessEffectRenderer<PollutionHeatmap>
    {
        /// <summary>
        /// Property ids are resolved once and shared by all instances, so Render sets values by
        /// integer id instead of by name.
        /// </summary>
        static readonly int pollutionGradient = Shader.PropertyToID("_PollutionGradient");
        static readonly int cleanupGradient = Shader.PropertyToID("_CleanupGradient");
        static readonly int pollutionScale = Shader.PropertyToID("_PollutionScale");
        static readonly int pollutionRateScale = Shader.PropertyToID("_PollutionRateScale");
        static readonly int cleanScale = Shader.PropertyToID("_CleanScale");
        static readonly int cleanScaleGround = Shader.PropertyToID("_CleanScaleGround");
        static readonly int cleanupContrast = Shader.PropertyToID("_CleanupContrast");
        static readonly int backgroundBrightness = Shader.PropertyToID("_BackgroundBrightness");
        static readonly int heatmapOpacity = Shader.PropertyToID("_HeatmapOpacity");
        static readonly int effectOpacity = Shader.PropertyToID("_EffectOpacity");
        static readonly int pollutionBlur = Shader.PropertyToID("_PollutionBlur");
        static readonly int pollution = Shader.PropertyToID("_Pollution");
        static readonly int source = Shader.PropertyToID("_Source");
        static readonly int result = Shader.PropertyToID("_Result");
        static readonly int size = Shader.PropertyToID("_Size");

        Texture2D pollutionGradientTex;
        Texture2D cleanupGradientTex;

        Shader _pollutionHeatmapShader;

        public override void Render(PostProcessRenderContext context)
        {
            // The 'as' cast yields null when the texture is missing or is not a RenderTexture;
            // either way the check below passes the frame through unchanged.
            RenderTexture pollutionTex = ManagerBehaviour<PollutionManager>.instance.AsTexture() as RenderTexture;

            if (!pollutionTex) {
                RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination);
                return;
            }

            // Uses the post-processing stack's Gaussian downsample compute shader to blur, with
            // source and result at the same size.
            var cs = context.resources.computeShaders.gaussianDownsample;
            int k = cs.FindKernel("KMain");
            int x = pollutionTex.width;
            int y = pollutionTex.height;

            FilterMode fm = settings.pointFiltering ? FilterMode.Point : FilterMode.Bilinear;
            // Both temporaries match the pollution texture's size and enable random write (the
            // last argument) so the compute shader can write into them; point filtering samples
            // them without interpolation.
            context.command.GetTemporaryRT(pollution, x, y, 0, fm, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1, true);
            context.command.GetTemporaryRT(pollutionBlur, x, y, 0, fm, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1, true);

            context.command.SetComputeTextureParam(cs, k, source, pollutionTex);
            context.command.SetComputeTextureParam(cs, k, result, pollutionBlur);
            // _Size packs the resolution and its reciprocal; the dispatch uses one group per 8x8
            // block, so a 256x256 map runs 32x32 groups.
            context.command.SetComputeVectorParam(cs, size, new Vector4(x, y, 1.0f / x, 1.0f / y));
            context.command.DispatchCompute(cs, k, x / 8, y / 8, 1);

            context.command.CopyTexture(pollutionTex, pollution);

            if (settings.debug.value)
            {
                context.command.EnableShaderKeyword("POLLUTION_DEBUG");
            }
            else
            {
                context.command.DisableShaderKeyword("POLLUTION_DEBUG");
            }

            // The two colour gradients are baked into 256x1 textures every frame, so settings
            // changes take effect on the next frame; Apply uploads the pixels to the GPU.
            RenderUtils.ToTexture(settings.pollutionHeatmapColors.value, pollutionGradientTex);
            RenderUtils.ToTexture(settings.cleanupHeatmapColors.value, cleanupGradientTex);

            pollutionGradientTex.Apply();
            cleanupGradientTex.Apply();

            var sheet = context.propertySheets.Get(_pollutionHeatmapShader);
            sheet.properties.SetTexture(pollutionGradient, pollutionGradientTex);
            sheet.properties.SetTexture(cleanupGradient, cleanupGradientTex);
            sheet.properties.SetFloat(pollutionScale, settings.pollutionScale);
            sheet.properties.SetFloat(pollutionRateScale, settings.pollutionRateScale);
            sheet.properties.SetFloat(cleanScale, settings.cleanningScale);
            sheet.properties.SetFloat(cleanScaleGround, settings.cleanningScaleGround);
            sheet.properties.SetFloat(cleanupContrast, settings.cleanupContrast);
            sheet.properties.SetFloat(backgroundBrightness, settings.backgroundBrightness);
            sheet.properties.SetFloat(heatmapOpacity, settings.heatmapOpacity);
            sheet.properties.SetFloat(effectOpacity, settings.effectOpacity);
            // The blurred and raw pollution maps are bound as global textures, so the heatmap
            // shader reads them by id rather than from the sheet.
            context.command.SetGlobalTexture(pollutionBlur, pollutionBlur);
            context.command.SetGlobalTexture(pollution, pollution);
            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);

            // Release is recorded after the blit so both maps stay alive while the heatmap pass
            // reads them.
            context.command.ReleaseTemporaryRT(pollutionBlur);
            context.command.ReleaseTemporaryRT(pollution);
        }

        public override void Init()
        {
            base.Init();

            // Clamp wrapping stops lookups at the ends of the gradient from wrapping to the
            // opposite colour.
            pollutionGradientTex = new Texture2D(256, 1) {
                wrapMode = TextureWrapMode.Clamp,
            };

            cleanupGradientTex = new Texture2D(256, 1) {
                wrapMode = TextureWrapMode.Clamp,
            };

            _pollutionHeatmapShader = Shader.Find("Hidden/PollutionHeatmap");
        }

        public override void Release()
        {
            base.Release();

            Object.DestroyImmediate(pollutionGradientTex);
            Object.DestroyImmediate(cleanupGradientTex);
        }
    }
}
