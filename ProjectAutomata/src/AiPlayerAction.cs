/*
 * Base for the AI behaviour tree tasks: each update unwraps the shared brain state and hands it to
 * the typed OnUpdate.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	public abstract class AiPlayerAction : Action
	{
		public SharedBehaviourTreeAiPlayerBrainState state;

		protected abstract TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state);

		public override TaskStatus OnUpdate()
		{
			return OnUpdate(state.Value);
		}
	}
}
