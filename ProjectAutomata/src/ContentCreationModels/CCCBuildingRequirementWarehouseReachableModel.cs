/*
 * Registers the warehouse-reachable requirement on the plainer base, so it loads
 * causesBuildingDeactivation only, with no notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(BuildingRequirementWarehouseReachable))]
	public class CCCBuildingRequirementWarehouseReachableModel : CCCBuildingRequirementBaseModelBase<BuildingRequirementWarehouseReachable>
	{
	}
}
