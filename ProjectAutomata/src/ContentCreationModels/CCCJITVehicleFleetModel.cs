/*
 * Copies a content definition's fleet settings onto a JITVehicleFleet component, resolving the
 * vehicle prefab by name and copying the vehicle counts and infinite flag as they stand.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(JITVehicleFleet))]
	public class CCCJITVehicleFleetModel : ContentCreationComponentModel<JITVehicleFleet>
	{
		public bool infiniteAmount;
		public string vehiclePrefab;
		public int initialVehicleAmount;
		public int maximumVehicleAmount;
		
		
		/* load data */
		protected override void _LoadData(JITVehicleFleet component) {
			
			// The model's initialVehicleAmount is written to the component's differently named
			// initialAmount field.
			component.initialAmount = initialVehicleAmount;
			component.infiniteAmount = infiniteAmount;
			// The vehicle prefab is resolved by name as a Vehicle asset.
			component.vehiclePrefab = ContentCreationUtil.ResolveGameDataAsset<Vehicle>(vehiclePrefab);
			component.maximumVehicleAmount = maximumVehicleAmount;
		}
	}
}
