/*
 * Registers a model for ResidentialBlockPlanner whose load step writes no field, so the component
 * keeps the values it already has.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(ResidentialBlockPlanner))]
	public class CCCResidentialBlockPlannerModel : ContentCreationComponentModel<ResidentialBlockPlanner>
	{
	    #region implemented abstract members of ContentCreationComponentModel

	    protected override void _LoadData(ResidentialBlockPlanner component)
		{
		}

		#endregion
	}
}
