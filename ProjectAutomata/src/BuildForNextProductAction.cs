/*
 * Queues the building picked earlier and waits for it over several updates. While the queue has
 * pending requests it reports Running; once OnBuilt has stored the new building in the shared
 * variable, the next update clears the flag and succeeds. Otherwise it queues a gatherer, a module
 * on the chosen module owner, or a producer, checked in that order.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Build For Next Product")]
	public class BuildForNextProductAction : AiPlayerAction
	{
		public BuildingCategory gathererCategory;
		public SharedBuilding whatToBuild;
		public SharedBuilding moduleOwner;
		public SharedRegionZone whereToBuild;
		public SharedBuilding building;

		private bool _built;

		private void OnBuilt(BuildingQueueRequestHandledDelegateArgs args)
		{
			building.Value = args.building;
			_built = true;
		}

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			AiPlayerBuildingQueue buildingQueue = state.player.buildingQueue;
			if (buildingQueue.pendingRequestCount > 0)
			{
				return TaskStatus.Running;
			}
			if (_built)
			{
				_built = false;
				return TaskStatus.Success;
			}

			Building whatToBuild = this.whatToBuild.Value;
			if (whatToBuild.category.IsInCategory(gathererCategory))
			{
				buildingQueue.BuildGatherer(this.whatToBuild.Value, this.whereToBuild.Value, null, OnBuilt);
			}
			else if (whatToBuild.module != null)
			{
				buildingQueue.BuildModule(this.moduleOwner.Value.moduleOwner, OnBuilt);
			}
			else
			{
				buildingQueue.BuildProducer(this.whatToBuild.Value, this.whereToBuild.Value, null, OnBuilt);
			}

			return TaskStatus.Running;
		}
	}
}
