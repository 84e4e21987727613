/*
 * Delegate type of IProductStorage's onPut and onPull: product, amount and an optional deliverer.
 */
namespace ProjectAutomata
{
    public delegate void StorageEvent(ProductDefinition definition, int amount, IActor deliverer = null);
}
