/*
 * Presents one product's statistics for the product list. Every figure is read live from
 * ProductionStatsTracker.instance on each property access, so nothing is cached and Update does
 * nothing. Amounts become text through Currency.ToString. Profit and markup are colored from the
 * palette handed in by ProductInfoUIView. index is written by the owning collection after sorting.
 */
using UnityEngine;
using TMPro;

namespace ProjectAutomata
{
    public class ProductAnalysisView {
        public ProductDefinition definition { get; }
        public string productName => definition.productName;

        public SVGImporter.SVGAsset icon => definition.svgIcon;
        
        public int index { get; set; }
 
        public int producedAmount => ProductionStatsTracker.instance.GetProducedAmount(definition);

        public float productValue => ProductionStatsTracker.instance.GetProductValue(definition);
        public string productValueString => Currency.ToString(productValue);

        /// <summary>
        /// Produced amount times GetIngredientsValue for the product. For example, 40 × 2.5 gives
        /// 100.
        /// </summary>
        public float ingredientsValue => ProductionStatsTracker.instance.GetProducedAmount(definition) * ProductionStatsTracker.instance.GetIngredientsValue(definition);
        public string ingredientsValueString => Currency.ToString(ingredientsValue);

        public float productionCost => ProductionStatsTracker.instance.GetProductionCost(definition);
        public string productionCostString => Currency.ToString(productionCost);

        public float distributionCost => ProductionStatsTracker.instance.GetDistributionCost(definition);
        public string distributionCostString => Currency.ToString(distributionCost);

        public float totalCost => ProductionStatsTracker.instance.GetTotalCost(definition);
        public string totalCostString => Currency.ToString(totalCost);

        public float profit => ProductionStatsTracker.instance.GetProfit(definition);
        public int usedCount => ProductionStatsTracker.instance.GetUsedCount(definition);
        public int soldCount => ProductionStatsTracker.instance.GetSoldCount(definition);
        public string profitString => Currency.ToString(profit);
        public Color profitColor => GetColorForValue(profit);

        public float priceSold => ProductionStatsTracker.instance.GetPriceSold(definition);
        public string priceSoldString => Currency.ToString(priceSold);

        public float markup
        {
            get 
            { 
                var basisMarkup = ProductionStatsTracker.instance.GetMarkup(definition);
                // The tracker value is reduced by one, so 1.25 becomes 0.25. A tracker value near
                // 0 yields 0 instead of -1.
                return !Mathf.Approximately(basisMarkup, 0f) ? basisMarkup - 1 : 0f;
            }
        }
        /// <summary>
        /// Shown as whole percent with a sign, truncated toward zero. For example, 0.25 gives
        /// "+25", -0.1 gives "-10", and 0.004 gives "0".
        /// </summary>
        public string markupString => ((int)(100 * markup)).ToString("+#;-#;0");
        public Color markupColor => GetColorForValue(markup);

        private ProductInfoUIView.EntryColorPalette _colorPalette;

        public ProductAnalysisView(ProductDefinition definition, ProductInfoUIView.EntryColorPalette colorPalette)
        {
            this.definition = definition;
            _colorPalette = colorPalette;
        }

        public void OpenRecipeBook() => RecipeBookUI.instance.SelectProduct(definition);

        /// <summary>
        /// Left empty because every property reads the tracker directly. It exists so the
        /// collection's Update can call it like any view.
        /// </summary>
        public void Update(GameDate today)
        {
            
        }

        private Color GetColorForValue(float value)
        {
            // Values within Mathf.Approximately of zero get the zero color; otherwise the sign
            // picks positive or negative.
            return !Mathf.Approximately(value, 0f) ?
                   (value > 0f ?
                   _colorPalette.positiveEntryColor :
                   _colorPalette.negativeEntryColor) :
                   _colorPalette.zeroEntryColor            
                   ;
        }
   }
}
