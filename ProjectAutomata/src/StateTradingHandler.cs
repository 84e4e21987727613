/*
 * Lets the state building buy products that other actors deliver and report products they pick up.
 * Purchase prices come from the global market and sale prices from the base seller, each scaled by
 * the trading actor's modifiers. Storage put and pull events are hooked up in OnWorldBecameReady
 * and released in OnDestroy. Each trade is reported through onProductSoldToState or
 * onProductBoughtFromState. When the delivering actor is the active player, the payment is also
 * sent and an event is dispatched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class StateTradingHandler : ProductSeller, IWorldReadyListener {
        public delegate void ProductTradeDelegate(ProductDefinition product, int amount, float price);
        public event ProductTradeDelegate onProductSoldToState;
        public event ProductTradeDelegate onProductBoughtFromState;

        [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        public DataCategory rawResourcesCategory;
        public bool allowIncomingTrade = false;

        public void OnPut(ProductDefinition definition, int amount, IActor putter) {
            if (putter == null || putter == building.GetOwner()) {
                return; // Only trade with other actors.
            }

            // Total paid for the delivery: a unit purchase price of 2.5 for 4 units gives 10.
            float price = GetPurchasePrice(definition, putter) * amount;

            // Money moves only for the active player; deliveries by other actors still raise
            // onProductSoldToState below.
            if (putter is IPlayer player && player == Player.activeActor) {
                MoneyManager.instance.EasyMoneySend(State.instance.Get<IMoneyAgent>(), Player.activeActor.Get<IMoneyAgent>(),
                    price, MoneyManager.instance.productTradeCategory, player.hq.transform.position);

                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new PlayersProductSoldByStateEvent(definition, price));
            }

            onProductSoldToState?.Invoke(definition, amount, price);
        }

        public void OnPull(ProductDefinition definition, int amount, IActor puller) {
            // The price reported here is the per-unit sale price, with the amount passed alongside
            // it.
            onProductBoughtFromState?.Invoke(definition, amount, GetSalePrice(definition, puller));
        }

        void OnDestroy() {
            onProductBoughtFromState = null;
            onProductSoldToState = null;
            storage.onPut -= OnPut;
            storage.onPull -= OnPull;
        }

        public override void InitializeSoldProducts() {
            // Initialize initial products from the raw resources category.
            List<ProductDefinition> resources = GameData.instance.GetAssets<ProductDefinition>(rawResourcesCategory, null);
            foreach (ProductDefinition product in resources) {
                // Each raw resource is listed with an amount of one before the base class sets up
                // sold products.
                initialProducts.entries.Add(Product.Create(product, 1));
            }
            ListPool<ProductDefinition>.Return(resources);

            base.InitializeSoldProducts();

            List<ProductDefinition> emptyInput = ListPool<ProductDefinition>.Get();
            // When incoming trade is allowed, null is passed for the incoming side. Otherwise an
            // empty pooled list is passed and goes back to the pool after the call.
            logistics.UpdateLogistics(allowIncomingTrade ? null : emptyInput, logistics.outgoing);
            ListPool<ProductDefinition>.Return(emptyInput);
        }

        public override float GetSalePrice(ProductDefinition product, IActor actor) {
            return base.GetSalePrice(product, actor) * actor.modifiers.GetStateSoldProductsPriceModifier();
        }

        public override float GetPurchasePrice(ProductDefinition product, IActor actor) {
            return GlobalMarket.instance.GetPricingInfo(product).price * actor.modifiers.GetStateBoughtProductsPriceModifier();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            State.instance.RegisterStateTradingHandler(this);

            storage.onPut += OnPut;
            storage.onPull += OnPull;
        }
    }
}
