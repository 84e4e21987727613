/*
 * Registers a model for HouseVisualization whose load step is empty, so loading leaves the
 * component exactly as it was.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(HouseVisualization))]
	public class CCCResidentialBuildingVisualizationModel : ContentCreationComponentModel<HouseVisualization>
	{
	    #region implemented abstract members of ContentCreationComponentModel
	    protected override void _LoadData(HouseVisualization component)
		{
		}
		#endregion
	}
}
