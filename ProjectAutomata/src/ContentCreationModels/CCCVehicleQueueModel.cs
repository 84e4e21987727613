/*
 * Configures a VehicleQueue: it copies networkName and capacity, and wraps the integer update
 * interval bounds in a RandomAwait. For example, 1 and 3 give intervalMin 1 and intervalMax 3.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(VehicleQueue))]
	public class CCCVehicleQueueModel : ContentCreationComponentModel<VehicleQueue>
	{
		/* fields */
		public string networkName;
		public int updateIntervalMin;
		public int updateIntervalMax;
		public int capacity;
		
		
		
		/* load data */
		protected override void _LoadData(VehicleQueue component) {
			
			component.networkName = networkName;
			component.updateInterval = new RandomAwait() { intervalMin = updateIntervalMin, intervalMax = updateIntervalMax };
			component.capacity = capacity;
		}
	}
}
