/*
 * Loads an owned-permit restriction after the shared restriction data. Two flags default to true,
 * and the tag list is copied as raw strings in the same shared array.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(OwnsPermitRestriction))]
	public class CCOwnsPermitRestrictionModel : CCBuildingPlacementRestrictionModelBase<OwnsPermitRestriction>
	{
		public bool validateConnectionTiles = true;
		public string[] validateAffectedTilesWithTags;
		public bool validateAffectedTilesWithNoTag = true;

		public override void LoadData()
		{
			base.LoadData();
			obj.validateConnectionTiles = validateConnectionTiles;
			obj.validateAffectedTilesWithTags = validateAffectedTilesWithTags;
			obj.validateAffectedTilesWithNoTag = validateAffectedTilesWithNoTag;
		}
	}
}
