/*
 * Mirrors a wholesaler's buy requests into a list of ProductViewModel rows every frame: one row
 * per request, in request order. Each row shows the request amount, the product's price, the
 * markup and the stored amount from the wholesaler. Rows are reused by index; they are taken from
 * the object pool when requests grow and returned to it when requests shrink.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WholesalerUIViewHelper : BuildingPanelModuleViewModel
    {
        private LazyComponentRef<Wholesaler> _wholesale;
        public Wholesaler wholesaler => building ? _wholesale.Get(building) : null;

        public class ProductViewModel
        {
            public ProductDefinition product;
            public int amount;
            public int stored;
            public float price;
            public float priceModifier;

            public string priceString => Currency.ToString(price, CurrencyFormat.AUTO);
            /// <summary>
            /// The P2 format shows the fraction as a percentage with two decimals for the current
            /// culture, so 0.15 shows as 15.00 with a percent sign.
            /// </summary>
            public string priceModifierString => priceModifier.ToString("P2");
            public string storageTooltip => $"{stored} / {amount}";
            /// <summary>
            /// For example, 30 stored of 120 gives 0.25; an amount of zero gives 0 rather than
            /// dividing by zero.
            /// </summary>
            public float storedPercentage => amount > 0 ? ((float)stored) / ((float)amount) : 0f;
        }

        public List<ProductViewModel> products { get; } = new List<ProductViewModel>();

        private ObjectPool<ProductViewModel> _vmPool =
            new ObjectPool<ProductViewModel>(() => new ProductViewModel());

        private System.Comparison<BuyRequest> _requestComparison;

        void Awake()
        {
            // Creates the comparison delegate once, so later uses need no new allocation.
            _requestComparison = RequestComparison;
        }

        void Update()
        {
            // Leaves the rows untouched while there is no building or wholesaler.
            if (!building || !wholesaler) return;

            // Trims surplus rows from the end first. For example, with 5 rows and 3 requests, rows
            // 4 and 3 go back to the pool.
            for (int i = products.Count - 1; i >= wholesaler.requests.Count; --i)
            {
                _vmPool.Return(products[i]);
                products.RemoveAt(i);
            }

            for (int i = 0; i < wholesaler.requests.Count; ++i)
            {
                var request = wholesaler.requests[i];
                ProductViewModel vm;
                if (i < products.Count)
                {
                    vm = products[i];
                }
                else
                {
                    vm = _vmPool.Get();
                    products.Add(vm);
                }

                vm.product = request.product;
                vm.amount = request.amount;
                vm.price = wholesaler.GetProductPrice(request.product);
                vm.priceModifier = wholesaler.GetMarkup();
                vm.stored = wholesaler.GetStoredAmount(request.product);
            }
        }

        /// <summary>
        /// Orders requests by product name, ordinal and case-insensitive. A missing product or name
        /// sorts before any name, and two missing ones compare equal.
        /// </summary>
        int RequestComparison(BuyRequest request, BuyRequest otherRequest)
        {
            return string.Compare(
                request.product?.productName,
                otherRequest.product?.productName,
                System.StringComparison.OrdinalIgnoreCase
            );
        }
    }
}
