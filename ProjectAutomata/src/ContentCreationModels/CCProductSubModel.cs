/*
 * Pairs a product name with an amount; Get resolves the name to a ProductDefinition and returns a
 * new Product, as used for recipe lists.
 */
namespace ProjectAutomata.ContentCreationModels
{
    public class CCProductSubModel
    {
        public string productName;
        public int amount;

        public Product Get()
        {
            return new Product()
            {
                amount = this.amount,
                _definition = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(this.productName)
            };
        }
    }
}
