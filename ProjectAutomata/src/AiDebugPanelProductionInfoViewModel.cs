/*
 * Reports one product's daily production and consumption for an AI player in one region, split
 * into rural zone, industrial zone and their sum. Each figure is formatted as a signed string, and
 * each net figure also gets a colour. Nothing is cached, so every property read queries the
 * player's zones again and net values query production and consumption separately. player, region
 * and product must be set before any property is read. While the region's zones are not ready,
 * every figure is 0.
 */
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata
{
    public class AiDebugPanelProductionInfoViewModel
    {
        public Color noProductionColor { get; }
        public Color positiveProductionColor { get; }
        public Color negativeProductionColor { get; }

        public AiPlayer player { get; set; }
        public Region region { get; set; }
        public ProductDefinition product { get; set; }

        public AiDebugPanelProductionInfoViewModel(
            Color noProductionColor,
            Color positiveProductionColor,
            Color negativeProductionColor
        )
        {
            this.noProductionColor = noProductionColor;
            this.positiveProductionColor = positiveProductionColor;
            this.negativeProductionColor = negativeProductionColor;
        }

        public string productName => product.productName;
        public SVGAsset productIcon => product.svgIcon;
        
        /// <summary>
        /// The format has positive, negative and zero sections, so 1.5 shows as +1.500, -0.25 as
        /// -0.250 and 0 as 0.000.
        /// </summary>
        public string ruralProduction => $"{GetRuralProduction():+0.000;-0.000;0.000}";
        /// <summary>
        /// The first two sections are swapped so consumption reads as an outflow: a consumption of
        /// 2 shows as -2.000, and a negative value would show with a plus sign.
        /// </summary>
        public string ruralConsumption => $"{GetRuralConsumption():-0.000;+0.000;0.000}";
        public string ruralNetProduction => $"{GetRuralNetProduction():+0.000;-0.000;0.000}";
        public Color ruralNetProductionColor => GetProductionTextColor(GetRuralNetProduction());
        
        public string industrialProduction => $"{GetIndustrialProduction():+0.000;-0.000;0.000}";
        public string industrialConsumption => $"{GetIndustrialConsumption():-0.000;+0.000;0.000}";
        public string industrialNetProduction => $"{GetIndustrialNetProduction():+0.000;-0.000;0.000}";
        public Color industrialNetProductionColor => GetProductionTextColor(GetIndustrialNetProduction());
        
        public string combinedProduction => $"{GetRuralProduction() + GetIndustrialProduction():+0.000;-0.000;0.000}";
        public string combinedConsumption => $"{GetRuralConsumption() + GetIndustrialConsumption():-0.000;+0.000;0.000}";
        /// <summary>
        /// Rural and industrial nets are added before formatting, e.g. a rural net of +1.000 and an
        /// industrial net of -0.400 give +0.600.
        /// </summary>
        public string combinedNetProduction => $"{GetRuralNetProduction() + GetIndustrialNetProduction():+0.000;-0.000;0.000}";
        public Color combinedNetProductionColor => GetProductionTextColor(GetRuralNetProduction() + GetIndustrialNetProduction());
        
        private float GetRuralProduction()
        {
            // Zones that are not ready give 0 instead of an error, so both the zone figure and its
            // net read as 0.000.
            if (!player.zones.TryGetZonesIfReady(region, out RegionZones zones))
            {
                return 0f;
            }
            
            float production = zones.ruralZone.GetDailyProduction(product);
            return production;
        }
        
        private float GetRuralConsumption()
        {
            if (!player.zones.TryGetZonesIfReady(region, out RegionZones zones))
            {
                return 0f;
            }
            
            float consumption = zones.ruralZone.GetDailyConsumption(product);
            return consumption;
        }
        
        private float GetRuralNetProduction()
        {
            // Calls the two getters above, so the zone lookup runs twice for each net value.
            float netProduction = GetRuralProduction() - GetRuralConsumption();
            return netProduction;
        }
        
        private float GetIndustrialProduction()
        {
            if (!player.zones.TryGetZonesIfReady(region, out RegionZones zones))
            {
                return 0f;
            }
            
            float production = zones.industrialZone.GetDailyProduction(product);
            return production;
        }
        
        private float GetIndustrialConsumption()
        {
            if (!player.zones.TryGetZonesIfReady(region, out RegionZones zones))
            {
                return 0f;
            }
            
            float consumption = zones.industrialZone.GetDailyConsumption(product);
            return consumption;
        }
        
        private float GetIndustrialNetProduction()
        {
            float netProduction = GetIndustrialProduction() - GetIndustrialConsumption();
            return netProduction;
        }
        
        /// <summary>
        /// Only values Mathf.Approximately treats as equal to zero get the neutral colour; any
        /// other value is coloured by its sign.
        /// </summary>
        private Color GetProductionTextColor(float value)
        {
            if (Mathf.Approximately(value, 0f))
            {
                return noProductionColor;
            }
            else if (value > 0f)
            {
                return positiveProductionColor;
            }
            else
            {
                return negativeProductionColor;
            }
        }
    }
}
