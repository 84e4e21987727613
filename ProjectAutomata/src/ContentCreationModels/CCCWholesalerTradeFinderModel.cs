/*
 * Copies one chance value onto a WholesalerTradeFinder; it starts at 0 and is passed through with
 * no range check.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(WholesalerTradeFinder))]
	public class CCCWholesalerTradeFinderModel : ContentCreationComponentModel<WholesalerTradeFinder>
	{
		public float magicIngredientChance = 0f;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(WholesalerTradeFinder component)
		{
			component.magicIngredientChance = magicIngredientChance;
		}

		#endregion
	}
}
