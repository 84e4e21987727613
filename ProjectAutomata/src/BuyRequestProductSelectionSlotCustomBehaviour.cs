/*
 * Decides, for each product slot, whether it can be chosen and which tooltip it shows, based on
 * the assigned wholesaler. A product the wholesaler already has a request for is disabled and
 * shows disabledProductTooltip. Without a wholesaler, every product stays enabled and the tooltip
 * is empty.
 */
using UnityEngine;

namespace ProjectAutomata {
  [LocalizedType]
  public class BuyRequestProductSelectionSlotCustomBehaviour : MonoBehaviour, IProductSelectionSlotCustomBehaviour {
    [TextArea]
    public string disabledProductTooltip;

    [Header("DEBUG")]
    public Wholesaler wholesaler;

    public string GetTooltip(ProductDefinition product) {
      if (!wholesaler) {
        return string.Empty;
      }

      if (wholesaler.HasRequestForProduct(product)) {
        return disabledProductTooltip;
      }

      return product.productName;
    }

    public bool IsEnabled(ProductDefinition product) {
      return wholesaler?.HasRequestForProduct(product) != true;
    }

    public int GetStoredAmount(ProductDefinition product) {
      return wholesaler.GetStoredAmount(product);
    }
  }
}
