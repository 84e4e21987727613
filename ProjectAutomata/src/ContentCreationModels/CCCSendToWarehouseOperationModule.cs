/*
 * Pairs SendToWarehouseOperation with a model that has no fields; its _LoadData leaves the
 * component unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(SendToWarehouseOperation))]
	public class CCCSendToWarehouseOperationModule : ContentCreationComponentModel<SendToWarehouseOperation>
	{
		protected override void _LoadData(SendToWarehouseOperation component) {
			
		}
	}
}
