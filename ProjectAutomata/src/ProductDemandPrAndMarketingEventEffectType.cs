/*
 * Adds a demand modifier for the actor on the ProductDefinition that the target resolves for the
 * settlement. It is scoped to the settlement's region unless the effect is global, and the
 * inherited Revert applies the negated modifier.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Product Demand")]
    public class ProductDemandPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target,
            float modifier)
        {
            var def = (ProductDefinition)target.GetTargetObject(settlement);
            actor.modifiers.AddDemandModifier(modifier, def, GetRegion(settlement));
        }
    }
}
