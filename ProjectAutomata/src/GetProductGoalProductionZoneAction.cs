/*
 * Finds the player's production zone for the goal's product in the region of the goal's
 * destination building. On success it stores the zone in result; when the zones report none it
 * stores null and fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Get Product Goal Production Zone")]
	public class GetProductGoalProductionZoneAction : AiPlayerAction
	{
		public SharedAiProductGoal productGoal;
		public SharedRegionZone result;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			Region region = productGoal.Value.destination.building.region;
			ProductDefinition product = productGoal.Value.product;
			RegionZone zone;
			if (!state.player.zones.TryGetProductionZone(region, product, out zone))
			{
				result.Value = null;
				return TaskStatus.Failure;
			}
			result.Value = zone;
			return TaskStatus.Success;
		}
	}
}
