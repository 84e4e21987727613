
/*
 * Declares no members, so loading is whatever the restriction base model does.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(InOwnerWaterBodyRestriction))]
	public class CCInOwnerWaterBodyRestrictionModel : CCBuildingPlacementRestrictionModelBase<InOwnerWaterBodyRestriction>
	{
	}
}
