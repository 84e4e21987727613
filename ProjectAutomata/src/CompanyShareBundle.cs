/*
 * Represents a block of one company's shares together with its current holder. A new bundle starts
 * held by the company it belongs to, and owner can be set so the holder can change. The price and
 * the purchase itself are not computed here but are forwarded to the company's CompanySharesAgent.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class CompanyShareBundle
    {
        [SavegameSerialized]
        private float _size;
        [SavegameSerialized]
        private IActor _company; //Who shares are in possession of.
        [SavegameSerialized]
        private IActor _owner; //Who owns the shares.

        public float size => _size;

        public IActor company => _company;

        public IActor owner
        {
            set => _owner = value;
            get => _owner;
        }

        public CompanyShareBundle()
        {
        }

        public CompanyShareBundle(float size, IActor company)
        {
            _size = size;
            _company = _owner = company;
        }

        public int GetPrice()
        {
            return _company.Get<CompanySharesAgent>().GetBundlePurchasePrice(this);
        }

        public void Purchase(IActor purchases)
        {
            // The company's agent carries out the purchase, with purchases as the buyer; this
            // class does not change owner itself.
            _company.Get<CompanySharesAgent>().PurchaseBundle(purchases, this);
        }
    }
}
