/*
 * Base for image drawers. A subclass assigns the asset to _graphic, then calls this DrawAsset,
 * which sets the aspect ratio fitter from GetAspect and shows the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public abstract class RuntimeGraphicAssetDrawer : BaseRuntimeAssetDrawer
    {
        [SerializeField] protected Graphic             _graphic = null;
        [SerializeField]          AspectRatioFitter    _fitter  = null;
        
        public override void DrawAsset(UnityEngine.Object obj)
        {
            _fitter.aspectRatio = GetAspect(obj);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The default aspect of 1 keeps the graphic square when a subclass does not override it.
        /// </summary>
        protected virtual float GetAspect(UnityEngine.Object obj)
        {
            return 1;
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
