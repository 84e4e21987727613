/*
 * Contract for preview drawers: a type key used to look up the drawer, drawing a given asset, and
 * hiding it again.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class BaseRuntimeAssetDrawer : MonoBehaviour
    {
        public abstract RuntimeAssetDrawer.DrawerType drawerType { get; }

        public abstract void DrawAsset(Object obj);

        public abstract void Hide();
    }
}
