/*
 * Drives an AI player through the behaviour tree held in its brain state. TakeTurn starts the tree
 * only if it is idle. Each Tick then advances a running tree one step and reports THINKING. Once
 * the tree ends in success or failure, Tick disables it and reports DONE; any other status is
 * rejected.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/AI/Behaviour Tree Brain")]
	public class BehaviourTreeAiPlayerBrain : AiPlayerBrain
	{
		public override AiPlayerBrainState CreateEmptyState()
		{
			return new BehaviourTreeAiPlayerBrainState();
		}

		public override void TakeTurn(AiPlayer player)
		{
			var state = player.GetState<BehaviourTreeAiPlayerBrainState>();
			var tree = state.tree;

			if (tree.ExecutionStatus == TaskStatus.Inactive)
				tree.EnableBehavior();
		}

		public override AiPlayerTurnResult Tick(AiPlayer player)
		{
			var state = player.GetState<BehaviourTreeAiPlayerBrainState>();
			var tree = state.tree;

			switch (tree.ExecutionStatus)
			{
				case TaskStatus.Inactive:
					return AiPlayerTurnResult.IDLE;
					
				case TaskStatus.Running:
					BehaviorManager.instance.Tick(tree);
					return AiPlayerTurnResult.THINKING;

				case TaskStatus.Failure:
				case TaskStatus.Success:
					tree.DisableBehavior();
					// The status is set back to Inactive so that later Ticks report IDLE and the
					// next TakeTurn re-enables the tree.
					tree.ExecutionStatus = TaskStatus.Inactive;
					return AiPlayerTurnResult.DONE;

				default:
					throw new System.InvalidOperationException();
			}
		}
	}
}
