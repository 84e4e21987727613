/*
 * Holds a product's price, price modifier and trend for display, formatting each number into a
 * string once when it is set so the getters only return cached text.
 */
namespace ProjectAutomata {
    public class ProductPriceViewModel {
        public ProductDefinition product { get; set; }

        public string productName {
            get {
                // An empty name when product tests false.
                if (!product) {
                    return string.Empty;
                }
                return product.productName;
            }
        }

        public float price {
            get {
                return _price;
            }
            set {
                _price = value;
                // The string changes only through this setter, so priceString is null until price
                // is first set.
                _priceString = Currency.ToString(_price);
            }
        }

        public string priceString {
            get {
                return _priceString;
            }
        }

        public float priceModifier {
            get {
                return _priceModifier;
            }
            set {
                _priceModifier = value;
                // The modifier is an offset from 1: 0.25 gives 1.25 × 100 = "125%", and -0.1 gives
                // "90%"; the 0 format rounds to a whole number.
                _priceModifierString = string.Format("{0:0}%", (1 + _priceModifier) * 100);
            }
        }

        public string priceModifierString {
            get {
                return _priceModifierString;
            }
        }

        public PriceTrend trend { get; set; }

        /// <summary>
        /// Both trend flags are false for any trend other than going up or down.
        /// </summary>
        public bool positiveTrend {
            get {
                return trend == PriceTrend.GOING_UP;
            }
        }

        public bool negativeTrend {
            get {
                return trend == PriceTrend.GOING_DOWN;
            }
        }

        float _price;
        string _priceString;
        float _priceModifier;
        string _priceModifierString;
    }
}
