/*
 * Registers a model for SettlementProductStatistics whose load step writes nothing, so the
 * component keeps the values it already has.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(SettlementProductStatistics))]
	public class CCCSettlementProductStatisticsModel : ContentCreationComponentModel<SettlementProductStatistics>
	{
		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(SettlementProductStatistics component)
		{
		}

		#endregion
	}
}
