/*
 * Adds an upkeep modifier for the actor to each building in the list the target resolves for the
 * settlement. The region is the settlement's, or null when the effect is global. The inherited
 * Revert undoes this by applying the negated modifier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Building Upkeep")]
    public class BuildingUpkeepPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            // The target must resolve to a List<Building>; any other type fails the cast.
            foreach (var b in (List<Building>)target.GetTargetObject(settlement))
            {
                actor.modifiers.AddUpkeepModifier(modifier, b, GetRegion(settlement));
            }
        }
    }
}
