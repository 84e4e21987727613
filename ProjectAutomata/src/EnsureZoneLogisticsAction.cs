/*
 * Makes sure the shared zone has a warehouse. It succeeds once the zone has one, otherwise reports
 * Running. It queues a warehouse for that zone unless the queue already holds a request for this
 * warehouse building, since the check is by building and not by zone.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Ensure Zone Logistics")]
	public class EnsureZoneLogisticsAction : AiPlayerAction
	{
		public GameObject warehouse;
		public SharedRegionZone zone;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			if (zone.Value.lastWarehouse != null)
			{
				return TaskStatus.Success;
			}

			AiPlayerBuildingQueue buildingQueue = state.player.buildingQueue;
			Building warehouseBuilding = warehouse.GetComponent<Building>();
			if (!buildingQueue.HasRequestForBuilding(warehouseBuilding))
			{
				buildingQueue.BuildWarehouse(zone.Value, null);
			}
			return TaskStatus.Running;
		}
	}
}
