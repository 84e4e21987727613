/*
 * Targets the region of the event's settlement and names it by regionName, giving an empty name
 * for anything that is not a Region.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Region")]
    public class RegionPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
    {
        public override object GetTargetObject(SettlementBase settlement, int seed, ref string serializedData)
        {
            return settlement.region;
        }

        public override string GetTargetObjectName(object targetObject) => (targetObject as Region)?.regionName ?? string.Empty;
    }
}
