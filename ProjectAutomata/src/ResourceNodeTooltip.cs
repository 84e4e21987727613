/*
 * Builds and shows the hover tooltip for the ResourceNode on the same GameObject. The text comes
 * from a format string in which %n becomes the upper-cased product name and %a the remaining
 * amount, with a separate format used under infinite resources. The result is cached and rebuilt
 * after MarkDirty. While this component owns the open tooltip, the node's amount-change events
 * rebuild the text and push it to the tooltip.
 */
using UnityEngine;
using Text = System.Text;

namespace ProjectAutomata
{
    public class ResourceNodeTooltip : MonoBehaviour
    {
        private LazyComponentRef<ResourceNode> _resource;
        private Text.StringBuilder _tooltipBuilder = new Text.StringBuilder();
        
        private const string NAME_FORMAT_PARAM = "%n"; 
        private const string AMOUNT_FORMAT_PARAM = "%a"; 

        private string _resourceName;

        private bool _isTooltipOwner;

        private string _tooltip;

        [TextArea, Tooltip("Tooltip Format- %n: Resource Name- %a: Resource Amount")]
        public string tooltipFormat = $"{NAME_FORMAT_PARAM} - {AMOUNT_FORMAT_PARAM}";
        [TextArea, Tooltip("Tooltip Format- %n: Resource Name- %a: Resource Amount")]
        public string infiniteResourcesTooltipFormat = $"{NAME_FORMAT_PARAM}";

        private ResourceNode resource => _resource.Get(this);

        private string resourceName
        {
            get
            {
                // The upper-cased name is cached and computed once, unless it comes out empty.
                if (string.IsNullOrEmpty(_resourceName))
                    _resourceName = resource.resourceProduct.productName.ToUpper();
                return _resourceName;
            }
        }

        private int resourceAmount => resource.resourceAmount;

        public void SetTooltipVisibility(bool tooltipVisible)
        {
            if (tooltipVisible)
            {
                // The cache is cleared on every open, so the text reflects the current amount and
                // difficulty format.
                MarkDirty();
                SimpleTooltip.OpenTooltip(GetTooltipText(), transform, Vector3.zero);
            }
            else
                SimpleTooltip.CloseTooltip();
            
            // Closing calls CloseTooltip whichever component opened it; ownership is recorded on
            // both paths.
            _isTooltipOwner = tooltipVisible;
        }

        private string GetTooltipText()
        {
            if (string.IsNullOrEmpty(_tooltip))
                _tooltip = BuildTooltip();
            return _tooltip;
        }

        private string BuildTooltip()
        {
            // StringBuilder.Replace swaps every occurrence. For example, the format "%n - %a" with
            // the name IRON and 120 left gives "IRON - 120".
            _tooltipBuilder.Clear();
            _tooltipBuilder.Append(GetTooltipFormat());
            _tooltipBuilder.Replace(NAME_FORMAT_PARAM, resourceName);
            _tooltipBuilder.Replace(AMOUNT_FORMAT_PARAM, resourceAmount.ToString());

            return _tooltipBuilder.ToString();
        }

        private string GetTooltipFormat()
        {
            return ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources ?
                infiniteResourcesTooltipFormat :
                tooltipFormat;
        }

        /// <summary>
        /// The event's amount argument is ignored; the text is rebuilt from
        /// resource.resourceAmount, which reflects a site's amount when there is one.
        /// </summary>
        private void OnResourceAmountChanged(IMineable mineable, int resourceAmount)
        {
            if (!_isTooltipOwner)
                return;
            MarkDirty();
            SimpleTooltip.instance.SetText(GetTooltipText());
        }

        private void MarkDirty()
        {
            _tooltip = null;
        }
        
        private void Awake()
        {
            resource.resourceAmountChanged += OnResourceAmountChanged;
        }

        private void OnDestroy()
        {
            // Unity's null check skips unsubscribing from a node that is already destroyed.
            if (resource)
                resource.resourceAmountChanged -= OnResourceAmountChanged;
        }
    }
}
