/*
 * Adds a vehicle speed modifier for the actor on the ConnectivityNetwork that the target resolves
 * for the settlement. It is scoped to the settlement's region unless the effect is global, and the
 * inherited Revert applies the negated modifier.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Vehicle Speed")]
    public class VehicleSpeedPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target,
            float modifier)
        {
            var obj = (ConnectivityNetwork)target.GetTargetObject(settlement);
            actor.modifiers.AddVehicleSpeedModifier(modifier, obj, GetRegion(settlement));
        }
    }
}
