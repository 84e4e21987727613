/*
 * Warehouse client for a shop that only pulls, asking for each product the shop sells in the
 * amount of the shop's demand for the warehouse owner. It keeps a list of needed products that is
 * rebuilt whenever the shop raises demandUpdatedEvent. That event is subscribed in Awake and
 * unsubscribed in OnDestroy. Predicted pulls use the settlement's consumption interval for every
 * product.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class ShopWarehouseClient : WarehouseClientBase, IWarehousePullPredictor
    {
        [SerializeField]
        [SavegameSerialized]
        private int _cycles = 2;

        /// <summary>
        /// Holds instances made by Product.Create; each is handed back through Product.Return
        /// before the list is rebuilt.
        /// </summary>
        private List<Product> _neededProducts = new();

        private LazyComponentRef<Shop> _shop;

        public Shop shop => _shop.Get(this);

        /// <summary>
        /// Null when no warehouse is linked, and is then passed to GetDemand as such.
        /// </summary>
        private IActor warehouseOwner => warehouse?.building.buildingOwner;

        void OnDemandUpdated()
        {
            UpdateNeededProducts();
        }

        private void UpdateNeededProducts()
        {
            // Clear existing products
            foreach (var product in _neededProducts)
            {
                // The old products are returned before Clear, because after it they can no longer
                // be reached.
                Product.Return(product);
            }
            _neededProducts.Clear();

            // Add new needed products
            foreach (var sold in shop.sold)
            {
                var demand = shop.GetDemand(sold, warehouseOwner);
                var neededProduct = Product.Create(sold, demand);
                _neededProducts.Add(neededProduct);
            }
        }

        public override int cycles
        {
            get => _cycles;
            // Not clamped, unlike the recipe client.
            set => _cycles = value;
        }

        public override bool canPush => false;
        public override bool canPull => true;

        public override bool CanBeDiscovered(IActor owner)
        {
            return true;
        }

        public override ReadOnlyList<Product> GetNeededProducts()
        {
            // Stays empty until the first demand update has run.
            return new ReadOnlyList<Product>(_neededProducts);
        }

        public override int CountNeededAmount(ProductDefinition ingredient, IActor actor)
        {
            // Demand is taken for the given actor here, not for the warehouse owner used in the
            // needed-products list.
            return CountNeededAmountCommon(
                ingredient,
                shop.GetDemand(ingredient, actor),
                infiniteCycles,
                cycles,
                hasAllNeededProducts: false // Shops don't have recipes, always empty
            );
        }

        public override void WriteMySettingsTo(object other)
        {
            // The base settings are copied first, and cycles after them.
            base.WriteMySettingsTo(other);
            ((ShopWarehouseClient)other).cycles = cycles;
        }

        protected override void Awake()
        {
            base.Awake();
            shop.demandUpdatedEvent += OnDemandUpdated;
        }

        protected override void OnDestroy()
        {
            shop.demandUpdatedEvent -= OnDemandUpdated;
            base.OnDestroy();
        }

        public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
        {
            ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);

            // Unity's null check, which also treats a destroyed shop as missing.
            if (shop == null)
            {
                return preAlloc;
            }

            // One interval applies to every sold product.
            var daysInterval = settlement.config.growth.consumeProductsInterval;
            foreach (var definition in shop.sold)
            {
                preAlloc.Add(new PredictedRecurringTransport
                {
                    amount = shop.GetDemand(definition, warehouseOwner),
                    daysInterval = daysInterval,
                    definition = definition,
                });
            }
            return preAlloc;
        }
    }
}
