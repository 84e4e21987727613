/*
 * Extends the shared tech tree unlock loading, which base.LoadData runs first. It then resolves
 * each building name to a Building asset and stores them as an array, and copies the percentage as
 * is.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TechTreeBuildingPriceUnlock))]
	public class CCTechTreeBuildingPriceUnlockModel : CCTechTreeUnlockModel<TechTreeBuildingPriceUnlock> {

		public string[] buildings;
		public float percentage;

		public override void LoadData() {
			base.LoadData();
			obj.buildings = ContentCreationUtil.ResolveGameDataAssets<Building>(buildings).ToArray();
			obj.percentage = percentage;
		}
	}
}
