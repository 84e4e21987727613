using System;
using System.Collections.Generic;

namespace SVGImporter
{
    /// <summary>
    /// Interface for the MeshRenderer and the RectTransform Renderer
    /// </summary>
    public interface ISVGRenderer
    {
        /// <summary>
        /// Receives the layers, the asset and a flag before rendering.
        /// </summary>
        System.Action<SVGLayer[], SVGAsset, bool> OnPrepareForRendering { get; set; }
        void UpdateRenderer();
        /// <summary>
        /// Returns the reference to the source SVG file
        /// </summary>
        SVGAsset vectorGraphics { get; }

        /// <summary>
        /// Returns the last frame this renderer was modified this frame
        /// You can use it to make sure your modifier is running before/after it
        /// </summary>
        int lastFrameChanged { get; }

        /// <summary>
        /// Adds new SVG modifier to the renderer
        /// Do NOT use this function from the OnWillRenderObject
        /// </summary>
        void AddModifier(ISVGModify modifier);
        /// <summary>
        /// Removes a modifier that was added before.
        /// </summary>
        void RemoveModifier(ISVGModify modifier);
        List<ISVGModify> modifiers { get; }
    }
}
