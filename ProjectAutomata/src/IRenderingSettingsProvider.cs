/*
 * Adjusts a RenderingSettings struct in place, passed by ref, for a given camera.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface IRenderingSettingsProvider
    {
        void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings);
    }
}
