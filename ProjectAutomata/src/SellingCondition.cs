/*
 * Passes product-sale game actions for the required product. It can also require a human seller, a
 * given shop building, and a computed markup below priceBelow. It fills the "targetTown", "markup"
 * and "product" arguments for the help text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user sells a product.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Selling Product")]
    public class SellingCondition : HelpCondition<GameActionPerformedEvent>
    {
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition productDefinition;

        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        /// <summary>
        /// Any negative value, including the default -1, turns the markup check off.
        /// </summary>
        public float priceBelow = -1;

        public bool onlySoldByHuman;

        protected override bool Handle(GameActionPerformedEvent e, IDictionary<string, object> arguments)
        {
            var action = e.action as ProductSoldGameAction;
            if (action == null)
            {
                return false;
            }

            if (onlySoldByHuman && action.actor != Player.activeActor)
            {
                return false;
            }

            // Unlike the other filters, an unset productDefinition makes every sale fail.
            if (!productDefinition || action.product != productDefinition)
            {
                return false;
            }

            // Arguments added before a later check fails are never shown, since TryShow runs only
            // when Handle returns true.
            arguments.Add("targetTown", action.shop.settlement.settlementName);

            if (priceBelow >= 0)
            {
                var info = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(productDefinition);
                // The shop modifier is taken for the local player, and the price modifier for the
                // selling actor. For example, 0.1 and -0.05 with a price modifier of 1.2 give (1 +
                // 0.1 - 0.05) × 1.2 = 1.26. That fails for priceBelow 1.0 and passes for 1.5.
                float markup = (1 + info.modifier + action.shop.GetShopModifier(productDefinition, Player.activeActor))
                               * action.actor.modifiers.GetProductPriceModifier(productDefinition);
                if (markup >= priceBelow)
                {
                    return false;
                }

                // The "P" format multiplies by 100 and adds a percent sign with two decimals, in
                // the current culture's style.
                arguments.Add("markup", markup.ToString("P"));
            }

            if (building && action.shop.building.prefab != building)
            {
                return false;
            }

            arguments.Add("product", action.product.productName);
            return true;
        }
    }
}
