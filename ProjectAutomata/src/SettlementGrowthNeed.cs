/*
 * Settlement need that, when fulfilled, asks the urban planner to expand by as many residential
 * buildings as the settlement's growth reports are needed; a result of zero or less does nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "Growth", menuName = "Rise of Industry/Settlements/Needs/Growth")]
    public class SettlementGrowthNeed : SettlementNeed
    {
        public override void TryFulfill(Settlement settlement)
        {
            var growth = settlement.growth;
            int neededResidentialBuildings = growth.GetNeededResidentialBuildings();
            if (neededResidentialBuildings > 0)
            {
                settlement.urbanPlanner.ExpandUrbanArea(neededResidentialBuildings);
            }
        }
    }
}
