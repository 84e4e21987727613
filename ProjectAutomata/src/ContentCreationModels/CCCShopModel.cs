/*
 * Copies a shop's authored settings onto a Shop component. The demand formula category, the
 * notification and every sold tag are resolved by name, and numeric values are passed through
 * unchanged.
 */
using System.Linq;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// The component's sold field has no counterpart in this model, and validation is told not to
	/// report it.
	/// </summary>
	[CCMValidationSupressMissingFields(new[] { "sold" })]
	[ContentCreationComponentModel(componentType = typeof(Shop))]
	public class CCCShopModel : ContentCreationComponentModel<Shop>
	{
		public int maxProducts = 9;
		public string demandFormulaCategory;
		public string[] soldTags;
		public float defaultModifier = 0;
		public bool updatePriceModifiers;
		// With the default values, price updates come 45 to 90 days apart; both bounds are copied
		// without any check on their order.
		public int minDaysBetweenPriceUpdates = 45;
		public int maxDaysBetweenPriceUpdates = 90;
		public string mostDemandedProductChangedNotification;
		public int demandModifier = 0;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(Shop component)
		{
			component.demandFormulaCategory = ContentCreationUtil.ResolveGameDataAsset<FormulaCategory>(demandFormulaCategory);
			// ResolveGameDataAssets takes the whole name array, and ToArray turns the returned
			// sequence into the array the component stores.
			component.soldTags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(soldTags).ToArray();
			component.maxProducts = maxProducts;
			component.defaultModifier = defaultModifier;
			component.updatePriceModifiers = updatePriceModifiers;
			component.minDaysBetweenPriceUpdates = minDaysBetweenPriceUpdates;
			component.maxDaysBetweenPriceUpdates = maxDaysBetweenPriceUpdates;
			component.mostDemandedProductChangedNotification = ContentCreationUtil.ResolveGameDataAsset<NotificationSpecification>(mostDemandedProductChangedNotification);
			component.demandModifier = demandModifier;
		}

		#endregion
	}
}
