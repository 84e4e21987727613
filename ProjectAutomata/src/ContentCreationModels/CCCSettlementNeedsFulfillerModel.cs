/*
 * Registers a model for SettlementNeedsFulfiller whose load step writes nothing, so the component
 * keeps the values it already has.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(SettlementNeedsFulfiller))]
	public class CCCSettlementNeedsFulfillerModel : ContentCreationComponentModel<SettlementNeedsFulfiller>
	{
		#region implemented abstract members of ContentCreationComponentModel
		protected override void _LoadData(SettlementNeedsFulfiller component)
		{
		}
		#endregion
	}
}
