/*
 * Sets one field on a VehicleVisualizationManager component from content, turning an asset name
 * into a GameObject.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(VehicleVisualizationManager))]
	public class CCCVehicleVisualizationManagerModel : ContentCreationComponentModel<VehicleVisualizationManager>
	{
		/// <summary>
		/// Holds only the asset name from content; it is looked up when _LoadData runs.
		/// </summary>
		public string visualizationInstance;

		/// <summary>
		/// The visualization instance resolves as a game data GameObject.
		/// </summary>
		protected override void _LoadData(VehicleVisualizationManager component)
		{
			component.visualizationInstance = ContentCreationUtil.ResolveGameDataAsset<GameObject>(visualizationInstance);
		}
	}
}
