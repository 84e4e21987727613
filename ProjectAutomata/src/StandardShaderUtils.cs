using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Switches a material that uses the Standard shader between its rendering modes at run time,
    /// setting the blend factors, depth writing, keywords and render queue that each mode uses.
    /// </summary>
    public static class StandardShaderUtils
    {
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        // Blend factors as the shader's _SrcBlend and _DstBlend properties take them.
        private const int BLEND_ZERO = 0;
        private const int BLEND_ONE = 1;
        private const int BLEND_SRC_ALPHA = 5;
        private const int BLEND_ONE_MINUS_SRC_ALPHA = 10;

        // Render queues: -1 keeps the shader's own (geometry) queue.
        private const int QUEUE_FROM_SHADER = -1;
        private const int QUEUE_ALPHA_TEST = 2450;
        private const int QUEUE_TRANSPARENT = 3000;

        /// <summary>
        /// The render queue is reset for every mode, so a custom queue set before is lost.
        /// </summary>
        public static void ChangeRenderMode(Material material, BlendMode blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Opaque:
                    SetMode(material, BLEND_ONE, BLEND_ZERO, true, null, QUEUE_FROM_SHADER);
                    break;
                case BlendMode.Cutout:
                    SetMode(material, BLEND_ONE, BLEND_ZERO, true, "_ALPHATEST_ON", QUEUE_ALPHA_TEST);
                    break;
                case BlendMode.Fade:
                    SetMode(material, BLEND_SRC_ALPHA, BLEND_ONE_MINUS_SRC_ALPHA, false, "_ALPHABLEND_ON", QUEUE_TRANSPARENT);
                    break;
                case BlendMode.Transparent:
                    SetMode(material, BLEND_ONE, BLEND_ONE_MINUS_SRC_ALPHA, false, "_ALPHAPREMULTIPLY_ON", QUEUE_TRANSPARENT);
                    break;
            }
        }

        /// <summary>
        /// Of the three alpha keywords only the given one stays enabled; null disables all.
        /// </summary>
        private static void SetMode(Material material, int srcBlend, int dstBlend, bool zWrite, string keyword, int renderQueue)
        {
            material.SetInt("_SrcBlend", srcBlend);
            material.SetInt("_DstBlend", dstBlend);
            material.SetInt("_ZWrite", zWrite ? 1 : 0);

            foreach (var alphaKeyword in new[] { "_ALPHATEST_ON", "_ALPHABLEND_ON", "_ALPHAPREMULTIPLY_ON" })
            {
                if (alphaKeyword == keyword)
                    material.EnableKeyword(alphaKeyword);
                else
                    material.DisableKeyword(alphaKeyword);
            }

            material.renderQueue = renderQueue;
        }
    }
}
