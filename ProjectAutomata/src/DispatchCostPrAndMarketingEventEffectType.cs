/*
 * Adds a vehicle dispatch cost modifier for the actor on the ConnectivityNetwork that the target
 * resolves for the settlement. It is scoped to the settlement's region unless the effect is
 * global, and the inherited Revert applies the negated modifier.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Dispatch Cost")]
    public class DispatchCostPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            var obj = (ConnectivityNetwork)target.GetTargetObject(settlement);
            actor.modifiers.AddVehicleDispatchCostModifier(modifier, obj, GetRegion(settlement));
        }
    }
}
