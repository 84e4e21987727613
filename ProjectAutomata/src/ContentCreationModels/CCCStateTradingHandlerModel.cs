/*
 * Sets up a StateTradingHandler. Each CCProductSubModel in initialProducts becomes a product
 * through Get, and the results are wrapped in a new ProductList. The sale markup defaults to 1.25
 * and the purchase markdown to 0.75.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(StateTradingHandler))]
	public class CCCStateTradingHandlerModel : ContentCreationComponentModel<StateTradingHandler>
	{
		public float saleMarkup = 1.25f;
		public float purchaseMarkdown = 0.75f;
		public CCProductSubModel[] initialProducts;
		
		/* load data */
		protected override void _LoadData(StateTradingHandler component) {
			component.initialProducts = new ProductList(initialProducts.Select(p => p.Get()));
			component.saleMarkup = saleMarkup;
			component.purchaseMarkdown = purchaseMarkdown;
		}
	}
}
