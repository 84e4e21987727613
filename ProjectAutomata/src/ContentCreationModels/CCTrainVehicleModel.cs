/*
 * Loads a train on top of the common vehicle setup. After base.LoadData, the anchor is found among
 * the game object's children by transform name, and the wagon prefab name is resolved to a
 * TrainWagon asset.
 */
namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TrainVehicle))]
	public class CCTrainVehicleModel : CCVehicleModelBase<TrainVehicle> {
        public string transportRouteType;
        [CCMValidationFieldAlias("anchor")]
        public string wagonAnchorTransformName;
		public string wagonPrefab;

		public override void LoadData() {
			base.LoadData();
			obj.anchor = Utils.FindChildWithName(go, wagonAnchorTransformName);
			
			obj.wagonPrefab =  ContentCreationUtil.ResolveGameDataAsset<TrainWagon>(wagonPrefab);
		}
	}
}
