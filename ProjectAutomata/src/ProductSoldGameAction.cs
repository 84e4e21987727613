namespace ProjectAutomata
{
    /// <summary>
    /// A certain amount of products was sold to the player.
    /// </summary>
    public class ProductSoldGameAction
    {
        public IActor actor { get; set; }
        public Shop shop { get; set; }
        public ProductDefinition product { get; set; }
        public int amount { get; set; }

        public ProductSoldGameAction(){ }
        /// <summary>
        /// amount defaults to one unit. The actor comes third in the argument list, unlike the
        /// property order.
        /// </summary>
        public ProductSoldGameAction(Shop shop, ProductDefinition product, IActor actor, int amount = 1)
        {
            this.shop = shop;
            this.product = product;
            this.amount = amount;
            this.actor = actor;
        }
    }
}
