/*
 * Settings for the transport visualisation pass, run after the post-processing stack, with
 * brightness factors for background and foreground.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [Serializable]
    [PostProcess(typeof(TransportVisRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Transport Vis")]
    public class TransportVis : PostProcessEffectSettings
    {
        public FloatParameter backgroundBrightness = new FloatParameter
        {
            value = 1f
        };

        public FloatParameter foregroundBrightness = new FloatParameter
        {
            value = 1f
        };
    }
}
