/*
 * Builds a mipmapped, progressively blurred copy of the finished frame after the post stack and
 * exposes it globally as _ScreenBlurTexture, while the frame itself is copied through unchanged.
 * Mip 0 holds the plain frame; each further mip comes from running the Gaussian downsample compute
 * shader on the previous level's temporary and drawing the result into that mip. The texture
 * persists across frames and is rebuilt only when the screen size changes.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.PostProcessing;

    [PostProcess(typeof(ScreenUIBlurRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Screen UI Blur Grab", true)]
    [System.Serializable]
    public class ScreenUIBlur : PostProcessEffectSettings
    {
    }

    public class ScreenUIBlurRenderer : PostProcessEffectRenderer<ScreenUIBlur>
    {
        const int MIP_COUNT = 6;
        RenderTexture screenBlurTex;

        public override void Render(PostProcessRenderContext context)
        {
            Vector2Int scale = new Vector2Int(context.width, context.height);

            // Recreates the texture on first use or after a resize; Destroy is not allowed outside
            // play mode, hence DestroyImmediate in the editor.
            if (screenBlurTex == null || scale.x != screenBlurTex.width || scale.y != screenBlurTex.height) {
                if (screenBlurTex) {
                    if (Application.isPlaying) {
                        Object.Destroy(screenBlurTex);
                    } else {
                        Object.DestroyImmediate(screenBlurTex);
                    }
                }

                // Mips are filled by hand below, so automatic generation is off; random write
                // allows compute access.
                screenBlurTex = new RenderTexture(scale.x, scale.y, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear) {
                    enableRandomWrite = true,
                    useMipMap = true,
                    autoGenerateMips = false,
                };
                screenBlurTex.Create();
                screenBlurTex.filterMode = FilterMode.Trilinear;
            }

            CommandBuffer cmd = context.command;
            cmd.BeginSample("Screen UI Blur");
            RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, screenBlurTex);

            var cs = context.resources.computeShaders.gaussianDownsample;
            int lastTextureId = 0;
            // For 1920x1080, i=1 yields 960x540 and i=6 yields 30x16; the dispatch rounds up, so
            // 30x16 runs 4x2 groups of 8x8.
            for (int i = 1; i <= MIP_COUNT; i++) {
                Vector2Int res = new Vector2Int(context.width >> i, context.height >> i);
                int tempId = Shader.PropertyToID($"_TmpBlurTex{i}");
                cmd.GetTemporaryRT(tempId, new RenderTextureDescriptor(res.x, res.y, RenderTextureFormat.ARGB32, 0) {
                        sRGB = false,
                        enableRandomWrite = true
                    },
                    FilterMode.Trilinear
                );

                // The first level reads the full-resolution source; later levels read the previous
                // temporary, halving the size each time.
                cmd.SetComputeTextureParam(cs, 0, "_Source", i > 1 ? lastTextureId : context.source);
                cmd.SetComputeTextureParam(cs, 0, "_Result", tempId);
                cmd.SetComputeVectorParam(cs, "_Size", new Vector4(res.x, res.y, 1.0f / (float)res.x, 1.0f / (float)res.y));
                cmd.DispatchCompute(cs, 0, Mathf.CeilToInt(res.x / 8.0f), Mathf.CeilToInt(res.y / 8.0f), 1);

                cmd.SetGlobalTexture("_MainTex", tempId);
                // Draws the temporary into mip i through the copy material.
                cmd.SetRenderTarget(screenBlurTex, i);
                cmd.DrawMesh(RuntimeUtilities.fullscreenTriangle, Matrix4x4.identity, RuntimeUtilities.copyMaterial, 0, 0);

                // The previous temporary is released only after the downsample reading it has been
                // recorded.
                if (i > 1)
                    cmd.ReleaseTemporaryRT(lastTextureId);
                lastTextureId = tempId;
            }

            cmd.ReleaseTemporaryRT(lastTextureId);
            cmd.SetGlobalTexture("_ScreenBlurTexture", screenBlurTex);
            cmd.CopyTexture(context.source, context.destination);
            cmd.EndSample("Screen UI Blur");
        }
    }
}
