/*
 * Registers a Pollution Properties effect before transparent geometry, with no settings of its
 * own; its renderer's Render is empty, so it records no commands.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.PostProcessing;

    [PostProcess(typeof(PollutionPropertiesRenderer), PostProcessEvent.BeforeTransparent, "Rise Of Industry/Pollution Properties", true)]
    [System.Serializable]
    public class PollutionProperties : PostProcessEffectSettings
    {
    }

    public class PollutionPropertiesRenderer : PostProcessEffectRenderer<PollutionProperties>
    {
        public override void Render(PostProcessRenderContext context)
        {
        }
    }
}
