/*
 * Loads an unlock that names a single building. The shared unlock fields load first, and then the
 * name is resolved to a Building asset.
 */
namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TechTreeBuildingUnlock))]
	public class CCTechTreeBuildingUnlockModel : CCTechTreeUnlockModel<TechTreeBuildingUnlock> {

		public string building;

		public override void LoadData() {
			base.LoadData();
			obj.building = ContentCreationUtil.ResolveGameDataAsset<Building>(building);
		}
	}
}
