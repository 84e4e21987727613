/*
 * Shared loading for vehicle models. It copies speed, acceleration and network name, then adds
 * storage, tooltip, camera-follow and product-visualization components to the game object before
 * attaching its visualization.
 */
namespace ProjectAutomata.ContentCreationModels {
	public class CCVehicleModelBase<T> : CCGameObjectEntityModel<T> where T : Vehicle {

		public string visualization;
        public float maxSpeed;
		public float acceleration;
		public string networkName;
		public int storageSlots;

		public override void LoadData() {
			obj.maxSpeed = maxSpeed;
			obj.acceleration = acceleration;
			obj.networkName = networkName;
			go.AddComponent<SingleProductStorage>().slots = storageSlots;
			go.AddComponent<OpenVehicleTooltip>();
			go.AddComponent<VehicleCameraFollow>();
			go.AddComponent<VehicleProductVisualization>();
			ContentCreationUtil.AddVisualization(visualization, go);
		}
	}
}
