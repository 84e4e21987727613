/*
 * Routes an asset to the child drawer registered for its exact runtime type, and falls back to the
 * empty drawer when none matches. Start collects the child drawers, maps each DrawerType to a
 * Unity type, and deactivates them. DrawAsset hides every drawer before showing one.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata
{
    public class RuntimeAssetDrawer : MonoBehaviour
    {
        public enum DrawerType
        {
            Texture, Sprite, Svg, GameObject, Empty
        }

        /// <summary>
        /// Empty deliberately has no entry; Start indexes this map only for non-Empty drawers.
        /// </summary>
        private Dictionary<DrawerType, Type> _drawerMapping = new Dictionary<DrawerType, Type>()
        {
            { DrawerType.GameObject, typeof(GameObject) },
            { DrawerType.Sprite, typeof(Sprite) },
            { DrawerType.Svg, typeof(SVGImporter.SVGAsset) },
            { DrawerType.Texture, typeof(Texture2D) },
        };

        private Dictionary<Type, BaseRuntimeAssetDrawer> _drawers = new Dictionary<Type, BaseRuntimeAssetDrawer>();
        private BaseRuntimeAssetDrawer _emptyDrawer;
        
        void Start()
        {
            var componentInChildren = gameObject.GetComponentsInChildren<BaseRuntimeAssetDrawer>();
            foreach (var chan in componentInChildren)
            {
                if (chan.drawerType != DrawerType.Empty)
                {
                    // Two child drawers with the same DrawerType would make Add throw, because
                    // each Unity type can have only one drawer.
                    _drawers.Add(_drawerMapping[chan.drawerType], chan);
                }
                else
                {
                    _emptyDrawer = chan;
                }

                // All drawers start hidden until an asset is drawn.
                chan.gameObject.SetActive(false);
            }
        }
        
        public void DrawAsset(UnityEngine.Object obj)
        {
            HideDrawers();

            var type   = obj.GetType();
            var drawer = default(BaseRuntimeAssetDrawer);
            
            // The match is on the exact type, so any type that is not a key falls back to the
            // empty drawer.
            if (!_drawers.TryGetValue(type, out drawer))
            {
                drawer = _emptyDrawer;
            }

            drawer.DrawAsset(obj);
        }

        public void HideDrawers()
        {
            foreach (var drawer in _drawers)
            {
                drawer.Value.Hide();
            }
            // This expects an empty drawer child to exist; without one, _emptyDrawer is null.
            _emptyDrawer.Hide();
        }
    }
}
