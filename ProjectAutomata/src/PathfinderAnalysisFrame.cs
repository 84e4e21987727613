/*
 * Records a colour per tile index for one search step, and turns a sequence of such frames into
 * images. GenerateFrameImages paints each frame onto a white grid the size of the graph and lays
 * the postEmboss colours over it. It then scales the result up through a render texture, producing
 * one texture per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class PathfinderAnalysisFrame
    {
        public Dictionary<int, Color> colorData = new Dictionary<int, Color>();

        /// <summary>
        /// Renders every analysis frame into a scaled texture. Tiles without color data are white.
        /// </summary>
        public static Texture2D[] GenerateFrameImages(PathfinderAnalysisFrame[] analysisFrames, IPathfinderGraph graph, Dictionary<int, Color> postEmboss = null, int scale = 10)
        {
            var images = new Texture2D[analysisFrames.Length];

            int width, height;
            graph.GetGraphDimensions(out width, out height);

            // clearColors is filled once and copied into frameColors at the start of each frame,
            // so the previous frame's colours do not carry over.
            var clearColors = new Color[width * height];
            var frameColors = new Color[width * height];
            for (int i = 0; i < clearColors.Length; i++)
            {
                clearColors[i] = Color.white;
            }

            for (int frameIdx = 0; frameIdx < analysisFrames.Length; frameIdx++)
            {
                var frame = analysisFrames[frameIdx];
                var gridTexture = new Texture2D(width, height);
                var renderTexture = new RenderTexture(width * scale, height * scale, 0);
                var scaledTexture = new Texture2D(width * scale, height * scale);

                Array.Copy(clearColors, frameColors, clearColors.Length);

                foreach (var entry in frame.colorData)
                {
                    // Tile indices are used directly as pixel indices in the width × height array
                    // that SetPixels reads row by row.
                    frameColors[entry.Key] = entry.Value;
                }

                // Colors drawn on top of every frame
                if (postEmboss != null)
                {
                    foreach (var entry in postEmboss)
                    {
                        frameColors[entry.Key] = entry.Value;
                    }
                }

                gridTexture.SetPixels(frameColors);
                gridTexture.Apply(false, false);
                // Point filtering keeps each tile a sharp scale × scale block when blitted. A 20 ×
                // 10 graph at scale 10 gives 200 × 100 images.
                gridTexture.filterMode = FilterMode.Point;

                // Upscale via render texture
                Graphics.Blit(gridTexture, renderTexture);
                // ReadPixels copies from the active render texture, so the scaled target is made
                // active for the read and deactivated right after.
                RenderTexture.active = renderTexture;
                scaledTexture.ReadPixels(new Rect(0f, 0f, width * scale, height * scale), 0, 0);
                scaledTexture.Apply();
                RenderTexture.active = null;
                renderTexture.Release();
                UnityEngine.Object.DestroyImmediate(renderTexture);
                // The intermediate textures are destroyed, and only the scaled texture is kept for
                // the result.
                UnityEngine.Object.DestroyImmediate(gridTexture);

                images[frameIdx] = scaledTexture;
            }

            return images;
        }

        public void Reset()
        {
            colorData.Clear();
        }

        public void SetAnalysisColor(int tile, Color color)
        {
            Utils.SetSafe(colorData, tile, color);
        }
    }
}
