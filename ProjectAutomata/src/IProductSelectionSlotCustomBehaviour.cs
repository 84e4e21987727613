/*
 * Per-product hooks that let a selection slot set its own tooltip, enabled state and shown stored
 * amount.
 */
namespace ProjectAutomata
{
    public interface IProductSelectionSlotCustomBehaviour
    {
        string GetTooltip(ProductDefinition product);
        bool IsEnabled(ProductDefinition product);
        int GetStoredAmount(ProductDefinition product);
    }
}
