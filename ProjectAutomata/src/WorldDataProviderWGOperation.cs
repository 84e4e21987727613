/*
 * Base for operations that put a WorldData value on the blackboard; subclasses only decide where
 * GetWorldData takes it from.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class WorldDataProviderWGOperation : WGOperation
	{
		public const string WORLD_DATA_BLACKBOARD_ID = "WORLD_DATA_BLACKBOARD_ID";

		protected abstract WorldData GetWorldData();

		public override WGResult Execute(WGBlackboard blackboard)
		{
			blackboard[ WORLD_DATA_BLACKBOARD_ID ] = GetWorldData();
			return WGResult.Success();
		}
	}
}
