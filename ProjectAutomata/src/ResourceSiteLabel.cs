/*
 * Shows a resource site's floating label: the product name in capitals, followed by the remaining
 * amount unless resources are infinite, for example "WOOD - 120".
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourceSiteLabel : MonoBehaviour
    {
        ResourceSite _site;
        bool _isInitialized = false;

        public void Initialize(ResourceSite site)
        {
            // Repeated calls keep the first site and the first label.
            if (_isInitialized)
                return;
            _site = site;
            ManagerBehaviour<ObjectLabelManager>.instance
                .CreateObjectLabel(gameObject, GetLabelText, Vector3.zero, ObjectLabelType.RESOURCE, 25f, false, _site.resource.labelPrefabOverride);
            _isInitialized = true;
        }

        string GetLabelText(GameObject go)
        {
            // Read on every call, so the text follows both the difficulty setting and the current
            // amount.
            bool infiniteResources = ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources;
            string resource = _site.resource.resourceProduct.productName.ToUpper();

            return infiniteResources ? resource : $"{resource} - {_site.resourceAmount}";
        }
    }
}
