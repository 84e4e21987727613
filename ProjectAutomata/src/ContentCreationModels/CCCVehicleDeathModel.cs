/*
 * Configures a VehicleDeath component. Trigger flags and the two lifetimes are copied as they are,
 * and the particle system and wreck names are resolved to GameObject assets with ResolveAsset.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(VehicleDeath))]
	public class CCCVehicleDeathModel : ContentCreationComponentModel<VehicleDeath>
	{
		public bool noTileUnderVehicle;
	    public bool onTriggerEnter;
	    /// <summary>
	    /// The defaults are 2 for particles and 45 for the wreck; these values are copied as plain
	    /// floats after the asset lookups.
	    /// </summary>
	    public float particlesLifetime = 2f;
	    public float wreckLifetime = 45f;
	    public bool isChildOfVehicle;
		public string particleSystem;
		public string wreck;

	    #region implemented abstract members of ContentCreationComponentModel

	    protected override void _LoadData(VehicleDeath component)
		{
			component.noTileUnderVehicle = noTileUnderVehicle;
			component.onTriggerEnter = onTriggerEnter;
	        component.isChildOfVehicle = isChildOfVehicle;
			// Both prefabs are looked up by name as GameObject, so each name must refer to a
			// GameObject asset.
			component.particleSystem = ContentCreationUtil.ResolveAsset<GameObject>(particleSystem);
			component.wreck = ContentCreationUtil.ResolveAsset<GameObject>(wreck);
	        component.particlesLifetime = particlesLifetime;
	        component.wreckLifetime = wreckLifetime;
		}

		#endregion
	}
}
