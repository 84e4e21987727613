/*
 * Copies a single cycles count onto a ShopWarehouseClient when the model loads; no name lookup or
 * conversion is involved.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(ShopWarehouseClient))]
	public class CCCShopWarehouseClient : ContentCreationComponentModel<ShopWarehouseClient>
	{
		public int cycles;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(ShopWarehouseClient component)
		{
			component.cycles = cycles;
		}

		#endregion
	}
}
