/*
 * Supplies import operations with the WorldData stored on the blackboard. It is fetched in
 * OnExecuting, so derived Execute methods can read worldData.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ImportWGOperation : WGOperation
    {
        protected WorldData worldData { get; private set; }

        public override void OnExecuting(WGBlackboard blackboard)
        {
            base.OnExecuting(blackboard);
            worldData = blackboard.GetValue<WorldData>("WORLD_DATA_BLACKBOARD_ID");
        }
    }
}
