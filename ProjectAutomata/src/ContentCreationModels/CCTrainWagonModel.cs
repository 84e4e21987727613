/*
 * Sets up a train wagon game object. It adds the named visualization, then finds the front and
 * back anchors among the object's children by their transform names.
 */
namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TrainWagon))]
	public class CCTrainWagonModel : CCGameObjectEntityModel<TrainWagon> {
		public string visualization;
        [CCMValidationFieldAlias("anchorFront")]
        public string wagonAnchorFrontTransformName;
		[CCMValidationFieldAlias("anchorBack")]
		public string wagonAnchorBackTransformName;

		public override void LoadData() {
			// No base LoadData is called here, so only these three steps run for a wagon.
			ContentCreationUtil.AddVisualization(visualization, go);
			obj.anchorFront = Utils.FindChildWithName(go, wagonAnchorFrontTransformName);
            obj.anchorBack = Utils.FindChildWithName(go, wagonAnchorBackTransformName);
        }
	}
}
