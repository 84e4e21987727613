/*
 * Reports that the player's product was sold through a shop, carrying the product definition and
 * the overall price as a double.
 */
namespace ProjectAutomata
{
    public struct PlayersProductSoldByShopEvent
    {
        public PlayersProductSoldByShopEvent(ProductDefinition productDefinition, double overallPrice) 
            { this.productDefinition = productDefinition; this.overallPrice = overallPrice; }

        public ProductDefinition productDefinition;

        public double overallPrice;
    }
}
