/*
 * Shows a Texture2D in a RawImage sized by its pixel aspect; any other object leaves the drawer
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class RuntimeTextureAssetDrawer : RuntimeGraphicAssetDrawer
    {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Texture;
        
        protected RawImage image => _graphic as RawImage;
        
        public override void DrawAsset(UnityEngine.Object obj)
        {
            if (obj is Texture2D)
            {
                // The texture is assigned before base.DrawAsset computes the aspect and activates
                // the drawer.
                image.texture = obj as Texture2D;
                base.DrawAsset(obj);
            }
        }

        protected override float GetAspect(UnityEngine.Object obj)
        {
            var texture = obj as Texture2D;
            // The float cast matters: a 300×200 texture gives 1.5, whereas integer division would
            // give 1.
            return (float) texture.width / texture.height;
        }
    }
}
