/*
 * Shows a Sprite in an Image and sizes it by the aspect of the sprite's texture; any other object
 * is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class RuntimeSpriteAssetDrawer : RuntimeGraphicAssetDrawer
    {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Sprite;

        protected Image image => _graphic as Image;

        public override void DrawAsset(UnityEngine.Object obj)
        {
            if (obj is Sprite)
            {
                // base.DrawAsset runs only after the sprite is set, so the aspect and visibility
                // match the new asset.
                image.sprite = obj as Sprite;
                base.DrawAsset(obj);
            }
        }

        protected override float GetAspect(UnityEngine.Object obj)
        {
            var sprite = obj as Sprite;
            // The whole texture is measured, not the sprite's rect. Example: a 1024×512 texture
            // gives 2.0, and the float cast prevents integer division.
            return (float) sprite.texture.width / sprite.texture.height;
        }
    }
}
