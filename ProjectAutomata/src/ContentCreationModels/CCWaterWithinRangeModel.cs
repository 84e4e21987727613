/*
 * Loads a water-range restriction: the shared restriction data first, then the integer range.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(WaterWithinRange))]
	public class CCWaterWithinRangeModel : CCBuildingPlacementRestrictionModelBase<WaterWithinRange>
	{
		public int range;

		public override void LoadData()
		{
			base.LoadData();
			obj.range = this.range;
		}
	}
}
