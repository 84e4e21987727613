/*
 * Loads a resource placement restriction after the shared restriction data, resolving the resource
 * name to a ResourceNode asset.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(IsOnResourceRestriction))]
	public class CCIsOnResourceRestrictionRestrictionModel : CCBuildingPlacementRestrictionModelBase<IsOnResourceRestriction>
	{
		public string resource;

		public override void LoadData()
		{
			base.LoadData();
			obj.resource = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(resource);
		}
	}
}
