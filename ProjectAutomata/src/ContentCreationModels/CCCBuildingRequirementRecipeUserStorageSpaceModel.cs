/*
 * Registers the storage-space requirement for recipe users; it inherits both
 * causesBuildingDeactivation and the notification lookup.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(BuildingRequirementRecipeUserStorageSpace))]
	public class CCCBuildingRequirementRecipeUserStorageSpaceModel : CCCBuildingRequirementModelBase<BuildingRequirementRecipeUserStorageSpace>
	{
	}
}
