/*
 * Adds a network name and a slot count to the transport manager user settings of a
 * ManualDestinationManager, after base._LoadData has run.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(ManualDestinationManager))]
	public class CCCManualDestinationModel : CCCTransportManagerUserModel<ManualDestinationManager>
	{
		public string networkName;
		public int slotCount;

		protected override void _LoadData(ManualDestinationManager component)
		{
			base._LoadData(component);
			component.networkName = networkName;
			component.slotCount = slotCount;
		}
	}
}
