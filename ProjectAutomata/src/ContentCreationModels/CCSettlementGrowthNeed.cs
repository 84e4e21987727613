using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementGrowthNeed))]
	public class CCSettlementGrowthNeed : CCSettlementNeedModel<SettlementGrowthNeed>
	{
	}
}
