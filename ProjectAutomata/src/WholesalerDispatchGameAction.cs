/*
 * Records a wholesaler and a dispatch amount. The amount defaults to 1. The parameterless
 * constructor leaves both properties unset so that they can be filled in afterwards.
 */
namespace ProjectAutomata
{
    /// <summary>
    /// A certain amount of wholesaler-dispatch was activated.
    /// </summary>
    public class WholesalerDispatchGameAction
    {
        public Wholesaler wholesaler { get; set; }
        public int amount { get; set; }

        public WholesalerDispatchGameAction(){}
        public WholesalerDispatchGameAction(Wholesaler wholesaler, int amount = 1)
        {
            this.wholesaler = wholesaler;
            this.amount = amount;
        }
    }
}
