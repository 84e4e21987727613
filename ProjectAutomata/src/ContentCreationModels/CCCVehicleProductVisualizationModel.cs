/*
 * Binds a model to VehicleProductVisualization whose load step changes nothing on the component.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCCVehicleProductVisualizationModel : ContentCreationComponentModel<VehicleProductVisualization>
	{
		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(VehicleProductVisualization component)
		{
		}

		#endregion
	}
}
