/*
 * Publishes water colors and foam gradients as global shader values each frame, so water materials
 * read them without a blit. The two foam gradients are baked into a 256x2 texture made in Init and
 * destroyed in Release. Colors are converted to linear space before they are set.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class WaterPropertiesRenderer : PostProcessEffectRenderer<WaterProperties>
    {
        private static readonly int globalShallowWaterColor = Shader.PropertyToID("_GlobalShallowWaterColor");
        private static readonly int globalDeepWaterColor = Shader.PropertyToID("_GlobalDeepWaterColor");
        private static readonly int globalPollutedWaterColor = Shader.PropertyToID("_GlobalPollutedWaterColor");
        private static readonly int globalFoamColor = Shader.PropertyToID("_GlobalFoamColor");
        private static readonly int waterFoamColorGradient = Shader.PropertyToID("_WaterFoamColorGradient");
        private static readonly int globalWaterDrapeColor = Shader.PropertyToID("_GlobalWaterDrapeColor");
        /// <summary>
        /// Reused every frame so no new array is allocated.
        /// </summary>
        private readonly Gradient[] _gradientsTmp = new Gradient[2];
        private Texture2D _foamGradientTex;

        public override void Init()
        {
            base.Init();
            // 256 samples wide, one row per gradient, clamped so samples at the edges do not wrap.
            _foamGradientTex = new Texture2D(256, 2) { filterMode =  FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp};
        }

        public override void Release()
        {
            base.Release();
            if (_foamGradientTex)
                Object.DestroyImmediate(_foamGradientTex);
        }

        public override void Render(PostProcessRenderContext context)
        {
            _gradientsTmp[0] = settings.foamGradient;
            _gradientsTmp[1] = settings.foamGradientPolluted;

            // Skipped once Release has destroyed the texture.
            if (_foamGradientTex)
            {
                RenderUtils.ToTexture(_gradientsTmp, _foamGradientTex);
                _foamGradientTex.Apply();
                Shader.SetGlobalTexture(waterFoamColorGradient, _foamGradientTex);
            }

            // Colors go to the shader in linear space.
            Shader.SetGlobalColor(globalShallowWaterColor, settings.shallowWaterColor.value.linear);
            Shader.SetGlobalColor(globalDeepWaterColor, settings.deepWaterColor.value.linear);
            Shader.SetGlobalColor(globalPollutedWaterColor, settings.pollutedWaterColor.value.linear);
            Shader.SetGlobalColor(globalFoamColor, settings.foamTint.value.linear);
            Shader.SetGlobalColor(globalWaterDrapeColor, settings.waterDrapeColor.value.linear);
        }
    }
}
