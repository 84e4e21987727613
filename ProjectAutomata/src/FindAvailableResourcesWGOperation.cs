/*
 * Asks every region to look up its available resources, with the regions processed concurrently
 * through Parallel.ForEach.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Find Available Resources")]
    public class FindAvailableResourcesWGOperation : WGOperation
    {
        public override WGResult Execute(WGBlackboard blackboard)
        {
            Parallel.ForEach(RegionManager.instance.regions, region => { region.FindAvailableResources(); });
            return WGResult.Success();
        }
    }
}
