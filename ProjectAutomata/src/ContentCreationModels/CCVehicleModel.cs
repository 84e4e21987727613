/*
 * A plain vehicle model that uses only the shared vehicle loading.
 */
namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(Vehicle))]
	public class CCVehicleModel : CCVehicleModelBase<Vehicle> {
	}
}
