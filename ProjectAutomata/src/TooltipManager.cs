/*
 * Scene-wide entry point for the product tooltip: opening forwards every argument to
 * ProductTooltip.Open, and Awake closes it so it starts hidden.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TooltipManager : ManagerBehaviour<TooltipManager>
    {
        public ProductTooltip productTooltip;

        public void OpenProductTooltip(RectTransform context, Vector2 positionOffset, ProductDefinition product, bool includeGlobalMarketInfo, Recipe recipe = null, Shop shop = null)
        {
            productTooltip.Open(context, positionOffset, product, includeGlobalMarketInfo, recipe, shop);
        }
        public void CloseProductTooltip()
        {
            productTooltip.Close();
        }

        void Awake()
        {
            CloseProductTooltip();
        }
    }
}
