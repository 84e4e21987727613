/*
 * Registers a tutorial placement restriction model that uses only the shared restriction loading.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(TutorialPlacementRestriction))]
	public class CCTutorialPlacementRestrictionModel : CCBuildingPlacementRestrictionModelBase<TutorialPlacementRestriction>
	{
	}
}
