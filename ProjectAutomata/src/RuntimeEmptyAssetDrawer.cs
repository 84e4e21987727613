/*
 * Fallback drawer for types without a dedicated drawer; it ignores the asset and only shows or
 * hides its own object.
 */
namespace ProjectAutomata
{
    public class RuntimeEmptyAssetDrawer : BaseRuntimeAssetDrawer
    {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.Empty;
        
        public override void DrawAsset(UnityEngine.Object obj)
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
