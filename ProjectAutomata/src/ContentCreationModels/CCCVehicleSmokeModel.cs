/*
 * Sets up VehicleSmoke in three steps. It resolves a prefab name to a GameObject, finds a child of
 * the component's own object by name to use as the smoke transform, and copies the emission
 * threshold.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(VehicleSmoke))]
	public class CCCVehicleSmokeModel : ContentCreationComponentModel<VehicleSmoke>
	{
		public string prefab;
		public string smokeTransform;
		public float movementEmissionThreshold;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(VehicleSmoke component)
		{
			component.prefab = ContentCreationUtil.ResolveAsset<GameObject>(prefab);
			// The lookup is given the component's own game object, so the name must match a child
			// of that object.
			component.smokeTransform = Utils.FindChildWithName(component.gameObject, smokeTransform);
			component.movementEmissionThreshold = movementEmissionThreshold;
		}

		#endregion
	}
}
