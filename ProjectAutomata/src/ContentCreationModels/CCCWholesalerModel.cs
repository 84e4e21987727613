/*
 * Copies the sale markup onto a Wholesaler, with 1.25 as the default; the load step writes no
 * other field.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(Wholesaler))]
	public class CCCWholesalerModel : ContentCreationComponentModel<Wholesaler>
	{
		public float saleMarkup = 1.25f;
		private CCProductSubModel[] initialProducts;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(Wholesaler component)
		{
			component.saleMarkup = saleMarkup;
		}

		#endregion
	}
}
