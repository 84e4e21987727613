/*
 * Holds the snow amount, screen-particle amount and snow colour as post-processing settings. On
 * render it pushes the amount and colour to global shader properties without drawing anything. The
 * particle amount is read by SnowController.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.PostProcessing;

    [PostProcess(typeof(SnowPropertiesRenderer), PostProcessEvent.BeforeTransparent, "Rise Of Industry/Snow Properties", true)]
    [System.Serializable]
    public class SnowProperties : PostProcessEffectSettings
    {
        [Range(0f, 1f), Tooltip("How much snow should buildings and terrain have.")]
        public FloatParameter snowAmount = new FloatParameter();

        [Range(0f, 1f), Tooltip("How many snow screen particle should be on screen.")]
        public FloatParameter snowParticlesAmount = new FloatParameter();

        [Tooltip("The snow color of the terrain and buildings.")]
        public ColorParameter snowColor = new ColorParameter();
    }

    public class SnowPropertiesRenderer : PostProcessEffectRenderer<SnowProperties>
    {
        public override void Render(PostProcessRenderContext context)
        {
            Shader.SetGlobalFloat("_GlobalSnow", settings.snowAmount);
            Color snowColor = settings.snowColor;
            // The colour is converted to linear space before it is sent to shaders.
            Shader.SetGlobalColor("_GlobalSnowColor", snowColor.linear);
        }
    }
}
