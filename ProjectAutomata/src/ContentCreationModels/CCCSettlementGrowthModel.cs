/*
 * Registers a model for SettlementGrowth whose load step is empty, so no authored value reaches
 * the component.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(SettlementGrowth))]
	public class CCCSettlementGrowthModel : ContentCreationComponentModel<SettlementGrowth>
	{
		#region implemented abstract members of ContentCreationComponentModel
		protected override void _LoadData(SettlementGrowth component)
		{
		}
		#endregion
	}
}
