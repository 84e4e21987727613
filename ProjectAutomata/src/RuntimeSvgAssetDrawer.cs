/*
 * Shows an SVG asset in an SVGImage and sizes it from the aspect of its canvas; any other object
 * is ignored.
 */
using SVGImporter;

using UnityEngine.UI;

namespace ProjectAutomata
{
    public class RuntimeSvgAssetDrawer : RuntimeGraphicAssetDrawer
    {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Svg;

        protected SVGImage image => _graphic as SVGImage;
        
        public override void DrawAsset(UnityEngine.Object obj)
        {
            if (obj is SVGAsset)
            {
                // The vector graphic is assigned before base.DrawAsset computes the aspect and
                // shows the drawer.
                image.vectorGraphics = obj as SVGAsset;
                base.DrawAsset(obj);
            }
        }

        protected override float GetAspect(UnityEngine.Object obj)
        {
            var asset = obj as SVGAsset;
            // Example: a canvas 200 wide and 100 high gives an aspect ratio of 2.0.
            return asset.canvasRectangle.width / asset.canvasRectangle.height;
        }
    }
}
