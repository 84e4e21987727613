/*
 * Selects the most urgent unsatisfied pursued goal. Goals are copied into a pooled list, sorted by
 * descending urgency, and the first one not satisfied is written to result with Success. If all
 * goals are satisfied or none exist the task fails, and the pooled list is returned on both paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Choose Product Goal")]
	public class ChooseProductGoalAction : AiPlayerAction
	{
		public SharedAiProductGoal result;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			AiPlayer player = state.player;
			List<AiProductGoal> sortedGoals = ListPool<AiProductGoal>.Get(state.productGoals);
			sortedGoals.Sort((x, y) => {
				return y.GetUrgency(player).CompareTo(x.GetUrgency(player));
			});

			foreach (AiProductGoal goal in sortedGoals)
			{
				if (!goal.IsSatisfied(player))
				{
					result.Value = goal;
					ListPool<AiProductGoal>.Return(sortedGoals);
					return TaskStatus.Success;
				}
			}

			ListPool<AiProductGoal>.Return(sortedGoals);
			return TaskStatus.Failure;
		}
	}
}
