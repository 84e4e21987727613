/*
 * Behavior Designer shared-variable types for the values that tree tasks pass around: a goal, the
 * brain state, a building, a product and a zone. Each implicit conversion wraps a plain value in a
 * new shared variable. This lets a raw value be assigned wherever a task field expects the shared
 * type.
 */
using BehaviorDesigner.Runtime;

namespace ProjectAutomata
{
	[System.Serializable]
	public class SharedAiProductGoal : SharedVariable<AiProductGoal>
	{
		public static implicit operator SharedAiProductGoal(AiProductGoal value) 
			=> new SharedAiProductGoal { Value = value };
	}

	[System.Serializable]
	public class SharedBehaviourTreeAiPlayerBrainState : SharedVariable<BehaviourTreeAiPlayerBrainState>
	{
		public static implicit operator SharedBehaviourTreeAiPlayerBrainState(BehaviourTreeAiPlayerBrainState value) 
			=> new SharedBehaviourTreeAiPlayerBrainState { Value = value };
	}
	
	[System.Serializable]
	public class SharedBuilding : SharedVariable<Building>
	{
		public static implicit operator SharedBuilding(Building value) 
			=> new SharedBuilding { Value = value };
	}
	
	[System.Serializable] 
	public class SharedProductDefinition : SharedVariable<ProductDefinition>
	{
		public static implicit operator SharedProductDefinition(ProductDefinition value) 
			=> new SharedProductDefinition { Value = value };
	}

	[System.Serializable]
	public class SharedRegionZone : SharedVariable<RegionZone>
	{
		public static implicit operator SharedRegionZone(RegionZone value) 
			=> new SharedRegionZone { Value = value };
	}
}
