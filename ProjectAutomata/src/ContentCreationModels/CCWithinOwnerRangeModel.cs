/*
 * Registers an owner-range restriction model with only the shared loading.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(WithinOwnerRange))]
	public class CCWithinOwnerRangeModel : CCBuildingPlacementRestrictionModelBase<WithinOwnerRange>
	{
	}
}
