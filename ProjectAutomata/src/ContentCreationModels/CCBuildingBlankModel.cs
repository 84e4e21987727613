/*
 * Registers a Building model with registerLookup off, adding nothing to the base loading.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(Building), registerLookup = false)]
	public class CCBuildingBlankModel: CCBuildingModelBase
	{
	}
}
