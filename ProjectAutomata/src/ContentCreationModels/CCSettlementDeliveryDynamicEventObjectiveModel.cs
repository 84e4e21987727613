/*
 * Maps SettlementDeliveryDynamicEventObjective onto the shared product target loader without
 * adding fields.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementDeliveryDynamicEventObjective))]
	public class CCSettlementDeliveryDynamicEventObjectiveModel : CCProductTargetDynamicEventObjectiveModelBase
	{
	}
}
