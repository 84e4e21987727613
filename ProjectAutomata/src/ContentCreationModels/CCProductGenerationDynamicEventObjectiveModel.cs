/*
 * Binds ProductGenerationDynamicEventObjective to the shared product target loader and adds no
 * fields of its own.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ProductGenerationDynamicEventObjective))]
	public class CCProductGenerationDynamicEventObjectiveModel : CCProductTargetDynamicEventObjectiveModelBase
	{
	}
}
