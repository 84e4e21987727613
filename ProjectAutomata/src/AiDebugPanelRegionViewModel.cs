/*
 * Builds the per-product rows for one region of an AI player. Update goes through every product in
 * the game data and keeps those whose daily production or consumption in the region is not
 * approximately zero. It sorts them by name, ignoring case, and syncs productionInfo to that list.
 * New rows get the colours held here, and each row is bound to this player, region and product.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiDebugPanelRegionViewModel
    {
        public List<AiDebugPanelProductionInfoViewModel> productionInfo { get; } =
            new List<AiDebugPanelProductionInfoViewModel>();

        public AiPlayer player { get; set; }
        public Region region { get; set; }
        public string regionName => region?.settlement?.settlementName;

        public Color noProductionColor { get; }
        public Color positiveProductionColor { get; }
        public Color negativeProductionColor { get; }
        
        public AiDebugPanelRegionViewModel(
            Color noProductionColor, 
            Color positiveProductionColor, 
            Color negativeProductionColor
        )
        {
            this.noProductionColor = noProductionColor;
            this.positiveProductionColor = positiveProductionColor;
            this.negativeProductionColor = negativeProductionColor;
        }
        
        public void Update()
        {
            List<ProductDefinition> products = ListPool<ProductDefinition>.Get();
            // If the region's zones are not ready, the method returns here and productionInfo
            // keeps whatever rows it had before.
            if (!player.zones.TryGetZonesIfReady(region, out RegionZones zones))
            {
                return;
            }
            
            foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                // A product is kept when either figure is non-zero, so a product that is only
                // consumed in the region still gets a row.
                bool ignoreMissing = !Mathf.Approximately(zones.GetDailyProduction(product), 0);
                ignoreMissing = ignoreMissing || !Mathf.Approximately(zones.GetDailyConsumption(product), 0);
                
                if (ignoreMissing)
                {
                    products.Add(product);
                }
            }

            // Ordinal case-insensitive sort, so "iron" and "Iron" compare equal and rows do not
            // depend on culture settings.
            products.Sort((x, y) => string.Compare(x.productName, y.productName, StringComparison.OrdinalIgnoreCase));
            // The factory passes the shared colours to each new row; the binder sets player,
            // region and product, which the row reads on every property access.
            ViewModelUtils.SyncViewModels(
                products, productionInfo,
                model => new AiDebugPanelProductionInfoViewModel(noProductionColor, positiveProductionColor, negativeProductionColor),
                (model, viewModel) =>
                {
                    viewModel.player = player;
                    viewModel.region = region;
                    viewModel.product = model;
                }
            );
            
            ListPool<ProductDefinition>.Return(products);
        }
    }
}
