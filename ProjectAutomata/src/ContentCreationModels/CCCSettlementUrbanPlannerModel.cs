/*
 * Registers a model for SettlementUrbanPlanner whose load step writes nothing, so the component
 * keeps the values it already has.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(SettlementUrbanPlanner))]
	public class CCCSettlementUrbanPlannerModel : ContentCreationComponentModel<SettlementUrbanPlanner>
	{
	    #region implemented abstract members of ContentCreationComponentModel

	    protected override void _LoadData(SettlementUrbanPlanner component)
		{
		}

		#endregion
	}
}
