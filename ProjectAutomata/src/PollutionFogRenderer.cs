/*
 * Renders pollution fog as a post-processing effect driven by the PollutionFog settings. Init
 * finds the fog shader, creates a blur texture World.Size texels square and caches property IDs
 * for a mip pyramid. Release destroys the blur texture. Render copies source to destination when
 * fog is off or there is no pollution texture. Otherwise it fills a property sheet from the
 * settings and the camera zoom, builds a glow texture in RenderLighting, blurs the pollution map
 * with a compute kernel, draws fog into a temporary target and composites it over the source. All
 * GPU work is recorded into the context's command buffer.
 */
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Random = System.Random;

namespace ProjectAutomata
{
    public class PollutionFogRenderer : PostProcessEffectRenderer<PollutionFog>
    {
        /// <summary>
        /// IDs are resolved once and shared by every instance, so per-frame property sets avoid
        /// string lookups.
        /// </summary>
        static readonly int fogColor = Shader.PropertyToID("_FogColor");
        static readonly int fogColor2 = Shader.PropertyToID("_FogColor2");

        static readonly int pollutionColor = Shader.PropertyToID("_PollutionColor");
        static readonly int lockedHeight = Shader.PropertyToID("_LockedHeight");
        static readonly int lockedCameraDensity = Shader.PropertyToID("_LockedCameraDensity");
        static readonly int freeHeight = Shader.PropertyToID("_FreeHeight");
        static readonly int freeCameraDensity = Shader.PropertyToID("_FreeCameraDensity");

        static readonly int tmp = Shader.PropertyToID("_Tmp");
        static readonly int source = Shader.PropertyToID("_Source");
        static readonly int result = Shader.PropertyToID("_Result");

        static readonly int pollutionTexture = Shader.PropertyToID("_PollutionTexture");
        static readonly int pollutionTextureBlur = Shader.PropertyToID("_PollutionTextureBlur");
        static readonly int size = Shader.PropertyToID("_Size");
        static readonly int other = Shader.PropertyToID("_OtherTex");
        static readonly int terrainLevelHeight = Shader.PropertyToID("_TerrainLevelHeight");
        static readonly int pollutionNoise = Shader.PropertyToID("_PollutionNoise");
        static readonly int pollutionDensityNoiseAmount = Shader.PropertyToID("_PollutionDensityNoiseAmount");
        static readonly int pollutionNoiseSizeNear = Shader.PropertyToID("_PollutionNoiseSizeNear");
        static readonly int pollutionNoiseSizeFar = Shader.PropertyToID("_PollutionNoiseSizeFar");
        static readonly int pollutionHeightNoiseAmount = Shader.PropertyToID("_PollutionHeightNoiseAmount");
        static readonly int pollutionMovementNoiseSize = Shader.PropertyToID("_PollutionMovementNoiseSize");
        static readonly int pollutionMovementAmount = Shader.PropertyToID("_PollutionMovementAmount");
        static readonly int pollutionAddDensityNoiseAmount = Shader.PropertyToID("_PollutionAddDensityNoiseAmount");
        static readonly int pollutionNoiseDistortion = Shader.PropertyToID("_PollutionNoiseDistortion");
        static readonly int fogColorNoiseAmount = Shader.PropertyToID("_FogColorNoiseAmount");
        static readonly int gameplayFogColor = Shader.PropertyToID("_GameplayFogColor");
        static readonly int gameplayFogColor2 = Shader.PropertyToID("_GameplayFogColor2");
        static readonly int zoom = Shader.PropertyToID("_Zoom");
        static readonly int globalPollutionAdd = Shader.PropertyToID("_GlobalPollutionAdd");
        static readonly int globalHeightOffset = Shader.PropertyToID("_GlobalHeightOffset");

        Shader _pollutionFogShader;
        RenderTexture _pollutionBlur;
        
        /// <summary>
        /// Pass indices for the fog shader's blits. RenderLighting uses the literals 2, 3 and 4,
        /// which match Prefilter4, Downsample4 and UpsampleBox.
        /// </summary>
        enum Pass
        {
            Pollution,      // 0
            Blit,           // 1
            Prefilter4,     // 2
            Downsample4,    // 3
            UpsampleBox     // 4
        }
        
        static readonly int bloomTex = Shader.PropertyToID("_BloomTex");
        static readonly int lightSaturation = Shader.PropertyToID("_LightSaturation");
        static readonly int lightNoiseAmount = Shader.PropertyToID("_LightNoiseAmount");
        static readonly int lightAmount = Shader.PropertyToID("_LightAmount");
        
        static readonly int scale = Shader.PropertyToID("_SampleScale");
        static readonly int lightThreshold = Shader.PropertyToID("_LightThreshold");
        
        static readonly int shadowEffect = Shader.PropertyToID("_ShadowEffect");
        
        /// <summary>
        /// Holds the property IDs of the downsampled and upsampled temporary targets at one pyramid
        /// level.
        /// </summary>
        struct Level {
            internal int down;
            internal int up;
        }
        Level[] m_Pyramid;
        /// <summary>
        /// RenderLighting clamps its iteration count to this, which keeps its indexing into
        /// m_Pyramid in bounds.
        /// </summary>
        const int k_MaxPyramidSize = 16;

        public override void Init()
        {
            base.Init();

            _pollutionFogShader = Shader.Find("Hidden/PollutionFog");

            // When the blur texture already exists, the rest of Init is skipped, including the
            // pyramid setup.
            if (_pollutionBlur)
                return;
            
            // Clamped to at least 1 because Unity cannot create a render texture with zero width
            // or height.
            int size = Mathf.Max(World.Size, 1);
            _pollutionBlur = new RenderTexture(size, size, 0, RenderTextureFormat.RHalf) { enableRandomWrite = true };
            _pollutionBlur.Create();
            
            // Prepare the pyramid array
            m_Pyramid = new Level[k_MaxPyramidSize];

            // Builds one pair of names per level, from _BloomMipDown0/_BloomMipUp0 through
            // _BloomMipDown15/_BloomMipUp15.
            for (int i = 0; i < k_MaxPyramidSize; i++)
            {
                m_Pyramid[i] = new Level
                {
                    down = Shader.PropertyToID("_BloomMipDown" + i),
                    up   = Shader.PropertyToID("_BloomMipUp" + i)
                };
            }
        }

        public override void Release()
        {
            base.Release();

            // Cleanup
            if (_pollutionBlur)
                Object.DestroyImmediate(_pollutionBlur);
        }
        
        public override void Render(PostProcessRenderContext context)
        {
            context.command.BeginSample("Pollution Fog");
            
            if (GameOptions.fogQuality == FogQuality.None)
            {
                context.command.CopyTexture(context.source, context.destination);
            }
            else
            {
                Texture pollution = PollutionManager.instance.AsTexture();

                if (!pollution)
                {
                    context.command.CopyTexture(context.source, context.destination);
                    return;
                }
                
                // Only the locked camera mode reports a zoom. Other modes read the curve at its
                // midpoint, 0.5.
                LockedCameraMode lockedMode = CameraManager.instance.activeMode as LockedCameraMode;

                float zoomCurveValue = settings.zoomCurve.value.Evaluate(lockedMode ? lockedMode.normalizedZoom : 0.5f);
                
                // flybyMode needs both the flyby camera and High quality. fancyFog is also true at
                // Low quality, and it decides the resolution of tmp below.
                bool flybyMode = CameraManager.instance.activeMode is FlybyCameraMode && GameOptions.fogQuality == FogQuality.High;
                bool fancyFog = flybyMode || GameOptions.fogQuality == FogQuality.Low;

                var sheet = context.propertySheets.Get(_pollutionFogShader);

                // cameraZoom is the raw normalized zoom and picks the pollution colour.
                // zoomCurveValue is the curve-shaped value that drives every near/far blend.
                LockedCameraMode cameraMode = CameraManager.instance.activeMode as LockedCameraMode;
                float cameraZoom = cameraMode ? cameraMode.normalizedZoom : 0.5f;
                sheet.properties.SetFloat(zoom, zoomCurveValue);
                sheet.properties.SetColor(pollutionColor, settings.zoomColorGradient.value.Evaluate(cameraZoom).linear);
                sheet.properties.SetColor(fogColor, settings.fogColor.value.linear);
                sheet.properties.SetColor(fogColor2, settings.fogColor2.value.linear);
                sheet.properties.SetColor(gameplayFogColor, settings.gameplayFogColor.value.linear);
                sheet.properties.SetColor(gameplayFogColor2, settings.gameplayFogColor2.value.linear);
                sheet.properties.SetFloat(lockedHeight, settings.lockedHeight);
                sheet.properties.SetFloat(lockedCameraDensity, settings.lockedCameraDensity);
                sheet.properties.SetFloat(freeHeight, settings.freeHeight);
                sheet.properties.SetFloat(shadowEffect, settings.shadowEffect);
                sheet.properties.SetFloat(freeCameraDensity, settings.freeCameraDensity);
                sheet.properties.SetFloat(terrainLevelHeight, World.Height.levelHeight);
                // Near/far pairs blend by the curved zoom, and Mathf.Lerp clamps t to 0..1. For
                // example, near 0.2, far 1.0 and a curve value of 0.25 give 0.4.
                sheet.properties.SetFloat(pollutionDensityNoiseAmount, Mathf.Lerp(settings.densityNoiseNear, settings.densityNoiseFar, zoomCurveValue));
                sheet.properties.SetFloat(pollutionNoiseSizeNear, settings.noiseSizeNear);
                sheet.properties.SetFloat(pollutionNoiseSizeFar, settings.noiseSizeFar);
                sheet.properties.SetFloat(pollutionHeightNoiseAmount, Mathf.Lerp(settings.heightNoiseNear, settings.heightNoiseFar, zoomCurveValue));
                sheet.properties.SetFloat(pollutionAddDensityNoiseAmount, Mathf.Lerp(settings.additiveDensityNoiseNear, settings.additiveDensityNoiseFar, zoomCurveValue));
                sheet.properties.SetFloat(pollutionMovementNoiseSize, settings.distortionSize);
                sheet.properties.SetFloat(pollutionMovementAmount, settings.distortionSpeed);
                sheet.properties.SetFloat(pollutionNoiseDistortion, settings.noiseDistortion);
                sheet.properties.SetFloat(fogColorNoiseAmount, Mathf.Lerp(settings.colorNoiseNear, settings.colorNoiseFar, zoomCurveValue));
                // Falls back to the built-in white texture, so the noise slot is never empty.
                sheet.properties.SetTexture(pollutionNoise, settings.pollutionNoise.value ? settings.pollutionNoise.value : Texture2D.whiteTexture);

                // These are set globally rather than on the sheet, so any shader reading them sees
                // the zoom-blended values.
                Shader.SetGlobalFloat(globalPollutionAdd, Mathf.Lerp(settings.globalAddNear, settings.globalAddFar, zoomCurveValue));
                Shader.SetGlobalFloat(globalHeightOffset, Mathf.Lerp(settings.globalHeightOffsetNear, settings.globalHeightOffsetFar, zoomCurveValue));
                
                // This keyword state is recorded before RenderLighting's passes. It is set again
                // just before the fog pass.
                if (flybyMode)
                    sheet.EnableKeyword("FANCY_FOG");
                else
                    sheet.DisableKeyword("FANCY_FOG");

                // Records the glow passes before the fog blit and leaves the glow bound as
                // _BloomTex. It receives zoomCurveValue, not the raw zoom.
                RenderLighting(context, sheet, zoomCurveValue);
            
                // The fog target is half size when fancyFog holds, so 1920x1080 gives 960x540.
                // Otherwise it is full size.
                if (fancyFog)
                    context.command.GetTemporaryRT(tmp, context.width / 2, context.height / 2, 0, FilterMode.Bilinear, context.sourceFormat);
                else
                    context.command.GetTemporaryRT(tmp, context.width, context.height, 0, FilterMode.Bilinear, context.sourceFormat);

                
                // Compute Blur
                context.command.SetComputeTextureParam(context.resources.computeShaders.gaussianDownsample, 0, source, pollution);
                // Kernel 0 of the stack's gaussianDownsample compute shader reads the pollution
                // map and writes into _pollutionBlur.
                context.command.SetComputeTextureParam(context.resources.computeShaders.gaussianDownsample, 0, result, _pollutionBlur);

                var sourceSize = new Vector2(pollution.width, pollution.height);
                // Packs the size and its reciprocals, so a 512x512 map gives (512, 512,
                // 0.001953125, 0.001953125).
                context.command.SetComputeVectorParam(context.resources.computeShaders.gaussianDownsample, size, new Vector4(sourceSize.x, sourceSize.y, 1.0f / sourceSize.x, 1.0f / sourceSize.y));
                // One group per 8 texels in each direction, rounded up, so edge texels are
                // covered.
                context.command.DispatchCompute(context.resources.computeShaders.gaussianDownsample, 0, Mathf.CeilToInt(pollution.width / 8.0f), Mathf.CeilToInt(pollution.height / 8.0f), 1);

                // Perform Fog Render

                context.command.SetGlobalTexture(pollutionTexture, pollution);
                // Both the raw and the blurred map are bound globally so the fog pass can sample
                // either one.
                context.command.SetGlobalTexture(pollutionTextureBlur, _pollutionBlur);


                // For the fog pass, FANCY_FOG is off with the locked camera or at Low quality, and
                // on otherwise.
                if (CameraManager.instance.activeMode is LockedCameraMode || GameOptions.fogQuality == FogQuality.Low)
                    sheet.DisableKeyword("FANCY_FOG");
                else
                    sheet.EnableKeyword("FANCY_FOG");

                // With no source texture, the fog pass builds its image only from the global
                // textures and sheet properties.
                RuntimeUtilities.BlitFullscreenTriangle(context.command, BuiltinRenderTextureType.None, tmp, sheet, (int)Pass.Pollution);

                // The composite pass reads the fog through _OtherTex while blending it over the
                // source.
                context.command.SetGlobalTexture(other, tmp);
                RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, (int)Pass.Blit);

                // The release is recorded after the composite, so the buffer's command order keeps
                // tmp alive until the composite has run.
                context.command.ReleaseTemporaryRT(tmp);
            }

            context.command.EndSample("Pollution Fog");
        }

        /// <summary>
        /// Builds a glow image in the usual pyramid way. It prefilters and downsamples the source
        /// level by level, then box-upsamples back up and leaves the result bound as _BloomTex.
        /// </summary>
        private void RenderLighting(PostProcessRenderContext context, PropertySheet sheet, float cameraZoom)
        {
            if (!settings.enableLighting)
            {
                // A black texture makes the fog shader add no light when lighting is turned off.
                context.command.SetGlobalTexture(bloomTex, Texture2D.blackTexture);
                return;
            }

            sheet.properties.SetFloat(lightSaturation, settings.lightSaturation);
            sheet.properties.SetFloat(lightNoiseAmount, settings.lightNoise);
            // Brightness is scaled by a curve read at the zoom value passed in.
            sheet.properties.SetFloat(lightAmount, settings.lightBrightness.value * settings.lightBrightnessZoomCurve.value.Evaluate(cameraZoom));
            
            // Determine the iteration count
            
            int maxCount = k_MaxPyramidSize;
            
            // The first pyramid level is half the screen size.
            int shiftWidth = Mathf.FloorToInt(context.screenWidth / 2f);
            int shiftHeight = Mathf.FloorToInt(context.screenHeight / 2f);
            
            // Calculate keyscale factor
            float logh = Mathf.Log(Mathf.Max(shiftWidth, shiftHeight), 2f) + Mathf.Min(Mathf.Lerp(settings.diffusionNear, settings.diffusionFar, cameraZoom), 10f) - 10f;
            // Example: a 1920x1080 screen gives 960 and 540, and log2(960) ≈ 9.907. With a blended
            // diffusion of 7, logh is 6.907, giving 6 iterations and a sample scale of 1.407.
            // Diffusion above 10 is capped at 10.
            int logh_i = Mathf.FloorToInt(logh);
            // At least one level is always built, and never more than the 16 cached ID pairs.
            int iterations = Mathf.Clamp(logh_i, 1, maxCount);
            float sampleScale = 0.5f + logh - logh_i;
            sheet.properties.SetFloat(scale, sampleScale);

            sheet.properties.SetFloat(lightThreshold, Mathf.GammaToLinearSpace(settings.threshold.value));

            // Downsample
            var lastDown = context.source;
            for (int i = 0; i < iterations; i++)
            {
                int mipDown = m_Pyramid[i].down;
                int mipUp = m_Pyramid[i].up;
                // The first level uses the threshold prefilter. Later levels use plain
                // downsampling.
                int pass = i == 0 ? 2 : 3;
                // Both targets are allocated at this level's size. The up target is filled later,
                // during the upsample walk.
                context.GetScreenSpaceTemporaryRT(context.command, mipDown, 0, context.sourceFormat, RenderTextureReadWrite.Default, FilterMode.Bilinear, shiftWidth, shiftHeight);
                context.GetScreenSpaceTemporaryRT(context.command, mipUp, 0, context.sourceFormat, RenderTextureReadWrite.Default, FilterMode.Bilinear, shiftWidth, shiftHeight);

                RuntimeUtilities.BlitFullscreenTriangle(context.command, lastDown, mipDown, sheet, pass);
                lastDown = mipDown;

                // Halving stops at 1, so small screens keep 1x1 levels instead of zero-sized ones.
                shiftWidth = Mathf.Max(shiftWidth / 2, 1);
                shiftHeight = Mathf.Max(shiftHeight / 2, 1);
            }

            // Upsample
            var lastUp = m_Pyramid[iterations - 1].down;
            // The walk starts from the smallest down level. Each step upsamples the previous
            // result into the next larger level's up target, with that level's down target bound
            // as _BloomTex. With a single iteration, no step runs and level 0's down target is the
            // glow.
            for (int i = iterations - 2; i >= 0; i--)
            {
                int mipDown = m_Pyramid[i].down;
                int mipUp = m_Pyramid[i].up;
                context.command.SetGlobalTexture(bloomTex, mipDown);
                RuntimeUtilities.BlitFullscreenTriangle(context.command, lastUp, mipUp, sheet, 4);
                lastUp = mipUp;
            }
            
            // Binds the final glow for the fog shader's composite.
            context.command.SetGlobalTexture(bloomTex, lastUp);
        }
    }
}
