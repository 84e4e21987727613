/*
 * Declares a subclass of ProductPriceViewModel that adds no members.
 */
namespace ProjectAutomata
{
    public class GlobalMarketProductViewModel : ProductPriceViewModel
    {
    }
}
