/*
 * Reports that the player's product was sold to the state, carrying the product definition and the
 * overall price as a double.
 */
namespace ProjectAutomata
{
    public struct PlayersProductSoldByStateEvent
    {
        public PlayersProductSoldByStateEvent(ProductDefinition productDefinition, double overallPrice) 
            { this.productDefinition = productDefinition; this.overallPrice = overallPrice; }

        public ProductDefinition productDefinition;

        public double overallPrice;
    }
}
