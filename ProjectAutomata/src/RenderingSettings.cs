/*
 * Camera rendering values: near and far planes, field of view, shadow toggle and distance, HBAO
 * settings and depth-of-field aperture and distance. IRenderingSettingsProvider fills these by
 * ref.
 */
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public struct RenderingSettings
    {
        public float cameraNear;
        public float cameraFar;
        public float cameraFov;

        public bool shadowsEnabled;
        public float shadowDistance;

        public HBAO_Core.AOSettings hbaoAoSettings;
        public float depthOfFieldAperture;
        public float depthOfFieldDistance;
    }
}
