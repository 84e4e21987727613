/*
 * Sets up a LandTransportJobVehicleDispatcher: it copies dispatchInterval to the component and
 * picks its fleet as the JITVehicleFleet at the index fleet. For example, 0 picks the first fleet
 * on the object.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(LandTransportJobVehicleDispatcher))]
	public class CCCLogisticsVehicleDispatcherModel : ContentCreationComponentModel<LandTransportJobVehicleDispatcher>
	{
		public float dispatchInterval = 2;
		public int fleet;

		protected override void _LoadData(LandTransportJobVehicleDispatcher component)
		{
			component.maxDispatchedVehiclesDaily = dispatchInterval;
			component.fleet = component.GetComponents<JITVehicleFleet>()[this.fleet];
		}
	}
}
