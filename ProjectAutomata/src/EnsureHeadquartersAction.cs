/*
 * Makes sure the AI has a headquarters. It succeeds once one is built and fails without any owned
 * region. Otherwise it keeps reporting Running, queueing an HQ in the first owned region whenever
 * the building queue holds no HQ request.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Ensure Hq")]
	public class EnsureHeadquartersAction : AiPlayerAction
	{
		public GameObject hq;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			if (state.player.hqBuilt)
			{
				return TaskStatus.Success;
			}
			if (state.player.ownedRegions.count == 0)
			{
				return TaskStatus.Failure;
			}

			AiPlayerBuildingQueue buildingQueue = state.player.buildingQueue;
			Building hqBuilding = hq.GetComponent<Building>();
			if (!buildingQueue.HasRequestForBuilding(hqBuilding))
			{
				buildingQueue.BuildHq(state.player.ownedRegions[0], null);
			}
			return TaskStatus.Running;
		}
	}
}
