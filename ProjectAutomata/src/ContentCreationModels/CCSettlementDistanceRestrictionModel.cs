
/*
 * Loads a settlement distance restriction after the shared restriction data, copying the minimum
 * and maximum and resolving the distance formula by name.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementDistanceRestriction))]
	public class CCSettlementDistanceRestrictionModel : CCBuildingPlacementRestrictionModelBase<SettlementDistanceRestriction>
	{
		public int minDistance;
		public int maxDistance;
		public string distanceFormula;

		public override void LoadData()
		{
			base.LoadData();
			obj.minDistance = this.minDistance;
			obj.maxDistance = this.maxDistance;
			obj.distanceFormula = ContentCreationUtil.ResolveGameDataAsset<Formula>(distanceFormula);
		}
	}
}
