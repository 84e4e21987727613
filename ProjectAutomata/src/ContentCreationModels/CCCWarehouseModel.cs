/*
 * Pairs Warehouse with a model that has no fields; its _LoadData leaves the component unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(Warehouse))]
	public class CCCWarehouseModel : ContentCreationComponentModel<Warehouse>
	{
		protected override void _LoadData(Warehouse component) {

		}
	}
}
