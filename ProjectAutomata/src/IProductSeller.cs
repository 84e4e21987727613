/*
 * Product seller that prices each product for a given buying actor and can initialize its sold
 * products.
 */
namespace ProjectAutomata
{
    public interface IProductSeller
    {
        float GetSalePrice(ProductDefinition product, IActor actor);
        void InitializeSoldProducts();
    }
}
