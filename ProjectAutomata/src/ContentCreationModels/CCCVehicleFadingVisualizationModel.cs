/*
 * Copies a single fade time onto a VehicleFadingVisualization; the field starts at 0 and is passed
 * through unchanged.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(VehicleFadingVisualization))]
	public class CCCVehicleFadingVisualizationModel : ContentCreationComponentModel<VehicleFadingVisualization>
	{
		public float fadeTime = 0f;

		protected override void _LoadData(VehicleFadingVisualization component)
		{
			component.fadeTime = fadeTime;
		}
	}
}
